using System.Globalization;
using Microsoft.Extensions.Logging;
using SyviRa.Core.Operations;
using SyviRa.SwWorker.Models;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Traduce la captura plana que manda SyviRa.Solidworks a las
/// variables que el worker aplica sobre el documento.
///
/// Es la pieza que une a los dos procesos: la API guarda propiedades,
/// salidas y operaciones con su <b>alias</b> y su <b>documento</b>
/// (Master o Configuración), y aquí se convierten en cambios concretos
/// sobre el .SLDASM/.SLDPRT. Se aísla de SolidWorks y de los juegos de
/// captura para poder probarla sin abrir nada.
///
/// <para><b>Qué manda sobre qué:</b></para>
/// <list type="bullet">
///   <item><description>
///     Una propiedad puede quedar vacía: entonces manda la del
///     documento y no se toca.
///   </description></item>
///   <item><description>
///     Los parámetros de una operación suprimida no se aplican; en una
///     operación activa se valida el resultado con
///     <c>OperationOptionsValidator.Validate</c>.
///   </description></item>
/// </list>
/// </summary>
internal static class CaptureBinder
{
    /// <summary>
    /// Lo que hay que aplicar sobre el documento capturado.
    /// </summary>
    public static ModelCustomizations Build(
        IEnumerable<CustomPropertyInfoDto> properties,
        IEnumerable<FeatureInfoDto> features,
        IReadOnlyDictionary<string, object> variables,
        string documentType,
        ILogger logger)
    {
        // Keys are copied into a case-insensitive dictionary so an alias, native name or token
        // matches whatever casing the capture used; with duplicate keys differing only in case,
        // the last one enumerated wins.
        var lookup = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<string, object> entry in variables)
        {
            lookup[entry.Key] = entry.Value;
        }

        var custom = new List<CustomPropertyValue>();
        foreach (CustomPropertyInfoDto property in properties.Where(
            p => AppliesTo(p.IsMaster, p.DocumentType, documentType)))
        {
            // The alias is tried first and the native name second; a key present with a null value
            // counts as absent, so the default value applies.
            object? value = Resolve(lookup, property.Alias, property.SwName);
            string? formatted = value is null
                ? property.DefaultValue
                : FormatValue(value, property.PropertyType);

            // Null here means no variable and no default: the property is left out so the document
            // keeps its own value rather than being blanked.
            if (formatted is null)
            {
                logger.LogDebug(
                    "Propiedad {Name} sin variable ni valor por defecto — " +
                    "se deja la del master", property.SwName);
                continue;
            }

            custom.Add(new CustomPropertyValue(
                property.SwName, property.Configuration,
                property.PropertyType, formatted));
        }

        var featureStates = new List<FeatureState>();
        var operations = new List<OperationControl>();

