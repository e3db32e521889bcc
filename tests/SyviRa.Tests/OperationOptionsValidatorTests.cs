/*
 * Tests the JSON handling of hole operation options. Serialize and Deserialize round-trip valid
 * parameters, Validate reports a hole type and end condition that disagree, and Serialize throws
 * on them. Deserialize also throws on unknown members. Hole builds three parameters whose default
 * values carry the hole type and end condition as integer codes.
 */
using SyviRa.Core.Operations;

namespace SyviRa.Tests;

public class OperationOptionsValidatorTests
{
    private static OperationOptions Hole(string type, string endCondition) => new()
    {
        Parameters =
        [
            new OperationParameter { Key = "Type", Alias = "HoleType", ValueType = "integer", Unit = "#", DefaultValue = type },
            new OperationParameter { Key = "EndCondition", Alias = "End", ValueType = "integer", Unit = "#", DefaultValue = endCondition },
            new OperationParameter { Key = "HoleDiameter", Alias = "Diameter", ValueType = "number", Unit = "mm", DefaultValue = "8.5" }
        ]
    };

    [Fact]
    public void ValidOptionsRoundTrip()
    {
        var json = OperationOptionsValidator.Serialize(Hole("16", "1"));

        var options = OperationOptionsValidator.Deserialize(json);

        Assert.Equal(3, options!.Parameters.Count);
        Assert.Equal("8.5", options.Parameters[2].DefaultValue);
    }

    [Fact]
    public void ThroughTypeWithBlindEndIsRejected()
    {
        var errors = OperationOptionsValidator.Validate(Hole("16", "0"));

        Assert.Contains(errors, e => e.Contains("blind hole or both describe a through hole"));
        // Serialize runs the same check, so options that fail it cannot be turned into stored
        // JSON.
        Assert.Throws<ArgumentException>(() => OperationOptionsValidator.Serialize(Hole("16", "0")));
    }

    [Fact]
    public void StoredJsonWithUnknownMembersIsRejected()
    {
        // An extra member is injected right after the version field of real serialized output, so
        // the unknown member is the only difference.
        var json = OperationOptionsValidator.Serialize(Hole("10", "0"))!.Replace("\"version\":1", "\"version\":1,\"script\":\"x\"");

        Assert.Throws<ArgumentException>(() => OperationOptionsValidator.Deserialize(json));
    }
}
