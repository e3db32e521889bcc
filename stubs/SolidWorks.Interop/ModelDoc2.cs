// SolidWorks interop stand-in: the documents of the in-memory application (ModelDoc2 and its part, assembly and
// drawing kinds) with their extension, selection, configurations, custom properties and Pack and Go. A document
// holds its DocumentFile; saving writes it, exporting writes a text file with what it holds. Not SolidWorks.
#nullable disable
using System.Runtime.InteropServices;
using SolidWorks.Interop.StandIn;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks;

public partial class ModelDoc2 : IModelDoc2
{
    private static readonly string[] ExportExtensions =
        [".STEP", ".IGS", ".STL", ".X_T", ".PDF", ".DXF"];

    private readonly Dictionary<object, object> _wrappers = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<FeatureData, int> _ids = new(ReferenceEqualityComparer.Instance);
    private bool _dirty;

    internal ModelDoc2(SldWorks app, string path, DocumentFile data)
    {
        App = app;
        PathName = path;
        Data = data;
    }

    internal SldWorks App { get; }

    internal string PathName { get; private set; }

    internal DocumentFile Data { get; }

    /// <summary>Loaded referenced documents, by the full path the file names them with.</summary>
    internal Dictionary<string, ModelDoc2> Referenced { get; } = new(StringComparer.OrdinalIgnoreCase);

    internal List<(object Item, int Mark)> Selection { get; } = [];

    internal Sketch EditedSketch { get; set; }

    /// <summary>Loaded only because an open document uses it; closing its last user unloads it.</summary>
    internal bool Hidden { get; set; }

    public ConfigurationManager ConfigurationManager => Wrap(Data.Configurations, () => new ConfigurationManager(this));

    public object SelectionManager => Wrap(Selection, () => new SelectionMgr(this));

    public SketchManager SketchManager => Wrap(_wrappers, () => new SketchManager(this));

    public ModelDocExtension Extension => Wrap(Data, () => new ModelDocExtension(this));

    /// <summary>
    /// Always the file name with its extension, whereas SolidWorks leaves the extension out when
    /// Windows is set to hide known extensions.
    /// </summary>
    public string GetTitle() => Path.GetFileName(PathName);

    public string GetPathName() => PathName;

    public new int GetType() => TypeOf(Data.Type);

    public bool GetSaveFlag() => _dirty;

    public object FirstFeature() => Data.Features.Count == 0 ? null : FeatureOf(Data.Features[0], null);

    // The stand-in holds no geometry to regenerate, so a rebuild always succeeds.
    public bool EditRebuild3() => true;

    public bool ForceRebuild3(bool TopOnly) => true;

    public int SaveAs3(string NewName, int SaveAsVersion, int Options)
    {
        int errors = 0, warnings = 0;
        return Extension.SaveAs(NewName, SaveAsVersion, Options, null, ref errors, ref warnings)
            ? 0
            : errors == 0 ? (int)swFileSaveError_e.swGenericSaveError : errors;
    }

    public bool Save3(int Options, ref int Errors, ref int Warnings)
    {
        Warnings = 0;
        try
        {
            // The save flag stays set after this save, unlike SolidWorks, which clears it; here
            // only a SaveAs that moves the document clears it.
            Write(PathName);
            Errors = 0;
            return true;
        }
        catch (IOException)
        {
            Errors = (int)swFileSaveError_e.swGenericSaveError;
            return false;
        }
    }

    public void set_SummaryInfo(int FieldId, string Text)
    {
        Data.Summary[FieldId.ToString()] = Text;
        Touch();
    }

    public object GetConfigurationNames() => Data.Configurations.ToArray();

    public object Parameter(string Name) => IParameter(Name);

    public Dimension IParameter(string Name)
    {
        var parts = (Name ?? string.Empty).Split('@');
        if (parts.Length < 2 || Features().FirstOrDefault(f => Same(f.Data.Name, parts[1])) is not { } owner)
        {
            return null;
        }

        var key = owner.Data.Dimensions.Keys.FirstOrDefault(k => Same(k, parts[0]));
        return key is null ? null : DimensionOf(owner.Data, key);
    }

    public void ClearSelection2(bool All) => Selection.Clear();

    public void EditSketch()
    {
        if (Selection.Select(s => s.Item).OfType<Feature>().LastOrDefault(f => f.Data.Sketch is not null) is { } feature)
        {
            EditedSketch = (Sketch)feature.GetSpecificFeature2();
        }
    }

    // Relations are not kept: the stand-in's sketch geometry stays where it is created.
    public void SketchAddConstraints(string IdStr)
    {
    }

