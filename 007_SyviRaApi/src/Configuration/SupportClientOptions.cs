namespace SyviRa.Api.Configuration;

/// <summary>Support settings (section "Support"): where the clients send their support reports.</summary>
public sealed class SupportClientOptions
{
    public const string SectionName = "Support";

    public string ReportUrl { get; set; } = string.Empty;

    /// <summary>
    /// The configured report address, else the support reports address of the control plane; empty
    /// when neither is an absolute http(s) URL.
    /// </summary>
    public static string ResolveReportUrl(string? reportUrl, string? controlPlaneUrl)
    {
        if (IsHttp(reportUrl)) return reportUrl!.Trim();
        return IsHttp(controlPlaneUrl) ? controlPlaneUrl!.Trim().TrimEnd('/') + "/api/support/reports" : string.Empty;
    }

    private static bool IsHttp(string? url) =>
        Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
}
