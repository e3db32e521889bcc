namespace SyviRa.Documents.Models.Drawing;

/// <summary>The fixed part-kind keys for drawings.</summary>
public static class DrawingKinds
{
    /// <summary>
    /// The key value is the type name; changing it changes the key used for lookup.
    /// </summary>
    public const string PlateHoleRow = "PlateHoleRow";
}
