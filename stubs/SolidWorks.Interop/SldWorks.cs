// SolidWorks interop stand-in: the application object. A plain in-memory application that opens documents from
// their files (the JSON form in DocumentFile), keeps them while they are open, and saves and exports what they
// hold. Created with new SldWorks(). It starts no CAD system and computes no geometry.
#nullable disable
using System.Text.Json;
using SolidWorks.Interop.StandIn;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks;

public partial class SldWorks : ISldWorks
{
    private readonly List<ModelDoc2> _documents = [];
    private readonly Dictionary<int, bool> _toggles = new();
    private readonly Dictionary<int, int> _integers = new();
    private ModelDoc2 _active;

    public event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;

    public event DSldWorksEvents_FileOpenNotifyEventHandler FileOpenNotify;

    public object ActiveDoc => _active;

    /// <summary>
    /// Option and UseUserPreferences are ignored, so no rebuild on activation is ever done, whereas
    /// SolidWorks reads Option as a swRebuildOnActivation_e choice.
    /// </summary>
    public object ActivateDoc3(string Name, bool UseUserPreferences, int Option, ref int Errors)
    {
        var doc = Find(Name);
        Errors = doc is null ? (int)swFileLoadError_e.swGenericError : 0;
        if (doc is not null)
        {
            SetActive(doc);
        }

        return doc;
    }

    /// <summary>
    /// Options and Configuration are ignored, whereas SolidWorks applies the option flags and opens
    /// the named configuration.
    /// </summary>
    public ModelDoc2 OpenDoc6(string FileName, int Type, int Options, string Configuration, ref int Errors, ref int Warnings)
    {
        Errors = 0;
        Warnings = 0;
        var doc = Open(FileName, Type, ref Errors, ref Warnings);
        if (doc is null)
        {
            return null;
        }

        doc.Hidden = false;

        FileOpenNotify?.Invoke(doc.GetPathName());
        SetActive(doc);
        return doc;
    }

    public void CloseDoc(string Name)
    {
        var doc = Find(Name);
        if (doc is null)
        {
            return;
        }

        _documents.Remove(doc);
        ReleaseHidden();
        if (ReferenceEquals(_active, doc))
        {
            SetActive(_documents.LastOrDefault());
        }
    }

    public bool CloseAllDocuments(bool IncludeUnsaved)
    {
        _documents.RemoveAll(d => IncludeUnsaved || !d.GetSaveFlag());
        SetActive(_documents.LastOrDefault());
        return _documents.Count == 0;
    }

    public object GetOpenDocumentByName(string DocumentName) => Find(DocumentName);

    /// <summary>
    /// Searchflag and AddReadOnlyInfo are ignored, so no search paths are tried and no read-only
    /// status is added, unlike SolidWorks.
    /// </summary>
    public object GetDocumentDependencies2(string Document, bool Traverseflag, bool Searchflag, bool AddReadOnlyInfo)
    {
        var result = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        void Add(string path)
        {
            if (!seen.Add(path) || ReadFile(path) is not { } data)
            {
                return;
            }

            foreach (var reference in data.References.Select(r => ModelDoc2.Resolve(path, r)))
            {
                result.Add(Path.GetFileName(reference));
                result.Add(reference);
                if (Traverseflag)
                {
                    Add(reference);
                }
            }
        }

        Add(Path.GetFullPath(Document));
        return result.Count == 0 ? null : result.ToArray();
    }

    public bool ReplaceReferencedDocument(string ReferencingDocument, string ReferencedDocument, string NewReference)
    {
        var path = Path.GetFullPath(ReferencingDocument);
        if (!File.Exists(path))
        {
            return false;
        }

        var data = DocumentFile.Load(path);
        var old = ModelDoc2.Resolve(path, ReferencedDocument);
        var replacement = Path.GetFullPath(NewReference);
        string Replace(string reference) =>
            string.Equals(ModelDoc2.Resolve(path, reference), old, StringComparison.OrdinalIgnoreCase) ? replacement : reference;

        data.Retarget(Replace);

        data.Save(path);
        return true;
    }

    public object GetMathUtility() => new MathUtility();

    /// <summary>
    /// A preference never set here reads as false, or as 0 for the integer values below, whereas
    /// SolidWorks returns the value held in its own options.
    /// </summary>
    public bool GetUserPreferenceToggle(int UserPreferenceValue) => _toggles.GetValueOrDefault(UserPreferenceValue);

    public void SetUserPreferenceToggle(int UserPreferenceValue, bool OnFlag) => _toggles[UserPreferenceValue] = OnFlag;

    public int GetUserPreferenceIntegerValue(int UserPreferenceValue) => _integers.GetValueOrDefault(UserPreferenceValue);

