/*
 * Names five model instance states with fixed values from zero to four.
 */
namespace SyviRa.Core.Enums;

public enum ModelInstanceStatus
{
    Draft = 0,
    Submitted = 1,
    Generating = 2,
    Completed = 3,
    Failed = 4
}
