/*
 * Writes dimension values into the active document and rebuilds it. ApplyDimensions first builds a
 * map of which dimensions are angular by walking every top-level feature and its direct
 * sub-features. It then looks up each dimension by name, converts the incoming value to SI and
 * sets it in the active configuration only. Failures are collected by name rather than thrown.
 */
namespace SyviRa.SwAddIn.SolidWorks;

using global::SolidWorks.Interop.sldworks;
using global::SolidWorks.Interop.swconst;

internal static class SwApplyHelper
{
    public static (int Applied, List<string> NotFound) ApplyDimensions(
        ISldWorks sw, IEnumerable<(string FullDimensionName, double Value)> dimensions)
    {
        if (sw.ActiveDoc is not IModelDoc2 doc)
            return (0, new List<string> { "No hay documento activo en SolidWorks." });

        var angularMap = BuildAngularMap(doc);

        var notFound = new List<string>();
        var applied = 0;
        foreach (var (fullName, value) in dimensions)
        {
            try
            {
                var dim = (IDimension)doc.Parameter(fullName);
                if (dim == null) { notFound.Add(fullName); continue; }
                // Incoming values are degrees for angular dimensions and millimetres otherwise: 90
                // becomes 1.5708 rad and 25 becomes 0.025 m. A name not found in the map is
                // treated as linear.
                var isAngular = angularMap.TryGetValue(fullName, out var known) && known;
                var siValue = isAngular ? value * Math.PI / 180.0 : value / 1000.0;
                var err = dim.SetSystemValue3(siValue, (int)swSetValueInConfiguration_e.swSetValue_InThisConfiguration, null);
                if (err == (int)swSetValueReturnStatus_e.swSetValue_Successful) applied++;
                else notFound.Add($"{fullName} (err {err})");
            }
            catch { notFound.Add(fullName); }
        }
        // The rebuild runs once after all values are set, even when none were applied.
        doc.EditRebuild3();
        return (applied, notFound);
    }

    private static Dictionary<string, bool> BuildAngularMap(IModelDoc2 doc)
    {
        var map = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        // Only top-level features and one level of sub-features are scanned.
        var feat = doc.FirstFeature() as IFeature;
        while (feat != null)
        {
            ScanFeature(feat, map);
            var sub = feat.GetFirstSubFeature() as IFeature;
            while (sub != null)
            {
                ScanFeature(sub, map);
                sub = sub.GetNextSubFeature() as IFeature;
            }
            feat = feat.GetNextFeature() as IFeature;
        }
        return map;
    }

    private static void ScanFeature(IFeature feat, Dictionary<string, bool> map)
    {
        try
        {
            var disp = feat.GetFirstDisplayDimension() as IDisplayDimension;
            while (disp != null)
            {
                try
                {
                    var fullName = disp.GetDimension2(0)?.FullName ?? string.Empty;
                    var parts = fullName.Split('@');
                    var key = parts.Length >= 2 ? parts[0] + "@" + parts[1] : fullName;
                    if (!string.IsNullOrEmpty(key))
                    {
                        var isAngular = disp.Type2 == (int)swDimensionType_e.swAngularDimension;
                        map[key] = isAngular;
                    }
                }
                catch { }
                disp = feat.GetNextDisplayDimension(disp) as IDisplayDimension;
            }
        }
        catch { }
    }
}
