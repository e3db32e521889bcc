using SyviRa.Core.Entities;

namespace SyviRa.Api.Licensing;

/// <summary>
/// Reserva y libera el puesto de configurador publicado de un proyecto ante el servidor de
/// licencias y aplica y comprueba el grant recibido.
/// </summary>
public interface IPublishedConfiguratorLicenseService
{
    /// <summary>
    /// customerName and domain go with the reservation for the published configurator of this
    /// project.
    /// </summary>
    Task<ConfiguratorReservationResult> ReserveAsync(Project project, string customerName, string domain,
        CancellationToken ct = default);

    Task<ConfiguratorReleaseResult> ReleaseAsync(Project project, CancellationToken ct = default);

    /// <summary>
    /// Returns whether the grant was accepted and applied to the project.
    /// </summary>
    bool TryApplyGrant(Project project, ConfiguratorGrantDto grant);

    /// <summary>
    /// Lets callers gate the published configurator on the grant already held by the project.
    /// </summary>
    bool HasValidGrant(Project project);
}
