namespace SyviRa.SwAddIn.SolidWorks;

using global::SolidWorks.Interop.sldworks;

/// <summary>Una propiedad personalizada de SolidWorks, con el ámbito del que procede.</summary>
/// <param name="SwName">Nombre exacto en SolidWorks; tal cual se escribe de vuelta.</param>
/// <param name="Configuration">null = global. Un nombre = esa configuración concreta.</param>
/// <param name="Value">Valor en bruto (<c>Raw</c>). Puede ser una expresión sin resolver.</param>
internal record CustomPropInfo(string SwName, string? Configuration, string Value);

internal static class SwCustomPropertyHelper
{
    /// <summary>
    /// Global properties come first with a null configuration, then each configuration's own list.
    /// </summary>
    public static List<CustomPropInfo> EnumerateAll(ISldWorks sw)
    {
        var result = new List<CustomPropInfo>();
        if (sw.ActiveDoc is not IModelDoc2 doc)
            return result;
        var ext = doc.Extension;
        if (ext == null)
            return result;

        // An empty configuration name addresses the document-level (global) property manager.
        AddFrom(ext.get_CustomPropertyManager(string.Empty), null, result);

        if (doc.GetConfigurationNames() is string[] configs)
            foreach (var cfg in configs)
                AddFrom(ext.get_CustomPropertyManager(cfg), cfg, result);

        return result;
    }

    private static void AddFrom(ICustomPropertyManager? pm, string? configuration, List<CustomPropInfo> sink)
    {
        if (pm == null)
            return;
        if (pm.GetNames() is not string[] names)
            return;

        foreach (var name in names)
        {
            // Reads the raw text without resolving, so expressions are kept exactly as written for
            // writing back.
            pm.Get6(name, false, out var valueOut, out _, out _, out _);
            sink.Add(new CustomPropInfo(name, configuration, valueOut ?? string.Empty));
        }
    }
}
