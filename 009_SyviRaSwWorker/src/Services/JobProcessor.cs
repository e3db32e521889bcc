/*
 * Runs one generation job from claim to completion. It checks whether the job's CAD engine is
 * busy, claims the job under a fresh execution id, and then sends a heartbeat every 20 seconds
 * from a background loop bound to a linked token. SolidWorks jobs are generated through
 * ISolidWorksService (part, assembly, drawing, then project exports), with one reconnect-and-retry
 * when the connection is lost. Other engines go through a registered ICadEngineAdapter into a
 * per-attempt directory whose files are promoted only after ownership is reconfirmed. Each
 * reported file is checked on disk before the API is told the job is complete, and any exception
 * after the claim is reported back as a job failure.
 */
using SyviRa.Core.Cad;
using SyviRa.Core.Configuration;
using SyviRa.Core.Support;
using SyviRa.SwWorker.Configuration;
using SyviRa.SwWorker.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net;
using System.Text.Json;
using Refit;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Every field is assigned once in the constructor except _busyEngines, which keeps its contents
/// across calls to ProcessJobAsync.
/// </summary>
public sealed class JobProcessor : IJobProcessor
{
    private readonly ISyviRaApiClient _apiClient;
    private readonly ISolidWorksService _solidWorksService;
    /// <summary>
    /// Adapters keyed by their Engine name with ordinal, case-sensitive matching; the SolidWorks
    /// path never generates through this map, but IsEngineBusyAsync still consults it.
    /// </summary>
    private readonly IReadOnlyDictionary<string, ICadEngineAdapter> _cadEngines;
    private readonly StorageOptions _storage;
    private readonly SolidWorksOptions _swOptions;
    private readonly ILogger<JobProcessor> _logger;
    /// <summary>
    /// Engines seen busy on the last poll; an entry is added on the first busy answer and removed
    /// on the first free one, so each transition is logged once instead of on every poll.
    /// </summary>
    private readonly HashSet<string> _busyEngines = new(StringComparer.Ordinal);

    public JobProcessor(ISyviRaApiClient apiClient,
                        ISolidWorksService solidWorksService,
                        IOptions<StorageOptions> storageOptions,
                        IOptions<SolidWorksOptions> swOptions,
                        ILogger<JobProcessor> logger,
                        IEnumerable<ICadEngineAdapter>? cadEngines = null)
    {
        _apiClient = apiClient;
        _solidWorksService = solidWorksService;
        _storage = storageOptions.Value;
        _swOptions = swOptions.Value;
        _logger = logger;
        // A null sequence gives an empty map; two adapters reporting the same Engine name make
        // ToDictionary throw ArgumentException during construction.
        _cadEngines = (cadEngines ?? Array.Empty<ICadEngineAdapter>())
            .ToDictionary(engine => engine.Engine, StringComparer.Ordinal);
    }

