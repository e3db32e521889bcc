/*
 * Keeps customer registration settings in a data-protected JSON file under the storage root and
 * serves them through IOptions. Each Value read reflects the last Save, and until a file exists it
 * falls back to the monitored defaults. Reads and writes share one lock.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using System.Text.Json;
using SyviRa.Core.Configuration;

namespace SyviRa.Api.Registration;

public sealed class RegistrationSettingsStore(
    IOptionsMonitor<CustomerRegistrationOptions> defaults,
    IOptions<StorageOptions> storage,
    IDataProtectionProvider protection) : IOptions<CustomerRegistrationOptions>
{
    private readonly object gate = new();
    /// <summary>
    /// Only a protector created with this same purpose string can unprotect the saved file.
    /// </summary>
    private readonly IDataProtector protector = protection.CreateProtector("SyviRa.CustomerRegistration.v1");
    private string FilePath =>
        Path.Combine(storage.Value.RootPath, "Data", "customer-registration.protected");
    public CustomerRegistrationOptions Value
    {
        // Defaults are round-tripped through JSON so each caller gets a new object, and editing it
        // leaves the monitored options unchanged.
        get { lock (gate) return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<CustomerRegistrationOptions>(
                    protector.Unprotect(File.ReadAllText(FilePath)))!
                : JsonSerializer.Deserialize<CustomerRegistrationOptions>(
                    JsonSerializer.Serialize(defaults.CurrentValue))!; }
    }
    public void Save(CustomerRegistrationOptions value)
    {
        lock (gate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            var temporary = FilePath + ".tmp";
            // The file is written beside the target and then moved over it, so the target is
            // replaced in one step instead of being rewritten in place.
            File.WriteAllText(temporary, protector.Protect(JsonSerializer.Serialize(value)));
            File.Move(temporary, FilePath, true);
        }
    }
}