    /// <summary>
    /// X, Y and Z are ignored, where SolidWorks places the dimension text there; only exactly two
    /// selected sketch points are dimensioned, under the next free name D1, D2 and so on in the
    /// sketch's feature, with their distance along X as value.
    /// </summary>
    public object AddHorizontalDimension2(double X, double Y, double Z)
    {
        var points = Selection.Select(s => s.Item).OfType<SketchPoint>().ToArray();
        if (EditedSketch is null || points.Length != 2)
        {
            return null;
        }

        var owner = EditedSketch.Feature.Data;
        var index = 1;
        while (owner.Dimensions.ContainsKey($"D{index}"))
        {
            index++;
        }

        owner.Dimensions[$"D{index}"] = Math.Abs(points[1].X - points[0].X);
        Touch();
        return new DisplayDimension(DimensionOf(owner, $"D{index}"));
    }

    internal static int TypeOf(string type) => type?.Trim().ToLowerInvariant() switch
    {
        "part" => (int)swDocumentTypes_e.swDocPART,
        "assembly" => (int)swDocumentTypes_e.swDocASSEMBLY,
        "drawing" => (int)swDocumentTypes_e.swDocDRAWING,
        _ => (int)swDocumentTypes_e.swDocNONE,
    };

    internal static string Resolve(string documentPath, string reference) =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(documentPath) ?? string.Empty, reference));

    internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    internal T Wrap<T>(object data, Func<T> create)
    {
        if (!_wrappers.TryGetValue(data, out var wrapper))
        {
            _wrappers[data] = wrapper = create();
        }

        return (T)wrapper;
    }

    internal int IdOf(FeatureData data)
    {
        if (!_ids.TryGetValue(data, out var id))
        {
            _ids[data] = id = _ids.Count + 1;
        }

        return id;
    }

    internal void Touch() => _dirty = true;

    internal Feature FeatureOf(FeatureData data, FeatureData parent) => Wrap(data, () => new Feature(this, data, parent));

    internal Dimension DimensionOf(FeatureData owner, string name)
    {
        var dimensions = Wrap(owner.Dimensions, () => new Dictionary<string, Dimension>(StringComparer.OrdinalIgnoreCase));
        if (!dimensions.TryGetValue(name, out var dimension))
        {
            dimensions[name] = dimension = new Dimension(this, owner, name);
        }

        return dimension;
    }

    /// <summary>Every feature of the tree, sub-features included, in tree order.</summary>
    internal IEnumerable<Feature> Features()
    {
        IEnumerable<Feature> Walk(List<FeatureData> list, FeatureData parent) =>
            list.SelectMany(f => Walk(f.Children, f).Prepend(FeatureOf(f, parent)));
        return Walk(Data.Features, null);
    }

    internal object FindFeature(string name) => Features().FirstOrDefault(f => Same(f.Data.Name, name));

    internal void Select(object item, bool append, int mark)
    {
        if (!append)
        {
            Selection.Clear();
        }

        Selection.Add((item, mark));
    }

    /// <summary>The document as it would be saved now: references named by the current paths of their documents.</summary>
    internal DocumentFile Snapshot()
    {
        var copy = DocumentFile.FromJson(Data.ToJson());
        copy.Retarget(Current);
        return copy;
    }

    /// <summary>The full path a reference of this document names now: its loaded document's current path.</summary>
    private string Current(string reference)
    {
        var full = Resolve(PathName, reference);
        return Referenced.TryGetValue(full, out var doc) ? doc.GetPathName() : full;
    }

    internal void Write(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        Snapshot().Save(path);
    }

    internal void MoveTo(string path)
    {
        // The file names its references by their documents' current paths (looked up under the old keys),
        // and the loaded references keep their documents under those paths.
        Data.Retarget(Current);
        var referenced = Referenced.Values.ToList();
        Referenced.Clear();
        foreach (var doc in referenced)
        {
            Referenced[doc.GetPathName()] = doc;
        }

        PathName = path;
        _dirty = false;
    }

    internal void Export(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var lines = new List<string>
        {
            "SolidWorks interop stand-in export (not a CAD file)",
            $"Format: {Path.GetExtension(path).TrimStart('.').ToUpperInvariant()}",
            $"Source: {PathName}",
        };
        lines.AddRange(App.Preferences().Select(p => "Preference: " + p));
        lines.Add(Snapshot().ToJson());
        File.WriteAllLines(path, lines);
    }

    internal static bool IsExport(string extension) => ExportExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);

    internal static int TypeOfExtension(string extension) => extension.ToUpperInvariant() switch
    {
        ".SLDPRT" => (int)swDocumentTypes_e.swDocPART,
        ".SLDASM" => (int)swDocumentTypes_e.swDocASSEMBLY,
        ".SLDDRW" => (int)swDocumentTypes_e.swDocDRAWING,
        _ => (int)swDocumentTypes_e.swDocNONE,
    };
}

