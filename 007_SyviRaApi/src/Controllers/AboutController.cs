/*
 * Serves an anonymous endpoint that reports the license, a localized notice, the running build's
 * version and source links, all read from the entry assembly's version attributes.
 */
using SyviRa.Api.Localization;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace SyviRa.Api.Controllers;

[ApiController]
[Route("about")]
public class AboutController : LocalizedControllerBase
{
    private const string RepositoryUrl = "https://source.example/syvira";

    [HttpGet("source")]
    [AllowAnonymous]
    public IActionResult Source()
    {
        var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        var informational = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        informational ??= asm.GetName().Version?.ToString() ?? "unknown";
        // Text after the first '+' is treated as a git tag. For "1.4.0+abc123", displayVersion is
        // "1.4.0", gitTag is "abc123" and gitTreeUrl ends in tree/abc123. With no '+', gitTag is
        // null and the tree URL is the bare repository URL.
        var plus = informational.IndexOf('+');
        var gitTag = plus >= 0 ? informational[(plus + 1)..] : null;
        var semantic = plus >= 0 ? informational[..plus] : informational;
        var gitUrl = gitTag != null
            ? $"{RepositoryUrl}/tree/{gitTag}"
            : RepositoryUrl;

        return Ok(new
        {
            license = "AGPL-3.0-or-later",
            agplNotice = Text(ApiTexts.AgplNotice),
            displayVersion = semantic,
            gitTag,
            sourceCodeUrl = RepositoryUrl,
            gitTreeUrl = gitUrl,
        });
    }
}
