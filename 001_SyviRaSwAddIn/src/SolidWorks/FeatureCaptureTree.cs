namespace SyviRa.SwAddIn.SolidWorks;

using SyviRa.SwAddIn.Api;

/// <summary>A feature read from the FeatureManager tree, as it is sent for capture.</summary>
internal record SelectedFeatureInfo(
    string SwName,
    string FeatureType,
    bool IsSuppressed,
    OperationOptionsDto? OperationOptions);

/// <summary>
/// Features found in a document; Failed counts features that could not be read, Excluded the
/// organizational items (folders, annotations, origin, mates group) that are never captured.
/// </summary>
internal record FeatureEnumerationResult(
    IReadOnlyList<SelectedFeatureInfo> Features,
    int Failed,
    int Excluded);

/// <summary>
/// Walks a FeatureManager tree through navigation callbacks, so the walk itself does not depend on
/// the SolidWorks objects.
/// </summary>
internal static class FeatureCaptureTree
{
    /// <summary>
    /// Visits top-level features in tree order and, depth first, every level of sub-features. Each
    /// name is kept once (without regard to case), the first visit winning. A feature that fails to
    /// read is warned about and counted, and the walk goes on with the next one.
    /// </summary>
    internal static FeatureEnumerationResult Read<TFeature>(
        TFeature? first,
        Func<TFeature, TFeature?> next,
        Func<TFeature, TFeature?> firstSub,
        Func<TFeature, TFeature?> nextSub,
        Func<TFeature, string> name,
        Func<TFeature, string> typeName,
        Func<TFeature, SelectedFeatureInfo> build,
        Action<string> warn)
        where TFeature : class
    {
        var features = new List<SelectedFeatureInfo>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int failed = 0, excluded = 0;

        void Visit(TFeature feature)
        {
            var featureName = string.Empty;
            try
            {
                featureName = name(feature);
                // A name already seen means the same feature reached again (a shared sketch), so
                // neither it nor its sub-features are visited twice.
                if (!seen.Add(featureName)) return;
                if (IsOrganizational(typeName(feature))) excluded++;
                else features.Add(build(feature));
            }
            catch (Exception ex)
            {
                failed++;
                warn($"Feature '{featureName}' could not be read: {ex.Message}");
            }

            // Sub-features of an organizational item (the mates of the Mates folder) are features.
            for (var sub = firstSub(feature); sub is not null; sub = nextSub(sub))
                Visit(sub);
        }

        for (var feature = first; feature is not null; feature = next(feature))
            Visit(feature);

        return new FeatureEnumerationResult(features, failed, excluded);
    }

    /// <summary>
    /// Tree folders (History, Sensors, Solid Bodies, Material, user folders...), Annotations, the
    /// Origin and the Mates group organize the tree and hold no capturable state of their own.
    /// </summary>
    private static bool IsOrganizational(string typeName) =>
        typeName.EndsWith("Folder", StringComparison.Ordinal)
        || typeName is "DetailCabinet" or "OriginProfileFeature" or "MateGroup";
}
