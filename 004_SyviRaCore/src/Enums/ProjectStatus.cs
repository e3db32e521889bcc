namespace SyviRa.Core.Enums;

public enum ProjectStatus
{
    /// <summary>
    /// Draft is zero, so new projects start unpublished.
    /// </summary>
    Draft = 0,
    Published = 1,
    Archived = 2,
    /// <summary>
    /// A published project whose configurator grant could not be renewed; it returns to Published
    /// once the grant is valid again.
    /// </summary>
    Grace = 3
}
