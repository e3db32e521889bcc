namespace SyviRa.SwAddIn.ViewModels;

/// <summary>
/// A captured dimension as a value to apply back to the model. Value is edited in the panel (mm or
/// degrees, as Unit says) and written to the active document by the apply command.
/// </summary>
public sealed class DimensionRuleItem(string swName, string alias, double value, string unit)
{
    public string SwName { get; } = swName;
    public string Alias { get; } = alias;
    public double Value { get; set; } = value;
    public string Unit { get; } = unit;
}
