// SolidWorks interop stand-in: features of the in-memory documents, their dimensions, Hole Wizard definitions and
// sketches (points and lines kept as the file lists them). Editing changes what the document holds; nothing is
// solved or regenerated. Not SolidWorks.
#nullable disable
using SolidWorks.Interop.StandIn;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks;

public partial class Feature : IFeature
{
    private readonly ModelDoc2 _doc;
    private readonly FeatureData _parent;

    internal Feature(ModelDoc2 doc, FeatureData data, FeatureData parent)
    {
        _doc = doc;
        Data = data;
        _parent = parent;
    }

    internal FeatureData Data { get; }

    public string Name => Data.Name;

    public string GetTypeName2() => Data.Type;

    public int GetID() => _doc.IdOf(Data);

    // A sub-feature of a suppressed feature is suppressed with it.
    public bool IsSuppressed() =>
        Data.Suppressed || (_parent is not null && _doc.Features().First(f => ReferenceEquals(f.Data, _parent)).IsSuppressed());

    /// <summary>
    /// Config_opt and Config_names are ignored in this stub, so suppression applies to the whole
    /// document, while SolidWorks applies it to the configurations they select.
    /// </summary>
    public bool SetSuppression2(int SuppressionState, int Config_opt, object Config_names)
    {
        switch (SuppressionState)
        {
            case (int)swFeatureSuppressionAction_e.swSuppressFeature:
                Data.Suppressed = true;
                break;
            case (int)swFeatureSuppressionAction_e.swUnSuppressFeature:
                Data.Suppressed = false;
                break;
            default:
                return false;
        }

        _doc.Touch();
        return true;
    }

    public object GetDefinition() => Data.Hole is null ? null : new WizardHoleFeatureData2(this, Data.Hole);

    public bool ModifyDefinition(object Definition, object TopDoc, object Component)
    {
        if (Definition is not WizardHoleFeatureData2 hole || !ReferenceEquals(hole.Feature, this))
        {
            return false;
        }

        Data.Hole = hole.Values;
        _doc.Touch();
        return true;
    }

    /// <summary>
    /// IsWarning is always false in this stub, while in SolidWorks it tells whether the error is
    /// only a warning.
    /// </summary>
    public int GetErrorCode2(out bool IsWarning)
    {
        IsWarning = false;
        return Data.ErrorCode;
    }

    public object GetNextFeature() => Next(Siblings());

    public object GetFirstSubFeature() => Data.Children.Count == 0 ? null : _doc.FeatureOf(Data.Children[0], Data);

    public object GetNextSubFeature() => _parent is null ? null : Next(_parent.Children);

    public object GetSpecificFeature2() => Data.Sketch is null ? null : _doc.Wrap(Data.Sketch, () => new Sketch(_doc, this, Data.Sketch));

    public object GetFaces() => Data.Faces.Select(f => (object)_doc.Wrap(f, () => new Face2(_doc, f))).ToArray();

    public bool Select2(bool Append, int Mark)
    {
        _doc.Select(this, Append, Mark);
        return true;
    }

    public EnumDisplayDimensions EnumDisplayDimensions() => new(DisplayDimensions());

    public object GetFirstDisplayDimension() => DisplayDimensions().FirstOrDefault();

    public object GetNextDisplayDimension(object DispDim)
    {
        var all = DisplayDimensions();
        var index = all.FindIndex(d => ReferenceEquals(d, DispDim));
        return index >= 0 && index + 1 < all.Count ? all[index + 1] : null;
    }

    private List<DisplayDimension> DisplayDimensions() =>
        Data.Dimensions.Keys.Select(k => _doc.DimensionOf(Data, k).Display).ToList();

    private List<FeatureData> Siblings() => _parent?.Children ?? _doc.Data.Features;

    private Feature Next(List<FeatureData> siblings)
    {
        var index = siblings.IndexOf(Data);
        return index >= 0 && index + 1 < siblings.Count ? _doc.FeatureOf(siblings[index + 1], _parent) : null;
    }
}

public partial class Dimension : IDimension
{
    private readonly ModelDoc2 _doc;
    private readonly FeatureData _owner;
    private string _name;

    internal Dimension(ModelDoc2 doc, FeatureData owner, string name)
    {
        _doc = doc;
        _owner = owner;
        _name = name;
        Display = new DisplayDimension(this);
    }

    internal DisplayDimension Display { get; }

    internal bool IsAngular => _owner.Angular.Contains(_name, StringComparer.OrdinalIgnoreCase);

