/*
 * Carries a storage location as a web path and a root path.
 */
namespace SyviRa.Admin.Models;

public sealed record StorageConfigResponse(string WebPath, string RootPath);
