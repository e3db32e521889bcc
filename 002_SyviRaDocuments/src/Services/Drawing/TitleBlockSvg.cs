/*
 * Turns an uploaded SVG title block into a rebuilt copy that keeps only listed SVG elements and
 * plain attributes. It then swaps <name> placeholder texts for supplied values and condenses
 * values too wide for their cell. Sanitize caps size, element count and depth in a streaming pass,
 * loads with DTDs and external resolution off, checks the root, and hands it to the recursive
 * Clean copy. Placeholders and Fill both scan text or tspan leaves only. The leaves Fill returns
 * are the input NormalizeText sizes against vertical lines found in the same tree, so the order is
 * Sanitize, Fill, then NormalizeText on one root.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace SyviRa.Documents.Services.Drawing;

/// <summary>
/// Sanitizes uploaded SVG title blocks and fills their placeholders.
/// No script, style, external or URI-bearing construct survives,
/// and placeholders without a value are rendered empty.
/// </summary>
public static partial class TitleBlockSvg
{
    /// <summary>
    /// Lowest squeeze textLength is allowed to apply before the font size itself is reduced.
    /// </summary>
    private const double MinCompression = 0.75;
    private const double CellPadding = 1.0;
    /// <summary>
    /// Estimated width of one character as a fraction of font size; at size 10 a 20-character value
    /// is estimated at 120 units.
    /// </summary>
    private const double AverageAdvance = 0.6;
    /// <summary>
    /// Sanitize checks characters before parsing and through the reader settings, and checks
    /// elements and depth in the probe pass.
    /// </summary>
    public const int MaxCharacters = 1_000_000;
    public const int MaxElements = 10_000;
    public const int MaxDepth = 32;
    public static readonly XNamespace Svg = "http://www.w3.org/2000/svg";

    private static readonly HashSet<string> AllowedElements = new()
    {
        "svg", "g", "defs", "rect", "line", "polyline", "polygon", "path",
        "circle", "ellipse", "text", "tspan",
    };

    /// <summary>
    /// The whole trimmed text must be one &lt;...&gt; token with no whitespace or angle brackets
    /// inside; "&lt;PROJECT&gt;" yields PROJECT, while "Lot &lt;A&gt;" matches nothing.
    /// </summary>
    [GeneratedRegex("^<([^<>\\s]+)>$")]
    private static partial Regex PlaceholderPattern();

    /// <summary>
    /// Matches signed decimals with an optional exponent such as -1.5, .5 or 2e3; units are not
    /// part of the match, so "12px" reads as 12.
    /// </summary>
    [GeneratedRegex(@"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?")]
    private static partial Regex NumberPattern();

    /// <summary>Parses the svg and returns a clean copy, or throws a
    /// <see cref="DrawingTemplateException"/> naming why it cannot be trusted.</summary>
    public static XElement Sanitize(string svg)
    {
        if (svg.Length > MaxCharacters)
        {
            throw new DrawingTemplateException(
                $"The title block SVG is larger than {MaxCharacters} characters.");
        }

        XDocument document;
        try
        {
            // Prohibit turns any DOCTYPE into an XmlException, and the null resolver stops
            // external entities or resources from being fetched.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersInDocument = MaxCharacters,
            };

            // Streams the text without building a tree, so the element and depth caps fire before
            // XDocument allocates anything for a huge or deeply nested input.
            using (var probe = XmlReader.Create(new StringReader(svg), settings))
            {
                var elements = 0;
                while (probe.Read())
                {
                    if (probe.NodeType == XmlNodeType.Element)
                    {
                        if (++elements > MaxElements)
                        {
                            throw new DrawingTemplateException(
                                $"The title block SVG has more than {MaxElements} elements.");
                        }

                        // Reader depth is zero-based with the root at 0, so depths 0 to 31,
                        // thirty-two levels, are accepted.
                        if (probe.Depth >= MaxDepth)
                        {
                            throw new DrawingTemplateException(
                                $"The title block SVG nests elements deeper than {MaxDepth} levels.");
                        }
                    }
                }
            }

            // A fresh reader is needed because the probe has been read to the end; the same limits
            // apply.
            using var reader = XmlReader.Create(new StringReader(svg), settings);
            document = XDocument.Load(reader);
        }
        catch (XmlException ex)
        {
            // Only XmlException is translated here; a DrawingTemplateException from the probe
            // passes through unchanged.
            throw new DrawingTemplateException(
                "The title block SVG is not valid XML: " + ex.Message);
        }

        var root = document.Root;
        // The root may be unqualified or in the SVG namespace; an <html> root, or an svg in
        // another namespace, is refused.
        if (root == null || root.Name.LocalName != "svg"
            || (root.Name.Namespace != XNamespace.None && root.Name.Namespace != Svg))
        {
            throw new DrawingTemplateException(
                "The title block SVG must have an <svg> root element.");
        }

        // The root has already passed the name and namespace checks Clean repeats, so Clean
        // returns an element here.
        return Clean(root)!;
    }

    /// <summary>
    /// Builds new elements instead of editing the input, so comments and processing instructions,
    /// which are never copied, disappear.
    /// </summary>
    private static XElement? Clean(XElement element)
    {
        if (!AllowedElements.Contains(element.Name.LocalName)
            || element.Name.Namespace != XNamespace.None && element.Name.Namespace != Svg)
        {
            // drops whole disallowed element subtrees, such as script and foreignObject.
            return null;
        }

        // Each kept element is re-created in the SVG namespace, so unqualified input comes out
        // qualified.
        var clean = new XElement(Svg + element.Name.LocalName);
        foreach (var attribute in element.Attributes())
        {
            if (attribute.IsNamespaceDeclaration)
            {
                continue;
            }

            // Only unqualified attributes and xml:space survive; xml:space keeps how whitespace in
            // text is handled.
            if (attribute.Name.Namespace != XNamespace.None
                && attribute.Name != XNamespace.Xml + "space")
            {
                continue; // xlink:href and every other namespaced attribute
            }

            var name = attribute.Name.LocalName;
            // Filters by name and by value: href, on* handlers, style and class go, as does any
            // value containing url( or javascript:, so even fill="url(#g)" is removed.
            if (name.Equals("href", StringComparison.OrdinalIgnoreCase)
                || name.StartsWith("on", StringComparison.OrdinalIgnoreCase)
                || name.Equals("style", StringComparison.OrdinalIgnoreCase)
                || name.Equals("class", StringComparison.OrdinalIgnoreCase)
                || attribute.Value.Contains("url(", StringComparison.OrdinalIgnoreCase)
                || attribute.Value.Contains("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            clean.SetAttributeValue(attribute.Name, attribute.Value);
        }

        // Rejected child elements are dropped with their whole subtree; text and CDATA nodes both
        // become plain text.
        foreach (var node in element.Nodes())
        {
            if (node is XElement child)
            {
                var cleanChild = Clean(child);
                if (cleanChild != null)
                {
                    clean.Add(cleanChild);
                }
            }
            else if (node is XText text)
            {
                clean.Add(new XText(text.Value));
            }
        }

        return clean;
    }

    /// <summary>All <c>&lt;identifier&gt;</c> placeholders in the svg, in order.</summary>
    public static IReadOnlyList<string> Placeholders(XElement root)
    {
        // Leaves come in document order and Distinct keeps the first occurrence, so a name used in
        // two cells is listed once.
        return TextLeaves(root)
            .Select(e => PlaceholderPattern().Match(e.Value.Trim()))
            .Where(m => m.Success)
            .Select(m => m.Groups[1].Value)
            .Distinct()
            .ToList();
    }

    /// <summary>Replaces each placeholder text with its value; returns the filled elements.</summary>
    public static IReadOnlyList<XElement> Fill(XElement root, IReadOnlyDictionary<string, string> values)
    {
        var filled = new List<XElement>();
        // ToList fixes the set of leaves before the loop starts setting Value.
        foreach (var leaf in TextLeaves(root).ToList())
        {
            var match = PlaceholderPattern().Match(leaf.Value.Trim());
            if (!match.Success)
            {
                continue;
            }

            // A missing key blanks the cell instead of leaving the <name> text visible.
            leaf.Value = values.TryGetValue(match.Groups[1].Value, out var value)
                ? XmlSafe(value)
                : string.Empty;
            // Blanked leaves are returned too; NormalizeText skips them by their empty value.
            filled.Add(leaf);
        }

        return filled;
    }

    /// <summary>Drops characters the XML 1.0 grammar forbids (C0 controls, lone surrogates);
    /// a pasted control character must not make the sheet unparseable.</summary>
    public static string XmlSafe(string value)
    {
        var sb = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            // an astral character is two units; it is kept on its high-surrogate step
            if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
            {
                // Appends both units and moves i past the low surrogate; IsXmlSurrogatePair takes
                // the low unit first, hence the reversed arguments.
                sb.Append(value, i++, 2);
            }
            else if (XmlConvert.IsXmlChar(value[i]))
            {
                // Single units stay only if they are legal XML characters: a lone surrogate or
                // U+0001 is dropped, while tab, newline and carriage return are kept.
                sb.Append(value[i]);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Fits each filled text into its cell: a value wider than the room between the walls around
    /// it is condensed down to <see cref="MinCompression"/>, and past that its font shrinks too.
    /// </summary>
    /// <remarks>
    /// The width is estimated at <see cref="AverageAdvance"/> of the font size a character. Texts
    /// under a transform, without a wall on the side they grow to, or with less than
    /// <see cref="CellPadding"/> of room are left as they are.
    /// </remarks>
    public static void NormalizeText(XElement root, IReadOnlyList<XElement> filled)
    {
        var walls = VerticalSegments(root);
        foreach (var text in filled)
        {
            // Texts under a transform are skipped because walls are compared in untransformed
            // coordinates.
            if (text.Value.Length == 0 || Transformed(text, root))
            {
                continue;
            }

            // Attributes are looked up on the element, then its ancestors; font-size defaults to
            // 16 and x and y to 0, and only the first number counts.
            var size = Number(Inherited(text, "font-size")) ?? 16;
            var x = Number(Inherited(text, "x")) ?? 0;
            // y moved by a fraction of the font size per dominant-baseline; y=20, size 10, central
            // gives 23.5, the row used to find walls.
            var baseline = (Number(Inherited(text, "y")) ?? 0) + (BaselineShift(Inherited(text, "dominant-baseline")) * size);
            var needed = text.Value.Length * AverageAdvance * size;
            // Null means no wall on the side the text grows to; a room under CellPadding or a
            // value that already fits also ends here.
            if (AvailableWidth(walls, x, baseline, Inherited(text, "text-anchor")) is not { } room
                || room < CellPadding || needed <= room)
            {
                continue;
            }

            // With room 60 and needed 120 the ratio is 0.5, below 0.75, so size 10 becomes 6.6667;
            // the estimate drops to 80, and textLength 60 squeezes that by exactly 0.75.
            var ratio = room / needed;
            if (ratio < MinCompression)
            {
                text.SetAttributeValue("font-size", Format(size * ratio / MinCompression));
            }

            // textLength with spacingAndGlyphs asks the renderer to fit glyphs and spacing into
            // exactly room units.
            text.SetAttributeValue("textLength", Format(room));
            text.SetAttributeValue("lengthAdjust", "spacingAndGlyphs");
        }
    }

    /// <summary>
    /// Leaves only: a text holding tspans is excluded while its tspans are included; names are
    /// compared by local name only.
    /// </summary>
    private static IEnumerable<XElement> TextLeaves(XElement root) => root
        .DescendantsAndSelf()
        .Where(e => (e.Name.LocalName == "text" || e.Name.LocalName == "tspan") && !e.HasElements);

    /// <summary>
    /// Fractions of the font size added to y to estimate the baseline; missing or unknown values
    /// mean no shift.
    /// </summary>
    private static double BaselineShift(string? baseline) => baseline?.Trim() switch
    {
        "central" or "mathematical" => 0.35,
        "middle" => 0.26,
        "hanging" => 0.8,
        "text-before-edge" or "text-top" => 0.9,
        "text-after-edge" or "text-bottom" or "ideographic" => -0.21,
        _ => 0.0,
    };

    /// <summary>
    /// The nearest ancestor-or-self value wins, so a tspan without x takes its parent text's x.
    /// </summary>
    private static string? Inherited(XElement element, string attribute) => element
        .AncestorsAndSelf().Select(e => e.Attribute(attribute)?.Value).FirstOrDefault(v => v != null);

    /// <summary>
    /// Stops before root, so a transform on the root itself, shared by walls and texts, does not
    /// count.
    /// </summary>
    private static bool Transformed(XElement element, XElement root) => element
        .AncestorsAndSelf().TakeWhile(e => e != root)
        .Any(e => e.Attribute("transform") != null);

    /// <summary>
    /// Gathers vertical edges as (x, top, bottom) from line, rect, polyline and polygon; paths,
    /// circles and ellipses add none.
    /// </summary>
    private static List<(double X, double Top, double Bottom)> VerticalSegments(XElement root)
    {
        var segments = new List<(double X, double Top, double Bottom)>();
        void Add(double xa, double ya, double xb, double yb)
        {
            // Only segments whose two x values match within 1e-6 become walls; horizontal and
            // slanted edges are ignored.
            if (Math.Abs(xa - xb) < 1e-6)
            {
                segments.Add((xa, Math.Min(ya, yb), Math.Max(ya, yb)));
            }
        }

        foreach (var e in root.Descendants())
        {
            if (Transformed(e, root))
            {
                continue;
            }

            switch (e.Name.LocalName)
            {
                case "line":
                    Add(Attr(e, "x1"), Attr(e, "y1"), Attr(e, "x2"), Attr(e, "y2"));
                    break;
                case "rect":
                    // Missing attributes read as 0, so a rect without width yields two walls at
                    // the same x.
                    var x = Attr(e, "x");
                    var y = Attr(e, "y");
                    var (width, height) = (Attr(e, "width"), Attr(e, "height"));
                    Add(x, y, x, y + height);
                    Add(x + width, y, x + width, y + height);
                    break;
                case "polyline" or "polygon":
                    var points = NumberPattern().Matches(e.Attribute("points")?.Value ?? string.Empty)
                        .Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToList();
                    // An odd trailing number is ignored by the integer division; a polygon has one
                    // edge per point, a polyline one fewer.
                    var pointCount = points.Count / 2;
                    var edgeCount = e.Name.LocalName == "polygon" ? pointCount : pointCount - 1;
                    for (var i = 0; i < edgeCount; i++)
                    {
                        // j wraps to 0 only for the closing edge, so a 4-point polygon gives edges
                        // 0-1, 1-2, 2-3 and 3-0.
                        var j = (i + 1) % pointCount;
                        Add(points[2 * i], points[(2 * i) + 1], points[2 * j], points[(2 * j) + 1]);
                    }

                    break;
            }
        }

        return segments;
    }

    /// <summary>Width budget for a text anchored at <c>x</c>, or null without a wall.</summary>
    private static double? AvailableWidth(
        List<(double X, double Top, double Bottom)> verticals, double x, double y, string? anchor)
    {
        // Keeps the nearest wall on each side whose span covers y, with a 0.01 tolerance; walls
        // within 0.01 of x count for neither side.
        double? left = null;
        double? right = null;
        foreach (var (wx, top, bottom) in verticals)
        {
            if (y < top - 0.01 || y > bottom + 0.01)
            {
                continue;
            }

            if (wx < x - 0.01 && (left == null || wx > left))
            {
                left = wx;
            }

            if (wx > x + 0.01 && (right == null || wx < right))
            {
                right = wx;
            }
        }

        // Start, the default, grows right, end grows left, and middle grows both ways limited by
        // the nearer wall, with 1 unit of margin per side; x=50 with walls at 10 and 70 gives
        // 2*min(40,20)-2 = 38 for middle.
        return anchor?.Trim() switch
        {
            "middle" when left is { } l && right is { } r => 2 * Math.Min(x - l, r - x) - 2,
            "middle" when left is { } l => 2 * (x - l) - 2,
            "middle" when right is { } r => 2 * (r - x) - 2,
            "middle" => null,
            "end" => left is { } l ? (double?)(x - l - 1) : null,
            _ => right is { } r ? (double?)(r - x - 1) : null,
        };
    }

    /// <summary>
    /// A missing attribute or one without a number reads as 0.
    /// </summary>
    private static double Attr(XElement e, string name) => Number(e.Attribute(name)?.Value) ?? 0;

    /// <summary>The first number in an attribute value.</summary>
    internal static double? Number(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        var match = NumberPattern().Match(value);
        // Invariant culture keeps the decimal point independent of the machine's locale.
        return match.Success ? double.Parse(match.Value, CultureInfo.InvariantCulture) : null;
    }

    /// <summary>
    /// Up to four decimals without trailing zeros: 6.66666 becomes 6.6667 and 12.0 becomes 12.
    /// </summary>
    internal static string Format(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);
}
