/*
 * Returns the capture panel's user-facing strings, looked up by short keys through a switch. Text
 * is in English when the UI language is English and in Spanish otherwise. Format fills the
 * numbered {n} slots of templates such as Summary and Pending.
 */
using System.Globalization;

namespace SyviRa.SwAddIn
{
    internal sealed class FeatureCaptureText
    {
        private readonly bool _english;

        internal FeatureCaptureText(CultureInfo culture)
        {
            // Regional variants such as en-GB still count as English. Every other language,
            // including the invariant culture ("iv"), gets Spanish.
            _english = culture.TwoLetterISOLanguageName == "en";
        }

        /// <summary>
        /// A new instance is built on each access from the CurrentUICulture of that moment, so a UI
        /// culture change is seen by the next lookup.
        /// </summary>
        internal static FeatureCaptureText Current => new(CultureInfo.CurrentUICulture);

        /// <summary>
        /// Keys are case-sensitive. An unknown key is returned unchanged instead of throwing, so a
        /// mistyped key shows up as its own text.
        /// </summary>
        internal string this[string key] => key switch
        {
            "Selected" => Choose("Capturar feature seleccionado", "Capture selected feature"),
            "All" => Choose("Capturar todas las features", "Capture all features"),
            "AllTip" => Choose("Captura las operaciones y suboperaciones del documento activo. Omite las ya existentes y conserva sus alias y asignaciones.", "Captures features and subfeatures of the active document. Skips existing captures and preserves their aliases and assignments."),
            "DeleteTip" => Choose("Selecciona y pulsa Supr para eliminar el feature", "Select a feature and press Delete to remove its capture"),
            "Activate" => Choose("Activa el documento de SolidWorks que corresponde al modelo seleccionado.", "Activate the SolidWorks document matching the selected captured model."),
            "DocumentType" => Choose("La captura de features requiere una pieza o un conjunto activo.", "Feature capture requires an active part or assembly."),
            "Save" => Choose("Guarda el documento activo antes de capturar sus features.", "Save the active document before capturing its features."),
            "Path" => Choose("No se pudo resolver la ruta del modelo seleccionado. Revisa la carpeta de modelos del proyecto.", "The selected model path could not be resolved. Check the project's models folder."),
            "Mismatch" => Choose("El documento activo no corresponde al modelo seleccionado en Captured Models. Abre ese modelo antes de capturar.", "The active document does not match the selected model in Captured Models. Open that model before capturing."),
            "Configuration" => Choose("Activa la configuración del modelo seleccionado en Captured Models antes de capturar sus features.", "Activate the selected captured model's configuration before capturing its features."),
            "Inventory" => Choose("No se pudieron comprobar las features ya capturadas.", "Existing feature captures could not be checked."),
            "Sending" => Choose("{0} features encontradas. Capturando…", "{0} features found. Capturing…"),
            "Summary" => Choose("Features de {0}: {1} añadidas, {2} ya existentes, {3} errores, {4} elementos organizativos omitidos", "Features of {0}: {1} added, {2} already captured, {3} errors, {4} organizational items skipped"),
            "Pending" => Choose(", {0} pendientes", ", {0} pending"),
            "Interrupted" => Choose("Captura interrumpida. ", "Capture interrupted. "),
            "Finished" => Choose("Captura finalizada. ", "Capture finished. "),
            "Cancelled" => Choose("Captura de features cancelada al cerrar SyviRa Capture.", "Feature capture cancelled because SyviRa Capture closed."),
            "Error" => Choose("Error en la captura de features: ", "Feature capture failed: "),
            "Select" => Choose("Selecciona un feature en el FeatureManager.", "Select a feature in the FeatureManager."),
            "Updated" => Choose("Opciones del Asistente para taladro actualizadas: ", "Hole Wizard options updated: "),
            "UpdateError" => Choose("No se pudieron actualizar las opciones de la operación.", "The operation options could not be updated."),
            _ => key
        };

        /// <summary>
        /// For example, Format("Summary", "Part1", 3, 2, 0, 1) under English gives "Features of
        /// Part1: 3 added, 2 already captured, 0 errors, 1 organizational items skipped". Numbers
        /// follow CurrentCulture while the language follows CurrentUICulture, so the two may
        /// differ. Passing fewer values than the template's highest slot throws FormatException.
        /// </summary>
        internal string Format(string key, params object[] values)
            => string.Format(CultureInfo.CurrentCulture, this[key], values);

        /// <summary>
        /// Spanish is the fallback branch.
        /// </summary>
        private string Choose(string spanish, string english) => _english ? english : spanish;
    }
}
