// SolidWorks interop stand-in: what the worker uses to dimension a drawing view (selecting model entities through a
// view, mapping model points to the sheet, adding a dimension, finding and deleting a view's dimensions). A
// dimension the stand-in adds is a note with its value in millimetres at the given place. Not SolidWorks.
#nullable disable
using System.Globalization;
using SolidWorks.Interop.StandIn;

namespace SolidWorks.Interop.sldworks;

public partial class ModelDoc2
{
    public object AddDimension2(double X, double Y, double Z) => this is DrawingDoc drawing ? drawing.AddViewDimension(X, Y) : null;
}

public partial class DrawingDoc
{
    internal View SelectedView { get; set; }

    /// <summary>
    /// The distance between the two selected entities (vertices, or edges by their circle centre or line
    /// middle), or the length of one selected edge, as a note on the view they were selected through.
    /// </summary>
    internal object AddViewDimension(double x, double y)
    {
        var points = Selection.Select(s => Point(s.Item)).ToList();
        if (SelectedView is null || points.Count is < 1 or > 2 || points.Any(p => p is null))
        {
            return null;
        }

        double Distance(double[] a, double[] b) => Math.Sqrt(a.Zip(b, (p, q) => (p - q) * (p - q)).Sum());
        var value = points.Count == 2
            ? Distance(points[0], points[1])
            : Selection[0].Item is Edge { Data.Circle: null } edge ? Distance(edge.Data.Start, edge.Data.End) : 0;
        var owner = new FeatureData { Name = SelectedView.Name, Dimensions = { ["D1"] = value } };
        SelectedView.AddNote(new NoteData { Text = (value * 1000).ToString("0.##", CultureInfo.InvariantCulture), Position = [x, y] });
        return DimensionOf(owner, "D1").Display;
    }

    private static double[] Point(object entity) => entity switch
    {
        Vertex vertex => (double[])vertex.GetPoint(),
        Edge { Data.Circle: not null } edge => edge.Data.Circle[..3],
        Edge edge => edge.Data.Start.Zip(edge.Data.End, (a, b) => (a + b) / 2).ToArray(),
        _ => null,
    };
}

public partial class View
{
    /// <summary>Model (0, 0) at the lower left corner of the view's box, scaled by the view scale.</summary>
    public MathTransform ModelToViewTransform
    {
        get
        {
            var scale = ScaleDecimal;
            var (x, y) = _data is null ? (0.0, 0.0) : (_data.Position[0] - _data.Width * scale / 2, _data.Position[1] - _data.Height * scale / 2);
            return new MathTransform([1, 0, 0, 0, 1, 0, 0, 0, 1, x, y, 0, scale]);
        }
    }

    public bool SelectEntity(object Entity, bool Append)
    {
        if (Entity is null)
        {
            return false;
        }

        _doc.Select(Entity, Append, 0);
        _doc.SelectedView = this;
        return true;
    }

    internal void AddNote(NoteData note)
    {
        (_data?.Notes ?? _sheet.Notes).Add(note);
        _doc.Touch();
    }
}

public partial class Annotation
{
    // A note carries no dimension and is attached to nothing.
    public object GetSpecificAnnotation() => null;

    public object GetAttachedEntities3() => Array.Empty<object>();

    public bool Select3(bool AppendFlag, object Data)
    {
        _doc.Select(this, AppendFlag, 0);
        return true;
    }

    internal bool Delete() =>
        _doc.Data.Sheets.SelectMany(s => s.Views.Select(v => v.Notes).Prepend(s.Notes)).Any(notes => notes.Remove(_data));
}

public partial class Edge
{
    internal EdgeData Data => _data;
}