public partial class PartDoc : ModelDoc2
{
    internal PartDoc(SldWorks app, string path, DocumentFile data)
        : base(app, path, data)
    {
    }

    public object FeatureByName(string Name) => FindFeature(Name);

    /// <summary>
    /// BVisibleOnly is ignored, and any body type but solid gives an empty array, where SolidWorks
    /// gives null when the part has no bodies of that type.
    /// </summary>
    public object GetBodies2(int BodyType, bool BVisibleOnly) =>
        BodyType == (int)swBodyType_e.swSolidBody
            ? Data.Bodies.Select(b => (object)Wrap(b, () => new Body2(this, b))).ToArray()
            : Array.Empty<object>();
}

public partial class AssemblyDoc : ModelDoc2
{
    internal AssemblyDoc(SldWorks app, string path, DocumentFile data)
        : base(app, path, data)
    {
    }

    public object FeatureByName(string Name) => FindFeature(Name);
}

public partial class ModelDocExtension
{
    private readonly ModelDoc2 _doc;

    internal ModelDocExtension(ModelDoc2 doc) => _doc = doc;

    public CustomPropertyManager get_CustomPropertyManager(string ConfigName) =>
        new(_doc, ConfigName ?? string.Empty);

    public PackAndGo GetPackAndGo() => new(_doc);

    public object SavePackAndGo(PackAndGo PackAndGo) => PackAndGo.Save();

    /// <summary>
    /// Options is ignored and only selected sketch points, sketch segments and annotations are
    /// removed; other selected items, such as features, stay, where SolidWorks deletes them too.
    /// </summary>
    public bool DeleteSelection2(int Options)
    {
        var deleted = false;
        foreach (var item in _doc.Selection.Select(s => s.Item))
        {
            deleted |= item switch
            {
                SketchPoint point => point.Sketch.Data.Points.Remove(point.Data),
                SketchSegment segment => segment.Sketch.Data.Segments.Remove(segment.Data),
                Annotation annotation => annotation.Delete(),
                _ => false,
            };
        }

        _doc.Selection.Clear();
        if (deleted)
        {
            _doc.Touch();
        }

        return deleted;
    }

    public bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings)
    {
        Errors = 0;
        Warnings = 0;
        if (string.IsNullOrWhiteSpace(Name))
        {
            Errors = (int)swFileSaveError_e.swFileNameEmpty;
            return false;
        }

        var path = Path.GetFullPath(Name);
        var extension = Path.GetExtension(path);
        try
        {
            if (ModelDoc2.IsExport(extension))
            {
                _doc.Export(path);
                return true;
            }

            if (ModelDoc2.TypeOfExtension(extension) != _doc.GetType())
            {
                Errors = (int)swFileSaveError_e.swGenericSaveError;
                return false;
            }

            _doc.Write(path);
            if ((Options & (int)swSaveAsOptions_e.swSaveAsOptions_Copy) == 0)
            {
                _doc.MoveTo(path);
            }

            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Errors = (int)swFileSaveError_e.swGenericSaveError;
            return false;
        }
    }
}

public partial class SelectionMgr : ISelectionMgr
{
    private readonly ModelDoc2 _doc;

    internal SelectionMgr(ModelDoc2 doc) => _doc = doc;

    public int GetSelectedObjectCount2(int Mark) => Marked(Mark).Count;

    // The add-in asks only whether a selection is a feature or a dimension; anything else is of no type it handles.
    public int GetSelectedObjectType3(int Index, int Mark) => Item(Index, Mark) switch
    {
        Feature => (int)swSelectType_e.swSelBODYFEATURES,
        DisplayDimension => (int)swSelectType_e.swSelDIMENSIONS,
        _ => (int)swSelectType_e.swSelNOTHING,
    };

    public object GetSelectedObject6(int Index, int Mark) => Item(Index, Mark);

    private List<object> Marked(int mark) =>
        _doc.Selection.Where(s => mark == -1 || s.Mark == mark).Select(s => s.Item).ToList();

    private object Item(int index, int mark)
    {
        var items = Marked(mark);
        return index >= 1 && index <= items.Count ? items[index - 1] : null;
    }
}

public partial class ConfigurationManager : IConfigurationManager
{
    private readonly ModelDoc2 _doc;

    internal ConfigurationManager(ModelDoc2 doc) => _doc = doc;

    /// <summary>
    /// Always the first listed configuration, or one named Default when none is listed, rather than
    /// the configuration made active as in SolidWorks.
    /// </summary>
    public Configuration ActiveConfiguration =>
        new(_doc.Data.Configurations.FirstOrDefault() ?? "Default");
}

public partial class Configuration
{
    internal Configuration(string name) => Name = name;

    public string Name { get; }
}

public partial class CustomPropertyManager : ICustomPropertyManager
{
    private readonly ModelDoc2 _doc;
    private readonly string _configuration;

