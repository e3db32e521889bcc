/*
 * Checks sign-in and authorisation through the login, refresh, register, me and users routes. Each
 * test uses a client of the shared factory, either without a token or signed in through
 * LoginAsync.
 */
using System.Net;
using System.Net.Http.Json;

namespace SyviRa.Api.Tests;

public class AuthTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task Admin_logs_in_and_a_wrong_password_is_refused()
    {
        // The client carries no Authorization header, so the login is the only credential sent.
        var client = api.CreateClient();

        var login = await client.PostAsJsonAsync("/api/auth/login",
            new { email = ApiFactory.AdminEmail, password = ApiFactory.AdminPassword });
        // DataAsync fails the test unless the status is a success, then returns the envelope's
        // data.
        var data = await login.DataAsync();
        Assert.False(string.IsNullOrEmpty(data.GetProperty("accessToken").GetString()));
        Assert.Contains("Admin", data.GetProperty("user").GetProperty("roles").EnumerateArray().Select(r => r.GetString()));

        var wrong = await client.PostAsJsonAsync("/api/auth/login",
            new { email = ApiFactory.AdminEmail, password = "not-the-password" });
        // The right email with a wrong password gets 401 Unauthorized.
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
    }

    [Fact]
    public async Task A_request_without_a_token_is_refused()
    {
        // With no bearer token, a protected route answers 401 rather than returning data.
        var response = await api.CreateClient().GetAsync("/api/projects");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task A_refresh_token_works_once()
    {
        var client = api.CreateClient();
        var login = await (await client.PostAsJsonAsync("/api/auth/login",
            new { email = ApiFactory.AdminEmail, password = ApiFactory.AdminPassword })).DataAsync();
        var refreshToken = login.GetProperty("refreshToken").GetString();

        // A refresh returns a new refresh token, different from the one sent.
        var renewed = await (await client.PostAsJsonAsync("/api/auth/refresh", new { refreshToken })).DataAsync();
        Assert.NotEqual(refreshToken, renewed.GetProperty("refreshToken").GetString());

        // Sending the first refresh token a second time gets 401, so each refresh token can be
        // used once only.
        var reused = await client.PostAsJsonAsync("/api/auth/refresh", new { refreshToken });
        Assert.Equal(HttpStatusCode.Unauthorized, reused.StatusCode);
    }

    [Fact]
    public async Task A_registered_user_signs_in_with_its_role_and_is_kept_from_admin_routes()
    {
        var admin = await api.LoginAsync();
        // Only the signed-in admin calls register. The answer echoes createsOrders = false.
        var created = await (await admin.PostAsJsonAsync("/api/auth/register", new
        {
            email = "worker@syvira.test",
            password = "Worker-Pass-1!",
            fullName = "Worker",
            role = "Worker",
            createsOrders = false
        })).DataAsync();
        Assert.False(created.GetProperty("createsOrders").GetBoolean());

        var worker = await api.LoginAsync("worker@syvira.test", "Worker-Pass-1!");
        var me = await (await worker.GetAsync("/api/auth/me")).DataAsync();
        // The new user's roles are exactly ["Worker"], with nothing added.
        Assert.Equal(["Worker"], me.GetProperty("roles").EnumerateArray().Select(r => r.GetString()));

        // The worker is signed in but lacks the role, so the answer is 403 Forbidden rather than
        // 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await worker.GetAsync("/api/auth/users")).StatusCode);
    }
}