        foreach (FeatureInfoDto feature in features.Where(
            f => AppliesTo(f.IsMaster, f.DocumentType, documentType)))
        {
            // Feature state follows the same alias-then-native-name lookup as properties, so one
            // variable can name a feature either way.
            object? value = Resolve(lookup, feature.Alias, feature.SwName);

            // Un estado tiene que existir: una consulta no puede dejar
            // la configuración a media.
            bool? suppressed =
                value is null ? feature.DefaultSuppressed : AsBoolean(value);

            // A value that AsBoolean cannot read (for example "maybe") falls back to the captured
            // state instead of failing the whole build.
            if (suppressed is null)
            {
                logger.LogWarning(
                    "El valor '{Value}' de {Alias} no dice si el feature va " +
                    "suprimido; se usa el estado capturado ({Default})",
                    Unwrap(value), feature.Alias, feature.DefaultSuppressed);
                suppressed = feature.DefaultSuppressed;
            }

            featureStates.Add(new FeatureState(feature.SwName, suppressed.Value));

            if (feature.OperationOptions is not null)
            {
                // The captured options are checked before any user value is merged, so a broken
                // capture is reported as such and not blamed on the requested values.
                IReadOnlyList<string> preflight = OperationOptionsValidator
                    .Validate(feature.OperationOptions);
                if (preflight.Count > 0)
                {
                    throw new InvalidOperationException(
                        $"Invalid operation capture '{feature.Alias}': " +
                        string.Join("; ", preflight));
                }
                // A parameter sharing the suppression alias or native name would read the same
                // variable as the feature's suppressed state, so one value would drive both; this
                // is rejected up front.
                if (feature.OperationOptions.Parameters.Any(p =>
                    string.Equals(p.Alias, feature.Alias,
                        StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p.Alias, feature.SwName,
                        StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException(
                        "Operation parameter aliases must not overlap the " +
                        "operation suppression alias or native name.");
                }

                // A suppressed operation is passed on with its captured options and no overrides,
                // so requested parameter values are ignored and never validated.
                if (suppressed.Value)
                {
                    operations.Add(new OperationControl(
                        feature.SwName, feature.OperationOptions,
                        Array.Empty<string>()));
                    continue;
                }

                var overridden = new List<string>();
                List<OperationParameter> parameters = feature.OperationOptions.Parameters
                    .Select(parameter =>
                    {
                        // A parameter with no variable keeps its captured default and is not
                        // marked as overridden.
                        if (!lookup.TryGetValue(parameter.Alias, out object? rawValue))
                        {
                            return parameter;
                        }
                        // Present-but-null is an error here, unlike properties and features, where
                        // null falls back to the default; a JSON null element counts the same as a
                        // CLR null.
                        if (rawValue is null
                            || (rawValue is System.Text.Json.JsonElement operationValueElement
                                && operationValueElement.ValueKind
                                    == System.Text.Json.JsonValueKind.Null))
                        {
                            throw new InvalidOperationException(
                                $"Operation parameter '{parameter.Alias}' " +
                                "cannot be null.");
                        }
                        string requested = Unwrap(rawValue);
                        // Boolean text is normalised to lowercase "true"/"false" so "True"
                        // compares equal to a captured "true" and is not counted as an override.
                        if (parameter.ValueType == "boolean"
                            && bool.TryParse(requested, out bool parsedBoolean))
                        {
                            requested = parsedBoolean ? "true" : "false";
                        }
                        // A value equal to the default is not an override; only real changes reach
                        // the overridden list that ResolveTypeAndEnd reads.
                        if (EquivalentOperationValue(parameter, requested))
                        {
                            return parameter;
                        }
                        overridden.Add(parameter.Key);
                        return parameter with { DefaultValue = requested };
                    })
                    .ToList();

                OperationParameter? requestedType = parameters.FirstOrDefault(
                    p => p.Key == "Type");
                OperationParameter? requestedEnd = parameters.FirstOrDefault(
                    p => p.Key == "EndCondition");
                // Type and EndCondition are reconciled only when both exist and both parse as
                // invariant integers; otherwise they pass through unchanged to the final
                // validation.
                if (requestedType is not null && requestedEnd is not null
                    && int.TryParse(
                        requestedType.DefaultValue,
                        NumberStyles.Integer,
                        CultureInfo.InvariantCulture,
                        out int type)
                    && int.TryParse(
                        requestedEnd.DefaultValue,
                        NumberStyles.Integer,
                        CultureInfo.InvariantCulture,
                        out int end))
                {
                    (type, end) = HoleWizardOperationSet.ResolveTypeAndEnd(
                        type, end,
                        overridden.Contains("Type"),
                        overridden.Contains("EndCondition"));
                    // The parameters are rebuilt with the resolved pair so the later validation
                    // sees the combination that will actually be applied.
                    parameters = parameters.Select(p => p.Key switch
                    {
                        "Type" =>
                            p with { DefaultValue = type.ToString(
                                CultureInfo.InvariantCulture) },
                        "EndCondition" =>
                            p with { DefaultValue = end.ToString(
                                CultureInfo.InvariantCulture) },
                        _ => p
                    }).ToList();
                }

                OperationOptions effective = feature.OperationOptions with
                {
                    Parameters = parameters
                };
                // Validation runs again on the merged values, and any error throws and aborts the
                // whole build rather than dropping this one operation.
                IReadOnlyList<string> errors = OperationOptionsValidator
                    .Validate(effective);
                if (errors.Count > 0)
                {
                    throw new InvalidOperationException(
                        $"Invalid operation values for '{feature.Alias}': " +
                        string.Join("; ", errors));
                }
                operations.Add(new OperationControl(
                    feature.SwName, effective, overridden));
            }
        }

        return new ModelCustomizations
        {
            CustomProperties = custom,
            Features = featureStates,
            Operations = operations
        };
    }

    /// <summary>
    /// Traduce los tokens de modelo a la decisión sobre cada uno. Que un
    /// token no llegue en la captura no es un error: el componente se
    /// queda como está en el master.
    /// </summary>
    public static IReadOnlyList<ComponentReplacement> BuildReplacements(
        IEnumerable<ReplacementModelInfoDto> models,
        IReadOnlyDictionary<string, object> variables,
        Func<string, string> resolvePath,
        ILogger logger)
    {
        var lookup = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<string, object> entry in variables)
        {
            lookup[entry.Key] = entry.Value;
        }

        var result = new List<ComponentReplacement>();

        foreach (ReplacementModelInfoDto model in models)
        {
            // A token with no candidate models can never be swapped, so it is skipped before its
            // variable is read.
            if (model.Paths.Count == 0)
            {
                logger.LogWarning(
                    "El token {Token} no tiene modelos asociados — se ignora",
                    model.Token);
                continue;
            }

            // Las opciones se comparan por nombre de archivo: la captura no
            // debería saber dónde vive cada modelo en el disco del usuario.
            List<string> paths = model.Paths.Select(resolvePath).ToList();

            // A missing or null token variable keeps the master component and produces no
            // replacement entry.
            if (!lookup.TryGetValue(model.Token, out object? value) || value is null)
            {
                logger.LogDebug(
                    "Token {Token} sin variable — se queda el componente del master",
                    model.Token);
                continue;
            }

            string wanted = Unwrap(value).Trim();
            // A blank or whitespace choice is treated as "no change", without a warning.
            if (wanted.Length == 0)
            {
                continue;
            }

            // An exact file-name match wins; only without one does the first ends-with match in
            // capture order apply, so "A.SLDPRT" picks "A.SLDPRT" over "XA.SLDPRT".
            string? selected = paths.FirstOrDefault(path =>
                    string.Equals(Path.GetFileName(path), wanted, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(path), wanted, StringComparison.OrdinalIgnoreCase))
                ?? paths.FirstOrDefault(path => Matches(path, wanted));
            if (selected is null)
            {
                logger.LogWarning(
                    "El token {Token} vale '{Value}', que no es ninguno de sus " +
                    "modelos ({Options}) — se queda el componente del master",
                    model.Token, wanted, string.Join(", ", paths.Select(Path.GetFileName)));
                continue;
            }

            result.Add(new ComponentReplacement(model.Token, paths, selected));
        }

        return result;
    }