    public string Name
    {
        get => _name;
        set
        {
            if (_owner.Dimensions.Remove(_name, out var current))
            {
                _owner.Dimensions[value] = current;
            }

            var angular = _owner.Angular.FindIndex(a => ModelDoc2.Same(a, _name));
            if (angular >= 0)
            {
                _owner.Angular[angular] = value;
            }

            var cache = _doc.Wrap(_owner.Dimensions, () => new Dictionary<string, Dimension>(StringComparer.OrdinalIgnoreCase));
            cache.Remove(_name);
            cache[value] = this;
            _name = value;
            _doc.Touch();
        }
    }

    public string FullName => $"{_name}@{_owner.Name}@{_doc.GetTitle()}";

    /// <summary>
    /// Config_name is ignored in this stub and the one stored value is returned, while SolidWorks
    /// reads the value in the named configuration.
    /// </summary>
    public double GetSystemValue2(string Config_name) => _owner.Dimensions.GetValueOrDefault(_name);

    /// <summary>
    /// This stub always returns a one-element array, while SolidWorks returns one value per
    /// configuration that WhichConfigurations and Config_names select.
    /// </summary>
    public object GetSystemValue3(int WhichConfigurations, object Config_names) => new[] { GetSystemValue2(null) };

    public int SetSystemValue3(double NewValue, int WhichConfigurations, object Config_names)
    {
        if (!double.IsFinite(NewValue))
        {
            return (int)swSetValueReturnStatus_e.swSetValue_InvalidValue;
        }

        if (!_owner.Dimensions.ContainsKey(_name))
        {
            return (int)swSetValueReturnStatus_e.swSetValue_Failure;
        }

        _owner.Dimensions[_name] = NewValue;
        _doc.Touch();
        return (int)swSetValueReturnStatus_e.swSetValue_Successful;
    }
}

public partial class DisplayDimension : IDisplayDimension
{
    private readonly Dimension _dimension;

    internal DisplayDimension(Dimension dimension) => _dimension = dimension;

    public int Type2 => _dimension.IsAngular
        ? (int)swDimensionType_e.swAngularDimension
        : (int)swDimensionType_e.swLinearDimension;

    public Dimension GetDimension2(int Index) => _dimension;
}

public partial class EnumDisplayDimensions
{
    private readonly List<DisplayDimension> _items;
    private int _next;

    internal EnumDisplayDimensions(List<DisplayDimension> items) => _items = items;

    public void Reset() => _next = 0;

    /// <summary>
    /// This stub gives at most one dimension per call, while the SolidWorks enumerator fetches up
    /// to Celt items.
    /// </summary>
    public void Next(int Celt, out DisplayDimension Rgelt, ref int PceltFetched)
    {
        Rgelt = Celt > 0 && _next < _items.Count ? _items[_next++] : null;
        PceltFetched = Rgelt is null ? 0 : 1;
    }
}

public partial class WizardHoleFeatureData2 : IWizardHoleFeatureData2
{
    internal WizardHoleFeatureData2(Feature feature, HoleData values)
    {
        Feature = feature;
        Values = System.Text.Json.JsonSerializer.Deserialize<HoleData>(System.Text.Json.JsonSerializer.Serialize(values))!;
    }

    internal Feature Feature { get; }

    /// <summary>The definition's own copy; ModifyDefinition hands it to the feature.</summary>
    internal HoleData Values { get; }

    public int Type { get => Values.Type; set => Values.Type = value; }

    public int EndCondition { get => Values.EndCondition; set => Values.EndCondition = value; }

    public int Standard2 => Values.Standard;

    public int FastenerType2 => Values.FastenerType;

    public string FastenerSize => Values.FastenerSize;

    public double ThruHoleDiameter { get => Values.ThruHoleDiameter; set => Values.ThruHoleDiameter = value; }

    public double ThruHoleDepth { get => Values.ThruHoleDepth; set => Values.ThruHoleDepth = value; }

    public double HoleDiameter { get => Values.HoleDiameter; set => Values.HoleDiameter = value; }

    public double HoleDepth { get => Values.HoleDepth; set => Values.HoleDepth = value; }

    public double CounterBoreDiameter { get => Values.CounterBoreDiameter; set => Values.CounterBoreDiameter = value; }

    public double CounterBoreDepth { get => Values.CounterBoreDepth; set => Values.CounterBoreDepth = value; }

    public double CounterSinkDiameter { get => Values.CounterSinkDiameter; set => Values.CounterSinkDiameter = value; }

    public double CounterSinkAngle { get => Values.CounterSinkAngle; set => Values.CounterSinkAngle = value; }

