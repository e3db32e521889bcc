/*
 * Names six variable value types with fixed values from zero to five.
 */
namespace SyviRa.Core.Enums;

public enum VariableType
{
    String = 0,
    Int = 1,
    Decimal = 2,
    Bool = 3,
    DateTime = 4,
    List = 5
}
