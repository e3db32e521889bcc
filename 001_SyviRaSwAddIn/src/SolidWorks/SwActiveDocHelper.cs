/*
 * Works on the active SolidWorks document: it registers a master into a project folder together
 * with its references, reads the active document as a picker candidate, and offers two Save As
 * variants. SaveReferencedMaster validates state, plans destinations with MasterCopyPaths.Create
 * and checks each reference. It then either renames the master with SaveAsRename when the
 * references already sit at their planned paths, or runs Pack and Go and reopens the copy. The
 * saving methods return null on success or a readable Spanish message on failure.
 */
namespace SyviRa.SwAddIn.SolidWorks;

using System.Runtime.InteropServices;
using System.Security.Cryptography;
using global::SolidWorks.Interop.sldworks;
using global::SolidWorks.Interop.swconst;

internal static class SwActiveDocHelper
{
    /// <summary>
    /// Unsaved changes, missing references and conflicting existing files all abort before anything
    /// is saved; any exception becomes a message in the final catch.
    /// </summary>
    public static string? SaveReferencedMaster(ISldWorks sw, string sourcePath, string destPath)
    {
        try
        {
            // The active document must still be the one at sourcePath, so the saved document
            // matches the user's selection.
            if (sw.ActiveDoc is not IModelDoc2 doc ||
                !string.Equals(doc.GetPathName(), sourcePath, StringComparison.OrdinalIgnoreCase))
                return "El documento activo ha cambiado. Vuelve a seleccionar el master.";
            if (doc.GetSaveFlag())
                return "Guarda los cambios del documento en SolidWorks antes de registrar el master.";

            var destDir = Path.GetDirectoryName(destPath)!;
            Directory.CreateDirectory(destDir);
            var packAndGo = doc.Extension.GetPackAndGo();
            // These options are set before GetDocumentNames so the listed names reflect the chosen
            // inclusions.
            packAndGo.IncludeDrawings = false;
            packAndGo.IncludeToolboxComponents = true;
            packAndGo.IncludeSimulationResults = false;
            if (!packAndGo.GetDocumentNames(out var names) || names is not string[] sources ||
                sources.Length == 0)
                return "No se pudieron obtener las referencias del master.";

            // destinations is parallel to sources: destinations[i] is where sources[i] is written,
            // and the later steps rely on that index pairing.
            var destinations = MasterCopyPaths.Create(sources, sourcePath, destPath);
            for (var i = 0; i < sources.Length; i++)
                AddInLog.Info($"PackAndGo planned: '{sources[i]}' -> '{destinations[i]}'");

            for (var i = 0; i < sources.Length; i++)
            {
                if (sw.GetOpenDocumentByName(sources[i]) is IModelDoc2 openDoc && openDoc.GetSaveFlag())
                    return "Guarda los cambios de la referencia antes de registrar el master: " + sources[i];

                if (!File.Exists(sources[i]))
                    return "No se encuentra la referencia: " + sources[i];

                // An existing destination is accepted only if it is the source itself or
                // byte-identical by SHA-256; FileShare.ReadWrite lets files still held open
                // elsewhere be read.
                if (File.Exists(destinations[i]) &&
                    !string.Equals(
                        Path.GetFullPath(sources[i]),
                        Path.GetFullPath(destinations[i]),
                        StringComparison.OrdinalIgnoreCase))
                {
                    using var sourceStream = new FileStream(
                        sources[i],
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.ReadWrite);
                    using var destStream = new FileStream(
                        destinations[i],
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.ReadWrite);
                    if (!SHA256.HashData(sourceStream).SequenceEqual(SHA256.HashData(destStream)))
                        return "Ya existe un archivo diferente en el proyecto: " + destinations[i];
                }
            }

            // When every reference is already at its planned path, Pack and Go is skipped and only
            // the master is moved to destPath by a non-copy Save As.
            if (MasterCopyPaths.ReferencesAreInPlace(sources, destinations, sourcePath))
            {
                AddInLog.Info("PackAndGo: references already in project; saving active master with Save As.");
                return SaveAsRename(sw, destPath);
            }

            packAndGo.FlattenToSingleFolder = true;
            if (!packAndGo.SetSaveToName(true, destDir))
                return "SolidWorks no pudo establecer la carpeta de Pack and Go.";
            // Names are wrapped as BSTRs for COM and passed in the same order that
            // GetDocumentNames returned them, which keeps the index pairing intact.
            var destArray = destinations.Select(p => new BStrWrapper(p)).ToArray();
            if (!packAndGo.SetDocumentSaveToNames(destArray))
                return "SolidWorks no pudo establecer las rutas de destino del master.";

            // The result is read as one status per document, with 0 meaning success; a missing or
            // short array is logged as "sin estado".
            var results = doc.Extension.SavePackAndGo(packAndGo) as int[];
            for (var i = 0; i < sources.Length; i++)
            {
                var status = results != null && i < results.Length ? results[i].ToString() : "sin estado";
                AddInLog.Info(
                    $"PackAndGo: '{sources[i]}' -> '{destinations[i]}'; status={status}; " +
                    $"exists={File.Exists(destinations[i])}");
            }
            // Any missing or nonzero status, or any absent destination file, fails the whole
            // registration, and the message lists each file's status and whether its copy exists.
            if (results is null ||
                results.Length != sources.Length ||
                results.Any(status => status != 0) ||
                destinations.Any(p => !File.Exists(p)))
            {
                var readableStatus = string.Join(
                    Environment.NewLine,
                    sources.Select((p, i) =>
                        $"{Path.GetFileName(p)}: estado={(results != null && i < results.Length ? results[i].ToString() : "sin estado")}, " +
                        $"destino={(File.Exists(destinations[i]) ? "existe" : "no creado")}"));
                return "No se pudo guardar el master con todas sus referencias. No se ha registrado." +
                       Environment.NewLine + readableStatus;
            }

            // The type is captured before closing the original so the copy at destPath opens with
            // the same document type; a failed open is reported even though the save already
            // succeeded.
            var docType = doc.GetType();
            sw.CloseDoc(doc.GetTitle());
            var openErrors = 0;
            var openWarnings = 0;
            if (sw.OpenDoc6(destPath, docType, (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
                    string.Empty, ref openErrors, ref openWarnings) == null || openErrors != 0)
                return $"Se guardó el master, pero no se pudo abrir la copia del proyecto (errores={openErrors}).";
            return null;
        }
        catch (Exception ex)
        {
            return "No se pudo guardar el master y sus referencias: " + ex.Message;
        }
    }

    /// <summary>Reads the active SolidWorks document as a picker candidate. Null when none is active.</summary>
    public static ActiveDocInfo? TryRead(ISldWorks sw)
    {
        var doc = sw.ActiveDoc as IModelDoc2;
        if (doc == null)
            return null;

        var fullPath = doc.GetPathName() ?? string.Empty;
        var type = doc.GetType() switch
        {
            (int)swDocumentTypes_e.swDocPART => "Part",
            (int)swDocumentTypes_e.swDocASSEMBLY => "Assembly",
            (int)swDocumentTypes_e.swDocDRAWING => "Drawing",
            _ => "Unknown"
        };
        // Unsaved documents have no path, so the window title is used as the display name and
        // FullPath stays empty.
        var displayName = string.IsNullOrEmpty(fullPath) ? doc.GetTitle() : Path.GetFileNameWithoutExtension(fullPath);

        var configuration = string.Empty;
        // Reading the configuration is best-effort: an exception leaves it empty, and empty
        // becomes null in the record.
        try
        {
            configuration = doc.ConfigurationManager?.ActiveConfiguration?.Name ?? string.Empty;
        }
        catch
        {
        }

        return new ActiveDocInfo(fullPath, displayName, type, string.IsNullOrEmpty(configuration) ? null : configuration);
    }

    /// <summary>
    /// Guarda una COPIA del documento activo en la ruta indicada; el documento activo sigue siendo el original.
    /// Conserva el documento de origen, a diferencia del «renombrado». Devuelve null si va bien,
    /// o un mensaje de error legible en cualquier otro caso.
    /// </summary>
    public static string? SaveCopyAs(ISldWorks sw, string destPath)
    {
        if (sw.ActiveDoc is not IModelDoc2 doc)
            return "No hay documento activo en SolidWorks.";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destPath)!);
        }
        catch (Exception ex)
        {
            return "No se pudo crear la carpeta '" + Path.GetDirectoryName(destPath) + "': " + ex.Message;
        }

        // The Copy flag writes the file without switching the open document to it, so the original
        // stays active.
        const int saveOptions = (int)(swSaveAsOptions_e.swSaveAsOptions_Silent | swSaveAsOptions_e.swSaveAsOptions_Copy);
        const int saveAsVersion = (int)swSaveAsVersion_e.swSaveAsCurrentVersion;
        var result = doc.SaveAs3(destPath, saveAsVersion, saveOptions);
        // Only the low 13 bits count as errors: a result of 0x2001 gives errorBits 0x1 and fails,
        // while 0x2000 gives 0 and succeeds.
        var errorBits = result & 0x1FFF;
        return errorBits == 0 ? null : $"SaveAs3 falló con código {result} (errores=0x{errorBits:X}). " +
                                      $"Ruta destino: '{destPath}'.";
    }

    /// <summary>
    /// Guarda el documento activo como <paramref name="destPath"/> (Save As sin copy): el documento
    /// abierto pasa a ser el de destino. No sobrescribe un archivo distinto ya existente.
    /// Para guardar una COPIA que conserve el original, usa <see cref="SaveCopyAs"/>.
    /// </summary>
    public static string? SaveAsRename(ISldWorks sw, string destPath)
    {
        if (sw.ActiveDoc is not IModelDoc2 doc)
            return "No hay documento activo en SolidWorks.";
        try
        {
            // Both paths are normalized before comparing; a never-saved document has no path, so
            // it is never "same" and any existing file at destPath blocks the save.
            destPath = Path.GetFullPath(destPath);
            var current = doc.GetPathName();
            // Sin copy, SaveAs3 cambia el documento activo al destino. Nunca debe
            // sobrescribir un archivo distinto existente en silencio.
            var same = !string.IsNullOrWhiteSpace(current) &&
                       string.Equals(Path.GetFullPath(current), destPath, StringComparison.OrdinalIgnoreCase);
            if (!same && File.Exists(destPath))
                return "Ya existe otro archivo en '" + destPath + "'. No se ha sobrescrito. " +
                       "Renombra el documento o el archivo de destino antes de registrar el master.";

            Directory.CreateDirectory(Path.GetDirectoryName(destPath)!);
        }
        catch (Exception ex)
        {
            return "No se pudo preparar el destino '" + destPath + "': " + ex.Message;
        }

        // Without the Copy flag, the open document refers to destPath after a successful save; the
        // result is decoded as in SaveCopyAs.
        const int saveOptions = (int)swSaveAsOptions_e.swSaveAsOptions_Silent;
        const int saveAsVersion = (int)swSaveAsVersion_e.swSaveAsCurrentVersion;
        var result = doc.SaveAs3(destPath, saveAsVersion, saveOptions);
        var errorBits = result & 0x1FFF;
        return errorBits == 0 ? null : $"SaveAs3 falló con código {result} (errores=0x{errorBits:X}). " +
                                      $"Ruta destino: '{destPath}'.";
    }
}

/// <summary>
/// Snapshot for the picker: FullPath is empty for unsaved documents, DocumentType is Part,
/// Assembly, Drawing or Unknown, and Configuration is null when none could be read.
/// </summary>
internal record ActiveDocInfo(string FullPath, string DisplayName, string DocumentType, string? Configuration);