    public double MidCounterSinkDiameter { get => Values.MidCounterSinkDiameter; set => Values.MidCounterSinkDiameter = value; }

    public double MidCounterSinkAngle { get => Values.MidCounterSinkAngle; set => Values.MidCounterSinkAngle = value; }

    public bool NearSideCounterSink { get => Values.NearSideCounterSink; set => Values.NearSideCounterSink = value; }

    public bool FarSideCounterSink { get => Values.FarSideCounterSink; set => Values.FarSideCounterSink = value; }

    /// <summary>The points of the hole's position sketches (its sketch sub-features without lines).</summary>
    public int GetSketchPointCount() =>
        Feature.Data.Children.Where(c => c.Sketch is { Segments.Count: 0 }).Sum(c => c.Sketch!.Points.Count);

    public bool ChangeStandard(int Standard, int FastenerType, string FastenerSize)
    {
        Values.Standard = Standard;
        Values.FastenerType = FastenerType;
        Values.FastenerSize = FastenerSize ?? string.Empty;
        return true;
    }

    /// <summary>
    /// In this stub access always succeeds without rolling the model back, and
    /// ReleaseSelectionAccess does nothing, while in SolidWorks these calls roll back to the
    /// feature and forward again so its selections can be read.
    /// </summary>
    public bool AccessSelections(object TopDoc, object Component) => true;

    public void ReleaseSelectionAccess()
    {
    }
}

public partial class Sketch
{
    private readonly ModelDoc2 _doc;

    internal Sketch(ModelDoc2 doc, Feature feature, SketchData data)
    {
        _doc = doc;
        Feature = feature;
        Data = data;
    }

    internal Feature Feature { get; }

    internal SketchData Data { get; }

    public MathTransform ModelToSketchTransform => new((double[])Data.Transform.Clone());

    public object GetSketchPoints2() => Data.Points.Select(p => (object)_doc.Wrap(p, () => new SketchPoint(_doc, this, p))).ToArray();

    public object GetSketchSegments() => Data.Segments.Select(s => (object)_doc.Wrap(s, () => new SketchSegment(_doc, this, s))).ToArray();

    public bool Is3D() => Data.Is3D;
}

public partial class SketchPoint
{
    private readonly ModelDoc2 _doc;

    internal SketchPoint(ModelDoc2 doc, Sketch sketch, double[] data)
    {
        _doc = doc;
        Sketch = sketch;
        Data = data;
    }

    internal Sketch Sketch { get; }

    internal double[] Data { get; }

    public double X => Data[0];

    public double Y => Data[1];

    public double Z => Data[2];

    public bool Select4(bool Append, object Data)
    {
        _doc.Select(this, Append, 0);
        return true;
    }
}

public partial class SketchSegment
{
    private readonly ModelDoc2 _doc;

    internal SketchSegment(ModelDoc2 doc, Sketch sketch, double[] data)
    {
        _doc = doc;
        Sketch = sketch;
        Data = data;
    }

    internal Sketch Sketch { get; }

    internal double[] Data { get; }

    public bool Select4(bool Append, object Data)
    {
        _doc.Select(this, Append, 0);
        return true;
    }
}

public partial class SketchManager
{
    private readonly ModelDoc2 _doc;

    internal SketchManager(ModelDoc2 doc) => _doc = doc;

    public object ActiveSketch => _doc.EditedSketch;

    /// <summary>
    /// This stub only stores AddToDB and ignores it, while in SolidWorks it makes new sketch
    /// entities skip snapping and inference.
    /// </summary>
    public bool AddToDB { get; set; }

    /// <summary>Leaves the sketch being edited; the stand-in starts no new sketch.</summary>
    public void InsertSketch(bool UpdateEditRebuild) => _doc.EditedSketch = null;

    public SketchPoint CreatePoint(double X, double Y, double Z)
    {
        if (_doc.EditedSketch is not { } sketch)
        {
            return null;
        }

        var point = new[] { X, Y, Z };
        sketch.Data.Points.Add(point);
        _doc.Touch();
        return _doc.Wrap(point, () => new SketchPoint(_doc, sketch, point));
    }

    public SketchSegment CreateLine(double X1, double Y1, double Z1, double X2, double Y2, double Z2)
    {
        if (_doc.EditedSketch is not { } sketch)
        {
            return null;
        }

        var segment = new[] { X1, Y1, Z1, X2, Y2, Z2 };
        sketch.Data.Segments.Add(segment);
        _doc.Touch();
        return _doc.Wrap(segment, () => new SketchSegment(_doc, sketch, segment));
    }
}
