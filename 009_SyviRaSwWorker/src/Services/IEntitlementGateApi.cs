using SyviRa.Core.Entitlement;
using Refit;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Refit interface for the API's entitlement gate endpoint.
/// GetGateAsync requires Bearer authentication.
/// </summary>
public interface IEntitlementGateApi
{
    /// <summary>
    /// GET /api/entitlement/gate-- returns the current worker admission
    /// verdict. Authenticated; throws <see cref="Refit.ApiException"/>
    /// on non-2xx responses, which the caller must handle.
    /// </summary>
    [Get("/api/entitlement/gate")]
    Task<GateVerdict> GetGateAsync();
}
