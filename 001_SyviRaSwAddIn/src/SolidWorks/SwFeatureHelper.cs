/*
 * Reads features from the active SolidWorks document into SelectedFeatureInfo snapshots. It
 * returns either the first selected item that is a feature, or the whole tree through
 * FeatureCaptureTree.Read, using delegates that follow the next-feature and sub-feature links.
 * Build is the single place a snapshot is made, including hole-wizard data.
 */
namespace SyviRa.SwAddIn.SolidWorks;

using global::SolidWorks.Interop.sldworks;
using global::SolidWorks.Interop.swconst;

internal static class SwFeatureHelper
{
    public static SelectedFeatureInfo? TryReadSelectedFeature(ISldWorks sw)
    {
        if (sw.ActiveDoc is not IModelDoc2 doc)
            return null;

        var selMgr = (ISelectionMgr)doc.SelectionManager;
        var selCount = selMgr.GetSelectedObjectCount2(-1);
        if (selCount <= 0)
            return null;

        // Selection indexes run from 1 to the count. For the listed types, the item is returned
        // only if it is a feature; any other type that casts to IFeature is returned too, so the
        // first feature in selection order wins.
        for (var i = 1; i <= selCount; i++)
        {
            var selType = (swSelectType_e)selMgr.GetSelectedObjectType3(i, -1);
            switch (selType)
            {
                case swSelectType_e.swSelBODYFEATURES:
                case swSelectType_e.swSelEXTSKETCHSEGS:
                case swSelectType_e.swSelFTRFOLDER:
                {
                    if (selMgr.GetSelectedObject6(i, -1) is IFeature feat)
                        return Build(feat);
                    continue;
                }
            }

            if (selMgr.GetSelectedObject6(i, -1) is IFeature anyFeat)
                return Build(anyFeat);
        }
        return null;
    }

    internal static FeatureEnumerationResult EnumerateAllFeatures(IModelDoc2 doc)
    {
        return FeatureCaptureTree.Read(
            doc.FirstFeature() as IFeature,
            feature => feature.GetNextFeature() as IFeature,
            feature => feature.GetFirstSubFeature() as IFeature,
            feature => feature.GetNextSubFeature() as IFeature,
            feature => feature.Name ?? string.Empty,
            feature => feature.GetTypeName2() ?? string.Empty,
            Build,
            AddInLog.Warn);
    }

    private static SelectedFeatureInfo Build(IFeature feat) =>
        new(feat.Name ?? string.Empty,
            feat.GetTypeName2() ?? string.Empty,
            feat.IsSuppressed(),
            SwHoleWizardCapture.Read(feat));
}
