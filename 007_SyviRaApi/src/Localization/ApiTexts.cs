/*
 * Keeps a fixed catalog of API response messages, each with an English and a Spanish text, and
 * converts a message already produced in either language into the requested language. On first
 * use, reflection collects every public static ApiText field of the class. A private Index then
 * files their texts into an ordinal dictionary when they have no format placeholders, and into a
 * list of anchored regular expressions when they do. Translate and Find both go through that
 * Index. An exact hit wins; otherwise patterns are tried from most fixed text to least, and the
 * captured placeholder values become format arguments. Translate also runs each captured argument
 * through the same lookup, up to MaximumNesting levels deep, before handing everything to
 * ApiText.Format; input it cannot recognize comes back unchanged.
 */
using System.Reflection;
using System.Text.RegularExpressions;

namespace SyviRa.Api.Localization;

/// <summary>Catálogo bilingüe de los mensajes de respuesta de la API.</summary>
public static partial class ApiTexts
{
    /// <summary>
    /// Reflects over the public static fields whose declared type is exactly ApiText and pairs each
    /// field's name with its value. The catalog fields are declared further down and assigned
    /// during static initialization, so reading them eagerly here could see nulls. With Lazy, the
    /// factory only runs on the first .Value, after the type initializer has assigned every field.
    /// Lazy's default thread-safe mode also runs the factory once even when several threads ask at
    /// the same moment. The list keeps the order reflection returns, and Index inherits that order.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<KeyValuePair<string, ApiText>>> Entries = new(() =>
        typeof(ApiTexts).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(field => field.FieldType == typeof(ApiText))
            .Select(field => new KeyValuePair<string, ApiText>(field.Name, (ApiText)field.GetValue(null)!))
            .ToList());

    /// <summary>
    /// Built from the same entries on first use, so the regex construction and sorting inside Index
    /// happen once rather than on every call. Only the ApiText values are passed: field names play
    /// no part in lookup.
    /// </summary>
    private static readonly Lazy<Index> Lookup = new(() =>
        new Index(Entries.Value.Select(entry => entry.Value)));

    /// <summary>Todos los mensajes, identificados por el nombre de su campo.</summary>
    public static IReadOnlyList<KeyValuePair<string, ApiText>> All => Entries.Value;

    /// <summary>Traduce un mensaje del servidor al idioma pedido; si no se reconoce, lo devuelve tal cual.</summary>
    public static string Translate(string message, ApiLanguage language)
    {
        // English is looked up too, since texts written in Spanish (Es) are raised in Spanish.
        // Null and empty messages are returned as they are.
        if (string.IsNullOrEmpty(message))
            return message;

        // Depth 0 marks the top-level message. Index.Translate returns null when nothing in the
        // catalog matches, and the caller then gets the input string back. Free-form text, such as
        // an exception message that is not in the catalog, therefore passes through untranslated
        // instead of failing.
        return Lookup.Value.Translate(message, language, depth: 0) ?? message;
    }

    /// <summary>Busca el catálogo de un mensaje con o sin parámetros; devuelve null si no se reconoce.</summary>
    public static ApiText? Find(string message) => Lookup.Value.Find(message, out _);

    /// <summary>
    /// Bounds how far Translate recurses into captured arguments. The top message is depth 0, its
    /// arguments are looked up at depth 1, and theirs at depth 2, where the argument loop in
    /// Index.Translate is skipped. A value found at depth 2 is still formatted, but its own
    /// captured arguments stay verbatim.
    /// </summary>
    private const int MaximumNesting = 2;

    /// <summary>
    /// Hands the constructor the English text first and the Spanish second, together with
    /// ApiLanguage.English; most entries in this catalog are written with this helper.
    /// </summary>
    private static ApiText En(string english, string spanish) => new(english, spanish, ApiLanguage.English);
    /// <summary>
    /// Takes the Spanish text first at the call site but swaps the arguments, so the constructor
    /// still receives English first. The Index reads English and Spanish through the same
    /// properties whichever helper built the entry; only the ApiLanguage argument differs.
    /// </summary>
    private static ApiText Es(string spanish, string english) => new(english, spanish, ApiLanguage.Spanish);

    // ============================================================
    // Mensajes comunes
    // ============================================================
    public static readonly ApiText ErrorOccurred = En("An error occurred", "Se ha producido un error");
    /// <summary>
    /// Texts without placeholders, like this one, are found only when the whole message equals the
    /// English or the Spanish string exactly. ErrorOccurred being a prefix of this text has no
    /// effect, because there is no prefix or partial matching. The same sentence with an added
    /// period would be returned unchanged by Translate.
    /// </summary>
    public static readonly ApiText RequestFailed = En("An error occurred while processing your request", "Se ha producido un error al procesar la solicitud");
    public static readonly ApiText UnauthorizedAccess = En("Unauthorized access", "Acceso no autorizado");
    public static readonly ApiText ResourceNotFound = En("Resource not found", "No se ha encontrado el recurso");
    public static readonly ApiText InvalidPayload = En("Invalid payload", "Los datos enviados no son válidos");
    public static readonly ApiText NoFileUploaded = En("No file uploaded", "No se ha subido ningún archivo");
    public static readonly ApiText ProjectNotFound = En("Project not found", "No se ha encontrado el proyecto");
    public static readonly ApiText UserNotFound = En("User not found", "No se ha encontrado el usuario");
    public static readonly ApiText UserNotAuthenticated = En("User not authenticated", "Usuario no autenticado");
    public static readonly ApiText ModelNotFound = En("Model not found", "No se ha encontrado el modelo");
    public static readonly ApiText ModelInstanceNotFound = En("Model instance not found", "No se ha encontrado la instancia de modelo");
    public static readonly ApiText TemplateNotFound = En("Template not found", "No se ha encontrado la plantilla");
    public static readonly ApiText WorkspaceNotFound = En("Workspace not found", "No se ha encontrado el workspace");
    public static readonly ApiText InvalidProjectCode = En("Invalid project code", "El código de proyecto no es válido");
    /// <summary>
    /// The closing period is part of the key, so this sentence without it would not be recognized,
    /// while neighbouring entries such as ResourceNotFound carry no period at all.
    /// </summary>
    public static readonly ApiText OperationOptionsRequireHoleWizard = En("Operation options require a Hole Wizard feature.", "Las opciones de operación requieren una operación del Asistente para taladro.");
    public static readonly ApiText OperationAliasesMustDiffer = En("Operation parameter aliases must differ from the feature suppression alias.", "Los alias de los parámetros de la operación deben ser distintos del alias de supresión de la operación.");
    public static readonly ApiText ValidationFailed = En("Validation failed", "Los datos no son válidos");
    public static readonly ApiText ValidationProblemTitle = En("One or more validation errors occurred.", "Se han producido uno o varios errores de validación.");

    // ============================================================
    // Licencia
    // ============================================================
    public static readonly ApiText LicenseBlocksWork = En("Your SyviRa license does not allow this operation. Check the license status in Administration.", "La licencia de SyviRa no permite esta operación. Revisa el estado de la licencia en Administración.");
    public static readonly ApiText LicenseTrialExpired = En("The SyviRa evaluation period has ended. Activate a license to continue.", "El periodo de evaluación de SyviRa ha terminado. Activa una licencia para continuar.");
    public static readonly ApiText LicenseGraceExpired = En("The SyviRa license could not be validated in time. Check the server connection to the license service.", "No se ha podido validar a tiempo la licencia de SyviRa. Comprueba la conexión del servidor con el servicio de licencias.");
    /// <summary>
    /// Both sentences together form one key; a message carrying only the first sentence is not
    /// found, because exact lookup compares whole strings.
    /// </summary>
    public static readonly ApiText LicenseClockTampered = En("The server clock does not match the license. Correct the server date and time.", "El reloj del servidor no coincide con la licencia. Corrige la fecha y la hora del servidor.");

    // ============================================================
    // Modelos CAD, exportación y dependencias
    // ============================================================
    public static readonly ApiText CadBindingsArray = En("CAD parameter bindings must be an array.", "Las asociaciones de parámetros CAD deben ser un array.");
    public static readonly ApiText CadBindingsJsonInvalid = En("Invalid CAD parameter bindings JSON.", "El JSON de las asociaciones de parámetros CAD no es válido.");
    /// <summary>
    /// The number 500 is plain text outside braces, so Index stores this entry in the exact
    /// dictionary, and a message quoting any other limit would not be recognized.
    /// </summary>
    public static readonly ApiText CadBindingsLimit = En("A project supports at most 500 CAD parameter bindings.", "Un proyecto admite como máximo 500 asociaciones de parámetros CAD.");
    public static readonly ApiText CadBindingsIdentifiers = En("CAD bindings require valid variable and parameter identifiers.", "Las asociaciones CAD requieren identificadores de variable y de parámetro válidos.");
    public static readonly ApiText CadBindingsUnits = En("CAD parameter units must be mm, cm, m, in, deg, rad or empty.", "Las unidades de los parámetros CAD deben ser mm, cm, m, in, deg, rad o quedar vacías.");
    public static readonly ApiText CadBindingsDuplicate = En("CAD bindings cannot duplicate a variable or target parameter.", "Las asociaciones CAD no pueden repetir una variable ni un parámetro de destino.");
    public static readonly ApiText CadEngineUnsupported = En("Unsupported CAD engine. Choose SolidWorks, SolidCraft or Fusion.", "Motor CAD no admitido. Elige SolidWorks, SolidCraft o Fusion.");
    public static readonly ApiText CadCloudDrawingsFusionOnly = En("Native cloud drawing masters are supported only for Fusion.", "Los masters de planos nativos en la nube solo se admiten con Fusion.");
    public static readonly ApiText CadNativeMasterRequired = En("Select a native CAD master before generating this project.", "Selecciona un master CAD nativo antes de generar este proyecto.");
    public static readonly ApiText CadFusionMasterExtension = En("Fusion requires a self-contained .f3d master.", "Fusion requiere un master .f3d autocontenido.");
    public static readonly ApiText CadSolidCraftMasterExtension = En("SolidCraft requires a .sc or .solidcraft master.", "SolidCraft requiere un master .sc o .solidcraft.");
    public static readonly ApiText CadInvalidMasterPath = En("Invalid native CAD master path.", "La ruta del master CAD nativo no es válida.");
    /// <summary>
    /// Starting with {0} produces a pattern that opens with an unbounded lazy capture, so the
    /// engine name is whatever precedes the fixed tail. In English that tail, ' does not support
    /// native drawing or assembly output.', is 52 characters long, and this count sets its place in
    /// the pattern order.
    /// </summary>
    public static readonly ApiText CadNoNativeOutput = En("{0} does not support native drawing or assembly output.", "{0} no admite la generación nativa de planos ni de ensamblajes.");
    public static readonly ApiText CadFusionAssemblySelfContained = En("Fusion assemblies require a self-contained .f3d master.", "Los ensamblajes de Fusion requieren un master .f3d autocontenido.");
    public static readonly ApiText CadFusionAssemblyMasterRequired = En("Select a Fusion assembly master before generating an assembly.", "Selecciona un master de ensamblaje de Fusion antes de generar un ensamblaje.");
    public static readonly ApiText CadFusionDrawingMastersRequired = En("Select native Fusion drawing masters before generating drawings.", "Selecciona los masters de planos nativos de Fusion antes de generar planos.");
    /// <summary>
    /// A binding name that itself contains a quote is still captured whole. For the name a'b, the
    /// lazy group first tries a, finds the fixed text ' must reference does not follow, and grows
    /// until it does, yielding a'b.
    /// </summary>
    public static readonly ApiText CadBindingVariableMissing = En("CAD binding '{0}' must reference an existing numeric project variable.", "La asociación CAD '{0}' debe hacer referencia a una variable numérica existente del proyecto.");
    public static readonly ApiText CadExportFormats = En("SolidCraft and Fusion export formats must contain only STEP and STL, without duplicates.", "Los formatos de exportación de SolidCraft y Fusion solo pueden ser STEP y STL, sin repetirlos.");
    public static readonly ApiText CadJobInputsObject = En("Job inputs must be an object.", "Las entradas del trabajo deben ser un objeto.");
    public static readonly ApiText CadJobCalculatedObject = En("Job calculated values must be an object.", "Los valores calculados del trabajo deben ser un objeto.");
    /// <summary>
    /// Only 19 fixed characters remain once {0} is removed, so this template sorts after most
    /// others. A message that a longer template describes completely, and that happens to end in '
    /// must be a boolean.', is claimed by that longer template first.
    /// </summary>
    public static readonly ApiText CadFlagBoolean = En("{0} must be a boolean.", "{0} debe ser un valor booleano.");
    public static readonly ApiText CadOutputUnsupported = En("This engine does not support the requested native assembly or drawing output.", "Este motor no admite la generación nativa de ensamblajes o planos solicitada.");
    public static readonly ApiText CadFormatExports = En("__format_exports must be a comma-separated string containing STEP and/or STL.", "__format_exports debe ser un texto separado por comas con STEP, STL o ambos.");
    public static readonly ApiText CadVariableNotFinite = En("CAD variable '{0}' must have a finite numeric value before generation.", "La variable CAD '{0}' debe tener un valor numérico finito antes de generar.");
    public static readonly ApiText CadOutputRequired = En("Select native output, STEP or STL before generation.", "Selecciona una salida nativa, STEP o STL antes de generar.");
    public static readonly ApiText CadJobVariablesJson = En("Invalid CAD job variable JSON.", "El JSON de las variables del trabajo CAD no es válido.");
    public static readonly ApiText CadConfigurationsObject = En("CAD configurations must be an object.", "Las configuraciones CAD deben ser un objeto.");
    public static readonly ApiText CadConfigurationsJson = En("Invalid CAD configurations JSON.", "El JSON de las configuraciones CAD no es válido.");
    public static readonly ApiText CadConfigurationsComplete = En("CAD configurations require exact engine names and complete settings.", "Las configuraciones CAD requieren nombres de motor exactos y ajustes completos.");
    public static readonly ApiText FusionSetsArray = En("Fusion document sets must be an array.", "Los conjuntos de documentos de Fusion deben ser un array.");
    public static readonly ApiText FusionSetsJson = En("Invalid Fusion document sets JSON.", "El JSON de los conjuntos de documentos de Fusion no es válido.");
    public static readonly ApiText FusionSetsLimit = En("Fusion supports at most one document set for Part and one for Assembly.", "Fusion admite como máximo un conjunto de documentos para la pieza y otro para el ensamblaje.");
    public static readonly ApiText FusionSetsTargets = En("Fusion document sets require distinct Part or Assembly targets.", "Los conjuntos de documentos de Fusion requieren destinos distintos de pieza o ensamblaje.");
    public static readonly ApiText FusionSetsDesign = En("Select a saved, versioned Fusion design for each document set.", "Selecciona un diseño de Fusion guardado y con versión para cada conjunto de documentos.");
    public static readonly ApiText FusionSetsFolder = En("Select a valid Fusion destination folder.", "Selecciona una carpeta de destino de Fusion válida.");
    /// <summary>
    /// The range 'between one and twenty' is spelled out in words, so the text has no braces and is
    /// looked up only by exact comparison.
    /// </summary>
    public static readonly ApiText FusionSetsDrawings = En("Select between one and twenty native drawings for each Fusion design.", "Selecciona entre uno y veinte planos nativos para cada diseño de Fusion.");
    public static readonly ApiText FusionSetsDistinct = En("Fusion drawings require distinct saved files, names and safe output names.", "Los planos de Fusion requieren archivos guardados, nombres y nombres de salida seguros que no se repitan.");
    public static readonly ApiText FusionSetsFormats = En("Fusion drawing export formats must be distinct PDF and/or DWG.", "Los formatos de exportación de los planos de Fusion deben ser PDF, DWG o ambos, sin repetirlos.");

    // ============================================================
    // Validación y opciones de operaciones nativas del modelo
    // ============================================================
    public static readonly ApiText OperationProviderUnsupported = En("Unsupported operation provider.", "Proveedor de operación no admitido.");
    public static readonly ApiText OperationOptionsVersionUnsupported = En("Unsupported operation options version.", "Versión de opciones de operación no admitida.");
    /// <summary>
    /// Digits such as 1 and 32 outside braces are ordinary text to Placeholder; only {n}-style
    /// markers create captures, so this entry lives in the exact dictionary.
    /// </summary>
    public static readonly ApiText OperationParameterCount = En("Capture between 1 and 32 operation parameters.", "Captura entre 1 y 32 parámetros de operación.");
    public static readonly ApiText OperationParameterNull = En("Operation parameters cannot be null.", "Los parámetros de operación no pueden ser nulos.");
    public static readonly ApiText OperationParameterUnsupported = En("Unsupported Hole Wizard parameter.", "Parámetro del Asistente para taladro no admitido.");
    public static readonly ApiText OperationKeysUnique = En("Operation parameter keys must be unique.", "Las claves de los parámetros de operación no se pueden repetir.");
    public static readonly ApiText OperationAliasFormat = En("Operation parameter aliases must contain 1 to 100 non-control characters without surrounding whitespace.", "Los alias de los parámetros de operación deben tener de 1 a 100 caracteres, sin caracteres de control ni espacios al principio o al final.");
    public static readonly ApiText OperationAliasesUnique = En("Operation parameter aliases must be unique.", "Los alias de los parámetros de operación no se pueden repetir.");
    public static readonly ApiText OperationTypeOrUnit = En("Invalid type or unit for {0}.", "Tipo o unidad no válidos para {0}.");
    public static readonly ApiText OperationBlindOrThrough = En("The Hole Wizard type and end condition must both describe a blind hole or both describe a through hole.", "El tipo de taladro y la condición final deben describir los dos un taladro ciego o los dos un taladro pasante.");
    public static readonly ApiText OperationOptionsTooLong = En("Operation options exceed the maximum serialized length.", "Las opciones de operación superan la longitud máxima serializada.");
    public static readonly ApiText OperationValueInvalid = En("Invalid value for {0}.", "Valor no válido para {0}.");
    public static readonly ApiText OperationSizeRequired = En("A Hole Wizard size is required.", "Indica un tamaño del Asistente para taladro.");
    public static readonly ApiText OperationValueBoolean = En("{0} must be true or false.", "{0} debe ser true o false.");
    public static readonly ApiText OperationValueInteger = En("{0} must be an integer.", "{0} debe ser un número entero.");
    public static readonly ApiText OperationHoleTypes = En("Supported Hole Wizard types are 10 through 30 (plain, counterbored and countersunk holes).", "Los tipos de taladro admitidos van del 10 al 30 (taladros simples, refrentados y avellanados).");
    /// <summary>
    /// The (0) and (1) use parentheses, not braces, so Placeholder does not treat them as markers
    /// and the whole sentence is an exact key in both languages.
    /// </summary>
    public static readonly ApiText OperationEndCondition = En("Hole Wizard end condition must be Blind (0) or Through All (1).", "La condición final del taladro debe ser Ciego (0) o Por todo (1).");
    public static readonly ApiText OperationValueNegative = En("{0} cannot be negative.", "{0} no puede ser negativo.");
    /// <summary>
    /// Shares a leading {0} with OperationValueNegative and OperationValueRange, so the three are
    /// told apart only by the fixed text that must run to the end of the message. 'Depth must be a
    /// finite non-negative number.' matches here with p0 = Depth and fails the other two.
    /// </summary>
    public static readonly ApiText OperationValueFinite = En("{0} must be a finite non-negative number.", "{0} debe ser un número finito no negativo.");
    public static readonly ApiText OperationValueRange = En("{0} is outside its supported range.", "{0} está fuera de su rango admitido.");
    public static readonly ApiText OperationOptionsJsonInvalid = En("Invalid operation options JSON.", "El JSON de las opciones de operación no es válido.");
    public static readonly ApiText OperationOptionsJsonObject = En("Operation options JSON must contain an object.", "El JSON de las opciones de operación debe contener un objeto.");

    // ============================================================
    // Documentos generados (DOCX, PDF y planos)
    // ============================================================
    public static readonly ApiText ProjectIdNotFound = En("Project {0} not found", "No se ha encontrado el proyecto {0}");
    /// <summary>
    /// The trailing {0} captures everything after the colon up to the end of the message. Because
    /// patterns are Singleline, a value spanning several lines, such as a path followed by extra
    /// detail, is still captured in full.
    /// </summary>
    public static readonly ApiText DocxTemplateFileNotFound = En("Template file not found: {0}", "No se ha encontrado el archivo de plantilla: {0}");
    /// <summary>
    /// Trailing captures like this one often hold another catalog message. 'DOCX generation failed:
    /// Template file not found: a.docx' matches here with p0 set to the inner text. At depth 1 that
    /// inner text matches DocxTemplateFileNotFound with p0 = a.docx, and at depth 2 a.docx is not
    /// found and stays as is.
    /// </summary>
    public static readonly ApiText DocxGenerationFailed = En("DOCX generation failed: {0}", "No se ha podido generar el DOCX: {0}");
    public static readonly ApiText DocxTemplateNoBody = En("Invalid DOCX template: no body found", "La plantilla DOCX no es válida: no tiene cuerpo");
    public static readonly ApiText DocxTokenReplacementFailed = En("Token replacement failed: {0}", "No se han podido sustituir los marcadores: {0}");
    public static readonly ApiText DrawingRenderFailed = En("The drawing could not be rendered: {0}", "No se ha podido dibujar el plano: {0}");
    public static readonly ApiText PdfCustomTemplatesUnsupported = En("Custom Scriban templates for PDF are not yet implemented. Use predefined templates.", "Las plantillas Scriban personalizadas para PDF aún no están disponibles. Usa las plantillas predefinidas.");
    /// <summary>
    /// Shares the fixed-prefix-then-capture shape with PdfGenerationFailed and
    /// DocxGenerationFailed; the leading fixed text alone decides which of them a message belongs
    /// to, since each capture accepts any tail.
    /// </summary>
    public static readonly ApiText PdfTemplateRenderingFailed = En("Template rendering failed: {0}", "No se ha podido procesar la plantilla: {0}");
    public static readonly ApiText PdfGenerationFailed = En("PDF generation failed: {0}", "No se ha podido generar el PDF: {0}");
    public static readonly ApiText DrawingContentRequired = En("A drawing template needs TemplateContent with its JSON definition.", "Una plantilla de plano necesita TemplateContent con su definición JSON.");
    public static readonly ApiText DrawingContentInvalid = En("TemplateContent is not a valid drawing definition: {0}", "TemplateContent no es una definición de plano válida: {0}");
    /// <summary>
    /// This text also fits the DrawingContentInvalid template, with p0 = 'expected a JSON object.'.
    /// Find checks the exact dictionary before any pattern, so the message resolves to this entry
    /// and keeps its own Spanish wording.
    /// </summary>
    public static readonly ApiText DrawingContentNotObject = En("TemplateContent is not a valid drawing definition: expected a JSON object.", "TemplateContent no es una definición de plano válida: se esperaba un objeto JSON.");
    /// <summary>
    /// Two captures in one sentence: 'Unsupported drawing kind 'arc'. Supported kinds: line,
    /// circle.' gives p0 = arc and p1 = 'line, circle'. Each is then looked up separately as an
    /// argument, and neither is found here, so both pass through unchanged.
    /// </summary>
    public static readonly ApiText DrawingKindUnsupported = En("Unsupported drawing kind '{0}'. Supported kinds: {1}.", "Tipo de plano '{0}' no admitido. Tipos admitidos: {1}.");
    public static readonly ApiText DrawingRoleUnknown = En("Unknown variable role '{0}'. Known roles: {1}.", "Rol de variable '{0}' desconocido. Roles conocidos: {1}.");
    public static readonly ApiText DrawingRoleVariable = En("Role '{0}' must name a SyviRa variable.", "El rol '{0}' debe indicar una variable de SyviRa.");
    public static readonly ApiText DrawingRoleMissing = En("Missing variable for required role '{0}'.", "Falta la variable del rol obligatorio '{0}'.");
    public static readonly ApiText DrawingTitleBlockSvg = En("titleBlock.svg is required when a title block is given.", "titleBlock.svg es obligatorio cuando se indica un cajetín.");
    /// <summary>
    /// {0} appears twice per language, so ToPattern turns the second occurrence into a
    /// backreference. 'Title block field 'rev' must use … (it matches the &lt;rev&gt;
    /// placeholder).' matches with p0 = rev. The same sentence with two different names fails. The
    /// parentheses, dots and quotes around the markers are matched literally.
    /// </summary>
    public static readonly ApiText DrawingFieldName = En("Title block field '{0}' must use letters, digits, '_', '.' or '-' (it matches the <{0}> placeholder).", "El campo del cajetín '{0}' solo puede usar letras, números, '_', '.' o '-' (corresponde al marcador <{0}>).");
    public static readonly ApiText DrawingFieldOneOf = En("Title block field '{0}' must have exactly one of 'text', 'variable' or 'source'.", "El campo del cajetín '{0}' debe tener solo uno de 'text', 'variable' o 'source'.");
    public static readonly ApiText DrawingFieldEmptyVariable = En("Title block field '{0}' has an empty 'variable'.", "El campo del cajetín '{0}' tiene 'variable' vacío.");
    /// <summary>
    /// Three markers give three named groups, p0 to p2, so Find returns an args array of length 3
    /// in placeholder order.
    /// </summary>
    public static readonly ApiText DrawingFieldUnknownSource = En("Title block field '{0}' has unknown source '{1}'. Known sources: {2}.", "El campo del cajetín '{0}' tiene un origen desconocido '{1}'. Orígenes conocidos: {2}.");

    // ============================================================
    // Identity y validación de modelos compartida
    // ============================================================
    public static readonly ApiText IdentityDefaultError = En("An unknown failure has occurred.", "Se ha producido un error desconocido.");
    public static readonly ApiText IdentityConcurrencyFailure = En("Optimistic concurrency failure, object has been modified.", "Error de concurrencia: el objeto se ha modificado.");
    public static readonly ApiText IdentityPasswordMismatch = En("Incorrect password.", "Contraseña incorrecta.");
    public static readonly ApiText IdentityInvalidToken = En("Invalid token.", "Token no válido.");
    public static readonly ApiText IdentityLoginAlreadyAssociated = En("A user with this login already exists.", "Ya existe un usuario con este inicio de sesión.");
    /// <summary>
    /// The comma comes after the closing brace, so Placeholder treats it as fixed text. Only a
    /// comma inside the braces, as in {0,5}, is read as an alignment suffix and dropped.
    /// </summary>
    public static readonly ApiText IdentityInvalidUserName = En("Username '{0}' is invalid, can only contain letters or digits.", "El nombre de usuario '{0}' no es válido: solo puede contener letras o números.");
    public static readonly ApiText IdentityInvalidEmail = En("Email '{0}' is invalid.", "El correo electrónico '{0}' no es válido.");
    public static readonly ApiText IdentityDuplicateUserName = En("Username '{0}' is already taken.", "El nombre de usuario '{0}' ya está en uso.");
    public static readonly ApiText IdentityDuplicateEmail = En("Email '{0}' is already taken.", "El correo electrónico '{0}' ya está en uso.");
    public static readonly ApiText IdentityInvalidRoleName = En("Role name '{0}' is invalid.", "El nombre de rol '{0}' no es válido.");
    public static readonly ApiText IdentityDuplicateRoleName = En("Role name '{0}' is already taken.", "El nombre de rol '{0}' ya está en uso.");
    public static readonly ApiText IdentityUserAlreadyHasPassword = En("User already has a password set.", "El usuario ya tiene una contraseña.");
    public static readonly ApiText IdentityUserLockoutNotEnabled = En("Lockout is not enabled for this user.", "El bloqueo no está habilitado para este usuario.");
    public static readonly ApiText IdentityUserAlreadyInRole = En("User already in role '{0}'.", "El usuario ya tiene el rol '{0}'.");
    public static readonly ApiText IdentityUserNotInRole = En("User is not in role '{0}'.", "El usuario no tiene el rol '{0}'.");
    /// <summary>
    /// The captured length comes back as a string of digits, for example "8" from 'Passwords must
    /// be at least 8 characters.'. Translate looks "8" up as an argument, finds nothing and passes
    /// it to Format unchanged.
    /// </summary>
    public static readonly ApiText IdentityPasswordTooShort = En("Passwords must be at least {0} characters.", "La contraseña debe tener al menos {0} caracteres.");
    public static readonly ApiText IdentityPasswordUniqueChars = En("Passwords must use at least {0} different characters.", "La contraseña debe usar al menos {0} caracteres distintos.");
    public static readonly ApiText IdentityPasswordNonAlphanumeric = En("Passwords must have at least one non alphanumeric character.", "La contraseña debe tener al menos un carácter que no sea letra ni número.");
    public static readonly ApiText IdentityPasswordDigit = En("Passwords must have at least one digit ('0'-'9').", "La contraseña debe tener al menos un número ('0'-'9').");
    public static readonly ApiText IdentityPasswordLower = En("Passwords must have at least one lowercase ('a'-'z').", "La contraseña debe tener al menos una minúscula ('a'-'z').");
    public static readonly ApiText IdentityPasswordUpper = En("Passwords must have at least one uppercase ('A'-'Z').", "La contraseña debe tener al menos una mayúscula ('A'-'Z').");

    // Mensajes genéricos de las reglas de validación (marcadores de formato .NET).
    public static readonly ApiText FieldRequired = En("The {0} field is required.", "El campo {0} es obligatorio.");
    public static readonly ApiText FieldMaxLength = En("The field {0} must be a string with a maximum length of {1}.", "El campo {0} debe ser un texto de {1} caracteres como máximo.");
    /// <summary>
    /// The markers appear as {0}, {2}, {1}, and captures are stored by index, not by position. 'The
    /// field Name must be a string with a minimum length of 2 and a maximum length of 50.' gives p0
    /// = Name, p2 = 2 and p1 = 50. Find returns ["Name", "50", "2"], the order the format string
    /// expects in both languages.
    /// </summary>
    public static readonly ApiText FieldLengthRange = En("The field {0} must be a string with a minimum length of {2} and a maximum length of {1}.", "El campo {0} debe ser un texto de entre {2} y {1} caracteres.");
    public static readonly ApiText FieldMinLengthCollection = En("The field {0} must be a string or array type with a minimum length of '{1}'.", "El campo {0} debe ser un texto o una lista de longitud mínima '{1}'.");
    public static readonly ApiText FieldMaxLengthCollection = En("The field {0} must be a string or array type with a maximum length of '{1}'.", "El campo {0} debe ser un texto o una lista de longitud máxima '{1}'.");
    /// <summary>
    /// The expression quoted in {1} is captured as plain text. Only the template's own fixed text
    /// is escaped when the pattern is built, so regex metacharacters inside the message's argument
    /// cannot change what the pattern matches.
    /// </summary>
    public static readonly ApiText FieldRegex = En("The field {0} must match the regular expression '{1}'.", "El campo {0} debe cumplir la expresión regular '{1}'.");
    public static readonly ApiText FieldRange = En("The field {0} must be between {1} and {2}.", "El campo {0} debe estar entre {1} y {2}.");
    public static readonly ApiText FieldEmail = En("The {0} field is not a valid e-mail address.", "El campo {0} no es una dirección de correo electrónico válida.");
    public static readonly ApiText RequestBodyRequired = En("A non-empty request body is required.", "El cuerpo de la solicitud no puede estar vacío.");
    public static readonly ApiText ValueInvalidFor = En("The value '{0}' is not valid for {1}.", "El valor '{0}' no es válido para {1}.");
    /// <summary>
    /// Four captures separated by literal pipes, which Regex.Escape makes ordinary characters. The
    /// Spanish labels differ from the English ones, but both variants point to this same ApiText,
    /// so either form yields the same four arguments.
    /// </summary>
    public static readonly ApiText JsonValueNotConvertible = En("The JSON value could not be converted to {0}. Path: {1} | LineNumber: {2} | BytePositionInLine: {3}.", "El valor JSON no se puede convertir a {0}. Ruta: {1} | Línea: {2} | Posición: {3}.");

    // ============================================================
    // Paquetes de importación/exportación y portal
    // ============================================================
    public static readonly ApiText NoPackageUploaded = En("No package uploaded", "No se ha subido ningún paquete");
    public static readonly ApiText PackageConflictsOrInvalid = En("Project package conflicts with destination data or contains invalid records", "El paquete del proyecto entra en conflicto con los datos de destino o contiene registros no válidos");
    public static readonly ApiText PackageProjectFileNotFound = Es("No se encuentra un archivo del proyecto: {0}", "A project file cannot be found: {0}");
    public static readonly ApiText PackageMissingProjectFile = En("Missing project file: {0}", "Falta un archivo del proyecto: {0}");
    public static readonly ApiText PackageLinkedFiles = En("Linked files cannot be packaged: {0}", "Los archivos enlazados no se pueden empaquetar: {0}");
    public static readonly ApiText PackageConflictingPath = En("Conflicting package path: {0}", "Ruta en conflicto dentro del paquete: {0}");
    public static readonly ApiText PackageMissingDirectory = En("Missing project directory: {0}", "Falta una carpeta del proyecto: {0}");
    public static readonly ApiText PackageLinkedDirectories = En("Linked directories cannot be packaged: {0}", "Las carpetas enlazadas no se pueden empaquetar: {0}");
    /// <summary>
    /// The dependency name is captured between the quotes; everything after them, including the
    /// second sentence, must match literally through to the end.
    /// </summary>
    public static readonly ApiText PackageAmbiguousDependency = Es("La dependencia '{0}' coincide con varios archivos del proyecto. Corrige la referencia en SOLIDWORKS antes de exportar.", "The dependency '{0}' matches several project files. Fix the reference in SOLIDWORKS before exporting.");
    public static readonly ApiText PackageDependencyNotFound = Es("No se encuentra una dependencia del proyecto: {0}", "A project dependency cannot be found: {0}");
    public static readonly ApiText PackageDependenciesSaveFile = Es("No se pudieron preparar las dependencias para exportar. Guarda el archivo en SOLIDWORKS y vuelve a exportar: {0}", "The dependencies could not be prepared for export. Save the file in SOLIDWORKS and export again: {0}");
    public static readonly ApiText PackageInvalidModelDependencies = En("Invalid model dependency inventory", "El inventario de dependencias del modelo no es válido");
    public static readonly ApiText PackageDependenciesOpenCapture = Es("No se pudieron preparar las dependencias para exportar. Abre SOLIDWORKS con SyviRa Capture conectado y vuelve a exportar: {0}", "The dependencies could not be prepared for export. Open SOLIDWORKS with SyviRa Capture connected and export again: {0}");
    public static readonly ApiText PackageConfiguratorIndexMissing = En("Configurator index.html is missing", "Falta el index.html del configurador");
    public static readonly ApiText PackageIconNotLocal = En("Download the project icon to the installation before exporting", "Descarga el icono del proyecto en la instalación antes de exportar");
    public static readonly ApiText PackageLimits = En("Project exceeds package manifest or file count limits", "El proyecto supera los límites del manifiesto o del número de archivos del paquete");
    /// <summary>
    /// The size limit is literal text, so the message is an exact key; WorkspacePackageTooLarge
    /// follows the same rule with its own wording.
    /// </summary>
    public static readonly ApiText PackageTooLarge = En("Project package exceeds 1 GB", "El paquete del proyecto supera 1 GB");
    public static readonly ApiText DestinationWorkspaceNotFound = En("Destination workspace not found", "No se ha encontrado el workspace de destino");
    public static readonly ApiText PackageReservedMetadataPath = En("Reserved project metadata path", "Ruta reservada para los metadatos del proyecto");
    public static readonly ApiText PackageDuplicateEntry = En("Duplicate package entry", "Entrada duplicada en el paquete");
    public static readonly ApiText PackageExtractionLimits = En("Package exceeds extraction limits", "El paquete supera los límites de extracción");
    public static readonly ApiText PackageUnknownDirectory = En("Unknown package directory", "Carpeta desconocida en el paquete");
    public static readonly ApiText PackageSourcesNotImportable = En("Configurator sources cannot be imported", "Las fuentes del configurador no se pueden importar");
    public static readonly ApiText PackageManifestMissing = En("Missing or oversized project manifest", "Falta el manifiesto del proyecto o es demasiado grande");
    public static readonly ApiText PackageManifestInvalid = En("Invalid project manifest", "El manifiesto del proyecto no es válido");
    public static readonly ApiText PackageVersionUnsupported = En("Unsupported project package version", "Versión de paquete de proyecto no admitida");
    public static readonly ApiText PackageManifestIncomplete = En("Incomplete project manifest", "El manifiesto del proyecto está incompleto");
    public static readonly ApiText PackageInvalidDependencies = En("Invalid dependency inventory", "El inventario de dependencias no es válido");
    public static readonly ApiText PackageNullEntity = En("Null entity in project manifest", "Hay una entidad nula en el manifiesto del proyecto");
    public static readonly ApiText PackageOperationOptionsVersion = En("Captured native operation options require project package version 2.", "Las opciones de operaciones nativas capturadas requieren la versión 2 del paquete de proyecto.");
    public static readonly ApiText PackageInvalidOperationOptions = En("Invalid captured operation options in project package.", "El paquete de proyecto contiene opciones de operación capturadas no válidas.");
    public static readonly ApiText PackageProjectMissing = En("Project is missing", "Falta el proyecto");
    public static readonly ApiText PackageEngineConfigurationsVersion = En("Per-engine configurations require project package version 4.", "Las configuraciones por motor requieren la versión 4 del paquete de proyecto.");
    public static readonly ApiText PackageFusionCloudVersion = En("Native Fusion cloud drawings require project package version 5 and access to their external Autodesk files.", "Los planos nativos de Fusion en la nube requieren la versión 5 del paquete de proyecto y acceso a sus archivos externos de Autodesk.");
    public static readonly ApiText PackageNativeCadVersion = En("Native CAD engines require project package version 3; downgrading the version would lose CAD semantics.", "Los motores CAD nativos requieren la versión 3 del paquete de proyecto; con una versión anterior se perdería la información CAD.");
    public static readonly ApiText PackageInvalidProjectName = En("Invalid project name", "El nombre del proyecto no es válido");
    public static readonly ApiText PackageProjectExists = Es("Ya existe el proyecto '{0}' en este equipo. No se ha sobrescrito ni cambiado su nombre.", "The project '{0}' already exists on this computer. It has not been overwritten or renamed.");
    public static readonly ApiText PackageInvalidWorkspaceFolder = En("Invalid workspace folder", "La carpeta del workspace no es válida");
    public static readonly ApiText PackageInvalidProjectFolder = En("Invalid project folder", "La carpeta del proyecto no es válida");
    public static readonly ApiText PackageDestinationExists = Es("La carpeta de destino ya existe: {0}. No se ha sobrescrito ningún archivo.", "The destination folder already exists: {0}. No file has been overwritten.");
    public static readonly ApiText PackageExistingLinkedFolder = Es("El configurador existente contiene una carpeta enlazada: {0}", "The existing configurator contains a linked folder: {0}");
    public static readonly ApiText PackageExistingLinkedFile = Es("El configurador existente contiene un archivo enlazado: {0}", "The existing configurator contains a linked file: {0}");
    public static readonly ApiText PackageDifferentConfigurator = Es("Ya existe un configurador web diferente en {0}. La importación se ha detenido para conservarlo; no se ha sobrescrito ni borrado ningún archivo.", "A different web configurator already exists in {0}. The import has stopped to keep it; no file has been overwritten or deleted.");
    public static readonly ApiText PackageMissingPackagedFile = En("Missing packaged file: {0}", "Falta un archivo del paquete: {0}");
    public static readonly ApiText PackageDuplicateIdentifier = En("Duplicate or empty entity identifier", "Identificador de entidad duplicado o vacío");
    public static readonly ApiText PackageBrokenReference = En("Broken package reference", "Referencia rota en el paquete");
    public static readonly ApiText PackageInvalidTemplatePath = En("Invalid template path", "La ruta de la plantilla no es válida");
    public static readonly ApiText PackageInvalidTableAssignments = En("Invalid project table assignments", "Las asignaciones de tablas del proyecto no son válidas");
    public static readonly ApiText PackageTableConflict = En("Workspace table conflicts with destination: {0}", "La tabla del workspace entra en conflicto con el destino: {0}");
    public static readonly ApiText PackageDuplicateTable = En("Duplicate table identifier", "Identificador de tabla duplicado");
    public static readonly ApiText PackageMissingAssignedTable = En("Missing assigned table", "Falta una tabla asignada");
    public static readonly ApiText PackageInvalidIconPath = En("Invalid icon path", "La ruta del icono no es válida");
    public static readonly ApiText PackageUnsafePath = En("Unsafe package path", "Ruta no segura en el paquete");
    public static readonly ApiText WorkspaceLimits = Es("El workspace supera los límites del manifiesto o del número de proyectos.", "The workspace exceeds the manifest or project count limits.");
    public static readonly ApiText WorkspacePackageTooLarge = Es("El paquete del workspace supera 1 GB.", "The workspace package exceeds 1 GB.");
    /// <summary>
    /// {1} can hold another catalog text. Take 'No se pudo exportar el proyecto 'P1' del workspace:
    /// ' followed by the ExportDependenciesFailed sentence. It gives p0 = P1, which is not found
    /// and is kept, and p1 is found exactly as ExportDependenciesFailed before Format.
    /// </summary>
    public static readonly ApiText WorkspaceProjectExportFailed = Es("No se pudo exportar el proyecto '{0}' del workspace: {1}", "The workspace project '{0}' could not be exported: {1}");
    public static readonly ApiText ExportDependenciesFailed = Es("No se pudieron preparar todas las dependencias del proyecto.", "Not all project dependencies could be prepared.");
    public static readonly ApiText ExportPreparationFailed = Es("No se pudo preparar la exportación automáticamente. Abre SOLIDWORKS con SyviRa Capture conectado a esta API y vuelve a pulsar Exportar proyecto.", "The export could not be prepared automatically. Open SOLIDWORKS with SyviRa Capture connected to this API and press Export project again.");
    public static readonly ApiText PortalZipRequired = En("Upload a portal ZIP up to 100 MiB.", "Sube un ZIP del portal de 100 MiB como máximo.");
    public static readonly ApiText PortalUpdated = En("Portal updated.", "Portal actualizado.");
    public static readonly ApiText PortalUpdateFailed = En("Portal update failed. Check server storage permissions and logs.", "No se ha podido actualizar el portal. Revisa los permisos de almacenamiento del servidor y los registros.");
    public static readonly ApiText PortalTooManyFiles = En("Too many files.", "Hay demasiados archivos.");
    public static readonly ApiText PortalInvalidFile = En("Invalid portal file: {0}", "Archivo del portal no válido: {0}");
    public static readonly ApiText PortalExpandedTooLarge = En("Expanded portal exceeds 300 MiB.", "El portal descomprimido supera 300 MiB.");
    public static readonly ApiText PortalInvalidEntrySize = En("Invalid ZIP entry size.", "El tamaño de una entrada del ZIP no es válido.");
    /// <summary>
    /// Close to ZipIndexMissing but not identical ('index.html at its root' against 'an index.html
    /// at the root'), so the two are separate exact keys and a message matches only its own
    /// wording.
    /// </summary>
    public static readonly ApiText PortalIndexMissing = En("The ZIP must contain index.html at its root.", "El ZIP debe contener index.html en su raíz.");
    public static readonly ApiText PortalNoPrevious = En("There is no previous portal to restore.", "No hay ningún portal anterior para restaurar.");
    public static readonly ApiText PortalLinkedDirectories = En("Linked portal directories are not supported.", "No se admiten carpetas enlazadas en el portal.");
    public static readonly ApiText PortalLinkedFiles = En("Linked portal files are not supported.", "No se admiten archivos enlazados en el portal.");

    // ============================================================
    // Masters CAD, proyectos y paquetes
    // ============================================================
    public static readonly ApiText MastersPathMustBeAbsolute = En("The project masters folder must be an absolute path.", "La carpeta de masters del proyecto debe ser una ruta absoluta.");
    public static readonly ApiText NativeCadFileNameInvalid = En("Select a native CAD file with a valid file name.", "Selecciona un archivo CAD nativo con un nombre de archivo válido.");
    public static readonly ApiText NativeCadExtension = En("SolidCraft requires .sc/.solidcraft; Fusion requires a self-contained .f3d file.", "SolidCraft requiere .sc/.solidcraft; Fusion requiere un archivo .f3d autocontenido.");
    public static readonly ApiText NativeCadTooLarge = En("The native CAD file exceeds 256 MB.", "El archivo CAD nativo supera 256 MB.");
    public static readonly ApiText NativeCadEmpty = En("The native CAD file is empty.", "El archivo CAD nativo está vacío.");
    public static readonly ApiText NativeCadMasterConflict = En("A different master named '{0}' already exists in the project folder. Rename the selected file before importing it.", "Ya existe otro master llamado '{0}' en la carpeta del proyecto. Cambia el nombre del archivo seleccionado antes de importarlo.");
    public static readonly ApiText NativeCadNotRegularFile = En("The selected native CAD master is not a regular file.", "El master CAD nativo seleccionado no es un archivo normal.");
    public static readonly ApiText NativeCadLinked = En("Native CAD masters cannot be archived through symbolic links or junctions.", "Los masters CAD nativos no se pueden archivar mediante vínculos simbólicos ni uniones.");
    public static readonly ApiText PublishedProjectNotFound = En("Published project not found", "No se ha encontrado el proyecto publicado");
    public static readonly ApiText GroupIdNotFound = En("Group '{0}' not found", "No se ha encontrado el grupo '{0}'");
    /// <summary>
    /// Two quoted markers: 'Project code 'A-1' already exists in group 'g'' gives p0 = A-1 and p1 =
    /// g, because the lazy first group grows only until the fixed text between the quotes can
    /// follow.
    /// </summary>
    public static readonly ApiText ProjectCodeExists = En("Project code '{0}' already exists in group '{1}'", "El código de proyecto '{0}' ya existe en el grupo '{1}'");
    public static readonly ApiText ProjectFolderFailed = En("Cannot create the project folder '{0}': {1}", "No se puede crear la carpeta del proyecto '{0}': {1}");
    public static readonly ApiText ProjectCreated = En("Project created successfully", "Proyecto creado correctamente");
    public static readonly ApiText SelectCadEngineAndBindings = En("Select a valid CAD engine and parameter bindings.", "Selecciona un motor CAD válido y las asociaciones de parámetros.");
    public static readonly ApiText NativeCadFileRequired = En("Select a non-empty native CAD file up to 256 MB.", "Selecciona un archivo CAD nativo que no esté vacío y ocupe 256 MB como máximo.");
    public static readonly ApiText ProjectUpdated = En("Project updated successfully", "Proyecto actualizado correctamente");
    public static readonly ApiText PublicationsExhausted = Es("Has agotado tus publicaciones. Solicita más plazas para publicar otro proyecto.", "You have used all your publications. Request more slots to publish another project.");
    public static readonly ApiText PublicationActivationFailed = Es("No se ha podido activar la publicación. El proyecto no se ha publicado; comprueba la licencia y vuelve a intentarlo.", "The publication could not be activated. The project has not been published; check the license and try again.");
    public static readonly ApiText ProjectPublished = En("Project published successfully", "Proyecto publicado correctamente");
    public static readonly ApiText ProjectUnpublished = En("Project unpublished successfully", "Publicación del proyecto retirada correctamente");
    /// <summary>
    /// The (s) and ?force=true are escaped into literal text by ToPattern, so '… it has 3 model
    /// instance(s). Pass ?force=true to delete them as well.' matches with p0 = the project name
    /// and p1 = 3, rather than the parentheses acting as a regex group.
    /// </summary>
    public static readonly ApiText ProjectHasInstances = En("Cannot delete project '{0}': it has {1} model instance(s). Pass ?force=true to delete them as well.", "No se puede eliminar el proyecto '{0}': tiene {1} instancia(s) de modelo. Añade ?force=true para eliminarlas también.");
    public static readonly ApiText ProjectDeleted = En("Project deleted successfully", "Proyecto eliminado correctamente");
    public static readonly ApiText ZipExpected = En("Expected a .zip file", "Se esperaba un archivo .zip");
    /// <summary>
    /// The slash after the marker is fixed text, so the capture is the folder name between the
    /// opening quote and the '/'.
    /// </summary>
    public static readonly ApiText ZipContainsSources = En("ZIP must not contain a '{0}/' folder; it is reserved for the configurator sources", "El ZIP no debe contener una carpeta '{0}/'; está reservada para las fuentes del configurador");
    public static readonly ApiText ZipIndexMissing = En("ZIP must contain an index.html at the root", "El ZIP debe contener un index.html en la raíz");
    public static readonly ApiText BundleUploaded = En("Bundle uploaded successfully", "Bundle subido correctamente");
    public static readonly ApiText BundleUploadFailed = En("Failed to upload bundle", "No se ha podido subir el bundle");
    public static readonly ApiText IconTypeNotAllowed = En("File type not allowed. Use JPG, PNG, GIF, WEBP or SVG.", "Tipo de archivo no permitido. Usa JPG, PNG, GIF, WEBP o SVG.");
    public static readonly ApiText IconSaved = En("Icon saved", "Icono guardado");
    public static readonly ApiText IconSaveFailed = En("Failed to save the icon", "No se ha podido guardar el icono");
    public static readonly ApiText WebPathNotConfigured = En("Web path not configured", "La ruta web no está configurada");
    public static readonly ApiText WebPathMissing = En("Web path does not exist: {0}", "La ruta web no existe: {0}");
    public static readonly ApiText VsCodeOpened = En("VSCode opened", "VSCode abierto");
    public static readonly ApiText VsCodeFailed = En("Failed to open VSCode. Make sure it is installed and accessible.", "No se ha podido abrir VSCode. Comprueba que está instalado y accesible.");

    // ============================================================
    // Plantillas de documento, variables y reglas
    // ============================================================
    public static readonly ApiText TemplateIdsMissing = En("One or more template ids do not exist", "Uno o varios id de plantilla no existen");
    public static readonly ApiText VariableExists = En("Variable '{0}' already exists in this project.", "La variable '{0}' ya existe en este proyecto.");
    public static readonly ApiText VariableNotFound = En("Variable not found", "No se ha encontrado la variable");
    public static readonly ApiText VariableChanged = Es("Esta variable cambió mientras la editabas. Aquí tienes la versión actual del servidor.", "This variable changed while you were editing it. Here is the current version from the server.");
    public static readonly ApiText DimensionNotInProject = En("Dimension not found in this project", "No se ha encontrado la cota en este proyecto");
    public static readonly ApiText RulesEmpty = En("Rules collection cannot be empty.", "La colección de reglas no puede estar vacía.");
    public static readonly ApiText PreviousResultsRequired = En("PreviousResults is required for incremental evaluation.", "PreviousResults es obligatorio para la evaluación incremental.");
    public static readonly ApiText ChangedInputsEmpty = En("ChangedInputs collection cannot be empty.", "La colección ChangedInputs no puede estar vacía.");
    public static readonly ApiText NoMasterModel = En("No master model captured for this project", "No hay ningún modelo master capturado en este proyecto");
    /// <summary>
    /// The plain 'No master model captured for this project' never reaches this template: it is an
    /// exact key of NoMasterModel, and the lazy (.+?) group would also need at least one character
    /// between 'master ' and ' model'.
    /// </summary>
    public static readonly ApiText NoMasterModelOfType = En("No master {0} model captured for this project", "No hay ningún modelo master de tipo {0} capturado en este proyecto");

    // ============================================================
    // Dar de alta los elementos de un modelo dentro del proyecto
    // ============================================================
    public static readonly ApiText ModelAlreadyCaptured = En("Model already captured for this project/configuration", "El modelo ya está capturado en este proyecto o configuración");
    public static readonly ApiText CapturedModelNotInProject = En("Captured model not found in this project", "No se ha encontrado el modelo capturado en este proyecto");
    public static readonly ApiText DimensionAlreadyCaptured = En("Dimension with same SwName or Alias already captured", "Ya hay una cota capturada con el mismo SwName o alias");
    public static readonly ApiText DimensionNotFound = En("Dimension not found", "No se ha encontrado la cota");
    public static readonly ApiText FeatureAlreadyCaptured = En("SwName or Alias already captured", "El SwName o el alias ya están capturados");
    public static readonly ApiText FeatureNotFound = En("Feature not found", "No se ha encontrado la operación");
    public static readonly ApiText AlreadyCaptured = En("Already captured", "Ya está capturado");
    public static readonly ApiText CustomPropertyNotFound = En("Custom property not found", "No se ha encontrado la propiedad personalizada");
    public static readonly ApiText TokenAlreadyUsed = En("Token already used", "El token ya se ha usado");
    public static readonly ApiText FormatAlreadyCaptured = En("Format already captured", "El formato ya está capturado");
    public static readonly ApiText FileFormatNotFound = En("File format not found", "No se ha encontrado el formato de archivo");

    // ============================================================
    // Plantillas de documento y borradores
    // ============================================================
    public static readonly ApiText OptionsJsonInvalid = En("OptionsJson is not valid JSON", "OptionsJson no es un JSON válido");
    public static readonly ApiText TemplateNameExists = En("Template name already exists", "Ya existe una plantilla con ese nombre");
    public static readonly ApiText DrawingTemplateMustBePdf = En("A drawing template must use the PDF format.", "Una plantilla de plano debe usar el formato PDF.");
    public static readonly ApiText DocumentNotFound = En("Document not found", "No se ha encontrado el documento");
    public static readonly ApiText GeneratedFileMissing = En("The generated file is no longer on disk", "El archivo generado ya no está en el disco");
    public static readonly ApiText NoTemplateForType = En("No template found for type {0}", "No se ha encontrado ninguna plantilla para el tipo {0}");
    public static readonly ApiText TemplateOrTypeRequired = En("Either TemplateId or DocumentType must be specified", "Indica TemplateId o DocumentType");
    public static readonly ApiText DocxTemplatePathMissing = En("DOCX template file path not configured", "No se ha configurado la ruta del archivo de la plantilla DOCX");
    public static readonly ApiText DocumentGenerationFailed = En("Document generation failed", "No se ha podido generar el documento");
    /// <summary>
    /// The reason after the colon is captured whole, and it can be translated as a nested argument
    /// when it is itself a catalog message.
    /// </summary>
    public static readonly ApiText InvalidDrawingTemplate = En("Invalid drawing template: {0}", "Plantilla de plano no válida: {0}");
    public static readonly ApiText DocxTemplateHasNoFile = En("The DOCX template has no file configured", "La plantilla DOCX no tiene ningún archivo configurado");

    // ============================================================
    // Fusion: captura de parámetros y catálogo de planos
    // ============================================================
    public static readonly ApiText FusionEngineRequired = Es("Guarda Fusion como motor antes de capturar sus parámetros.", "Save Fusion as the engine before capturing its parameters.");
    public static readonly ApiText FusionMasterRequired = Es("Guarda un master de Fusion para el destino seleccionado antes de capturar.", "Save a Fusion master for the selected target before capturing.");
    public static readonly ApiText FusionMastersPathRequired = Es("Configura una ruta absoluta para los masters antes de capturar.", "Set an absolute path for the masters before capturing.");
    public static readonly ApiText FusionQueryUnavailable = Es("La consulta de Fusion ya no está disponible. Vuelve a abrir el selector.", "The Fusion query is no longer available. Open the selector again.");
    public static readonly ApiText FusionRequestNotFound = En("Fusion catalog request not found", "No se ha encontrado la consulta del catálogo de Fusion");
    public static readonly ApiText FusionLeaseLost = En("The catalog request is no longer owned by this Worker session or lease.", "La consulta del catálogo ya no pertenece a esta sesión o concesión del Worker.");
    public static readonly ApiText FusionSessionUnavailable = Es("La sesión de Fusion no está disponible. Vuelve a abrir el selector de planos.", "The Fusion session is not available. Open the drawing selector again.");
    public static readonly ApiText FusionTooManyQueries = Es("Hay demasiadas consultas de Fusion pendientes. Cancela una consulta o espera a que termine.", "There are too many pending Fusion queries. Cancel one or wait for it to finish.");
    public static readonly ApiText FusionInvalidWorker = En("Invalid Worker session or name.", "La sesión o el nombre del Worker no son válidos.");
    public static readonly ApiText FusionHubChanged = Es("El hub de Fusion ha cambiado. Vuelve a abrir el selector de planos.", "The Fusion hub has changed. Open the drawing selector again.");
    public static readonly ApiText FusionResponseTooLarge = En("Fusion catalog response exceeds its size limit.", "La respuesta del catálogo de Fusion supera su tamaño máximo.");
    public static readonly ApiText FusionQueryFailed = Es("No se pudo consultar Fusion. Comprueba que esté abierto y vuelve a intentarlo.", "Fusion could not be queried. Check that it is open and try again.");
    public static readonly ApiText FusionInvalidHub = En("Invalid Fusion hub metadata.", "Los metadatos del hub de Fusion no son válidos.");
    public static readonly ApiText FusionInvalidCatalog = Es("Fusion devolvió un catálogo no válido. Actualiza el complemento y vuelve a abrir el selector.", "Fusion returned an invalid catalog. Update the add-in and open the selector again.");
    public static readonly ApiText FusionTimedOut = Es("Fusion no respondió a tiempo. Comprueba que el Worker y Fusion estén abiertos, termina cualquier operación activa y vuelve a intentarlo.", "Fusion did not respond in time. Check that the Worker and Fusion are open, finish any active operation and try again.");
    public static readonly ApiText FusionSubjectRequired = En("Authenticated subject required.", "Se requiere un usuario autenticado.");
    public static readonly ApiText FusionInvalidOperation = En("Invalid Fusion catalog operation, session or offset.", "La operación, la sesión o el desplazamiento del catálogo de Fusion no son válidos.");
    public static readonly ApiText FusionOpenCatalogFirst = En("Open the Fusion project catalog before selecting a folder or drawing.", "Abre el catálogo de proyectos de Fusion antes de seleccionar una carpeta o un plano.");
    public static readonly ApiText FusionInvalidFolder = En("Invalid Fusion catalog folder.", "La carpeta del catálogo de Fusion no es válida.");
    public static readonly ApiText FusionDrawingSelection = En("Select between one and twenty distinct native Fusion drawings for Part or Assembly.", "Selecciona entre uno y veinte planos nativos de Fusion distintos para la pieza o el ensamblaje.");
    public static readonly ApiText FusionParameterCaptureTarget = En("Parameter capture requires a Part or Assembly target and a new session.", "La captura de parámetros requiere una pieza o un ensamblaje como destino y una sesión nueva.");
    public static readonly ApiText FusionOnlyResolveSelects = En("Only Resolve accepts a drawing selection.", "Solo Resolve admite una selección de planos.");
    public static readonly ApiText FusionPageLimit = En("Fusion catalog pages support at most one hundred entries.", "Las páginas del catálogo de Fusion admiten como máximo cien entradas.");
    public static readonly ApiText FusionInvalidParameterResponse = En("Invalid Fusion parameter capture response.", "La respuesta de captura de parámetros de Fusion no es válida.");
    public static readonly ApiText FusionInvalidParameter = En("Invalid or duplicate Fusion parameter.", "Hay un parámetro de Fusion no válido o duplicado.");
    public static readonly ApiText FusionUnexpectedParameters = En("Unexpected Fusion parameters.", "Parámetros de Fusion inesperados.");
    public static readonly ApiText FusionUnexpectedResolved = En("Unexpected resolved drawing response.", "Respuesta de planos resueltos inesperada.");
    public static readonly ApiText FusionResolvedMismatch = En("Resolved drawings must match the requested selection.", "Los planos resueltos deben coincidir con la selección solicitada.");
    public static readonly ApiText FusionInvalidPagination = En("Invalid Fusion catalog pagination.", "La paginación del catálogo de Fusion no es válida.");
    public static readonly ApiText FusionInvalidEntry = En("Invalid or duplicate Fusion catalog entry.", "Hay una entrada del catálogo de Fusion no válida o duplicada.");
    public static readonly ApiText FusionInvalidEntryKind = En("Invalid Fusion catalog entry kind or identifier.", "El tipo o el identificador de una entrada del catálogo de Fusion no es válido.");

    // ============================================================
    // Instancias de modelo y pruebas
    // ============================================================
    public static readonly ApiText InstancesRequirePublished = En("Cannot create model instances for unpublished projects", "No se pueden crear instancias de modelo de proyectos no publicados");
    public static readonly ApiText SpecificationExists = Es("Ya existe una especificación '{0}'. No se ha sobrescrito; vuelve a pulsar Generar.", "A specification '{0}' already exists. It has not been overwritten; press Generate again.");
    public static readonly ApiText InstanceCreated = En("Model instance created successfully", "Instancia de modelo creada correctamente");
    public static readonly ApiText InstanceRecalculated = En("Model instance recalculated successfully", "Instancia de modelo recalculada correctamente");
    public static readonly ApiText RuleEvaluationFailed = En("Rule evaluation failed: {0}", "La evaluación de las reglas ha fallado: {0}");
    public static readonly ApiText InstanceMustBeDraft = En("Model instance must be in Draft status before submission", "La instancia de modelo debe estar en borrador antes de enviarla");
    public static readonly ApiText InstanceAlreadyQueued = En("The model instance has already been queued or changed", "La instancia de modelo ya se ha puesto en cola o ha cambiado");
    public static readonly ApiText InstanceSubmitted = En("Model instance submitted successfully", "Instancia de modelo enviada correctamente");
    public static readonly ApiText OnlyFailedRetry = En("Only failed model instances can be retried", "Solo se pueden reintentar las instancias de modelo con error");
    public static readonly ApiText InstanceQueuedForRetry = En("Model instance queued for retry", "Instancia de modelo en cola para reintentarla");
    public static readonly ApiText NoDrawingPdf = En("This generation has no drawing PDF", "Esta generación no tiene plano en PDF");
    public static readonly ApiText DrawingPdfMissing = En("The drawing PDF is no longer on disk", "El plano en PDF ya no está en el disco");

    // ============================================================
    // Lotes y referencias
    // ============================================================
    public static readonly ApiText LotReferenceMissing = Es("Falta la referencia: el configurador debe enviarla en __reference.", "The reference is missing: the configurator must send it in __reference.");
    public static readonly ApiText LotReferenceInvalid = Es("La referencia '{0}' solo puede contener letras, números, punto, guion y guion bajo.", "The reference '{0}' can only contain letters, digits, periods, hyphens and underscores.");
    public static readonly ApiText LotCustomerMissing = Es("El usuario no tiene número de cliente: no se puede calcular el lote.", "The user has no customer number, so the lot cannot be calculated.");
    public static readonly ApiText LotReferenceTooLong = Es("La referencia '{0}' es demasiado larga para el nombre del archivo.", "The reference '{0}' is too long for the file name.");

    // ============================================================
    // Trabajos, worker y cupo de publicaciones
    // ============================================================
    public static readonly ApiText JobsLoadFailed = En("Failed to get jobs", "No se han podido obtener los trabajos");
    public static readonly ApiText PendingJobsLoadFailed = En("Failed to get pending jobs", "No se han podido obtener los trabajos pendientes");
    public static readonly ApiText JobNotFound = En("Job not found", "No se ha encontrado el trabajo");
    public static readonly ApiText JobLoadFailed = En("Failed to get job", "No se ha podido obtener el trabajo");
    public static readonly ApiText InstanceCannotBeQueued = En("The model instance cannot be queued in its current state", "La instancia de modelo no se puede poner en cola en su estado actual");
    public static readonly ApiText JobCreateFailed = En("Failed to create job", "No se ha podido crear el trabajo");
    public static readonly ApiText ExecutionIdRequired = En("Execution id is required.", "El id de ejecución es obligatorio.");
    public static readonly ApiText JobNotPending = En("Job is no longer pending", "El trabajo ya no está pendiente");
    public static readonly ApiText JobStartFailed = En("Failed to start job", "No se ha podido iniciar el trabajo");
    public static readonly ApiText JobNotOwned = En("Job execution is no longer owned by this worker", "La ejecución del trabajo ya no pertenece a este Worker");
    public static readonly ApiText JobCompleteFailed = En("Failed to complete job", "No se ha podido completar el trabajo");
    public static readonly ApiText JobUpdateFailed = En("Failed to update job", "No se ha podido actualizar el trabajo");
    public static readonly ApiText JobSummaryFailed = En("Failed to get jobs summary", "No se ha podido obtener el resumen de trabajos");
    public static readonly ApiText StuckJobsRecoveryFailed = En("Failed to recover stuck jobs", "No se han podido recuperar los trabajos bloqueados");
    public static readonly ApiText QuotaUnavailable = Es("No se pudo consultar el cupo de publicaciones. Vuelve a intentarlo.", "The publication quota could not be checked. Try again.");
    public static readonly ApiText QuotaRequestSubject = Es("Ampliar cupo de publicaciones SyviRa", "Increase SyviRa publication quota");
    /// <summary>
    /// In the Spanish form, 'Contratadas: sin límite. Usadas: 3. Disponibles: sin límite.' gives p0
    /// = p2 = 'sin límite' and p1 = 3. The argument pass then finds 'sin límite' as the exact key
    /// of QuotaUnlimited, so both values are formatted for the requested language.
    /// </summary>
    public static readonly ApiText QuotaRequestBody = Es("Quiero ampliar mi cupo de publicaciones. Contratadas: {0}. Usadas: {1}. Disponibles: {2}.", "I would like to increase my publication quota. Purchased: {0}. Used: {1}. Available: {2}.");
    /// <summary>
    /// Short enough to appear as a value inside QuotaRequestBody. There it is reached through
    /// Translate's argument pass, not as a top-level message.
    /// </summary>
    public static readonly ApiText QuotaUnlimited = Es("sin límite", "unlimited");
    public static readonly ApiText AgplNotice = Es("Este servicio ejecuta SyviRa bajo AGPL-3.0. El código fuente de la versión desplegada está disponible.", "This service runs SyviRa under AGPL-3.0. The source code of the deployed version is available.");

    // ============================================================
    // Tablas de búsqueda
    // ============================================================
    public static readonly ApiText LookupTableNotFound = En("Lookup table not found", "No se ha encontrado la tabla de búsqueda");
    public static readonly ApiText LookupTableNameExists = En("A lookup table with this name already exists", "Ya existe una tabla de búsqueda con este nombre");
    public static readonly ApiText LookupTableCreated = En("Lookup table created successfully", "Tabla de búsqueda creada correctamente");
    public static readonly ApiText LookupTableUpdated = En("Lookup table updated successfully", "Tabla de búsqueda actualizada correctamente");
    public static readonly ApiText LookupTableDeleted = En("Lookup table deleted successfully", "Tabla de búsqueda eliminada correctamente");
    public static readonly ApiText SqlStoreUnavailable = Es("No está disponible el almacén de conexiones SQL.", "The SQL connection store is not available.");
    public static readonly ApiText SqlChangesNotSaved = Es("No se han guardado los cambios SQL.", "The SQL changes have not been saved.");
    /// <summary>
    /// The guillemets in Spanish and the escaped double quotes in English are part of each exact
    /// key; no braces appear, so neither variant becomes a pattern.
    /// </summary>
    public static readonly ApiText SqlCertificateRejected = Es("SQL Server rechaza la validación del certificado. Revisa su cadena de confianza y el nombre del servidor; para un servidor interno conocido, puedes activar «Confiar en el certificado del servidor».", "SQL Server rejects the certificate validation. Check its chain of trust and the server name; for a known internal server, you can enable \"Trust server certificate\".");
    public static readonly ApiText SqlLoginRejected = Es("SQL Server ha rechazado el inicio de sesión. Revisa usuario, contraseña y que esté habilitada la autenticación SQL Server.", "SQL Server rejected the login. Check the user, the password and that SQL Server authentication is enabled.");
    public static readonly ApiText SqlLoginDisabled = Es("El inicio de sesión de SQL Server está deshabilitado. Solicita al administrador que lo habilite.", "The SQL Server login is disabled. Ask the administrator to enable it.");
    public static readonly ApiText SqlPasswordExpired = Es("La contraseña de SQL Server ha caducado o debe cambiarse antes de conectar.", "The SQL Server password has expired or must be changed before connecting.");
    public static readonly ApiText SqlDatabaseAccessDenied = Es("El usuario no tiene acceso a la base de datos seleccionada.", "The user has no access to the selected database.");
    public static readonly ApiText SqlReadPermissionDenied = Es("El usuario no tiene permisos para leer las tablas o vistas o consultar los metadatos de SQL Server.", "The user is not allowed to read the tables or views or to query the SQL Server metadata.");
    public static readonly ApiText SqlTimeout = Es("SQL Server no respondió a tiempo. Revisa servidor, instancia, puerto y acceso desde el equipo de la API.", "SQL Server did not respond in time. Check the server, instance, port and access from the API computer.");
    /// <summary>
    /// The C# escape \\ stands for a single backslash in the text, and the key is compared with
    /// that one backslash; the comma in servidor,puerto is ordinary text as well.
    /// </summary>
    public static readonly ApiText SqlInstanceUnreachable = Es("No se puede alcanzar la instancia SQL Server. Revisa servidor\\instancia o servidor,puerto, TCP/IP y firewall.", "The SQL Server instance cannot be reached. Check server\\instance or server,port, TCP/IP and the firewall.");
    /// <summary>
    /// The marker sits inside parentheses, which Regex.Escape makes literal, so '(código 18456)'
    /// captures just 18456 as p0.
    /// </summary>
    public static readonly ApiText SqlConnectionRejected = Es("SQL Server rechazó la conexión o la lectura (código {0}). Revisa la configuración del servidor.", "SQL Server rejected the connection or the read (code {0}). Check the server configuration.");
    public static readonly ApiText SqlCredentialsRequired = Es("Indica usuario y contraseña de SQL Server.", "Enter the SQL Server user and password.");
    public static readonly ApiText SqlDatabaseRequired = Es("Selecciona una base de datos.", "Select a database.");
    public static readonly ApiText SqlTableRequired = Es("Selecciona una tabla o vista.", "Select a table or view.");
    public static readonly ApiText SqlTableNotFound = Es("La tabla o vista no existe o no tienes permiso de lectura.", "The table or view does not exist or you are not allowed to read it.");
    /// <summary>
    /// The limit is written 100.000 in Spanish and 100,000 in English; both are fixed text, so each
    /// variant is its own exact key pointing to this entry.
    /// </summary>
    public static readonly ApiText SqlImportTooManyRows = Es("La tabla o vista supera el límite de 100.000 filas. No se ha importado parcialmente.", "The table or view exceeds the 100,000-row limit. Nothing has been imported.");
    public static readonly ApiText SqlImportTooLarge = Es("La tabla o vista supera el límite de 64 MB. No se ha importado parcialmente.", "The table or view exceeds the 64 MB limit. Nothing has been imported.");
    public static readonly ApiText SqlReadFailed = Es("No se pudo leer SQL Server. Revisa conexión, certificado y permisos de lectura.", "SQL Server could not be read. Check the connection, the certificate and the read permissions.");
    public static readonly ApiText SqlProfileNameAndServerRequired = Es("Indica nombre y servidor.", "Enter a name and a server.");
    public static readonly ApiText SqlAmbiguousTable = Es("Hay varias tablas SQL con este nombre en las conexiones guardadas. Selecciona la correcta una sola vez mediante Origen SQL; Guardar no abrirá el selector.", "Several SQL tables with this name exist in the saved connections. Select the right one once through SQL source; Save will not open the selector.");
    public static readonly ApiText SqlSavedConnectionFailed = Es("No se puede conectar con la conexión SQL guardada. Revisa sus credenciales y permisos mediante Origen SQL.", "The saved SQL connection cannot be opened. Check its credentials and permissions through SQL source.");
    public static readonly ApiText SqlLinkFailed = Es("No se puede vincular SQL Server. Revisa conexión, tabla y permisos.", "SQL Server cannot be linked. Check the connection, the table and the permissions.");
    public static readonly ApiText SqlTableTooManyRowsKept = Es("La tabla SQL supera el límite de 100.000 filas. Se conservan los últimos datos válidos.", "The SQL table exceeds the 100,000-row limit. The last valid data is kept.");
    public static readonly ApiText SqlTableTooLargeKept = Es("La tabla SQL supera 64 MB. Se conservan los últimos datos válidos.", "The SQL table exceeds 64 MB. The last valid data is kept.");
    public static readonly ApiText SqlRefreshFailed = Es("No se ha podido actualizar desde SQL. Se conservan los datos actuales y se reintentará automáticamente.", "The data could not be refreshed from SQL. The current data is kept and the refresh will be retried automatically.");
    public static readonly ApiText DataTooLarge = Es("Los datos superan 64 MB.", "The data exceeds 64 MB.");
    public static readonly ApiText ObjectArrayRequired = Es("Se requiere un array de objetos.", "An array of objects is required.");
    public static readonly ApiText SqlTableTooManyRows = Es("La tabla SQL supera el límite de 100.000 filas.", "The SQL table exceeds the 100,000-row limit.");
    public static readonly ApiText SqlColumnsMismatch = Es("Las columnas no coinciden con la tabla SQL seleccionada.", "The columns do not match the selected SQL table.");
    public static readonly ApiText SqlEditCellsOnly = Es("Esta edición permite cambiar celdas, no añadir ni eliminar filas.", "This edit can change cells, not add or delete rows.");
    public static readonly ApiText SqlPrimaryKeyRequiredToUpdate = Es("La tabla SQL necesita una clave primaria para actualizar filas de forma inequívoca.", "The SQL table needs a primary key to update rows unambiguously.");
    public static readonly ApiText SqlColumnStructureChanged = Es("No se permite cambiar la estructura de columnas.", "Changing the column structure is not allowed.");
    public static readonly ApiText SqlImportedPrimaryKeyMissing = Es("Falta una clave primaria en los datos importados.", "A primary key is missing from the imported data.");
    public static readonly ApiText SqlDuplicatePrimaryKeys = Es("Hay claves primarias duplicadas.", "There are duplicate primary keys.");
    public static readonly ApiText SqlReadOnlyColumnsChanged = Es("No se pueden modificar claves primarias, identidades ni columnas calculadas.", "Primary keys, identity columns and computed columns cannot be changed.");
    public static readonly ApiText SqlTableMetadataMissing = Es("No se encuentra la tabla o vista SQL o no tienes acceso a sus metadatos.", "The SQL table or view cannot be found or you have no access to its metadata.");
    public static readonly ApiText SqlScalarRequired = Es("SQL Server no admite objetos o arrays en esta celda. Usa un valor escalar.", "SQL Server does not accept objects or arrays in this cell. Use a scalar value.");
    public static readonly ApiText TableNoLongerExists = Es("La tabla ya no existe.", "The table no longer exists.");
    public static readonly ApiText TableHasNoSqlSource = Es("La tabla no tiene origen SQL asignado.", "The table has no SQL source assigned.");
    public static readonly ApiText SqlNoMatchingColumns = Es("Ninguna columna del registro existe en la tabla SQL.", "None of the record columns exists in the SQL table.");
    public static readonly ApiText SqlPrimaryKeyRequiredToWrite = Es("La tabla SQL necesita una clave primaria para escribir filas.", "The SQL table needs a primary key to write rows.");
    public static readonly ApiText SqlRowInvalidColumns = Es("La fila incluye columnas desconocidas, calculadas o de identidad.", "The row includes unknown, computed or identity columns.");
    public static readonly ApiText SqlOriginalRowMissing = Es("Falta la fila original.", "The original row is missing.");
    public static readonly ApiText SqlPrimaryKeyMissing = Es("Falta una clave primaria.", "A primary key is missing.");
    public static readonly ApiText SqlRowGone = Es("La fila ya no existe. Actualiza los datos.", "The row no longer exists. Refresh the data.");
    public static readonly ApiText SqlRowChangedNotDeleted = Es("La fila ha cambiado en SQL Server. No se ha eliminado; actualiza los datos.", "The row has changed in SQL Server. It has not been deleted; refresh the data.");
    public static readonly ApiText UnsupportedRowOperation = En("Unsupported row operation.", "Operación de fila no admitida.");
    public static readonly ApiText SqlSavedLocalCopyFailed = Es("SQL Server ha guardado la operación, pero no se ha actualizado la copia local. Recarga la tabla antes de continuar; no repitas el alta.", "SQL Server has saved the operation, but the local copy has not been updated. Reload the table before continuing; do not add the row again.");
    public static readonly ApiText SqlOperationRejected = Es("SQL Server ha rechazado la operación. Revisa permisos, tipos, claves y restricciones. No se ha guardado ningún cambio.", "SQL Server rejected the operation. Check permissions, types, keys and constraints. No changes have been saved.");
    public static readonly ApiText JsonObjectArrayRequired = Es("Se requiere un array JSON de objetos válido.", "A valid JSON array of objects is required.");
    public static readonly ApiText TableChangedNotOverwritten = Es("La tabla ha cambiado. No se han sobrescrito los datos; vuelve a abrirla para revisar los cambios.", "The table has changed. The data has not been overwritten; open it again to review the changes.");
    public static readonly ApiText SavedToSyviRaJson = Es("Cambios guardados en el JSON de SyviRa.", "Changes saved to the SyviRa JSON.");
    public static readonly ApiText SqlRowMissingReopen = Es("Una fila ya no existe en SQL Server. Vuelve a abrir la tabla para revisar los datos actuales.", "A row no longer exists in SQL Server. Open the table again to review the current data.");
    public static readonly ApiText SqlKeyNotUnique = Es("La clave no identifica una única fila.", "The key does not identify a single row.");
    public static readonly ApiText SqlCellChanged = Es("La celda ha cambiado en SQL Server. No se ha sobrescrito. Vuelve a abrir la tabla para revisar el valor actual.", "The cell has changed in SQL Server. It has not been overwritten. Open the table again to review the current value.");
    public static readonly ApiText SqlUpdateNotConfirmed = Es("SQL Server no ha confirmado la actualización de una sola fila.", "SQL Server did not confirm that exactly one row was updated.");
    public static readonly ApiText SqlRowRereadFailed = Es("No se ha podido releer la fila guardada.", "The saved row could not be read again.");
    public static readonly ApiText SavedToSqlAndSyviRa = Es("Cambios guardados en SQL Server y SyviRa.", "Changes saved to SQL Server and SyviRa.");
    public static readonly ApiText SqlUpdatedCopyFailed = Es("SQL Server se ha actualizado, pero no se ha podido actualizar la copia de SyviRa. Pulsa Guardar de nuevo para completar la sincronización.", "SQL Server has been updated, but the SyviRa copy could not be updated. Press Save again to complete the synchronization.");
    public static readonly ApiText SqlChangesRejected = Es("SQL Server no ha aceptado los cambios. Comprueba permisos de UPDATE, tipos de dato y restricciones. No se ha actualizado la copia de SyviRa.", "SQL Server did not accept the changes. Check the UPDATE permissions, data types and constraints. The SyviRa copy has not been updated.");
    public static readonly ApiText ProjectTableAliases = Es("Usa alias únicos y activa Lectura antes de permitir escrituras.", "Use unique aliases and enable Read before allowing writes.");
    public static readonly ApiText ProjectTableRecordColumns = Es("Para registrar al generar, indica al menos una columna de cliente, lote, ruta o fecha.", "To record on generation, set at least one customer, lot, path or date column.");
    public static readonly ApiText ProjectTableRecordColumnUnique = Es("Cada columna de registro solo puede recibir un dato del sistema.", "Each record column can receive only one system value.");
    public static readonly ApiText ProjectTableMissing = Es("Una de las tablas ya no existe.", "One of the tables no longer exists.");
    public static readonly ApiText ProjectTableReadFailed = Es("No se puede leer la tabla asignada. Revisa su origen SQL en el Admin.", "The assigned table cannot be read. Check its SQL source in the Admin.");
    public static readonly ApiText ProjectTableOriginalRequired = Es("Debes enviar la fila original para detectar cambios concurrentes.", "Send the original row so that concurrent changes can be detected.");
    public static readonly ApiText ProjectTableRowChanged = Es("La fila ha cambiado o no es única. Vuelve a cargar los datos.", "The row has changed or is not unique. Reload the data.");
    public static readonly ApiText ProjectTableTooLarge = Es("La tabla supera el límite de 10.000 filas u 8 MB.", "The table exceeds the limit of 10,000 rows or 8 MB.");

    // ============================================================
    // Registro de cuentas (directorio de clientes)
    // ============================================================
    public static readonly ApiText RegistrationConnectionRequired = En("Configure the SQL Server connection.", "Configure la conexión SQL Server.");
    public static readonly ApiText RegistrationInvalidView = En("Select a valid table or view and read its columns.", "Seleccione una tabla o vista válida y lea sus columnas.");
    public static readonly ApiText RegistrationInvalidDirectory = En("Check the connection, view and columns.", "Revise la conexión, vista y columnas.");
    public static readonly ApiText RegistrationInvalidGroup = En("Select a valid access group.", "Seleccione un grupo de acceso válido.");
    public static readonly ApiText RegistrationSettingsSaved = En("Settings saved.", "Configuración guardada.");
    public static readonly ApiText RegistrationConnectionSaved = En("Connection saved. You can now read tables and views.", "Conexión guardada. Ahora puede leer las tablas y vistas.");
    public static readonly ApiText RegistrationSqlLoginFailed = En("SQL Server rejected the user or password. Check the credentials and authentication type.", "SQL Server rechaza el usuario o la contraseña. Revise las credenciales y el tipo de autenticación.");
    public static readonly ApiText RegistrationSqlDatabaseFailed = En("The database could not be opened. Check its name and the user's access.", "No se puede abrir esa base de datos. Revise el nombre y el acceso del usuario.");
    public static readonly ApiText RegistrationSqlTimeout = En("SQL Server timed out. Check the server, instance, port and network access from the API.", "SQL Server no respondió a tiempo. Revise servidor, instancia, puerto y acceso de red desde la API.");
    public static readonly ApiText RegistrationSqlPermissionFailed = En("SQL Server denied read access. The user needs permission to read the tables or views.", "SQL Server ha denegado la lectura. El usuario necesita permisos de lectura sobre las tablas o vistas.");
    public static readonly ApiText RegistrationSqlConnectionFailed = En("SQL Server could not be reached. Check the server, instance, network and TLS certificate from the API machine.", "No se pudo conectar a SQL Server. Revise servidor, instancia, red y certificado TLS desde la máquina de la API.");
    public static readonly ApiText RegistrationCustomerNotFound = En("Connection successful. Customer not found.", "Conexión correcta. Cliente no encontrado.");
    public static readonly ApiText RegistrationCustomerFound = En("Connection successful. Customer found. No account was created.", "Conexión correcta. Cliente encontrado. No se ha creado ninguna cuenta.");
    public static readonly ApiText RegistrationDirectoryUnavailable = En("Could not query the view. Check the connection, permissions and columns.", "No se pudo consultar la vista. Revise conexión, permisos y columnas.");
    public static readonly ApiText RegistrationOperationFailed = En("Could not complete the operation.", "No se pudo completar la operación.");

    // ============================================================
    // Autenticación, usuarios y grupos
    // ============================================================
    public static readonly ApiText InvalidCredentials = En("Invalid credentials", "Credenciales no válidas");
    public static readonly ApiText LoginSucceeded = En("Login successful", "Sesión iniciada");
    public static readonly ApiText LoginFailed = En("An error occurred during login", "Se ha producido un error al iniciar sesión");
    public static readonly ApiText InvalidRole = En("Invalid role: {0}", "Rol no válido: {0}");
    public static readonly ApiText EmailInUse = En("Email already in use", "El correo electrónico ya está en uso");
    public static readonly ApiText UserCreateFailed = En("Failed to create user", "No se ha podido crear el usuario");
    public static readonly ApiText UserCreated = En("User created successfully", "Usuario creado correctamente");
    public static readonly ApiText RegistrationFailed = En("An error occurred during registration", "Se ha producido un error al registrar el usuario");
    public static readonly ApiText InvalidRefreshToken = En("Invalid refresh token", "El token de actualización no es válido");
    public static readonly ApiText RefreshTokenExpired = En("Refresh token expired or revoked", "El token de actualización ha caducado o se ha revocado");
    public static readonly ApiText UserInactive = En("User is no longer active", "El usuario ya no está activo");
    public static readonly ApiText TokenRefreshed = En("Token refreshed", "Token renovado");
    public static readonly ApiText TokenRefreshFailed = En("An error occurred during token refresh", "Se ha producido un error al renovar el token");
    public static readonly ApiText LoggedOut = En("Logged out", "Sesión cerrada");
    public static readonly ApiText LogoutFailed = En("An error occurred during logout", "Se ha producido un error al cerrar la sesión");
    public static readonly ApiText UserUpdateFailed = En("Failed to update user", "No se ha podido actualizar el usuario");
    public static readonly ApiText PasswordUpdateFailed = En("Failed to update password", "No se ha podido actualizar la contraseña");
    public static readonly ApiText UserUpdated = En("User updated successfully", "Usuario actualizado correctamente");
    public static readonly ApiText CannotDeleteOwnAccount = En("Cannot delete your own account", "No puedes eliminar tu propia cuenta");
    public static readonly ApiText UserDeleteFailed = En("Failed to delete user", "No se ha podido eliminar el usuario");
    public static readonly ApiText UserDeleted = En("User deleted successfully", "Usuario eliminado correctamente");
    /// <summary>
    /// The group list is captured as one argument, commas included; Translate looks up the whole
    /// joined string, not each group name.
    /// </summary>
    public static readonly ApiText UnknownUserGroups = En("Unknown user group(s): {0}", "Grupos de usuarios desconocidos: {0}");
    public static readonly ApiText MembershipsUpdated = En("Memberships updated successfully", "Pertenencias actualizadas correctamente");
    public static readonly ApiText ClientRoleAssignmentFailed = En("Client role assignment failed.", "No se ha podido asignar el rol de cliente.");
    public static readonly ApiText GroupNotFound = En("Group not found", "No se ha encontrado el grupo");
    public static readonly ApiText GroupCodeExists = En("A group with code '{0}' already exists", "Ya existe un grupo con el código '{0}'");
    public static readonly ApiText WorkspaceImageTooLarge = En("Choose an image up to 5 MB.", "Elige una imagen de 5 MB como máximo.");
    public static readonly ApiText WorkspaceImageType = En("Use PNG, JPG or GIF.", "Usa PNG, JPG o GIF.");
    /// <summary>
    /// Handled like ProjectHasInstances: (s) and ?force=true are escaped literally, and p0 and p1
    /// capture the group code and the project count.
    /// </summary>
    public static readonly ApiText GroupHasProjects = En("Cannot delete group '{0}': it still contains {1} project(s). Pass ?force=true to delete them as well.", "No se puede eliminar el grupo '{0}': todavía contiene {1} proyecto(s). Añade ?force=true para eliminarlos también.");
    public static readonly ApiText UserAlreadyMember = En("User is already a member", "El usuario ya es miembro");
    public static readonly ApiText ProjectAccessUpdated = En("Project access updated", "Acceso a proyectos actualizado");
    public static readonly ApiText UserGroupNotFound = En("User group not found", "No se ha encontrado el grupo de usuarios");
    /// <summary>
    /// Differs from UserGroupNotFound in both languages ('UserGroup' against 'User group', and 'No
    /// se encuentra' against 'No se ha encontrado'), so the two are distinct exact keys and each
    /// message resolves to its own field.
    /// </summary>
    public static readonly ApiText UserGroupMissing = En("UserGroup not found", "No se encuentra el grupo de usuarios");
    public static readonly ApiText UserGroupCodeExists = En("A user group with code '{0}' already exists", "Ya existe un grupo de usuarios con el código '{0}'");

    // ============================================================
    // Validación de los DTO
    // ============================================================
    public static readonly ApiText EmailRequired = En("Email is required", "El correo electrónico es obligatorio");
    public static readonly ApiText InvalidEmailFormat = En("Invalid email format", "El formato del correo electrónico no es válido");
    public static readonly ApiText PasswordRequired = En("Password is required", "La contraseña es obligatoria");
    /// <summary>
    /// The 6 is fixed text, unlike IdentityPasswordTooShort where the length is a marker; this
    /// message matches only with exactly that number.
    /// </summary>
    public static readonly ApiText PasswordTooShort = En("Password must be at least 6 characters", "La contraseña debe tener al menos 6 caracteres");
    public static readonly ApiText RefreshTokenRequired = En("Refresh token is required", "El token de actualización es obligatorio");
    public static readonly ApiText FullNameRequired = En("Full name is required", "El nombre completo es obligatorio");
    public static readonly ApiText FullNameTooLong = En("Full name cannot exceed 200 characters", "El nombre completo no puede superar los 200 caracteres");
    public static readonly ApiText RoleRequired = En("Role is required", "El rol es obligatorio");
    public static readonly ApiText CodeRequired = En("Code is required", "El código es obligatorio");
    /// <summary>
    /// Same wording as ProjectCodeTooLong except for the number, so 80 and 50 make two different
    /// exact keys, each resolving to its own field.
    /// </summary>
    public static readonly ApiText GroupCodeTooLong = En("Code cannot exceed 80 characters", "El código no puede superar los 80 caracteres");
    public static readonly ApiText GroupCodeSlug = En("Code must be a lowercase slug (a-z, 0-9, hyphens)", "El código solo puede contener minúsculas (a-z), números (0-9) y guiones");
    public static readonly ApiText UserGroupCodeFormat = En("Code must be lowercase letters, digits or '-'.", "El código solo puede contener letras minúsculas, números o '-'.");
    public static readonly ApiText NameRequired = En("Name is required", "El nombre es obligatorio");
    public static readonly ApiText NameTooLong100 = En("Name cannot exceed 100 characters", "El nombre no puede superar los 100 caracteres");
    public static readonly ApiText NameTooLong200 = En("Name cannot exceed 200 characters", "El nombre no puede superar los 200 caracteres");
    public static readonly ApiText ProjectIdRequired = En("Project ID is required", "El ID del proyecto es obligatorio");
    public static readonly ApiText InputValuesRequired = En("Input values are required", "Los valores de entrada son obligatorios");
    public static readonly ApiText GroupIdRequired = En("GroupId is required", "GroupId es obligatorio");
    public static readonly ApiText ProjectCodeTooLong = En("Code cannot exceed 50 characters", "El código no puede superar los 50 caracteres");
    public static readonly ApiText DescriptionTooLong = En("Description cannot exceed 1000 characters", "La descripción no puede superar los 1000 caracteres");
    public static readonly ApiText ModelsPathTooLong = En("ModelsPath cannot exceed 500 characters", "ModelsPath no puede superar los 500 caracteres");
    public static readonly ApiText OutputPathTooLong = En("OutputPath cannot exceed 500 characters", "OutputPath no puede superar los 500 caracteres");

    // ============================================================
    // Índice de búsqueda: los textos sin marcadores se buscan de forma
    // exacta (si varios mensajes comparten el mismo texto, vale el primero);
    // los que tienen marcadores se reconocen mediante una expresión regular.
    // ============================================================
    private sealed partial class Index
    {
        /// <summary>
        /// Keys are complete message strings in either language, compared with ordinal,
        /// case-sensitive equality. A message that differs by case, whitespace or punctuation
        /// misses here and falls through to the pattern list.
        /// </summary>
        private readonly Dictionary<string, ApiText> exact = new(StringComparer.Ordinal);
        /// <summary>
        /// Anchored templates kept in the order the constructor sorts them; Find walks them front
        /// to back and stops at the first one that matches.
        /// </summary>
        private readonly List<(Regex Pattern, ApiText Text)> patterns = [];

        /// <summary>
        /// Consumes the texts once. For every ApiText, both its English and Spanish strings are
        /// registered against that same ApiText, so lookup does not care which language a message
        /// is in; the requested language only matters later, in Format.
        /// </summary>
        public Index(IEnumerable<ApiText> texts)
        {
            // Holds each templated variant with its count of fixed characters, the text left after
            // every marker is removed, until sorting. OrderByDescending is a stable sort, so
            // templates with equal counts keep the order in which they arrived here.
            List<(Regex Pattern, ApiText Text, int Static)> ambiguous = [];

            foreach (var text in texts)
            {
                // Distinct drops the second variant when the English and Spanish strings are
                // identical; otherwise the same template would be compiled and added to the
                // pattern list twice.
                foreach (var variant in new[] { text.English, text.Spanish }.Distinct())
                {
                    // Placeholder decides the bucket. Any {n}, {n,alignment} or {n:format} marker
                    // sends the variant to the regex list, while text without one goes to the
                    // dictionary, even if it contains literal parentheses, quotes or doubled
                    // braces.
                    if (!Placeholder().IsMatch(variant))
                    {
                        // TryAdd never throws on a repeated string: the key keeps the ApiText
                        // registered first, and whichever entry comes first in enumeration order
                        // wins.
                        exact.TryAdd(variant, text);
                        continue;
                    }

                    // 'Template rendering failed: {0}' leaves 27 fixed characters and '{0} must be
                    // an integer.' leaves 20. 'Template rendering failed: x must be an integer.'
                    // matches both, and the 27 sorts first, so it wins with p0 = 'x must be an
                    // integer.'. Translate then resolves that value as OperationValueInteger.
                    ambiguous.Add((ToPattern(variant), text, Placeholder().Replace(variant, "").Length));
                }
            }

            // Lo más específico, antes de lo más genérico: se prueban primero
            // las plantillas con más texto fijo.
            patterns.AddRange(ambiguous
                .OrderByDescending(t => t.Static)
                .Select(t => (t.Pattern, t.Text)));
        }

        /// <summary>
        /// Returns the matching ApiText and, through args, the placeholder values captured from the
        /// message, indexed by marker number. An exact hit or a complete miss leaves args empty.
        /// </summary>
        public ApiText? Find(string message, out object[] args)
        {
            // Set before any early return because C# requires out parameters to be assigned.
            // Callers therefore get an empty array, never null, on an exact hit or a miss.
            args = [];

            // Exact keys are checked before any pattern, so a text without markers beats every
            // template that could also match it, as with DrawingContentNotObject against
            // DrawingContentInvalid.
            if (exact.TryGetValue(message, out var text))
                return text;

            foreach (var (pattern, candidate) in patterns)
            {
                Match match;
                // Every pattern carries a 200 ms match timeout. When a long message exceeds it,
                // that template is treated as not matching and the scan moves on to the next one,
                // instead of letting the exception escape from Find.
                try
                {
                    match = pattern.Match(message);
                }
                catch (RegexMatchTimeoutException)
                {
                    continue;
                }

                if (!match.Success)
                    continue;

                // Counts arguments from the named groups. ToPattern names every capture p0, p1 and
                // so on, while the regex also exposes its implicit group "0", which the
                // StartsWith('p') filter excludes. The highest index plus one is the length: for
                // FieldLengthRange's {0}, {2}, {1}, total is 3. Every template here holds at least
                // one marker, so Max has a p-group to read.
                var total = match.Groups.Keys
                    .Where(key => key.StartsWith('p'))
                    .Max(key => int.Parse(key[1..], System.Globalization.CultureInfo.InvariantCulture)) + 1;

                // Slots are filled by marker index, not by capture order, so args lines up with
                // the format string's numbering. An index that has no group, such as 0 in a
                // template using only {1}, reads a nonexistent group name, whose Value is the
                // empty string.
                args = new object[total];
                for (var i = 0; i < total; i++)
                    args[i] = match.Groups["p" + i].Value;

                return candidate;
            }

            // Null rather than an exception, so Translate and the public Find can fall back to the
            // input message.
            return null;
        }

        /// <summary>
        /// Looks up the message, translates its captured arguments while depth is below
        /// MaximumNesting, then formats the found ApiText for the requested language with those
        /// arguments. It returns null only when the message itself is unrecognized; unrecognized
        /// arguments never make it fail.
        /// </summary>
        public string? Translate(string message, ApiLanguage language, int depth)
        {
            var text = Find(message, out var args);
            if (text is null)
                return null;

            if (depth < MaximumNesting)
            {
                for (var i = 0; i < args.Length; i++)
                {
                    // Empty captures are skipped. They arise only from marker indexes that have no
                    // group, since every real capture holds at least one character. The type test
                    // lets any non-string value through untouched.
                    if (args[i] is not string value || value.Length == 0)
                        continue;

                    // An argument that is itself a catalog message, in either language, is
                    // replaced by its translation, recursing one level deeper; any other value
                    // keeps its captured text.
                    args[i] = Translate(value, language, depth + 1) ?? value;
                }
            }

            // All arguments reaching Format are strings. Numbers such as password lengths or row
            // counts arrive as the digits captured from the message, not as numeric values.
            return text.Format(language, args);
        }

        /// <summary>
        /// Converts a .NET format template into an anchored regex. Fixed text between markers is
        /// escaped literally, and each marker becomes a lazy named capture. For example, 'Invalid
        /// role: {0}' becomes ^Invalid\ role:\ (?&lt;p0&gt;.+?)$.
        /// </summary>
        private static Regex ToPattern(string template)
        {
            var pattern = "^";
            // Indexes that already have a capture group, so a second occurrence of the same marker
            // becomes a backreference instead of a second group with the same name.
            var groups = new HashSet<int>();
            // Position in the template up to which fixed text has already been copied into the
            // pattern.
            var offset = 0;

            // Markers come back left to right, which keeps the pattern's fixed text and groups in
            // the same order as the template.
            foreach (Match placeholder in Placeholder().Matches(template))
            {
                // Templates write a literal brace as {{ or }}, and the formatted message shows a
                // single brace, so the doubling is undone before escaping. Without this step the
                // pattern would demand two braces and never match the real message.
                pattern += Regex.Escape(template[offset..placeholder.Index].Replace("{{", "{").Replace("}}", "}"));

                // Only the digits are used: alignment or format suffixes such as ,5 or :N2 are
                // matched by Placeholder and then discarded, so the capture holds the value
                // exactly as it was formatted.
                var index = int.Parse(placeholder.Groups["index"].Value, System.Globalization.CultureInfo.InvariantCulture);

                // Un marcador repetido reutiliza su primer grupo mediante una
                // referencia inversa («… '{0}' … <{0}> …»).
                pattern += groups.Add(index)
                    ? $"(?<p{index}>.+?)"
                    : $@"\k<p{index}>";

                // Skips the whole marker, suffix included, so the next slice of fixed text starts
                // right after its closing brace.
                offset = placeholder.Index + placeholder.Length;
            }

            // The tail after the last marker is added the same way, and together with the leading
            // ^ the closing $ forces a whole-message match. A template therefore cannot claim a
            // longer message that merely contains its text.
            pattern += Regex.Escape(template[offset..].Replace("{{", "{").Replace("}}", "}")) + "$";

            // Singleline lets '.' in the captures cross line breaks, so a multi-line argument
            // still matches. CultureInvariant keeps matching independent of the current culture,
            // and the 200 ms timeout is the one Find catches.
            return new Regex(
                pattern,
                RegexOptions.Singleline | RegexOptions.CultureInvariant,
                TimeSpan.FromMilliseconds(200));
        }

        /// <summary>
        /// Matches one format item: a brace not preceded by another brace, the digits as index, an
        /// optional alignment or format part, and a closing brace not followed by another. Escaped
        /// forms such as {{0}} are therefore left as text. GeneratedRegex builds the regex at
        /// compile time, which is why Index and ApiTexts are both declared partial.
        /// </summary>
        [GeneratedRegex(@"(?<!\{)\{(?<index>\d+)(?:[,:][^}]*)?\}(?!\})")]
        private static partial Regex Placeholder();
    }
}
