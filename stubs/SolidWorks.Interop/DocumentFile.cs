// SolidWorks interop stand-in: the file form of a document of the in-memory application. A part, assembly or
// drawing file (.SLDPRT/.SLDASM/.SLDDRW here) is this object as JSON: its dimensions (system units: metres,
// radians) by feature, its features, custom properties, references and, for a drawing, its sheets and views.
// Not a CAD format and not a CAD kernel: geometry (bodies, faces, edges) is only what the file lists.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolidWorks.Interop.StandIn;

public sealed class DocumentFile
{
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>Part, Assembly or Drawing.</summary>
    public string Type { get; set; } = "Part";
    public List<string> Configurations { get; set; } = ["Default"];
    /// <summary>Custom properties by configuration; the key "" holds the document-level ones.</summary>
    public Dictionary<string, Dictionary<string, string>> Properties { get; set; } = new();
    /// <summary>Summary information by field number (swSummInfoField_e).</summary>
    public Dictionary<string, string> Summary { get; set; } = new();
    public List<FeatureData> Features { get; set; } = [];
    /// <summary>Documents this one uses (assembly components, drawing models), absolute or relative to its folder.</summary>
    public List<string> References { get; set; } = [];
    public List<BodyData> Bodies { get; set; } = [];
    public List<SheetData> Sheets { get; set; } = [];

    public static DocumentFile Load(string path) => FromJson(File.ReadAllText(path));

    public static DocumentFile FromJson(string json) =>
        JsonSerializer.Deserialize<DocumentFile>(json, Json) ?? throw new InvalidDataException("The file holds no document.");

    public void Save(string path) => File.WriteAllText(path, ToJson());

    public string ToJson() => JsonSerializer.Serialize(this, Json);

    /// <summary>Names each reference and each drawing view's model by what <paramref name="retarget"/> makes of it.</summary>
    internal void Retarget(Func<string, string> retarget)
    {
        References = References.Select(retarget).ToList();
        foreach (var view in Sheets.SelectMany(s => s.Views).Where(v => v.Model is not null))
        {
            view.Model = retarget(view.Model!);
        }
    }
}

public sealed class FeatureData
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = "Feature";
    public bool Suppressed { get; set; }
    public int ErrorCode { get; set; }
    /// <summary>Dimension values in system units, by short name (D1 of D1@Feature).</summary>
    public Dictionary<string, double> Dimensions { get; set; } = new();
    /// <summary>Names of the dimensions above that are angles.</summary>
    public List<string> Angular { get; set; } = [];
    public HoleData? Hole { get; set; }
    public SketchData? Sketch { get; set; }
    public List<FaceData> Faces { get; set; } = [];
    public List<FeatureData> Children { get; set; } = [];
}

public sealed class HoleData
{
    public int Type { get; set; } = 22;
    public int EndCondition { get; set; }
    public int Standard { get; set; }
    public int FastenerType { get; set; }
    public string FastenerSize { get; set; } = string.Empty;
    public double ThruHoleDiameter { get; set; }
    public double ThruHoleDepth { get; set; }
    public double HoleDiameter { get; set; }
    public double HoleDepth { get; set; }
    public double CounterBoreDiameter { get; set; }
    public double CounterBoreDepth { get; set; }
    public double CounterSinkDiameter { get; set; }
    public double CounterSinkAngle { get; set; }
    public double MidCounterSinkDiameter { get; set; }
    public double MidCounterSinkAngle { get; set; }
    public bool NearSideCounterSink { get; set; }
    public bool FarSideCounterSink { get; set; }
}

public sealed class SketchData
{
    public bool Is3D { get; set; }
    /// <summary>Model-to-sketch transform: nine rotation terms, three translation terms, the scale.</summary>
    public double[] Transform { get; set; } = [1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1];
    /// <summary>Points in sketch coordinates (x, y, z).</summary>
    public List<double[]> Points { get; set; } = [];
    /// <summary>Line segments in sketch coordinates (x1, y1, z1, x2, y2, z2).</summary>
    public List<double[]> Segments { get; set; } = [];
}

public sealed class BodyData
{
    public List<FaceData> Faces { get; set; } = [];
}

public sealed class FaceData
{
    /// <summary>Plane, Cylinder or Cone.</summary>
    public string Surface { get; set; } = "Plane";
    /// <summary>For a cylinder: origin (3), axis (3), radius.</summary>
    public double[] Params { get; set; } = [];
    public List<EdgeData> Edges { get; set; } = [];
}

public sealed class EdgeData
{
    public double[] Start { get; set; } = [0, 0, 0];
    public double[] End { get; set; } = [0, 0, 0];
    /// <summary>For a circular edge: centre (3), axis (3), radius; null for a line.</summary>
    public double[]? Circle { get; set; }
}

public sealed class SheetData
{
    public string Name { get; set; } = "Sheet1";
    public double Width { get; set; } = 0.42;
    public double Height { get; set; } = 0.297;
    /// <summary>Sheet scale as (part, sheet), e.g. [1, 2] for 1:2.</summary>
    public double[] Scale { get; set; } = [1, 1];
    /// <summary>Lines of the sheet format (x0, y0, x1, y1) in sheet metres.</summary>
    public List<double[]> FormatLines { get; set; } = [];
    public List<NoteData> Notes { get; set; } = [];
    public List<ViewData> Views { get; set; } = [];
}

public sealed class ViewData
{
    public string Name { get; set; } = "Drawing View1";
    /// <summary>The document the view shows (one of the drawing's references).</summary>
    public string? Model { get; set; }
    /// <summary>Centre of the view on the sheet, in sheet metres.</summary>
    public double[] Position { get; set; } = [0, 0];
    /// <summary>Size of what the view shows at 1:1, in metres.</summary>
    public double Width { get; set; }
    public double Height { get; set; }
    public bool UseSheetScale { get; set; } = true;
    public bool UseParentScale { get; set; }
    public string? Parent { get; set; }
    /// <summary>The view's own scale, used when it follows neither the sheet nor a parent.</summary>
    public double[] Scale { get; set; } = [1, 1];
    public bool Locked { get; set; }
    public List<NoteData> Notes { get; set; } = [];
}

public sealed class NoteData
{
    public string Text { get; set; } = string.Empty;
    public double[] Position { get; set; } = [0, 0];
    public double Height { get; set; } = 0.0035;
    public double Angle { get; set; }
    public bool Hidden { get; set; }
}
