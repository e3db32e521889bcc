/*
 * Checks Hole Wizard operation options and converts them to and from JSON. Validate gathers every
 * error it finds instead of stopping at the first, except for an early return when the parameter
 * count is out of range. Serialize and Deserialize both run Validate and throw ArgumentException
 * with the joined messages, so only options that pass are written or returned.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace SyviRa.Core.Operations;
public static class OperationOptionsValidator
{
    /// <summary>
    /// Web defaults give camelCase, case-insensitive names; disallowing unmapped members makes any
    /// extra JSON property fail deserialization.
    /// </summary>
    public const int MaxSerializedLength=32768; private static readonly JsonSerializerOptions Json=new(JsonSerializerDefaults.Web){UnmappedMemberHandling=JsonUnmappedMemberHandling.Disallow};
    public static IReadOnlyList<string> Validate(OperationOptions? options)
    {
        var errs=new List<string>(); if(options is null)return errs;
        if(options.Provider!="holeWizard")errs.Add("Unsupported operation provider.");
        if(options.Version!=1)errs.Add("Unsupported operation options version.");
        if(options.Parameters is null||options.Parameters.Count<1||options.Parameters.Count>32){errs.Add("Capture between 1 and 32 operation parameters.");return errs;}
        var keys=new HashSet<string>(StringComparer.Ordinal);var aliases=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach(var p in options.Parameters){
            if(p is null){errs.Add("Operation parameters cannot be null.");continue;}
            var d=HoleWizardParameterCatalog.Find(p.Key);if(d is null){errs.Add("Unsupported Hole Wizard parameter.");continue;}
            if(!keys.Add(p.Key))errs.Add("Operation parameter keys must be unique.");
            // Alias uniqueness ignores case, so "Depth" and "depth" clash, while keys must match
            // exactly; an invalid alias is never added to the set.
            if(string.IsNullOrWhiteSpace(p.Alias)||p.Alias.Length>100||p.Alias!=p.Alias.Trim()||p.Alias.Any(char.IsControl))errs.Add("Operation parameter aliases must contain 1 to 100 non-control characters without surrounding whitespace.");else if(!aliases.Add(p.Alias))errs.Add("Operation parameter aliases must be unique.");
            if(p.ValueType!=d.ValueType||p.Unit!=d.Unit)errs.Add("Invalid type or unit for "+d.Key+".");
            var valueError=ValidateValue(d.Key,p.DefaultValue);if(valueError!=null)errs.Add(valueError);
        }
        var type=options.Parameters.FirstOrDefault(p=>p?.Key=="Type")?.DefaultValue;
        var end=options.Parameters.FirstOrDefault(p=>p?.Key=="EndCondition")?.DefaultValue;
        // The blind/through cross-check runs only when Type parses to 10..30 and EndCondition to 0
        // or 1; a missing or bad value skips it.
        if(int.TryParse(type,NumberStyles.Integer,CultureInfo.InvariantCulture,out var typeCode)&&int.TryParse(end,NumberStyles.Integer,CultureInfo.InvariantCulture,out var endCode)&&typeCode>=10&&typeCode<=30&&endCode is 0 or 1){
            // Types 14–21 and 25–30 count as through types. For example, Type 16 needs
            // EndCondition 1 and Type 12 needs 0; any other pairing adds the mismatch error.
            var throughType=typeCode is >= 25 and <= 30 or >= 14 and <= 21;
            if(endCode==1!=throughType)errs.Add("The Hole Wizard type and end condition must both describe a blind hole or both describe a through hole.");
        }
        // Serialize runs this same check, so it never writes text longer than Deserialize accepts.
        if(JsonSerializer.Serialize(options,Json).Length>MaxSerializedLength)errs.Add("Operation options exceed the maximum serialized length.");
        return errs;
    }
    public static string? ValidateValue(string key,string value){
        // Null, over-256-character and control-character values are rejected before any type
        // check, so a null DefaultValue reports an invalid value.
        var d=HoleWizardParameterCatalog.Find(key); if(d is null)return "Unsupported Hole Wizard parameter."; if(value is null||value.Length>256||value.Any(char.IsControl))return "Invalid value for "+key+".";
        switch(d.ValueType){
            case "string":return string.IsNullOrWhiteSpace(value)?"A Hole Wizard size is required.":null;
            case "boolean":return value is "true"or"false"?null:key+" must be true or false.";
            // Integers allow only a leading sign, with no spaces or separators. "-1" parses but
            // then fails the negative check, while Type and EndCondition get their own range
            // messages first.
            case "integer":if(!int.TryParse(value,NumberStyles.AllowLeadingSign,CultureInfo.InvariantCulture,out var i))return key+" must be an integer."; if(key=="Type"&&(i<10||i>30))return "Supported Hole Wizard types are 10 through 30 (plain, counterbored and countersunk holes)."; if(key=="EndCondition" && i is not 0 and not 1)return "Hole Wizard end condition must be Blind (0) or Through All (1)."; if(i<0)return key+" cannot be negative."; return null;
            // Angles in degrees are capped at 180 and other numbers at 1,000,000; the float style
            // accepts "1e3" as 1000, while NaN and infinity fail IsFinite.
            default:if(!double.TryParse(value,NumberStyles.Float,CultureInfo.InvariantCulture,out var n)||!double.IsFinite(n)||n<0)return key+" must be a finite non-negative number.";var limit=d.Unit=="deg"?180:1000000; if(n>limit)return key+" is outside its supported range.";return null;
        }
    }
    public static string? Serialize(OperationOptions? options){ if(options is null)return null; var e=Validate(options); if(e.Count>0)throw new ArgumentException(string.Join(" ",e)); return JsonSerializer.Serialize(options,Json); }
    /// <summary>
    /// The length check comes before parsing, and a JSON null literal yields the object error. Only
    /// JsonException is rewrapped, so a validation ArgumentException passes through unchanged.
    /// </summary>
    public static OperationOptions? Deserialize(string? json){ if(json is null)return null; if(json.Length>MaxSerializedLength)throw new ArgumentException("Operation options exceed the maximum serialized length."); try{var o=JsonSerializer.Deserialize<OperationOptions>(json,Json)??throw new ArgumentException("Operation options JSON must contain an object."); var e=Validate(o); if(e.Count>0)throw new ArgumentException(string.Join(" ",e)); return o;}catch(JsonException ex){throw new ArgumentException("Invalid operation options JSON.",ex);} }
}
