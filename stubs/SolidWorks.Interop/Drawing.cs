// SolidWorks interop stand-in: drawings of the in-memory application, their sheets, views and notes. A view is a
// box of the size its file gives, scaled by the sheet or its parent view and centred at its position; it draws no
// model lines. Not SolidWorks.
#nullable disable
using SolidWorks.Interop.StandIn;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks;

public partial class DrawingDoc : ModelDoc2
{
    private int _current;

    internal DrawingDoc(SldWorks app, string path, DocumentFile data)
        : base(app, path, data)
    {
        // A drawing always has a sheet.
        if (data.Sheets.Count == 0)
        {
            data.Sheets.Add(new SheetData());
        }
    }

    public object GetCurrentSheet() => Data.Sheets.Count == 0 ? null : SheetOf(Data.Sheets[_current]);

    public object GetSheetNames() => Data.Sheets.Select(s => s.Name).ToArray();

    public bool ActivateSheet(string Name)
    {
        var index = Data.Sheets.FindIndex(s => Same(s.Name, Name));
        if (index < 0)
        {
            return false;
        }

        _current = index;
        return true;
    }

    public object GetFirstView() => Data.Sheets.Count == 0 ? null : ViewOf(Data.Sheets[_current], null);

    internal Sheet SheetOf(SheetData sheet) => Wrap(sheet, () => new Sheet(this, sheet));

    internal View ViewOf(SheetData sheet, ViewData view) => Wrap((object)view ?? sheet.Views, () => new View(this, sheet, view));
}

public partial class Sheet
{
    private readonly DrawingDoc _doc;
    private readonly SheetData _data;

    internal Sheet(DrawingDoc doc, SheetData data)
    {
        _doc = doc;
        _data = data;
    }

    public string GetName() => _data.Name;

    /// <summary>Paper size, template, scale (part, sheet), first angle, width, height, custom property view.</summary>
    public object GetProperties2() => new[] { 0, 0, _data.Scale[0], _data.Scale[1], 0, _data.Width, _data.Height, 0 };

    /// <summary>
    /// FirstAngle and UpdateViews are ignored in this stub and only the scale is stored, while in
    /// SolidWorks FirstAngle sets the sheet's first- or third-angle projection.
    /// </summary>
    public bool SetScale(double Numerator, double Denominator, bool FirstAngle, bool UpdateViews)
    {
        if (!(Numerator > 0) || !(Denominator > 0))
        {
            return false;
        }

        _data.Scale = [Numerator, Denominator];
        _doc.Touch();
        return true;
    }
}

public partial class View
{
    private readonly DrawingDoc _doc;
    private readonly SheetData _sheet;
    private readonly ViewData _data;

    /// <summary>A drawing view, or with no view data the sheet view that holds the sheet format.</summary>
    internal View(DrawingDoc doc, SheetData sheet, ViewData data)
    {
        _doc = doc;
        _sheet = sheet;
        _data = data;
    }

    public string Name => _data?.Name ?? _sheet.Name;

    public int UseSheetScale => _data?.UseSheetScale == true ? 1 : 0;

    public bool UseParentScale => _data?.UseParentScale == true;

    public double ScaleDecimal => _data is null
        ? 1
        : _data.UseSheetScale
            ? _sheet.Scale[0] / _sheet.Scale[1]
            : _data.UseParentScale && GetBaseView() is View parent
                ? parent.ScaleDecimal
                : _data.Scale[0] / _data.Scale[1];

    public object Position
    {
        get => _data is null ? new[] { 0.0, 0.0 } : new[] { _data.Position[0], _data.Position[1] };
        set => Change(() => _data.Position = ((double[])value).Take(2).ToArray());
    }

    public bool PositionLocked
    {
        get => _data?.Locked == true;
        set => Change(() => _data.Locked = value);
    }

    public object GetNextView()
    {
        var views = _sheet.Views;
        var index = _data is null ? 0 : views.IndexOf(_data) + 1;
        return index < views.Count ? _doc.ViewOf(_sheet, views[index]) : null;
    }

    public object GetBaseView() =>
        _data?.Parent is { } parent && _sheet.Views.FirstOrDefault(v => ModelDoc2.Same(v.Name, parent)) is { } view
            ? _doc.ViewOf(_sheet, view)
            : null;

    public object GetOutline()
    {
        if (_data is null)
        {
            return new[] { 0, 0, _sheet.Width, _sheet.Height };
        }

        var (halfWidth, halfHeight) = (_data.Width * ScaleDecimal / 2, _data.Height * ScaleDecimal / 2);
        return new[] { _data.Position[0] - halfWidth, _data.Position[1] - halfHeight, _data.Position[0] + halfWidth, _data.Position[1] + halfHeight };
    }

    /// <summary>The sheet view's format lines, twelve doubles each with the end points at 6, 7 and 9, 10.</summary>
    public object GetLines4(short Options) => _data is null
        ? _sheet.FormatLines.SelectMany(l => new[] { 0, 0, 0, 0, 0, 0, l[0], l[1], 0, l[2], l[3], 0 }).ToArray()
        : Array.Empty<double>();

    public object GetAnnotations() =>
        (_data?.Notes ?? _sheet.Notes).Select(n => (object)_doc.Wrap(n, () => new Annotation(_doc, n))).ToArray();

    /// <summary>The edges of the bodies of the part the view shows.</summary>
    public object GetVisibleEntities2(object Component, int EntityType)
    {
        // This stub returns only edges and ignores Component. Any other entity type gives an empty
        // array, whereas SolidWorks returns the visible entities of that type in the view.
        if (EntityType != (int)swViewEntityType_e.swViewEntityType_Edge || _data?.Model is null
            || !_doc.Referenced.TryGetValue(ModelDoc2.Resolve(_doc.GetPathName(), _data.Model), out var model)
            || model is not PartDoc part)
        {
            return Array.Empty<object>();
        }

        return ((object[])part.GetBodies2((int)swBodyType_e.swSolidBody, true))
            .Cast<Body2>()
            .SelectMany(b => (object[])b.GetFaces())
            .Cast<Face2>()
            .SelectMany(f => (object[])f.GetEdges())
            .Distinct()
            .ToArray();
    }

    private void Change(Action change)
    {
        if (_data is null)
        {
            return;
        }

        change();
        _doc.Touch();
    }
}

public partial class Annotation
{
    private readonly ModelDoc2 _doc;
    private readonly NoteData _data;

    internal Annotation(ModelDoc2 doc, NoteData data)
    {
        _doc = doc;
        _data = data;
    }

    public int Visible => (int)(_data.Hidden ? swAnnotationVisibility_e.swAnnotationHidden : swAnnotationVisibility_e.swAnnotationVisible);

    public object GetDisplayData() => new DisplayData(_data);

    public object GetPosition() => new[] { _data.Position[0], _data.Position[1], 0 };

    public bool SetPosition2(double X, double Y, double Z)
    {
        _data.Position = [X, Y];
        _doc.Touch();
        return true;
    }
}

/// <summary>A note shows its text and no lines.</summary>
public partial class DisplayData
{
    private readonly NoteData _data;

    internal DisplayData(NoteData data) => _data = data;

    public int GetLineCount() => 0;

    public object GetLineAtIndex3(int Index) => null;

    public int GetTextCount() => 1;

    public string GetTextAtIndex(int Index) => _data.Text;

    public object GetTextPositionAtIndex(int Index) => new[] { _data.Position[0], _data.Position[1], 0 };

    public double GetTextHeightAtIndex(int Index) => _data.Height;

    public double GetTextAngleAtIndex(int Index) => _data.Angle;
}
