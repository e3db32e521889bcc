/*
 * Defines the three accepted CAD engine names and checks a string against them case-sensitively.
 */
namespace SyviRa.Core.Cad;

public static class CadEngines
{
    public const string SolidWorks = "SolidWorks";
    public const string SolidCraft = "SolidCraft";
    public const string Fusion = "Fusion";
    public static bool IsSupported(string engine) => engine is SolidWorks or SolidCraft or Fusion;
}