    /// <summary>
    /// Every value is stored and true is returned, with no check of the preference or its range,
    /// unlike SolidWorks.
    /// </summary>
    public bool SetUserPreferenceIntegerValue(int UserPreferenceValue, int Value)
    {
        _integers[UserPreferenceValue] = Value;
        return true;
    }

    /// <summary>
    /// This is a fixed text, whereas SolidWorks returns its own revision number.
    /// </summary>
    public string RevisionNumber() => "SolidWorks interop stand-in";

    /// <summary>
    /// This only forgets the open documents and saves nothing, whereas SolidWorks closes the
    /// application itself.
    /// </summary>
    public void ExitApp()
    {
        _documents.Clear();
        SetActive(null);
    }

    /// <summary>The export preferences as set now, for the text an export writes.</summary>
    internal IEnumerable<string> Preferences() =>
        _integers.OrderBy(p => p.Key)
            .Select(p => $"{Enum.GetName(typeof(swUserPreferenceIntegerValue_e), p.Key) ?? p.Key.ToString()} = {p.Value}")
            .Concat(_toggles.OrderBy(p => p.Key)
                .Select(p => $"{Enum.GetName(typeof(swUserPreferenceToggle_e), p.Key) ?? p.Key.ToString()} = {p.Value}"));

    internal ModelDoc2 Open(string fileName, int? type, ref int errors, ref int warnings)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            errors |= (int)swFileLoadError_e.swFileNotFoundError;
            return null;
        }

        var path = Path.GetFullPath(fileName);
        if (Find(path) is { } open)
        {
            return open;
        }

        if (!File.Exists(path))
        {
            errors |= (int)swFileLoadError_e.swFileNotFoundError;
            return null;
        }

        if (ReadFile(path) is not { } data)
        {
            errors |= (int)swFileLoadError_e.swGenericError;
            return null;
        }

        var docType = ModelDoc2.TypeOf(data.Type);
        if (docType == (int)swDocumentTypes_e.swDocNONE || (type is { } wanted && wanted != docType))
        {
            errors |= (int)swFileLoadError_e.swInvalidFileTypeError;
            return null;
        }

        ModelDoc2 doc = docType switch
        {
            (int)swDocumentTypes_e.swDocPART => new PartDoc(this, path, data),
            (int)swDocumentTypes_e.swDocASSEMBLY => new AssemblyDoc(this, path, data),
            _ => new DrawingDoc(this, path, data),
        };
        // A document loaded for another one (no type asked) stays hidden until it is opened itself.
        doc.Hidden = type is null;
        _documents.Add(doc);

        // The documents it uses are loaded with it, as SolidWorks loads an assembly's components and a
        // drawing's models; a missing one is a warning, not an error.
        foreach (var reference in data.References.Select(r => ModelDoc2.Resolve(path, r)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            int e = 0, w = 0;
            var referenced = Open(reference, null, ref e, ref w);
            if (referenced is null)
            {
                warnings |= 1;
                continue;
            }

            doc.Referenced[reference] = referenced;
        }

        return doc;
    }

    /// <summary>Unloads the documents that were loaded only for others and that no open document uses now.</summary>
    private void ReleaseHidden()
    {
        var used = new HashSet<ModelDoc2>(ReferenceEqualityComparer.Instance);
        void Use(ModelDoc2 doc)
        {
            if (used.Add(doc))
            {
                doc.Referenced.Values.ToList().ForEach(Use);
            }
        }

        _documents.Where(d => !d.Hidden).ToList().ForEach(Use);
        _documents.RemoveAll(d => d.Hidden && !used.Contains(d));
    }

    private DocumentFile ReadFile(string path)
    {
        if (Find(path) is { } open)
        {
            return open.Snapshot();
        }

        try
        {
            return File.Exists(path) ? DocumentFile.Load(path) : null;
        }
        catch (Exception ex) when (ex is JsonException or InvalidDataException or IOException)
        {
            return null;
        }
    }

    private ModelDoc2 Find(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        return _documents.FirstOrDefault(d =>
            string.Equals(d.GetPathName(), name, StringComparison.OrdinalIgnoreCase)
            || (Path.IsPathFullyQualified(name) && string.Equals(d.GetPathName(), Path.GetFullPath(name), StringComparison.OrdinalIgnoreCase))
            || string.Equals(d.GetTitle(), name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(Path.GetFileNameWithoutExtension(d.GetPathName()), name, StringComparison.OrdinalIgnoreCase));
    }

    private void SetActive(ModelDoc2 doc)
    {
        if (ReferenceEquals(_active, doc))
        {
            return;
        }

        _active = doc;
        ActiveDocChangeNotify?.Invoke();
    }
}
