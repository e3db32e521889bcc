using MahApps.Metro.IconPacks;

namespace SyviRa.Admin.Services;

/// <summary>Describes an external editor: display name, executable path and icon.</summary>
public sealed record EditorInfo(string Name, string ExecutablePath, PackIconMaterialKind Icon);
