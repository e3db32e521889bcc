namespace SyviRa.Admin.Services;

/// <summary>
/// Resultado de publicar una versión de proyecto en el servidor.
/// </summary>
public enum ServerUploadOutcome
{
    /// <summary>
    /// Members have implicit values from zero, so reordering them changes their numbers.
    /// </summary>
    Published,
    UploadedDraft,
    UploadedNotPublished,
    AlreadyOnServer,
    Failed,
    ConfiguratorUpdated,
    PublishedExisting,
    NotPublished,
    UpToDate,
    TablesUpdated,
    TablesNotAssigned,
    UploadedAndPublished,
    PublishFailed,
    UploadedPublishFailed
}
