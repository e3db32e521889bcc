namespace SyviRa.Core.Entities;

/// <summary>
/// Output document type.
/// </summary>
public enum DocumentType
{
    /// <summary>
    /// Values are explicit and likely persisted, so keep existing numbers when adding types.
    /// </summary>
    Quote = 1,
    TechnicalSheet = 2,
    BOM = 3,
    Certificate = 4,
    Manual = 5,
    Drawing = 6,
    /// <summary>
    /// Cost templates serve only the BoM quoter: they have no PDF generator and are left out of a
    /// project's default template set.
    /// </summary>
    Cost = 7,
    /// <summary>
    /// Custom sits at 99 to leave room for further built-in types below it.
    /// </summary>
    Custom = 99
}

/// <summary>
/// Output format.
/// </summary>
public enum DocumentFormat
{
    /// <summary>
    /// Numbered from 1, so a zero value is no valid format.
    /// </summary>
    PDF = 1,
    DOCX = 2
}
