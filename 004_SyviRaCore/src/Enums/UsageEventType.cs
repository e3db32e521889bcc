/*
 * Names five usage event kinds with fixed values from zero to four.
 */
namespace SyviRa.Core.Enums;

public enum UsageEventType
{
    Login = 0,
    JobQueued = 1,
    JobCompleted = 2,
    SwLicenseSeconds = 3,
    DocumentGenerated = 4
}
