/*
 * Names two project access levels, View as zero and Configure as one.
 */
namespace SyviRa.Core.Enums;

public enum ProjectAccessLevel
{
    View = 0,
    Configure = 1
}
