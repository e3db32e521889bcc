/*
 * Names five plan codes with fixed values from zero to four.
 */
namespace SyviRa.Core.Enums;

public enum PlanCode
{
    Trial = 0,
    Startup = 1,
    Business = 2,
    Enterprise = 3,
    Partner = 4
}
