/*
 * Reads dimensions from the active SolidWorks document, either the first dimension in the current
 * selection or every display dimension in the feature tree. Each one becomes a
 * SelectedDimensionInfo. Both paths go through BuildInfo, which trims the full name to
 * "name@container" and reads the value in the active configuration. The tree walk visits each
 * top-level feature and then its sub-features, depth first. It shares one case-insensitive set of
 * names, so a dimension reached twice is kept only once.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;

namespace SyviRa.SwAddIn.SolidWorks
{
    internal static class SwSelectionHelper
    {
        /// <summary>
        /// Devuelve la dimensión actualmente seleccionada en SW, o null si no hay ninguna.
        /// </summary>
        public static SelectedDimensionInfo TryReadSelectedDimension(ISldWorks sw)
        {
            var model = sw.ActiveDoc as IModelDoc2;
            if (model == null)
            {
                return null;
            }

            var selMgr = (ISelectionMgr)model.SelectionManager;
            // A mark of -1 counts selections regardless of mark. Selection indices start at 1, so
            // the loop runs from 1 to count.
            int count = selMgr.GetSelectedObjectCount2(-1);
            if (count <= 0)
            {
                return null;
            }

            for (int i = 1; i <= count; i++)
            {
                // swSelDIMENSIONS = 14
                var type = (swSelectType_e)selMgr.GetSelectedObjectType3(i, -1);
                // Entries that are not dimensions are skipped. Only the first dimension that casts
                // to IDisplayDimension is returned, and any later ones are ignored.
                if (type == swSelectType_e.swSelDIMENSIONS)
                {
                    var obj = selMgr.GetSelectedObject6(i, -1);
                    if (obj is IDisplayDimension dispDim)
                    {
                        var dim = dispDim.GetDimension2(0);
                        return BuildInfo(dim, dispDim);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recursively enumerates dimensions from every feature in the tree (including sub-features).
        /// </summary>
        public static List<SelectedDimensionInfo> EnumerateAllDimensions(ISldWorks sw)
        {
            var result = new List<SelectedDimensionInfo>();
            var model = sw.ActiveDoc as IModelDoc2;
            if (model == null) return result;

            // The keys are the trimmed "name@container" values compared without case, so
            // "D1@Sketch1" and "d1@sketch1" count as the same dimension.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (IFeature feat = (IFeature)model.FirstFeature(); feat != null; feat = (IFeature)feat.GetNextFeature())
            {
                VisitFeatureRecursive(feat, seen, result);
            }
            return result;
        }

        private static void VisitFeatureRecursive(
            IFeature feat,
            HashSet<string> seen,
            List<SelectedDimensionInfo> result)
        {
            ExtractFromFeature(feat, seen, result);

            for (IFeature sub = (IFeature)feat.GetFirstSubFeature();
                 sub != null;
                 sub = (IFeature)sub.GetNextSubFeature())
            {
                VisitFeatureRecursive(sub, seen, result);
            }
        }

        private static void ExtractFromFeature(
            IFeature feat,
            HashSet<string> seen,
            List<SelectedDimensionInfo> result)
        {
            try
            {
                var enumDisp = feat.EnumDisplayDimensions();
                if (enumDisp == null) return;

                enumDisp.Reset();
                int fetched = 0;
                // The enumerator hands out one display dimension per call, and the loop stops once
                // fetched is 0 or the object is null.
                enumDisp.Next(1, out DisplayDimension ddObj, ref fetched);
                while (fetched > 0 && ddObj != null)
                {
                    try
                    {
                        var dim = ddObj.GetDimension2(0);
                        if (dim != null)
                        {
                            var info = BuildInfo(dim, ddObj);
                            // Dimensions with no name are dropped, and so are names already in
                            // seen, because HashSet.Add returns false for a duplicate.
                            if (!string.IsNullOrEmpty(info.SwName) && seen.Add(info.SwName))
                            {
                                result.Add(info);
                            }
                        }
                    }
                    catch
                    {
                        // skip problematic dimensions
                    }
                    // fetched is passed by ref, so it is cleared before each Next call.
                    fetched = 0;
                    enumDisp.Next(1, out ddObj, ref fetched);
                }
            }
            catch
            {
                // Feature may not support display dimensions
            }
        }

        private static SelectedDimensionInfo BuildInfo(IDimension dim, IDisplayDimension displayDim)
        {
            var fullName = dim.FullName ?? string.Empty;
            var parts = fullName.Split('@');
            var shortName = parts.Length > 0 ? parts[0] : string.Empty;
            var container = parts.Length > 1 ? parts[1] : null;
            var swName = parts.Length >= 2 ? parts[0] + "@" + parts[1] : fullName;

            // The value stays 0 unless GetSystemValue3 returns a non-empty double array, and only
            // the first entry of that array is used.
            double valueMeters = 0;
            object sysVal = dim.GetSystemValue3(
                (int)swInConfigurationOpts_e.swThisConfiguration,
                null);
            if (sysVal is double[] vals && vals.Length > 0)
            {
                valueMeters = vals[0];
            }

            // The display type sets how the value is read: angular values are radians, scalar
            // values are taken as they are, and all others are meters.
            var dimType = displayDim.Type2;
            bool isAngular = dimType == (int)swDimensionType_e.swAngularDimension;
            bool isScalar = dimType == (int)swDimensionType_e.swScalarDimension;

            return new SelectedDimensionInfo(swName, shortName, container, valueMeters, isAngular, isScalar);
        }
    }

    internal record SelectedDimensionInfo(
        string SwName,
        string ShortName,
        string Container,
        double DefaultValueMeters,
        bool IsAngular = false,
        bool IsScalar = false)
    {
        /// <summary>
        /// Converts the stored system value for display: 0.025 becomes 25 mm, Math.PI / 4 becomes
        /// 45 deg, and a scalar 3 stays 3. If both flags are set, the angular case wins.
        /// </summary>
        public double DisplayValue => IsAngular
            ? DefaultValueMeters * (180.0 / Math.PI)
            : IsScalar
                ? DefaultValueMeters
                : DefaultValueMeters * 1000;

        public string DisplayUnit => IsAngular ? "deg" : IsScalar ? "#" : "mm";
    }
}
