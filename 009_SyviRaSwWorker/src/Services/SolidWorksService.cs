/*
 * Turns job requests into SolidWorks documents over one COM connection. StartAsync connects with
 * retries, and every generate or export call goes through RunAsync, which holds a one-slot
 * semaphore so only one piece of work touches the application at a time. Each generate method
 * copies or opens a master and redirects its references on disk while it is still closed. It then
 * runs Customize to set holes, suppression, dimensions and properties, saves, and waits for the
 * file to appear. Exports set user preferences for one save and restore them afterwards. In
 * SimulationMode nothing is copied or saved, and StopAsync or Dispose closes every document and
 * quits the application.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SyviRa.SwWorker.Configuration;
using SyviRa.SwWorker.Models;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Drives SolidWorks through its interop: opens a master, applies the job's dimensions and
/// customizations, rebuilds, saves the derived part, assembly or drawing and exports it. SolidWorks
/// works on one document session, so calls run one at a time. In simulation mode documents are
/// opened and changed but nothing is written.
/// </summary>
public sealed class SolidWorksService : ISolidWorksService
{
    private readonly SolidWorksOptions _options;
    private readonly ILogger<SolidWorksService> _logger;
    /// <summary>
    /// One slot: RunAsync and StopAsync both acquire it, so a job and a disconnect never overlap
    /// and jobs run strictly one after another.
    /// </summary>
    private readonly SemaphoreSlim _session = new(1, 1);
    /// <summary>
    /// Null until StartAsync connects and null again after Disconnect; RunAsync refuses work while
    /// it is null.
    /// </summary>
    private SldWorks? _app;

    public SolidWorksService(IOptions<SolidWorksOptions> options, ILogger<SolidWorksService> logger)
    {
        _options = options.Value;
        _logger = logger;
    }

    /// <summary>
    /// False when no connection is held, because the null-conditional call yields null, or when the
    /// revision query fails with an error SolidWorksConnection.IsLost recognises; any other
    /// exception reaches the caller.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            try
            {
                return _app?.RevisionNumber() is not null;
            }
            catch (Exception ex) when (SolidWorksConnection.IsLost(ex))
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Retries opening the connection every ConnectRetryDelaySeconds until StartupTimeoutSeconds
    /// have passed, then returns false; with 60 and 5 that is about 13 attempts. The deadline is
    /// checked only after a failure, so the last attempt may start just before it.
    /// </summary>
    public async Task<bool> StartAsync(CancellationToken cancellationToken = default)
    {
        var deadline = DateTime.UtcNow.AddSeconds(_options.StartupTimeoutSeconds);
        while (true)
        {
            try
            {
                _app = SolidWorksConnection.Open();
                _logger.LogInformation("Connected to SolidWorks {Revision}", _app.RevisionNumber());
                return true;
            }
            catch (COMException ex) when (ex.HResult == SolidWorksConnection.ServerExecutionFailed)
            {
                throw new SolidWorksStartupRequiredException(
                    "SolidWorks cannot be started from the worker's session; open SolidWorks by hand.", ex);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    _logger.LogError(ex, "SolidWorks did not start within {Seconds} s", _options.StartupTimeoutSeconds);
                    return false;
                }

                _logger.LogWarning("SolidWorks is not available yet ({Error}); retrying", ex.Message);
                await Task.Delay(TimeSpan.FromSeconds(_options.ConnectRetryDelaySeconds), cancellationToken);
            }
        }
    }

    /// <summary>
    /// Waits for the session first, so a job already inside RunAsync finishes before the documents
    /// are closed and the application quits.
    /// </summary>
    public async Task StopAsync()
    {
        await _session.WaitAsync();
        try
        {
            Disconnect();
        }
        finally
        {
            _session.Release();
        }
    }

    /// <summary>
    /// Disconnects without waiting for the session; Disconnect takes the connection with
    /// Interlocked.Exchange, so calling this after StopAsync does nothing.
    /// </summary>
    public void Dispose() => Disconnect();

    /// <summary>
    /// Opens the part master itself, not a copy, applies the customizations and writes the result
    /// to outputPath with SaveAs. The outputPath argument is returned even in simulation, where
    /// nothing is written, and the document is closed by its title also when Customize or SaveAs
    /// throws.
    /// </summary>
    public Task<string> GeneratePartAsync(
        string templatePath,
        Dictionary<string, object> variables,
        Dictionary<string, string> units,
        string outputPath,
        ModelCustomizations? customizations = null,
        CancellationToken cancellationToken = default) =>
        RunAsync(app =>
        {
            var doc = Open(app, templatePath, swDocumentTypes_e.swDocPART);
            try
            {
                Customize(app, doc, variables, units, customizations);
                SaveAs(doc, outputPath);
            }
            finally
            {
                app.CloseDoc(doc.GetTitle());
            }

            return outputPath;
        }, cancellationToken);

    public Task<string> GenerateAssemblyAsync(
        string templatePath,
        Dictionary<string, object> variables,
        Dictionary<string, string> units,
        string outputPath,
        string? generatedPartPath = null,
        string? masterPartPath = null,
        ModelCustomizations? customizations = null,
        CancellationToken cancellationToken = default) =>
        RunAsync(app =>
        {
            // The master is copied and its references redirected on disk before it is opened: to the
            // generated part instead of the part master, and to the chosen replacement components.
            var source = CopyMaster(templatePath, outputPath);
            // Reference changes are made to the file on disk, so in simulation, where source is
            // the master itself, the master's references are never touched.
            if (!_options.SimulationMode)
            {
                Redirect(app, source, masterPartPath, generatedPartPath);
                // Each replacement reads the assembly's dependencies afresh, so it sees the
                // redirects made before it; a null Replacements list iterates nothing.
                foreach (var replacement in customizations?.Replacements ?? [])
                {
                    ReplaceComponent(app, source, replacement);
                }
            }

            var doc = Open(app, source, swDocumentTypes_e.swDocASSEMBLY);
            try
            {
                Customize(app, doc, variables, units, customizations);
                // Save, not SaveAs: the open document already lives at outputPath because
                // CopyMaster copied it there.
                Save(doc);
            }
            finally
            {
                app.CloseDoc(doc.GetTitle());
            }

            return outputPath;
        }, cancellationToken);

    public Task<(string DrawingPath, string PdfPath)> GenerateDrawingAsync(
        string templatePath,
        string generatedPartPath,
        string generatedAsmPath,
        Dictionary<string, object> variables,
        Dictionary<string, string> units,
        string outputPath,
        ModelCustomizations? partCustomizations = null,
        ModelCustomizations? drawingCustomizations = null,
        CancellationToken cancellationToken = default) =>
        RunAsync(app =>
        {
            var source = CopyMaster(templatePath, outputPath);
            // The first referenced assembly is pointed at the generated one; if the drawing
            // references no assembly, Redirect receives null and does nothing.
            if (!_options.SimulationMode && generatedAsmPath is not null)
            {
                Redirect(app, source, Dependencies(app, source).FirstOrDefault(IsAssembly), generatedAsmPath);
            }

            var doc = Open(app, source, swDocumentTypes_e.swDocDRAWING);
            ModelDoc2? part = null;
            try
            {
                // With a part path the drawing also generates the part: the part it shows is
                // changed and saved under that path, which the drawing then references.
                SketchHoleLayout? layout = null;
                if (generatedPartPath is not null)
                {
                    var partPath = Dependencies(app, source).FirstOrDefault(IsPart)
                        ?? throw new InvalidOperationException($"The drawing master {templatePath} shows no part.");
                    // Opening the drawing may already have loaded the part, so an open copy is
                    // reused; only when none is open is the part opened from disk.
                    part = app.GetOpenDocumentByName(partPath) as ModelDoc2 ?? Open(app, partPath, swDocumentTypes_e.swDocPART);
                    layout = Customize(app, part, variables, units, partCustomizations);
                    SaveAs(part, generatedPartPath);
                }

                Customize(app, doc, variables, units, drawingCustomizations);
                DrawingSheetFit.Apply(doc, _logger);
                if (layout is not null)
                {
                    // The layout's model rows are read from the customized part, so the dimensions
                    // follow the holes as they now are; part is not null here because layout is
                    // only set in the branch that assigns part.
                    var added = DrawingHoleDimensions.Replace(doc, app, layout.ModelRows(part!, app), layout.RowHeights, _logger);
                    _logger.LogInformation("GenerateDrawing: {Count} hole dimensions", added);
                }

                doc.EditRebuild3();
                // In simulation the drawing is rebuilt but neither saved nor exported, so the
                // second value returned is null.
                if (_options.SimulationMode)
                {
                    return (outputPath, null!);
                }

                Save(doc);
                // The PDF sits beside the drawing under the same name: out/A-1.SLDDRW gives
                // out/A-1.PDF.
                var pdfPath = Path.ChangeExtension(outputPath, ".PDF");
                Export(app, doc, pdfPath, "{}");
                return (outputPath, pdfPath);
            }
            finally
            {
                // The drawing is closed before the part it shows; the part is closed too, whether
                // it was found open or opened here.
                app.CloseDoc(doc.GetTitle());
                if (part is not null)
                {
                    app.CloseDoc(part.GetTitle());
                }
            }
        }, cancellationToken);

    public Task<string> ExportToPdfAsync(string documentPath, string outputPath, CancellationToken cancellationToken = default) =>
        ExportAsync(documentPath, outputPath, "{}", cancellationToken);

    public Task<string> ExportAsync(
        string documentPath,
        string outputPath,
        string optionsJson = "{}",
        CancellationToken cancellationToken = default) =>
        RunAsync(app =>
        {
            // Simulation returns before any document is opened, so a missing file goes unnoticed
            // in this mode.
            if (_options.SimulationMode)
            {
                _logger.LogInformation("Simulation: {Path} is not exported", outputPath);
                return outputPath;
            }

            // A document that is already open is exported as it stands and left open; only a
            // document opened here is closed again.
            var open = app.GetOpenDocumentByName(documentPath) as ModelDoc2;
            var doc = open ?? Open(app, documentPath, DocumentTypeOf(documentPath));
            try
            {
                Export(app, doc, outputPath, optionsJson);
            }
            finally
            {
                if (open is null)
                {
                    app.CloseDoc(doc.GetTitle());
                }
            }

            return outputPath;
        }, cancellationToken);

    /// <summary>The format an export path (an extension of CaptureBinder's export plan) asks for, as FormatExportOptions reads it.</summary>
    internal static string FormatOf(string path) => Path.GetExtension(path).TrimStart('.').ToUpperInvariant() switch
    {
        "IGS" => "IGES",
        "X_T" => "PARASOLID",
        var other => other,
    };

    /// <summary>A value in the captured unit, in SolidWorks system units (metres, radians).</summary>
    internal static double ToSystemUnits(double value, string? unit) => unit?.Trim().ToLowerInvariant() switch
    {
        "deg" or "°" => value * Math.PI / 180,
        "rad" or "m" or "#" => value,
        "cm" => value / 100,
        "in" => value * 0.0254,
        _ => value / 1000,
    };

    /// <summary>
    /// The session is acquired before the connection is checked, so the not-connected error comes
    /// only after earlier jobs finish. The work runs on a pool thread through Task.Run, where the
    /// token can only keep it from starting, and the semaphore is released whatever the work
    /// throws.
    /// </summary>
    private async Task<T> RunAsync<T>(Func<SldWorks, T> work, CancellationToken cancellationToken)
    {
        await _session.WaitAsync(cancellationToken);
        try
        {
            var app = _app ?? throw new InvalidOperationException("SolidWorks is not connected.");
            return await Task.Run(() => work(app), cancellationToken);
        }
        finally
        {
            _session.Release();
        }
    }

    /// <summary>
    /// Applies, in order: the Hole Wizard operations, feature suppression, the dimensions named in the
    /// variables, the custom properties and, on a part, the hole layout; then checks the operations
    /// and the rebuild. Returns the hole layout, if the part has one.
    /// </summary>
    private SketchHoleLayout? Customize(
        SldWorks app,
        ModelDoc2 doc,
        IReadOnlyDictionary<string, object> variables,
        IReadOnlyDictionary<string, string> units,
        ModelCustomizations? customizations)
    {
        // The Hole Wizard operations come first: the set they return decides which dimensions
        // ApplyDimensions skips and is validated at the end.
        var operations = HoleWizardOperationSet.Apply(doc, customizations);
        foreach (var state in customizations?.Features ?? [])
        {
            SetSuppression(doc, state);
        }

        ApplyDimensions(doc, variables, units, operations);
        foreach (var property in customizations?.CustomProperties ?? [])
        {
            // A null Configuration becomes the empty name, which addresses the document-wide
            // properties rather than those of one configuration.
            var manager = doc.Extension.get_CustomPropertyManager(property.Configuration ?? string.Empty);
            // Existing values are replaced; any status other than AddedOrChanged aborts the job
            // rather than leaving the property as it was.
            var status = manager.Add3(property.SwName, InfoType(property.PropertyType), property.Value,
                (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);
            if (status != (int)swCustomInfoAddResult_e.swCustomInfoAddResult_AddedOrChanged)
            {
                throw new InvalidOperationException($"SolidWorks refused the custom property {property.SwName} (status {status}).");
            }
        }

        // This rebuild puts the new dimensions and suppression states into the model before
        // SketchHoleLayout.ApplyIfSupported reads it.
        doc.ForceRebuild3(false);
        var layout = SketchHoleLayout.ApplyIfSupported(doc, app, variables, operations);
        // Each position layout the sketch layout produced is reported to the operation set before
        // the operations are validated.
        foreach (var (feature, count, trimmed) in layout?.PositionLayouts ?? [])
        {
            operations.AcceptPositionLayout(doc, feature, count, trimmed);
        }

        if (operations.HasOperations)
        {
            operations.Validate(doc);
        }

        // A failed final rebuild aborts the whole job; the callers then close the document in
        // their finally blocks without saving.
        if (!doc.EditRebuild3())
        {
            throw new InvalidOperationException($"{doc.GetTitle()} does not rebuild.");
        }

        return layout;
    }

    private void ApplyDimensions(
        ModelDoc2 doc,
        IReadOnlyDictionary<string, object> variables,
        IReadOnlyDictionary<string, string> units,
        HoleWizardOperationSet operations)
    {
        // Dimension names have the form name@feature; other variables are no dimensions.
        foreach (var (name, raw) in variables.Where(v => v.Key.Contains('@')))
        {
            // Names the operation set claims, and names the document has no dimension for, are
            // skipped without a warning.
            if (operations.ShouldSkipDimension(name) || doc.Parameter(name) is not Dimension dimension)
            {
                continue;
            }

            // A value NativeCadJobPlan.Number cannot read is logged and the master's value kept,
            // instead of failing the job.
            if (NativeCadJobPlan.Number(raw) is not { } value)
            {
                _logger.LogWarning("{Dimension}: '{Value}' is not a number; the master's value stays", name, raw);
                continue;
            }

            // Without a captured unit the value counts as millimetres: D1@Sketch1 = 120 with no
            // unit is set to 0.12 m through ToSystemUnits, and an unknown unit gives the same
            // result.
            var unit = units.TryGetValue(name, out var captured) ? captured : "mm";
            // Only the active configuration changes; a status other than Successful aborts the
            // job.
            var status = dimension.SetSystemValue3(ToSystemUnits(value, unit),
                (int)swSetValueInConfiguration_e.swSetValue_InThisConfiguration, null);
            if (status != (int)swSetValueReturnStatus_e.swSetValue_Successful)
            {
                throw new InvalidOperationException($"SolidWorks refused {name} = {value} {unit} (status {status}).");
            }
        }
    }

    private void SetSuppression(ModelDoc2 doc, FeatureState state)
    {
        // A feature missing from the document only logs a warning, so a customization aimed at a
        // feature the master lacks does not fail the job.
        if (FindFeature(doc, state.SwName) is not { } feature)
        {
            _logger.LogWarning("{Document} has no feature {Feature}; its suppression is not applied", doc.GetTitle(), state.SwName);
            return;
        }

        // Nothing is changed when the feature already has the wanted state.
        if (feature.IsSuppressed() == state.Suppressed)
        {
            return;
        }

        var action = state.Suppressed
            ? swFeatureSuppressionAction_e.swSuppressFeature
            : swFeatureSuppressionAction_e.swUnSuppressFeature;
        // Like the dimensions, suppression is set in the active configuration only.
        if (!feature.SetSuppression2((int)action, (int)swInConfigurationOpts_e.swThisConfiguration, null))
        {
            throw new InvalidOperationException($"Cannot set feature {state.SwName} to {(state.Suppressed ? "suppressed" : "active")}.");
        }
    }

    /// <summary>
    /// Searches depth first and ignores case: each feature is compared, then its sub-features are
    /// searched before the next feature in the tree. The first match wins, so a sub-feature can be
    /// found ahead of a later top-level feature with the same name.
    /// </summary>
    private static Feature? FindFeature(ModelDoc2 doc, string name)
    {
        Feature? Search(Feature? feature, Func<Feature, object?> next)
        {
            for (; feature is not null; feature = next(feature) as Feature)
            {
                if (string.Equals(feature.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return feature;
                }

                if (Search(feature.GetFirstSubFeature() as Feature, f => f.GetNextSubFeature()) is { } sub)
                {
                    return sub;
                }
            }

            return null;
        }

        return Search(doc.FirstFeature() as Feature, f => f.GetNextFeature());
    }

    private ModelDoc2 Open(SldWorks app, string path, swDocumentTypes_e type)
    {
        // Checked before SolidWorks is asked, so a missing file raises FileNotFoundException with
        // its path rather than an error code.
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"The document does not exist: {path}", path);
        }

        int errors = 0, warnings = 0;
        // Opened silently; a null document or any error code throws, while warnings are only
        // logged.
        var doc = app.OpenDoc6(path, (int)type, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, string.Empty, ref errors, ref warnings);
        if (doc is null || errors != 0)
        {
            throw new InvalidOperationException($"SolidWorks could not open {path} (errors {errors}).");
        }

        if (warnings != 0)
        {
            _logger.LogWarning("SolidWorks opened {Path} with warnings {Warnings}", path, warnings);
        }

        return doc;
    }

    /// <summary>The document to open: the master copied to the output path, or in simulation the master itself.</summary>
    private string CopyMaster(string templatePath, string outputPath)
    {
        if (_options.SimulationMode)
        {
            return templatePath;
        }

        if (!File.Exists(templatePath))
        {
            throw new FileNotFoundException($"The master does not exist: {templatePath}", templatePath);
        }

        // The output folder is created if needed and an existing file there is overwritten, so
        // rerunning the same job replaces its earlier result.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);
        File.Copy(templatePath, outputPath, overwrite: true);
        return outputPath;
    }

    /// <summary>
    /// Does nothing when either path is missing or both resolve to the same file, comparing full
    /// paths without case. Otherwise the reference is rewritten in the file named by document, and
    /// a refusal throws.
    /// </summary>
    private static void Redirect(SldWorks app, string document, string? from, string? to)
    {
        if (from is null || to is null || string.Equals(Path.GetFullPath(from), Path.GetFullPath(to), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        if (!app.ReplaceReferencedDocument(document, from, to))
        {
            throw new InvalidOperationException($"SolidWorks could not point {Path.GetFileName(document)} at {to} instead of {from}.");
        }
    }

    /// <summary>
    /// Takes the first candidate, in list order, that the assembly currently references by full
    /// path and redirects that reference to ChosenPath; if ChosenPath is that same file, Redirect
    /// does nothing.
    /// </summary>
    private void ReplaceComponent(SldWorks app, string assembly, ComponentReplacement replacement)
    {
        var references = Dependencies(app, assembly);
        var current = replacement.CandidatePaths.FirstOrDefault(candidate =>
            references.Any(r => string.Equals(Path.GetFullPath(r), Path.GetFullPath(candidate), StringComparison.OrdinalIgnoreCase)));
        if (current is null)
        {
            _logger.LogWarning("The assembly uses none of the models of {Token}; nothing is replaced", replacement.Token);
            return;
        }

        Redirect(app, assembly, current, replacement.ChosenPath);
    }

    /// <summary>The paths of the documents a document references directly.</summary>
    private static string[] Dependencies(SldWorks app, string document) =>
        (app.GetDocumentDependencies2(document, false, true, false) as string[] ?? [])
            .Where((_, i) => i % 2 == 1)
            .ToArray();

    /// <summary>
    /// Writes to a new path and creates its folder; a nonzero error code throws, and otherwise the
    /// call blocks until the file is on disk and not empty.
    /// </summary>
    private void SaveAs(ModelDoc2 doc, string path)
    {
        if (_options.SimulationMode)
        {
            _logger.LogInformation("Simulation: {Path} is not written", path);
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var errors = doc.SaveAs3(path, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent);
        if (errors != 0)
        {
            throw new InvalidOperationException($"SolidWorks could not save {path} (errors {errors}).");
        }

        WaitForFile(path);
    }

    /// <summary>
    /// Saves the document where it already lives; both a false return and a nonzero error code
    /// count as failure.
    /// </summary>
    private void Save(ModelDoc2 doc)
    {
        if (_options.SimulationMode)
        {
            _logger.LogInformation("Simulation: {Path} is not written", doc.GetPathName());
            return;
        }

        int errors = 0, warnings = 0;
        if (!doc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings) || errors != 0)
        {
            throw new InvalidOperationException($"SolidWorks could not save {doc.GetPathName()} (errors {errors}).");
        }

        WaitForFile(doc.GetPathName());
    }

    /// <summary>Sets the format's export preferences for this export only, then saves the document in that format.</summary>
    private void Export(SldWorks app, ModelDoc2 doc, string path, string optionsJson)
    {
        var format = FormatOf(path);
        var preferences = FormatExportOptions.Resolve(format, optionsJson);
        // Options the format cannot take are reported and skipped rather than failing the export.
        if (preferences.Ignored.Count > 0)
        {
            _logger.LogWarning("{Format} export options not applied: {Ignored}", format, string.Join(", ", preferences.Ignored));
        }

        // The current values are read before anything is changed, so the finally block can put
        // every preference back even if setting one of them or the save throws.
        var integers = preferences.Integers.Select(p => (p.Pref, Previous: app.GetUserPreferenceIntegerValue((int)p.Pref))).ToList();
        var toggles = preferences.Toggles.Select(p => (p.Pref, Previous: app.GetUserPreferenceToggle((int)p.Pref))).ToList();
        try
        {
            foreach (var (pref, value) in preferences.Integers)
            {
                app.SetUserPreferenceIntegerValue((int)pref, value);
            }

            foreach (var (pref, value) in preferences.Toggles)
            {
                app.SetUserPreferenceToggle((int)pref, value);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            int errors = 0, warnings = 0;
            // The extension of path selects the output format, the same extension FormatOf read.
            if (!doc.Extension.SaveAs(path, (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                    (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, ref errors, ref warnings))
            {
                throw new InvalidOperationException($"SolidWorks could not export {path} (errors {errors}).");
            }

            WaitForFile(path);
        }
        finally
        {
            integers.ForEach(p => app.SetUserPreferenceIntegerValue((int)p.Pref, p.Previous));
            toggles.ForEach(p => app.SetUserPreferenceToggle((int)p.Pref, p.Previous));
        }
    }

    /// <summary>Waits up to SaveTimeoutSeconds for a written file to be on disk and not empty.</summary>
    private void WaitForFile(string path)
    {
        // Polls every 200 ms, so with SaveTimeoutSeconds of 30 it gives up after about 150 checks.
        // Thread.Sleep blocks the pool thread RunAsync started, and the session stays held while
        // it waits.
        var deadline = DateTime.UtcNow.AddSeconds(_options.SaveTimeoutSeconds);
        while (!(File.Exists(path) && new FileInfo(path).Length > 0))
        {
            if (DateTime.UtcNow >= deadline)
            {
                throw new TimeoutException($"{path} was not written within {_options.SaveTimeoutSeconds} s.");
            }

            Thread.Sleep(200);
        }
    }

    private void Disconnect()
    {
        // Takes the connection and clears the field in one step, so a second or concurrent call
        // finds null and returns.
        var app = Interlocked.Exchange(ref _app, null);
        if (app is null)
        {
            return;
        }

        try
        {
            // Open documents are closed before quitting. A connection already lost is ignored,
            // while any other error propagates after the COM reference is released.
            app.CloseAllDocuments(true);
            app.ExitApp();
        }
        catch (Exception ex) when (SolidWorksConnection.IsLost(ex))
        {
        }
        finally
        {
            // The runtime callable wrapper is released only on Windows and only when the object is
            // one.
            if (OperatingSystem.IsWindows() && Marshal.IsComObject(app))
            {
                Marshal.ReleaseComObject(app);
            }
        }

        _logger.LogInformation("SolidWorks session ended");
    }

    /// <summary>
    /// Any extension other than .SLDASM and .SLDDRW, including .SLDPRT, counts as a part; case is
    /// ignored.
    /// </summary>
    private static swDocumentTypes_e DocumentTypeOf(string path) => Path.GetExtension(path).ToUpperInvariant() switch
    {
        ".SLDASM" => swDocumentTypes_e.swDocASSEMBLY,
        ".SLDDRW" => swDocumentTypes_e.swDocDRAWING,
        _ => swDocumentTypes_e.swDocPART,
    };

    private static bool IsPart(string path) => DocumentTypeOf(path) == swDocumentTypes_e.swDocPART;

    private static bool IsAssembly(string path) => DocumentTypeOf(path) == swDocumentTypes_e.swDocASSEMBLY;

    /// <summary>
    /// Case and surrounding spaces are ignored; a null or unknown name stores the property as text.
    /// </summary>
    private static int InfoType(string propertyType) => (propertyType ?? string.Empty).Trim().ToLowerInvariant() switch
    {
        "date" => (int)swCustomInfoType_e.swCustomInfoDate,
        "number" => (int)swCustomInfoType_e.swCustomInfoNumber,
        "double" => (int)swCustomInfoType_e.swCustomInfoDouble,
        "yesno" => (int)swCustomInfoType_e.swCustomInfoYesOrNo,
        _ => (int)swCustomInfoType_e.swCustomInfoText,
    };
}
