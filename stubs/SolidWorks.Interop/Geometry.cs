// SolidWorks interop stand-in: bodies, faces, edges and vertices as a part's file lists them, and the math
// utility's points and transforms (a transform is nine rotation terms, three translation terms and a scale,
// applied as p' = s·p·R + t). No geometry is computed from features. Not SolidWorks.
#nullable disable
using SolidWorks.Interop.StandIn;

namespace SolidWorks.Interop.sldworks;

public partial class Body2
{
    private readonly ModelDoc2 _doc;
    private readonly BodyData _data;

    internal Body2(ModelDoc2 doc, BodyData data)
    {
        _doc = doc;
        _data = data;
    }

    public object GetFaces() => _data.Faces.Select(f => (object)_doc.Wrap(f, () => new Face2(_doc, f))).ToArray();
}

public partial class Face2
{
    private readonly ModelDoc2 _doc;
    private readonly FaceData _data;

    internal Face2(ModelDoc2 doc, FaceData data)
    {
        _doc = doc;
        _data = data;
    }

    public object GetSurface() => new Surface(_data);

    public object GetEdges() => _data.Edges.Select(e => (object)_doc.Wrap(e, () => new Edge(e))).ToArray();
}

public partial class Surface
{
    private readonly FaceData _data;

    internal Surface(FaceData data) => _data = data;

    public object CylinderParams => IsCylinder() ? _data.Params.ToArray() : null;

    public bool IsCone() => ModelDoc2.Same(_data.Surface, "Cone");

    public bool IsCylinder() => ModelDoc2.Same(_data.Surface, "Cylinder");
}

public partial class Edge
{
    private readonly EdgeData _data;

    internal Edge(EdgeData data) => _data = data;

    public object GetCurve() => new Curve(_data);

    /// <summary>
    /// Always a vertex, while SolidWorks gives null for a closed edge such as a full circle.
    /// </summary>
    public object GetStartVertex() => new Vertex(_data.Start);

    public object GetEndVertex() => new Vertex(_data.End);
}

public partial class Curve
{
    private readonly EdgeData _data;

    internal Curve(EdgeData data) => _data = data;

    /// <summary>Centre (3), axis (3), radius.</summary>
    public object CircleParams => _data.Circle?.ToArray();

    public bool IsCircle() => _data.Circle is not null;

    /// <summary>
    /// Every edge without circle data counts as a line here, unlike SolidWorks, where ellipse and
    /// spline edges are neither.
    /// </summary>
    public bool IsLine() => _data.Circle is null;
}

public partial class Vertex
{
    private readonly double[] _point;

    internal Vertex(double[] point) => _point = point;

    public object GetPoint() => _point.ToArray();
}

public partial class MathUtility
{
    public object CreatePoint(object ArrayDataIn) => new MathPoint(((double[])ArrayDataIn).ToArray());
}

public partial class MathPoint
{
    internal MathPoint(double[] data) => ArrayData = data;

    public object ArrayData { get; }

    public object MultiplyTransform(MathTransform Transform)
    {
        var p = (double[])ArrayData;
        var d = (double[])Transform.ArrayData;
        return new MathPoint(
        [
            (p[0] * d[0] + p[1] * d[3] + p[2] * d[6]) * d[12] + d[9],
            (p[0] * d[1] + p[1] * d[4] + p[2] * d[7]) * d[12] + d[10],
            (p[0] * d[2] + p[1] * d[5] + p[2] * d[8]) * d[12] + d[11],
        ]);
    }
}

public partial class MathTransform
{
    internal MathTransform(double[] data) => ArrayData = data;

    public object ArrayData { get; }

    /// <summary>The inverse of a rotation with translation and scale: the transposed rotation, 1/s and -(t/s)·Rᵀ.</summary>
    public object Inverse()
    {
        var d = (double[])ArrayData;
        var s = d[12];
        // Thirteen terms, where the ArrayData of a SolidWorks MathTransform has sixteen, three of
        // them unused after the scale.
        var inverse = new double[13];
        for (var i = 0; i < 3; i++)
        {
            for (var j = 0; j < 3; j++)
            {
                inverse[3 * i + j] = d[3 * j + i];
            }
        }

        for (var j = 0; j < 3; j++)
        {
            inverse[9 + j] = -(d[9] * d[3 * j] + d[10] * d[3 * j + 1] + d[11] * d[3 * j + 2]) / s;
        }

        inverse[12] = 1 / s;
        return new MathTransform(inverse);
    }
}
