/*
 * Names four group roles with fixed values from zero to three.
 */
namespace SyviRa.Core.Enums;

public enum GroupRole
{
    Owner = 0,
    Author = 1,
    Commercial = 2,
    Client = 3
}
