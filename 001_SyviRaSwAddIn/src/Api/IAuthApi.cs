/*
 * Refit client for the login endpoint, posting a LoginRequest body and returning an enveloped
 * LoginResponse.
 */
using Refit;
using System.Threading;
using System.Threading.Tasks;

namespace SyviRa.SwAddIn.Api
{
    public interface IAuthApi
    {
        [Post("/api/auth/login")]
        Task<ApiEnvelope<LoginResponse>> LoginAsync([Body] LoginRequest req, CancellationToken ct = default);
    }
}