    public async Task<bool> ProcessJobAsync(GenerationJob job, CancellationToken cancellationToken = default)
    {
        // New for each call and sent with start, heartbeat, complete and fail calls;
        // EnsureStillOwnedAsync relies on the API answering 409 Conflict when this id no longer
        // owns the job.
        var executionId = Guid.NewGuid();
        // Becomes true only after StartJobAsync succeeds; failures before that return false
        // without calling FailJobAsync, because this execution never held the job.
        var lifetimeOwned = false;
        // Linked to the caller's token, so the heartbeat loop stops on caller cancellation or when
        // the finally block cancels it explicitly.
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Starts completed so the finally block can await it even when the job was never claimed
        // and no heartbeat loop was started.
        Task keepAlive = Task.CompletedTask;

        try
        {
            // Check if the job's CAD engine is busy
            cancellationToken.ThrowIfCancellationRequested();
            // A busy engine leaves the job unclaimed and pending; returning false here touches
            // neither the API nor the disk.
            if (await IsEngineBusyAsync(job, cancellationToken))
            {
                return false;
            }

            _logger.LogInformation("Processing job {JobId} for model instance {ModelInstanceId}", 
                job.Id, job.ModelInstanceId);

            // Mark job as in progress
            var startResponse = await _apiClient.StartJobAsync(job.Id, executionId);
            // A refused or empty start (for example, the job was claimed elsewhere) ends the call
            // quietly with nothing to report as failed.
            if (!startResponse.Success || startResponse.Data == null)
            {
                return false;
            }

            // The API's copy replaces the polled job, so CadEngine, variables and ProjectId below
            // come from the claimed state.
            job = startResponse.Data;
            lifetimeOwned = true;
            // Checked after the claim, so an unsupported engine is reported to the API as a failed
            // job rather than silently skipped.
            if (!CadEngines.IsSupported(job.CadEngine))
            {
                throw new InvalidOperationException($"Unsupported CAD engine '{job.CadEngine}'.");
            }
            keepAlive = KeepAliveAsync(job.Id, executionId, lifetime.Token);

            // Get model instance details
            var instanceResponse = await _apiClient.GetModelInstanceAsync(job.ModelInstanceId);
            // Throwing here, after the claim, routes through the catch block and marks the job
            // failed with the API's message.
            if (!instanceResponse.Success || instanceResponse.Data == null)
            {
                throw new InvalidOperationException($"Failed to get model instance: {instanceResponse.Message}");
            }

            var instance = instanceResponse.Data;

            // Create job-specific directory in shared path.
            var specFolderName = NativeCadJobPlan.SafeBaseName(
                string.IsNullOrWhiteSpace(instance.Code) ? job.Id.ToString() : instance.Code,
                job.Id);
            // With no WorkspacePath, output goes to the storage's per-job path and a warning is
            // logged; otherwise it goes to Path.Combine(WorkspacePath, specFolderName), where the
            // folder name comes from the instance Code or, when that is blank, the job id.
            var jobDir = string.IsNullOrWhiteSpace(instance.WorkspacePath)
                ? _storage.GetJobOutputPath(job.Id)
                : Path.Combine(instance.WorkspacePath, specFolderName);
            if (string.IsNullOrWhiteSpace(instance.WorkspacePath))
            {
                _logger.LogWarning(
                    "El proyecto {ProjectCode} no tiene ruta de salida configurada; los archivos de {Code} se escriben en {JobDir}. Configúrala en el proyecto para agruparlos donde toca.",
                    job.ProjectCode, specFolderName, jobDir);
            }

            // CreateDirectory succeeds when the folder already exists; files left there by earlier
            // runs are not removed at this point.
            Directory.CreateDirectory(jobDir);
            _logger.LogInformation("Job directory created: {JobDir}", jobDir);

            // Merge input variables with calculated variables
            var calculatedVars = MergeJobValues(job);

            // The counts are taken before merging, so the merged dictionary can hold fewer entries
            // when a name appears in both collections.
            _logger.LogInformation(
                "Job {JobId}: {Inputs} variables de entrada, {Calculated} calculadas por las reglas",
                job.Id, job.InputVariables.Count, job.CalculatedVariables.Count);

            List<GeneratedFile> generatedFiles;

            // Ordinal comparison with the literal "SolidWorks"; every other supported engine name
            // must have a registered adapter.
            if (job.CadEngine != "SolidWorks")
            {
                if (!_cadEngines.TryGetValue(job.CadEngine, out var engine))
                {
                    throw new InvalidOperationException($"CAD engine '{job.CadEngine}' is not registered in this Worker.");
                }

                // jobDir/<job id>/<execution id>, both in "N" format (32 hex digits, no hyphens);
                // because executionId is new on each call, the path is unique per attempt.
                var attemptDirectory = Path.Combine(jobDir, job.Id.ToString("N"), executionId.ToString("N"));
                var generations = NativeCadJobPlan.BuildAll(
                    job, calculatedVars, _storage.GetProjectModelsPath(job.ProjectCode), attemptDirectory, specFolderName, executionId);
                // Checked after the plan is built but before any engine runs, so generation never
                // writes into a directory that already holds files.
                if (Directory.Exists(attemptDirectory))
                {
                    throw new InvalidOperationException("The CAD attempt directory already exists; refusing stale output files.");
                }

                generatedFiles = new List<GeneratedFile>();
                // Generations run one after another on the same adapter, and each result is
                // validated against its own generation before being added.
                foreach (var generation in generations)
                {
                    var files = await engine.GenerateAsync(generation, cancellationToken);
                    generatedFiles.AddRange(NativeCadJobPlan.ValidateFiles(
                        job.CadEngine, generation, files.Select(file => (file.FileName, file.FileType))));
                }

                cancellationToken.ThrowIfCancellationRequested();
                // Ownership is reconfirmed right before promotion, so files move into jobDir only
                // while this execution still owns the job; on a conflict they stay in the attempt
                // directory.
                await EnsureStillOwnedAsync(job.Id, executionId, cancellationToken);
                // The list returned by Promote replaces the old one, so the on-disk check and the
                // completion request below use the promoted paths.
                generatedFiles = NativeCadJobPlan.Promote(generatedFiles, jobDir).ToList();
                // Cleanup errors are only logged; the job can still complete with a leftover
                // attempt directory.
                RemoveAttemptDirectory(attemptDirectory);
            }
            else
            {
                // Si SolidWorks deja de responder a mitad del trabajo, se reconecta y se repite una vez.
                for (var attempt = 1; ; attempt++)
                {
                    // Each attempt reconnects first when needed. Trace: attempt 1 loses the
                    // connection, the filter matches, a warning is logged and attempt 2
                    // reconnects; if attempt 2 also fails, the filter no longer matches and the
                    // exception reaches the outer catch.
                    await EnsureSolidWorksAsync(cancellationToken);
                    try
                    {
                        generatedFiles = await GenerateWithSolidWorksAsync(
                            job, instance, jobDir, specFolderName, calculatedVars, cancellationToken);
                        break;
                    }
                    catch (Exception ex) when (attempt == 1 && SolidWorksConnection.IsLost(ex)
                                               && !cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogWarning(ex,
                            "Job {JobId}: SolidWorks dejó de responder a mitad del trabajo; se vuelve a conectar y se repite una vez",
                            job.Id);
                    }
                }
            }

            // Cancellation between generation and completion fails the job instead of reporting it
            // as done.
            cancellationToken.ThrowIfCancellationRequested();
            // This runs for both engines, so a file that was reported but is absent or zero bytes
            // fails the job instead of being reported as complete; SolidWorks in simulation writes nothing.
            foreach (var file in generatedFiles)
            {
                if (!(_swOptions.SimulationMode && job.CadEngine == CadEngines.SolidWorks)
                    && (!File.Exists(file.FilePath) || new FileInfo(file.FilePath).Length == 0))
                {
                    throw new InvalidOperationException($"Generated output '{file.FileName}' is missing or empty.");
                }
            }

            // Mark job as completed
            var completionRequest = new JobCompletionRequest(generatedFiles, calculatedVars);
            // The merged variables travel with the file list, so the API receives the same values
            // the CAD generation used.
            var completeResponse = await _apiClient.CompleteJobAsync(job.Id, completionRequest, executionId);
            if (!completeResponse.Success)
            {
                // Thrown after outputs exist on disk; the catch block then calls FailJobAsync for
                // the same execution.
                throw new InvalidOperationException($"The API rejected job completion: {completeResponse.Message}");
            }
            
            _logger.LogInformation("Job {JobId} completed successfully. Generated {FileCount} files", 
                job.Id, generatedFiles.Count);
            return true;
        }
        catch (Exception ex)
        {
            // A SolidWorks start that needs the user gets a notice written under the parent of the
            // application folder and an information log; the job is still failed below if it was
            // claimed.
            if (ex is SolidWorksStartupRequiredException)
            {
                SolidWorksStartupNotice.Request(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..")));
                _logger.LogInformation(
                    "Job {JobId} requires SOLIDWORKS to be opened manually; other CAD engines remain available", job.Id);
            }
            else
            {
                _logger.LogError(ex, "Job {JobId} failed: {Error}", job.Id, ex.Message);
            }

            // Before the claim there is no execution to report against, so only the log entry
            // remains.
            if (!lifetimeOwned)
            {
                return false;
            }

            try
            {
                // The message and stack trace of the exception that ended the job are what the API
                // receives.
                var failureRequest = new JobFailureRequest(ex.Message, ex.StackTrace);
                await _apiClient.FailJobAsync(job.Id, failureRequest, executionId);
            }
            catch (Exception apiEx)
            {
                // A failing failure notice is logged and swallowed; the method still returns
                // false.
                _logger.LogError(apiEx, "Failed to notify API of job failure");
            }

            return false;
        }
        finally
        {
            // Runs on every exit path, including the early returns, so the heartbeat loop never
            // outlives the call.
            await lifetime.CancelAsync();

            try
            {
                // Awaited so the heartbeat task has finished before the linked source is disposed;
                // its cancellation exception is the expected way it ends.
                await keepAlive;
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    private async Task EnsureSolidWorksAsync(CancellationToken cancellationToken)
    {
        // A live connection is reused; only a disconnected service is restarted.
        if (_solidWorksService.IsConnected) return;

        // Clears any pending startup notice before a new start.
        SolidWorksStartupNotice.Clear(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..")));
        // A false result becomes an exception, which in ProcessJobAsync fails the claimed job.
        var started = await _solidWorksService.StartAsync(cancellationToken);
        if (!started)
        {
            throw new InvalidOperationException(
                "SolidWorks failed to start. Check the Worker log for the startup error.");
        }
    }

    /// <summary>Generación con SolidWorks: pieza, ensamblaje y plano desde sus masters, y después
    /// las exportaciones de los formatos del proyecto.</summary>
    private async Task<List<GeneratedFile>> GenerateWithSolidWorksAsync(
        GenerationJob job,
        ModelInstanceDetail instance,
        string jobDir,
        string specFolderName,
        Dictionary<string, object?> calculatedVars,
        CancellationToken cancellationToken)
    {
        // Captures job and instance so BuildReplacements can resolve replacement model paths with
        // the same rules as other model paths.
        string ResolveProjectModelPath(string relative) => ResolveModelPath(relative, job.ProjectCode, instance.ModelsPath);

        // Unidades de las dimensiones capturadas, por nombre de cota.
        var dimUnits = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Units are loaded only outside simulation and with a known project; any failure leaves
        // the map empty. Keys ignore case, and a repeated SwName keeps the last unit read.
        if (!_swOptions.SimulationMode && instance.ProjectId != Guid.Empty)
        {
            try
            {
                var dims = await _apiClient.GetDimensionsAsync(instance.ProjectId);
                if (dims.Success && dims.Data != null)
                    foreach (var d in dims.Data) dimUnits[d.SwName] = d.Unit;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not load dimension units; defaulting to mm");
            }
        }

        var customProps = new List<CustomPropertyInfoDto>();
        var features = new List<FeatureInfoDto>();
        var fileFormats = new List<FileFormatInfoDto>();
        var replacementModels = new List<ReplacementModelInfoDto>();
        // The four lookups share one try block, so a throwing call leaves itself and every later
        // lookup at their empty defaults while earlier results are kept.
        if (!_swOptions.SimulationMode && instance.ProjectId != Guid.Empty)
        {
            try
            {
                var propsResp = await _apiClient.GetCustomPropertiesAsync(instance.ProjectId);
                if (propsResp.Success && propsResp.Data != null)
                    customProps = propsResp.Data;

                var featResp = await _apiClient.GetFeaturesAsync(instance.ProjectId);
                if (featResp.Success && featResp.Data != null)
                    features = featResp.Data;

                var formatsResp = await _apiClient.GetFileFormatsAsync(instance.ProjectId);
                if (formatsResp.Success && formatsResp.Data != null)
                    fileFormats = formatsResp.Data;

                var replResp = await _apiClient.GetReplacementModelsAsync(instance.ProjectId);
                if (replResp.Success && replResp.Data != null)
                    replacementModels = replResp.Data;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "No se pudieron leer las capturas del proyecto {ProjectId}; " +
                                     "los archivos saldrán sin propiedades personalizadas ni supresión de features",
                    instance.ProjectId);
            }
        }

        // The same captures are bound once per document type; the assembly copy is then extended
        // with replacement models through a with-expression.
        var partCustomizations = CaptureBinder.Build(customProps, features, calculatedVars, "Part", _logger);
        var drawingCustomizations = CaptureBinder.Build(customProps, features, calculatedVars, "Drawing", _logger);
        var assemblyCustomizations = CaptureBinder.Build(customProps, features, calculatedVars, "Assembly", _logger) with
        {
            Replacements = CaptureBinder.BuildReplacements(
                replacementModels, calculatedVars, ResolveProjectModelPath, _logger)
        };

        // Formatos de salida por proyecto
        var outputSettings = new ProjectOutputSettingsDto();
        // Project output settings are loaded even in simulation, unlike the captures above;
        // failure keeps the defaults of a new ProjectOutputSettingsDto.
        if (instance.ProjectId != Guid.Empty)
        {
            try
            {
                var projResp = await _apiClient.GetProjectAsync(instance.ProjectId);
                if (projResp.Success && projResp.Data != null) outputSettings = projResp.Data;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not load project output settings; using defaults");
            }
        }
        // Set of formats chosen for this specific job (overrides project settings).
        // Read from __format_* vars — a missing entry defaults to the project setting.
        if (job.InputVariables.TryGetValue("__format_exports", out var fmtExports))
        {
            // A null __format_exports value yields an empty OutputFormats string instead of
            // keeping the project's formats.
            outputSettings = outputSettings with
            {
                OutputFormats = fmtExports?.ToString() ?? string.Empty
            };
        }
        if (job.InputVariables.TryGetValue("__format_drawing", out var fmtDrawing))
        {
            // The drawing flag is written back into outputSettings because the coupling decision
            // and the log below read it from there.
            outputSettings = outputSettings with { GenerateDrawing = AsBool(fmtDrawing) };
        }
        // Part and assembly flags stay local; a missing __format_* entry falls back to the project
        // setting, and AsBool decides the value when the entry is present.
        var genPart = job.InputVariables.TryGetValue("__format_part", out var fmtPart)
            ? AsBool(fmtPart)
            : outputSettings.GeneratePart;
        var genAssembly = job.InputVariables.TryGetValue("__format_assembly", out var fmtAssembly)
            ? AsBool(fmtAssembly)
            : outputSettings.GenerateAssembly;
        // Export requests come from the project's format definitions, selected by the
        // OutputFormats string in effect for this job.
        var exportPlan = CaptureBinder.BuildExportPlan(fileFormats, outputSettings.OutputFormats, _logger);
        _logger.LogInformation("Job {JobId}: salida pedida — pieza={Part}, ensamblaje={Asm}, plano={Drw}, formatos=[{Formats}]",
            job.Id, genPart, genAssembly, outputSettings.GenerateDrawing,
            string.Join(", ", exportPlan.Select(e => e.Format)));

        // El nombre de los documentos derivados y de las exportaciones: el de la especificación
        // (el mismo de la carpeta), no el del master usado de plantilla.
        var docName = specFolderName;
        var generatedFiles = new List<GeneratedFile>();
        // A null path means that document was not produced in this job; the export step maps
        // document types to these variables and skips the null ones.
        string? generatedModelPath = null;
        string? partPath = null;
        string? asmPath = null;
        string? partMasterPath = null;
        string? drawingOutputPath = null;
        string? drawingPdfPath = null;

        // Con plano y pieza, ambos se generan en una pasada: el plano genera también la pieza.
        var coupleDrawingToPart = outputSettings.GenerateDrawing && !_swOptions.SimulationMode;

        // Reads partPath and asmPath at call time: from the part step asmPath is still null, and
        // from step 3 both hold whatever was generated. Setting drawingOutputPath keeps step 3
        // from generating the drawing a second time.
        async Task GenerateDrawingAsync()
        {
            // Reached only outside simulation, because coupleDrawingToPart is false in simulation
            // mode.
            var drawingMaster = await TryGetMasterPathAsync(job, instance.ModelsPath, "Drawing");
            if (drawingMaster == null)
            {
                throw new InvalidOperationException(
                    $"No drawing master is registered for project '{job.ProjectCode}'. " +
                    "Register the SLDDRW as a master from the SwAddIn capture panel.");
            }
            if (!File.Exists(drawingMaster))
            {
                throw new FileNotFoundException(
                    $"Drawing master does not exist on disk: {drawingMaster}", drawingMaster);
            }

            var drawingOut = Path.Combine(jobDir, $"{docName}.SLDDRW");
            _logger.LogInformation("Job {JobId}: generando plano {Master} → {Output} (part={Part}, asm={Asm})",
                job.Id, drawingMaster, drawingOut, partPath ?? "(ninguna)", asmPath ?? "(ninguno)");
            // The service returns the saved drawing path and an optional PDF path; the PDF is
            // listed only when it is returned.
            var (drwOut, pdfOut) = await _solidWorksService.GenerateDrawingAsync(
                drawingMaster, partPath, asmPath, calculatedVars, dimUnits, drawingOut,
                partCustomizations, drawingCustomizations, cancellationToken);
            drawingOutputPath = drwOut;
            generatedFiles.Add(OutputFile(drwOut, "SLDDRW"));
            drawingPdfPath = pdfOut;
            if (pdfOut != null) generatedFiles.Add(OutputFile(pdfOut, "PDF"));
        }

        // ── 1. Pieza ────────────────────────────────────────────────────────
        // master → pieza: se abre el master y se guarda como el documento derivado.
        if (genPart)
        {
            // A missing master skips the part without error; in simulation the template path is
            // used without checking that it exists.
            var partMaster = await TryGetMasterPathAsync(job, instance.ModelsPath, "Part");
            if (partMaster != null)
            {
                if (!_swOptions.SimulationMode && !File.Exists(partMaster))
                {
                    throw new FileNotFoundException(
                        $"Part master does not exist on disk: {partMaster}", partMaster);
                }

                partMasterPath = partMaster;
                partPath = Path.Combine(jobDir, $"{docName}.SLDPRT");
                // In the coupled path the drawing call receives partPath as its part output, so no
                // separate GeneratePartAsync runs.
                if (coupleDrawingToPart)
                {
                    _logger.LogInformation(
                        "Job {JobId}: la pieza se genera con el plano, en una sola pasada",
                        job.Id);
                    await GenerateDrawingAsync();
                }
                else
                {
                    await _solidWorksService.GeneratePartAsync(partMaster, calculatedVars, dimUnits, partPath,
                        partCustomizations, cancellationToken);
                }
                generatedModelPath = partPath;
                // Inserted at the front so the part entry comes before the SLDDRW and PDF entries
                // that a coupled drawing has already added.
                generatedFiles.Insert(0, OutputFile(partPath, "SLDPRT"));
            }
            else
            {
                // Sin master de pieza no hay documento pieza que generar.
                _logger.LogInformation("Job {JobId}: no hay master Part registrado — se omite pieza", job.Id);
            }
        }
        
        // ── 2. Ensamblaje ───────────────────────────────────────────────────
        // master → ensamblaje: se abre el master, se aplican sus customizaciones y se guarda
        // como el documento derivado.
        if (genAssembly)
        {
            var asmMaster = await TryGetMasterPathAsync(job, instance.ModelsPath, "Assembly");
            if (asmMaster != null)
            {
                if (!_swOptions.SimulationMode && !File.Exists(asmMaster))
                {
                    throw new FileNotFoundException(
                        $"Assembly master does not exist on disk: {asmMaster}", asmMaster);
                }

                asmPath = Path.Combine(jobDir, $"{docName}.SLDASM");
                _logger.LogInformation(
                    "Job {JobId}: generando ensamblaje {Master} → {Output}",
                    job.Id, asmMaster, asmPath);
                // Passes the derived part path (null if no part was generated) and the part master
                // path, so the assembly can refer to the new part.
                await _solidWorksService.GenerateAssemblyAsync(
                    asmMaster, calculatedVars, dimUnits, asmPath, generatedModelPath, partMasterPath,
                    assemblyCustomizations, cancellationToken);
                // ??= keeps the part as the reference document when both part and assembly were
                // generated.
                generatedModelPath ??= asmPath;
                // The size is 0 when the file is absent, as in simulation; the check in
                // ProcessJobAsync decides whether that fails the job.
                generatedFiles.Add(new GeneratedFile
                {
                    FileName = Path.GetFileName(asmPath),
                    FilePath = asmPath,
                    FileType = "SLDASM",
                    FileSizeBytes = File.Exists(asmPath) ? new FileInfo(asmPath).Length : 0
                });
            }
            else
            {
                _logger.LogInformation("Job {JobId}: no hay master Assembly registrado — se omite ensamblaje", job.Id);
            }
        }

        // Sin ningún documento SolidWorks (ni pieza ni ensamblaje) no hay vistas ni hoja que
        // generar. Hacerlo visible aquí evita un job "completado" que en realidad no produjo nada útil.
        if (generatedModelPath is null)
        {
            // Covers both disabled part/assembly flags and missing masters; the job fails instead
            // of completing with an empty file list.
            throw new InvalidOperationException(
                $"No SolidWorks document was generated for '{job.ProjectCode}'. Check the project output settings (Part/Assembly) and that the masters are registered.");
        }

        // Documento de referencia de las exportaciones: la pieza; sin pieza, el ensamblaje.
        var partOrAsmPath = generatedModelPath ?? Path.Combine(jobDir, $"{docName}.SLDPRT");

        // ── 3. Plano ────────────────────────────────────────────────────────
        // Sólo si no se generó ya junto con la pieza.
        if (coupleDrawingToPart && drawingOutputPath is null)
        {
            // Runs when the part step did not couple the drawing, for example with no part master
            // or genPart false; the drawing then gets the assembly path.
            await GenerateDrawingAsync();
        }

        // ── 4. Exportaciones: formatos por proyecto ─────────────────────────
        // Cada formato sale del documento de su DocumentType generado en este job; el PDF
        // que el plano ya dejó no se duplica.
        if (!_swOptions.SimulationMode)
        {
            // Each export fails on its own: errors are logged and skipped, except a lost
            // SolidWorks connection, which propagates to the retry loop in ProcessJobAsync.
            foreach (var exportRequest in exportPlan)
            {
                try
                {
                    // Any DocumentType other than assembly, drawing or part exports from the
                    // reference document, the part or else the assembly.
                    var source = exportRequest.DocumentType.ToLowerInvariant() switch
                    {
                        "assembly" => asmPath,
                        "drawing" => drawingOutputPath,
                        "part" => partPath,
                        _ => partOrAsmPath,
                    };
                    if (source is null)
                    {
                        _logger.LogWarning("El formato {Format} sale del {DocType}, que no se generó en este job — se omite",
                            exportRequest.Format, exportRequest.DocumentType);
                        continue;
                    }
                    // The PDF that came back with the drawing is already listed, so a PDF request
                    // on the drawing is skipped.
                    if (drawingPdfPath is not null
                        && string.Equals(source, drawingOutputPath, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(exportRequest.Format, "PDF", StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.LogDebug("El PDF del plano ya se generó con él — no se exporta dos veces");
                        continue;
                    }
                    // Only exports from the reference document use the bare name. Example: with a
                    // part generated, an assembly export becomes docName + "_Assembly" +
                    // Extension, and a part export becomes docName + Extension.
                    var suffix = string.Equals(source, partOrAsmPath, StringComparison.OrdinalIgnoreCase)
                        ? string.Empty
                        : $"_{exportRequest.DocumentType}";
                    var exportPath = Path.Combine(jobDir, $"{docName}{suffix}{exportRequest.Extension}");
                    // Paths are compared ignoring case, so two requests resolving to the same file
                    // export it once.
                    if (generatedFiles.Any(f => string.Equals(f.FilePath, exportPath, StringComparison.OrdinalIgnoreCase)))
                    {
                        _logger.LogDebug("{Path} ya se generó en este job — no se exporta dos veces", exportPath);
                        continue;
                    }
                    await _solidWorksService.ExportAsync(source, exportPath, exportRequest.OptionsJson, cancellationToken);
                    generatedFiles.Add(new GeneratedFile
                    {
                        FileName = Path.GetFileName(exportPath),
                        FilePath = exportPath,
                        FileType = exportRequest.Format.ToUpperInvariant(),
                        FileSizeBytes = File.Exists(exportPath) ? new FileInfo(exportPath).Length : 0
                    });
                }
                catch (Exception ex) when (!SolidWorksConnection.IsLost(ex))
                {
                    _logger.LogWarning(ex, "Failed to export {Format} for job {JobId}", exportRequest.Format, job.Id);
                }
            }
        }

        return generatedFiles;
    }

    /// <summary>
    /// Only engines with a registered adapter can report busy; a null engine or an engine with no
    /// adapter, including SolidWorks unless an adapter carries that name, counts as free.
    /// </summary>
    private async Task<bool> IsEngineBusyAsync(GenerationJob job, CancellationToken cancellationToken)
    {
        if (job.CadEngine == null || !_cadEngines.TryGetValue(job.CadEngine, out var engine))
        {
            return false;
        }

        // The adapter is asked on every poll; the set below only controls when a transition is
        // logged.
        var busy = await engine.IsBusyAsync(cancellationToken);
        if (!busy)
        {
            if (_busyEngines.Remove(job.CadEngine))
            {
                _logger.LogInformation("{Engine} is available again; processing its pending jobs", job.CadEngine);
            }

            return false;
        }

        if (_busyEngines.Add(job.CadEngine))
        {
            _logger.LogInformation("{Engine} is busy; its jobs stay pending until it is available", job.CadEngine);
        }

        _logger.LogDebug("Job {JobId} stays pending while {Engine} is busy", job.Id, job.CadEngine);
        return true;
    }

    /// <summary>Renews ownership of the job with periodic heartbeats while CAD runs.</summary>
    private async Task KeepAliveAsync(Guid id, Guid executionId, CancellationToken cancellationToken)
    {
        // The first heartbeat goes out 20 seconds after the claim, not immediately.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(20));
        // On cancellation WaitForNextTickAsync throws OperationCanceledException, which the
        // finally block in ProcessJobAsync absorbs.
        while (await timer.WaitForNextTickAsync(cancellationToken))
        {
            try
            {
                await _apiClient.HeartbeatAsync(id, executionId, cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not renew job {JobId} heartbeat", id);
            }
        }
    }

    /// <summary>Confirms the API still recognizes this execution as the job's owner.</summary>
    private async Task EnsureStillOwnedAsync(Guid id, Guid executionId, CancellationToken cancellationToken)
    {
        try
        {
            // Any failure other than 409 propagates unchanged and fails the job before promotion.
            await _apiClient.HeartbeatAsync(id, executionId, cancellationToken);
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
        {
            throw new InvalidOperationException(
                "The job is no longer owned by this execution; its outputs stay in the attempt directory.", ex);
        }
    }

    /// <summary>
    /// Deletes the attempt directory, then its parent job-id folder when empty; jobDir above both
    /// is left in place.
    /// </summary>
    private void RemoveAttemptDirectory(string attemptDirectory)
    {
        try
        {
            Directory.Delete(attemptDirectory, recursive: true);
            var parent = Path.GetDirectoryName(attemptDirectory)!;
            if (!Directory.EnumerateFileSystemEntries(parent).Any())
            {
                Directory.Delete(parent);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not remove CAD attempt directory {Directory}", attemptDirectory);
        }
    }

    /// <summary>
    /// The size is 0 when the file does not exist, so listing a file never throws.
    /// </summary>
    private static GeneratedFile OutputFile(string path, string fileType) =>
        new()
        {
            FileName = Path.GetFileName(path),
            FilePath = path,
            FileType = fileType,
            FileSizeBytes = File.Exists(path) ? new FileInfo(path).Length : 0
        };

    /// <summary>
    /// Calculated values overwrite inputs with the same key, using the default case-sensitive key
    /// comparison. Example: input L = 10 and calculated L = 12 give L = 12.
    /// </summary>
    internal static Dictionary<string, object?> MergeJobValues(GenerationJob job)
    {
        var combined = new Dictionary<string, object?>();
        foreach (var kv in job.InputVariables)
        {
            combined[kv.Key] = Normalize(kv.Value);
        }

        foreach (var kv in job.CalculatedVariables)
        {
            combined[kv.Key] = Normalize(kv.Value);
        }
        return combined;
    }

    /// <summary>
    /// JSON numbers become long when they fit Int64, otherwise double: 5 gives 5L and 5.5 gives
    /// 5.5. Strings and booleans unwrap; objects, arrays and null fall through to el.ToString().
    /// Non-JsonElement values pass through untouched.
    /// </summary>
    private static object? Normalize(object? value) => value is JsonElement el
        ? el.ValueKind switch
        {
            JsonValueKind.Number => el.TryGetInt64(out var l) ? l : el.GetDouble(),
            JsonValueKind.String => el.GetString() ?? string.Empty,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => el.ToString()
        }
        : value;

    /// <summary>
    /// Resuelve una ruta relativa del modelo contra la carpeta de modelos de la instancia o,
    /// si no la hay, contra la carpeta _Models del proyecto.
    /// </summary>
    private string ResolveModelPath(string relative, string projectCode, string? modelsPath)
    {
        // Absolute paths are used as given; relative ones are combined with the instance folder or
        // the project models folder.
        if (Path.IsPathRooted(relative)) return relative;

        var baseDir = string.IsNullOrWhiteSpace(modelsPath)
            ? _storage.GetProjectModelsPath(projectCode)
            : modelsPath;
        return Path.Combine(baseDir, relative);
    }

    /// <summary>
    /// Lee un valor booleano que puede llegar como <see cref="JsonElement"/> (orígenes API / DB)
    /// o ya como bool / int / string. Un JsonElement con ValueKind.False también cuenta como false.
    /// </summary>
    private static bool AsBool(object? v)
    {
        // A JsonElement counts as true only when its kind is True, so a JSON string "true" or the
        // number 1 reads as false here.
        if (v is JsonElement el) return el.ValueKind == JsonValueKind.True;
        if (v is bool b) return b;
        // Convert.ToBoolean gives false for null, parses "true"/"false" ignoring case, treats
        // nonzero numbers as true, and throws FormatException for other strings, which fails the
        // job.
        return Convert.ToBoolean(v);
    }

    /// <summary>
    /// Lee el path del master registrado del tipo de documento especificado; null si no hay
    /// ninguno o la consulta falla.
    /// En modo simulación mapea directo al template genérico de ese tipo.
    /// </summary>
    private async Task<string?> TryGetMasterPathAsync(GenerationJob job, string? modelsPath, string documentType)
    {
        // Simulation skips the API and the instance models path; any type other than Assembly or
        // Drawing maps to the .SLDPRT template.
        if (_swOptions.SimulationMode)
        {
            // En simulación se usan los templates genéricos del tipo (SLDASM/SLDDRW/SLDPRT).
            var ext = documentType switch
            {
                "Assembly" => ".SLDASM",
                "Drawing" => ".SLDDRW",
                _ => ".SLDPRT"
            };
            return Path.Combine(_storage.GetProjectModelsPath(job.ProjectCode), $"template{ext}");
        }

        // Consulta master particular al API por tipo. documentType = "Part"/"Assembly"/"Drawing".
        if (job.ProjectId == Guid.Empty)
        {
            // This check reads job.ProjectId, while the capture lookups above read
            // instance.ProjectId.
            return null;
        }

        try
        {
            var response = await _apiClient.GetMasterModelAsync(job.ProjectId, documentType);
            if (!response.Success || response.Data == null)
            {
                return null;
            }
            var relativePath = response.Data.RelativePath;
            // Resolution matches ResolveModelPath: rooted paths as given, otherwise under the
            // instance models path or the project models folder.
            if (Path.IsPathRooted(relativePath)) return relativePath;
            var baseDir = string.IsNullOrWhiteSpace(modelsPath)
                ? _storage.GetProjectModelsPath(job.ProjectCode)
                : modelsPath;
            return Path.Combine(baseDir, relativePath);
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // 404 means no master of that type is registered, so it returns null without logging;
            // other errors are logged and also return null.
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al obtener master {DocType} para job {JobId}", documentType, job.Id);
            return null;
        }
    }
}
