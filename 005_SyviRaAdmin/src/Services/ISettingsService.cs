/*
 * Loads and saves the admin settings object asynchronously.
 */
using SyviRa.Admin.Models;
using Refit;

namespace SyviRa.Admin.Services;

public interface ISettingsService
{
    Task<AdminSettings> LoadAsync();
    Task SaveAsync(AdminSettings settings);
}
