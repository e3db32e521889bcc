/*
 * Holds a hole operation's settings as a list of keyed string parameters and keeps the "Type" and
 * "EndCondition" parameters consistent with each other. Assigning Parameters points each
 * parameter's ValueChanged callback at Synchronize and detaches the previous list. A DefaultValue
 * change raises property notifications and then calls back, so editing one of the two parameters
 * rewrites the other. Choices supplies a parameter's selectable values with Spanish labels.
 */
namespace SyviRa.Admin.Models;

public sealed class OperationOptionsDto
{
    public string Provider { get; set; } = "holeWizard"; public int Version { get; set; } = 1;
    private List<OperationParameterDto> _parameters = [];
    public List<OperationParameterDto> Parameters
    {
        get => _parameters;
        set
        {
            // Unhooks the outgoing list so its parameters stop driving this object after
            // replacement.
            foreach (var p in _parameters) p.ValueChanged = null;
            // A null assignment becomes an empty list, so Parameters never returns null.
            _parameters = value ?? [];
            foreach (var p in _parameters) p.ValueChanged = Synchronize;
        }
    }
    /// <summary>
    /// Re-entry guard: writing the other parameter's DefaultValue fires ValueChanged again, which
    /// would call Synchronize recursively without this flag.
    /// </summary>
    private bool _synchronizing;
    private void Synchronize(OperationParameterDto changed)
    {
        if (_synchronizing) return;
        _synchronizing = true;
        try
        {
            var type = Parameters.FirstOrDefault(p => p.Key == "Type");
            var end = Parameters.FirstOrDefault(p => p.Key == "EndCondition");
            // Does nothing when either parameter is absent or Type is not an integer; the finally
            // block still clears the guard.
            if (type is null || end is null || !int.TryParse(type.DefaultValue, out var t)) return;
            // Types 10–13 and 22–24 get EndCondition "0", and any other integer gets "1". For
            // example, Type 16 sets "1".
            if (changed.Key == "Type") end.DefaultValue = t is >= 10 and <= 13 or >= 22 and <= 24 ? "0" : "1";
            else if (changed.Key == "EndCondition") type.DefaultValue = WithEndCondition(t, end.DefaultValue == "1").ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        finally { _synchronizing = false; }
    }
    /// <summary>
    /// When throughAll is true, a blind type maps to its through counterpart (11 → 16, 23 → 27).
    /// When it is false, each through type maps back (16 or 17 → 11, 29 or 30 → 24). Any other
    /// value is returned unchanged.
    /// </summary>
    private static int WithEndCondition(int type, bool throughAll) => throughAll ? type switch
    {
        10 => 14, 11 => 16, 12 => 18, 13 => 20,
        22 => 25, 23 => 27, 24 => 29,
        _ => type
    } : type switch
    {
        14 or 15 => 10,
        16 or 17 => 11,
        18 or 19 => 12,
        20 or 21 => 13,
        25 or 26 => 22,
        27 or 28 => 23,
        29 or 30 => 24,
        _ => type
    };
}
public sealed class OperationParameterDto : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// ValueChanged is set and cleared by OperationOptionsDto.Parameters and runs after the
    /// property notifications.
    /// </summary>
    private string _defaultValue = string.Empty; internal Action<OperationParameterDto>? ValueChanged; public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Assigning an equal value returns early with no notifications or callback. Choices and
    /// HasChoices are also announced because Choices can depend on the current value.
    /// </summary>
    public string DefaultValue { get => _defaultValue; set { if (_defaultValue == value) return; _defaultValue = value; PropertyChanged?.Invoke(this, new(nameof(DefaultValue))); PropertyChanged?.Invoke(this, new(nameof(Choices))); PropertyChanged?.Invoke(this, new(nameof(HasChoices))); ValueChanged?.Invoke(this); } }
    public string Key { get; set; } = string.Empty; public string Alias { get; set; } = string.Empty;
    public string ValueType { get; set; } = string.Empty; public string Unit { get; set; } = string.Empty;
    /// <summary>
    /// Computed only and excluded from JSON. Unknown keys display the raw Key.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public string DisplayName => Key switch
    {
        "Type" => "Tipo de taladro", "EndCondition" => "Condición final", "Standard" => "Estándar", "FastenerType" => "Tipo de tornillo",
        "Size" => "Tamaño", "ThruHoleDiameter" => "Diámetro pasante", "ThruHoleDepth" => "Profundidad pasante",
        "HoleDiameter" => "Diámetro de taladro", "HoleDepth" => "Profundidad de taladro", "CounterBoreDiameter" => "Diámetro de abocardado",
        "CounterBoreDepth" => "Profundidad de abocardado", "CounterSinkDiameter" => "Diámetro de avellanado", "CounterSinkAngle" => "Ángulo de avellanado",
        "MidCounterSinkDiameter" => "Diámetro de transición", "MidCounterSinkAngle" => "Ángulo de transición",
        "NearSideCounterSink" => "Avellanado de entrada", "FarSideCounterSink" => "Avellanado de salida", _ => Key
    };
    /// <summary>
    /// Builds a new list on every read. Keys other than Type and EndCondition get choices only when
    /// ValueType is "boolean".
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public List<OperationChoiceDto> Choices
    {
        get
        {
            var choices = Key switch
            {
                "Type" => new List<OperationChoiceDto>
                {
                    new("10","Abocardado · ciego"), new("11","Abocardado con avellanado intermedio · ciego"), new("12","Abocardado con avellanado de entrada · ciego"), new("13","Abocardado con avellanados de entrada e intermedio · ciego"),
                    new("14","Abocardado · pasante"), new("15","Abocardado con avellanado de salida · pasante"), new("16","Abocardado con avellanado intermedio · pasante"), new("17","Abocardado con avellanados intermedio y de salida · pasante"),
                    new("18","Abocardado con avellanado de entrada · pasante"), new("19","Abocardado con avellanados de entrada y salida · pasante"), new("20","Abocardado con avellanados de entrada e intermedio · pasante"), new("21","Abocardado con avellanados de entrada, intermedio y salida · pasante"),
                    new("22","Taladro simple · ciego"), new("23","Taladro simple con avellanado de entrada · ciego"), new("24","Avellanado · ciego"),
                    new("25","Taladro simple · pasante"), new("26","Taladro simple con avellanado de salida · pasante"), new("27","Taladro simple con avellanado de entrada · pasante"), new("28","Taladro simple con avellanados de entrada y salida · pasante"), new("29","Avellanado · pasante"), new("30","Avellanado con avellanado de salida · pasante")
                },
                "EndCondition" => new List<OperationChoiceDto> { new("0","Ciego"), new("1","Por todo") },
                _ when ValueType == "boolean" => new List<OperationChoiceDto> { new("false","No"), new("true","Sí") },
                _ => new List<OperationChoiceDto>()
            };
            // A current value missing from a non-empty list is appended as a "Valor capturado"
            // entry. For example, Type "31" yields the 21 listed types plus that extra entry.
            // Empty lists stay empty.
            if (choices.Count > 0 && !choices.Any(c => c.Value == DefaultValue)) choices.Add(new(DefaultValue, "Valor capturado: " + DefaultValue));
            return choices;
        }
    }
    /// <summary>
    /// Rebuilds Choices on each read, so it is true only for Type, EndCondition and boolean
    /// parameters.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public bool HasChoices => Choices.Count > 0;
}
public sealed record OperationChoiceDto(string Value, string Label);
