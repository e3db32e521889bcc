/*
 * Nine value-source keys defined as string constants and also gathered in All, in declaration
 * order, for code that needs to enumerate or check them.
 */
namespace SyviRa.Documents.Models.Drawing;

public static class DrawingFieldSources
{
    public const string InstanceCode = "InstanceCode";
    public const string InstanceName = "InstanceName";
    public const string LotNumber = "LotNumber";
    public const string ProjectCode = "ProjectCode";
    public const string ProjectName = "ProjectName";
    public const string Date = "Date";
    public const string Scale = "Scale";
    public const string OutputPath = "OutputPath";
    public const string CreatedBy = "CreatedBy";

    /// <summary>
    /// A new constant is not picked up here automatically; it must be added to this list as well,
    /// or anything enumerating All will miss it.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        InstanceCode,
        InstanceName,
        LotNumber,
        ProjectCode,
        ProjectName,
        Date,
        Scale,
        OutputPath,
        CreatedBy
    ];
}