    /// <summary>
    /// El valor escogido se acepta como nombre de archivo, con o sin
    /// extensión, o como final de la ruta.
    /// </summary>
    private static bool Matches(string path, string wanted) =>
        string.Equals(Path.GetFileName(path), wanted, StringComparison.OrdinalIgnoreCase)
        || string.Equals(Path.GetFileNameWithoutExtension(path), wanted, StringComparison.OrdinalIgnoreCase)
        || path.EndsWith(wanted, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Exportaciones efectivas: de los formatos que pide el proyecto, las
    /// del master que siguen habilitadas, más las pedidas que la captura
    /// no contiene, que se pasan sin tipo de documento y con opciones vacías.
    /// </summary>
    public static IReadOnlyList<ExportRequest> BuildExportPlan(
        IEnumerable<FileFormatInfoDto> captured,
        string? requestedFormats,
        ILogger logger)
    {
        // Example: "step, PDF,,Step" becomes ["step", "PDF"]; blank entries are dropped and
        // duplicates are removed without regard to case, keeping the first spelling.
        List<string> requested = (requestedFormats ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (requested.Count == 0) return Array.Empty<ExportRequest>();

        IReadOnlyList<ExportRequest> exports = BuildExports(captured, logger);
        // Master formats are gathered whether enabled or not, so a disabled one can be told apart
        // from a format the capture never had.
        HashSet<string> available = captured
            .Where(f => f.IsMaster)
            .Select(f => f.Format)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var plan = new List<ExportRequest>();
        foreach (string format in requested)
        {
            // Unsupported formats are dropped here before any lookup, so the plan only holds
            // formats with a known extension.
            string? extension = ExtensionFor(format);
            if (extension is null)
            {
                logger.LogWarning(
                    "El formato '{Format}' no está soportado por el worker — se omite",
                    format);
                continue;
            }

            List<ExportRequest> matching = exports
                .Where(e => string.Equals(e.Format, format, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Every enabled master entry for the format is added, so one format captured for
            // several document types yields one request each.
            if (matching.Count > 0)
            {
                plan.AddRange(matching);
                continue;
            }

            // Deshabilitado por el usuario en la captura: no exportable,
            // y no es un fallo de exportación sino una elección visible.
            if (available.Contains(format))
            {
                logger.LogInformation(
                    "El formato {Format} está pedido en el proyecto pero " +
                    "deshabilitado en la captura — se omite", format);
                continue;
            }

            // Fallback request with an empty document type and "{}" options, for formats requested
            // by the project but not present in the capture.
            plan.Add(new ExportRequest(format, extension, string.Empty, "{}"));
        }
        return plan;
    }

    /// <summary>
    /// Exportaciones desde el juego de formatos capturado.
    /// </summary>
    private static IReadOnlyList<ExportRequest> BuildExports(
        IEnumerable<FileFormatInfoDto> formats,
        ILogger logger)
    {
        var exports = new List<ExportRequest>();

        foreach (FileFormatInfoDto f in formats.Where(f => f.IsMaster))
        {
            // Disabled entries are dropped here; BuildExportPlan then sees no match and logs them
            // as a user choice.
            if (!f.Enabled)
            {
                logger.LogDebug("Formato {Format} capturado pero deshabilitado — se omite", f.Format);
                continue;
            }

            string? extension = ExtensionFor(f.Format);
            if (extension is null)
            {
                logger.LogWarning(
                    "El formato capturado '{Format}' no está soportado por el worker — se omite",
                    f.Format);
                continue;
            }

            // Blank options JSON becomes "{}" so later code always receives an object literal.
            exports.Add(new ExportRequest(
                f.Format, extension, f.DocumentType,
                string.IsNullOrWhiteSpace(f.OptionsJson) ? "{}" : f.OptionsJson));
        }

        return exports;
    }

    /// <summary>
    /// Extensión de salida para cada formato capturado por SolidWorks.
    /// Cerrar el conjunto a los formatos realmente exportables evita que un
    /// proyecto genere promesas de archivo que el worker no puede cumplir.
    /// </summary>
    public static string? ExtensionFor(string format) => format.Trim().ToUpperInvariant() switch
    {
        "STEP" => ".STEP",
        "DXF" => ".DXF",
        "PDF" => ".PDF",
        "IGES" => ".IGS",
        "STL" => ".STL",
        "PARASOLID" => ".X_T",
        _ => null
    };

    // ------------------------------------------------------------ helpers

    /// <summary>
    /// Qué captura toca cada documento: sólo la del master capturada en ese
    /// mismo tipo de documento.
    /// </summary>
    private static bool AppliesTo(bool isMaster, string? capturedIn, string documentType)
        => isMaster && string.Equals(capturedIn, documentType,
            StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Compara el valor pedido con el valor por defecto según el tipo
    /// declarado en la captura. Número e integer se comparan numéricamente,
    /// no por texto: -0 y 0 no cuentan como cambio.
    /// </summary>
    private static bool EquivalentOperationValue(
        OperationParameter parameter,
        string requested)
    {
        // Example: default "0" and requested "-0" parse to equal doubles, so this is not an
        // override; NaN or infinity on either side always counts as a change.
        if ((parameter.ValueType == "number"
                || parameter.ValueType == "integer")
            && double.TryParse(
                parameter.DefaultValue,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out double defaultValue)
            && double.TryParse(
                requested,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out double requestedValue))
        {
            return double.IsFinite(defaultValue)
                && double.IsFinite(requestedValue)
                && defaultValue == requestedValue;
        }
        // Other types, and numbers that fail to parse, are compared as exact, case-sensitive text.
        return string.Equals(parameter.DefaultValue, requested, StringComparison.Ordinal);
    }

    private static object? Resolve(
        IReadOnlyDictionary<string, object> variables, string alias, string swName)
    {
        if (!string.IsNullOrWhiteSpace(alias)
            && variables.TryGetValue(alias, out object? byAlias)
            && byAlias is not null
            && byAlias is not System.Text.Json.JsonElement { ValueKind: System.Text.Json.JsonValueKind.Null })
        {
            return byAlias;
        }

        if (!string.IsNullOrWhiteSpace(swName)
            && variables.TryGetValue(swName, out object? bySwName)
            && bySwName is not null
            && bySwName is not System.Text.Json.JsonElement { ValueKind: System.Text.Json.JsonValueKind.Null })
        {
            return bySwName;
        }

        return null;
    }

    /// <summary>
    /// SolidWorks guarda y compara los custom properties en texto. Yes/No se
    /// expresa en inglés, las fechas en un formato única y los números en
    /// invariante, para que el PDM y los notas de dibujo no dependan de la
    /// configuración regional del equipo que capturó.
    /// </summary>
    internal static string FormatValue(object value, string propertyType) =>
        propertyType.ToLowerInvariant() switch
        {
            "yesno" => AsBoolean(value) is { } b ? (b ? "Yes" : "No") : Unwrap(value),
            "number" or "double" => AsNumber(value) is { } n
                ? n.ToString(CultureInfo.InvariantCulture) : Unwrap(value),
            "date" => value is DateTime d ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : Unwrap(value),
            _ => Unwrap(value)
        };

    /// <summary>
    /// Acepta los dos vocabularios con que puede llegar el estado: lo que
    /// manda la aplicación web (booleanos JSON) y lo que escribe un usuario
    /// en una celda (le importa el estado, no el idioma).
    /// </summary>
    internal static bool? AsBoolean(object? value)
    {
        // Null, a JSON null and unrecognised text all return null, which callers treat as "no
        // decision" rather than false.
        if (value is null) return null;
        if (value is bool b) return b;
        if (value is System.Text.Json.JsonElement { ValueKind: System.Text.Json.JsonValueKind.True }) return true;
        if (value is System.Text.Json.JsonElement { ValueKind: System.Text.Json.JsonValueKind.False }) return false;
        if (value is System.Text.Json.JsonElement { ValueKind: System.Text.Json.JsonValueKind.Null }) return null;

        // Any nonzero number means true, so "0" is false and "2" or "-1" are true.
        if (AsNumber(value) is { } number) return Math.Abs(number) > double.Epsilon;

        return Unwrap(value).Trim().ToLowerInvariant() switch
        {
            "true" or "yes" or "si" or "sí" or "suppressed" or "y" => true,
            "no" or "false" or "unsuppressed" or "n" => false,
            _ => null
        };
    }

    private static double? AsNumber(object value)
    {
        if (value is System.Text.Json.JsonElement element)
        {
            // A JSON string holding digits is not treated as a number here; it fails this check
            // and returns null.
            return element.ValueKind == System.Text.Json.JsonValueKind.Number
                && element.TryGetDouble(out double j) ? j : null;
        }

        // Contar = 0 / Activo = True / Activo = 1: un booleano nunca es un
        // número, por más que .NET lo convierta cuando al usuario le convenga.
        if (value is bool) return null;

        // NumberStyles.Any also accepts thousands separators and currency symbols in invariant
        // culture, so "1,000" reads as 1000.
        return double.TryParse(Unwrap(value), NumberStyles.Any, CultureInfo.InvariantCulture, out double n)
            ? n : null;
    }

    /// <summary>
    /// Booleans are lowercased explicitly because bool.ToString gives "True"; IFormattable values
    /// use invariant culture so decimals always use a dot.
    /// </summary>
    private static string Unwrap(object? value) => value switch
    {
        null => string.Empty,
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty
    };
}
