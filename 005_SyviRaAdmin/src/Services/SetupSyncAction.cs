namespace SyviRa.Admin.Services;

/// <summary>
/// Estado de sincronización para una tabla o plantilla.
/// </summary>
public enum SetupSyncAction
{
    /// <summary>
    /// No existe en alguno de los destinos.
    /// </summary>
    Create,

    /// <summary>
    /// Existe pero el contenido normalizado difiere.
    /// </summary>
    Update,

    /// <summary>
    /// Contenido equivalente.
    /// </summary>
    UpToDate,

    /// <summary>
    /// Omitido por configuración.
    /// </summary>
    Skip
}
