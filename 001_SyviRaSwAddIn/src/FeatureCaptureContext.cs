namespace SyviRa.SwAddIn
{
    /// <summary>
    /// Checks, before any feature is sent, that the active SolidWorks document is the model selected
    /// in Captured Models, in that model's configuration.
    /// </summary>
    internal static class FeatureCaptureContext
    {
        /// <summary>
        /// Returns null when capture may go on, otherwise the message to show. A model path that is
        /// not rooted is taken relative to the project's models folder; paths and configuration
        /// names compare without case. A model with no configuration accepts any.
        /// </summary>
        internal static string? Validate(
            string? activePath,
            string? activeConfiguration,
            string? modelPath,
            string? modelConfiguration,
            string? modelsPath)
        {
            var text = FeatureCaptureText.Current;
            if (string.IsNullOrWhiteSpace(activePath)) return text["Save"];

            string expected;
            try
            {
                if (string.IsNullOrWhiteSpace(modelPath)) return text["Path"];
                if (!Path.IsPathRooted(modelPath))
                {
                    if (string.IsNullOrWhiteSpace(modelsPath)) return text["Path"];
                    modelPath = Path.Combine(modelsPath, modelPath);
                }
                expected = Path.GetFullPath(modelPath);
                activePath = Path.GetFullPath(activePath);
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
            {
                return text["Path"];
            }

            if (!string.Equals(activePath, expected, StringComparison.OrdinalIgnoreCase)) return text["Mismatch"];
            if (!string.IsNullOrEmpty(modelConfiguration) &&
                !string.Equals(activeConfiguration, modelConfiguration, StringComparison.OrdinalIgnoreCase))
                return text["Configuration"];
            return null;
        }
    }
}
