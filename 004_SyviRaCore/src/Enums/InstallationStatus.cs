/*
 * Names three installation states with fixed values from zero to two.
 */
namespace SyviRa.Core.Enums;

public enum InstallationStatus
{
    Active = 0,
    Stale = 1,
    Revoked = 2
}