    internal CustomPropertyManager(ModelDoc2 doc, string configuration)
    {
        _doc = doc;
        _configuration = configuration;
    }

    /// <summary>
    /// Reading the properties of a configuration that has none adds an empty set for it to the
    /// document data, which is saved with the document, without marking it changed; reading in
    /// SolidWorks leaves the document as it is.
    /// </summary>
    private Dictionary<string, string> Properties =>
        _doc.Data.Properties.TryGetValue(_configuration, out var properties)
            ? properties
            : _doc.Data.Properties[_configuration] = new Dictionary<string, string>();

    public object GetNames() => Properties.Count == 0 ? null : Properties.Keys.ToArray();

    public int Get6(string FieldName, bool UseCached, out string ValOut, out string ResolvedValOut, out bool WasResolved, out bool LinkToProperty)
    {
        var key = Key(FieldName);
        ValOut = key is null ? string.Empty : Properties[key];
        ResolvedValOut = ValOut;
        WasResolved = key is not null;
        LinkToProperty = false;
        return key is null ? (int)swCustomInfoSetResult_e.swCustomInfoSetResult_NotPresent : 0;
    }

    // The worker replaces a property's value (swCustomPropertyReplaceValue), the only option it passes.
    public int Add3(string FieldName, int FieldType, string FieldValue, int OverwriteExisting)
    {
        Properties[Key(FieldName) ?? FieldName] = FieldValue ?? string.Empty;
        _doc.Touch();
        return (int)swCustomInfoAddResult_e.swCustomInfoAddResult_AddedOrChanged;
    }

    private string Key(string name) => Properties.Keys.FirstOrDefault(k => ModelDoc2.Same(k, name));
}

public partial class PackAndGo
{
    private readonly ModelDoc2 _doc;
    private string _folder;
    private string[] _targets;

    internal PackAndGo(ModelDoc2 doc) => _doc = doc;

    /// <summary>
    /// These four flags are stored but Save never reads them, so drawings, Toolbox parts and
    /// simulation results are not added as SolidWorks would add them when asked.
    /// </summary>
    public bool IncludeDrawings { get; set; }

    public bool IncludeToolboxComponents { get; set; }

    public bool IncludeSimulationResults { get; set; }

    public bool FlattenToSingleFolder { get; set; }

    public bool GetDocumentNames(out object DocumentNames)
    {
        var dependencies = _doc.App.GetDocumentDependencies2(_doc.GetPathName(), true, false, false) as string[] ?? [];
        DocumentNames = dependencies.Where((_, i) => i % 2 == 1)
            .Prepend(_doc.GetPathName())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        return true;
    }

    public bool SetSaveToName(bool SaveToOneFolder, string SaveToFolderName)
    {
        if (string.IsNullOrWhiteSpace(SaveToFolderName))
        {
            return false;
        }

        _folder = SaveToFolderName;
        FlattenToSingleFolder |= SaveToOneFolder;
        return true;
    }

    public bool SetDocumentSaveToNames(object DocumentSaveToNames)
    {
        _targets = DocumentSaveToNames switch
        {
            string[] names => names,
            BStrWrapper[] wrapped => wrapped.Select(w => w.WrappedObject).ToArray(),
            object[] items => items.Select(i => i is BStrWrapper w ? w.WrappedObject : i?.ToString()).ToArray(),
            _ => null,
        };
        return _targets is not null;
    }

    /// <summary>Copies each document to its target, naming the targets of the others as its references; one status per document, 0 when written.</summary>
    internal int[] Save()
    {
        GetDocumentNames(out var names);
        var sources = (string[])names;
        var targets = sources
            .Select((s, i) => _targets is not null && i < _targets.Length ? _targets[i] : Path.Combine(_folder ?? Path.GetDirectoryName(s)!, Path.GetFileName(s)))
            .ToArray();
        var map = sources.Zip(targets).ToDictionary(p => p.First, p => Path.GetFullPath(p.Second), StringComparer.OrdinalIgnoreCase);
        var statuses = new int[sources.Length];
        for (var i = 0; i < sources.Length; i++)
        {
            try
            {
                var data = _doc.App.GetOpenDocumentByName(sources[i]) is ModelDoc2 open ? open.Snapshot() : DocumentFile.Load(sources[i]);
                string Retarget(string reference) =>
                    map.TryGetValue(ModelDoc2.Resolve(sources[i], reference), out var target) ? target : ModelDoc2.Resolve(sources[i], reference);
                data.Retarget(Retarget);

                Directory.CreateDirectory(Path.GetDirectoryName(map[sources[i]])!);
                data.Save(map[sources[i]]);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or System.Text.Json.JsonException)
            {
                statuses[i] = 1;
            }
        }

        return statuses;
    }
}
