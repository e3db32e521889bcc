namespace SyviRa.Core.Enums;

public enum ProjectStatus
{
    /// <summary>
    /// Draft is zero, so new projects start unpublished.
    /// </summary>
    Draft = 0,
    Published = 1,
    Archived = 2
}
