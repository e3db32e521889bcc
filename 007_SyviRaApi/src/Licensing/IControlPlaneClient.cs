namespace SyviRa.Api.Licensing;

/// <summary>
/// Lado Api del cliente del control plane de licencias. Spec §3 API §2 (POST /api/clientes).
///
/// <para>
/// Provee el endpoint de activacion <see cref="ActivateAsync"/> y,
/// desde L.3, el heartbeat <see cref="HeartbeatAsync"/> que re-evalua
/// plan/estado para clientes activados y aplica la gracia de pago
/// (dunning, Phase 5.7).
/// </para>
///
/// <para>
/// El endpoint <c>POST /api/clientes/{id}/evaluation-receipt</c> del contrato control-plane
/// es <b>write-only por diseno</b>: alimenta los contadores del portal de revendedores y
/// no tiene equivalente en este lado. La verificacion offline del tope de 15 modelos de
/// evaluacion es responsabilidad del <b>Desktop</b>, no de Api: Desktop mantiene su
/// contador LOCAL (<c>InstanceRepository.CountSystemInstancesAsync</c>) y bloquea la
/// creacion del modelo #16 sin red; Api solo <i>reporta</i> esos eventos al control
/// plane como best-effort via <see cref="ReportEvaluationAsync"/>.
/// </para>
/// </summary>
public interface IControlPlaneClient
{
    /// <summary>
    /// Best-effort fire-and-forget: reporta a
    /// <c>POST /api/clientes/{id}/evaluation-receipt</c> que la maquina con la
    /// huella dada creo un modelo de evaluacion. Fallback silencioso en toda
    /// falla (red, control plane caido, clave invalida) — el receipt se pierde
    /// pero el conteo local del Desktop es la protección offline autorizada,
    /// y el contrato evaluation-receipt es write-only (no afecta el tope).
    /// </summary>
    Task ReportEvaluationAsync(string fingerprint, CancellationToken ct = default);

    /// <summary>
    /// The fingerprint is expected in the 64-char lowercase hex form from GetFingerprint; a
    /// truncated value fails the control plane's fingerprint binding.
    /// </summary>
    Task<ActivateResult> ActivateAsync(string licenseKey, string fingerprint, CancellationToken ct = default);
    /// <summary>
    /// Takes the same license key and fingerprint pair as activation, so the host must present an
    /// unchanged fingerprint on each check.
    /// </summary>
    Task<HeartbeatResult> HeartbeatAsync(string licenseKey, string fingerprint, CancellationToken ct = default);
    /// <summary>
    /// Reserves a configurator seat for one project; customerName and domain are optional and
    /// default to null.
    /// </summary>
    Task<ConfiguratorReservationResult> ReserveConfiguratorAsync(
        string licenseKey, string fingerprint, Guid projectId, string projectName,
        string? customerName = null, string? domain = null, CancellationToken ct = default);
    /// <summary>
    /// The seat is identified by projectId alone, with no name or customer details.
    /// </summary>
    Task<ConfiguratorReleaseResult> ReleaseConfiguratorAsync(
        string licenseKey, string fingerprint, Guid projectId, CancellationToken ct = default);
    Task<ConfiguratorStatusResult> GetConfiguratorStatusAsync(
        string licenseKey, string fingerprint, CancellationToken ct = default);
}
