/*
 * Builds an A3 landscape sheet as one SVG element whose viewBox equals the sheet size, so one user
 * unit is one millimetre. Compose draws the frame and every drawing element inside one group, then
 * sets the position and size of the given title block and appends it to the sheet. ViewArea and
 * Compose both measure the title block through Size, so the area left for the views ends where the
 * title block begins. The title block element passed in is changed in place.
 */
using System.Xml.Linq;
using SyviRa.Documents.Models.Drawing;

namespace SyviRa.Documents.Services.Drawing;

/// <summary>
/// Composes the A3 landscape sheet as SVG in millimetres: the frame, the drawing's elements and
/// the title block in the frame's bottom-right corner.
/// </summary>
public static class DrawingSvgComposer
{
    public const double SheetWidth = 420;
    public const double SheetHeight = 297;

    /// <summary>The frame inside the sheet's edges: 20 mm at the left for filing, 10 mm elsewhere.</summary>
    public static readonly DrawingRect Frame = new(20, 10, SheetWidth - 10, SheetHeight - 10);

    private static readonly XNamespace Svg = TitleBlockSvg.Svg;

    /// <summary>
    /// The room left for the views: the frame, less the band the title block takes at its foot.
    /// </summary>
    public static DrawingRect ViewArea(XElement? titleBlock)
    {
        // A title block 40 high, for instance, moves the view area's bottom from 287 to 247; the
        // with expression copies Frame, which itself stays unchanged.
        return titleBlock == null
            ? Frame
            : Frame with { Bottom = Frame.Bottom - Size(titleBlock).Height };
    }

    /// <summary>The whole sheet; the title block, when given, is placed in it as it is.</summary>
    public static XElement Compose(PlateHoleRowDrawing drawing, XElement? titleBlock)
    {
        // Fill and stroke set on the group are inherited by the frame and by each element; arrows
        // and text set their own fill and stroke over them.
        var lines = new XElement(Svg + "g",
            new XAttribute("fill", "none"),
            new XAttribute("stroke", "#000"),
            new XAttribute("stroke-linecap", "round"),
            new XElement(Svg + "rect",
                new XAttribute("x", Frame.Left),
                new XAttribute("y", Frame.Top),
                new XAttribute("width", Frame.Width),
                new XAttribute("height", Frame.Height),
                new XAttribute("stroke-width", "0.7")));

        // An element type that Element has no arm for throws NotSupportedException, and no sheet
        // is returned.
        foreach (var element in drawing.Elements)
        {
            lines.Add(Element(element));
        }

        // Width and height in millimetres with a matching viewBox print the sheet at 1:1.
        var sheet = new XElement(Svg + "svg",
            new XAttribute("width", $"{SheetWidth}mm"),
            new XAttribute("height", $"{SheetHeight}mm"),
            new XAttribute("viewBox", $"0 0 {SheetWidth} {SheetHeight}"),
            lines);

        if (titleBlock != null)
        {
            // Its user units are taken as millimetres, so it keeps its size on the sheet.
            var (width, height) = Size(titleBlock);
            // With a title block 180 wide and 40 high, x = 410 - 180 = 230 and y = 287 - 40 = 247,
            // so its bottom-right corner sits on the frame's.
            titleBlock.SetAttributeValue("x", TitleBlockSvg.Format(Frame.Right - width));
            titleBlock.SetAttributeValue("y", TitleBlockSvg.Format(Frame.Bottom - height));
            titleBlock.SetAttributeValue("width", TitleBlockSvg.Format(width));
            titleBlock.SetAttributeValue("height", TitleBlockSvg.Format(height));
            // An existing viewBox is kept so the title block's own coordinates are unchanged;
            // without one, a viewBox equal to its size maps its units one to one.
            titleBlock.SetAttributeValue("viewBox", titleBlock.Attribute("viewBox")?.Value ?? $"0 0 {TitleBlockSvg.Format(width)} {TitleBlockSvg.Format(height)}");
            sheet.Add(titleBlock);
        }

        return sheet;
    }

    /// <summary>The title block's size: its width and height, else its viewBox's.</summary>
    private static (double Width, double Height) Size(XElement titleBlock)
    {
        // The viewBox is split on spaces and commas, and only a list of four numbers is used, its
        // third and fourth being width and height. A width or height attribute wins over the
        // viewBox; with neither, that size is 0.
        var box = (titleBlock.Attribute("viewBox")?.Value ?? string.Empty)
            .Split([' ', ','], StringSplitOptions.RemoveEmptyEntries)
            .Select(TitleBlockSvg.Number)
            .ToList();
        double? FromBox(int index) => box.Count == 4 ? box[index] : null;

        return (TitleBlockSvg.Number(titleBlock.Attribute("width")?.Value) ?? FromBox(2) ?? 0,
            TitleBlockSvg.Number(titleBlock.Attribute("height")?.Value) ?? FromBox(3) ?? 0);
    }

    /// <summary>
    /// Lines take their line type from the drawing; polylines and circles are drawn continuous.
    /// </summary>
    private static XElement Element(DrawingElement element) => element switch
    {
        DrawingLine line => Styled(new XElement(Svg + "line",
            new XAttribute("x1", TitleBlockSvg.Format(line.From.X)),
            new XAttribute("y1", TitleBlockSvg.Format(line.From.Y)),
            new XAttribute("x2", TitleBlockSvg.Format(line.To.X)),
            new XAttribute("y2", TitleBlockSvg.Format(line.To.Y))), line.Stroke, line.Type),
        DrawingPolyline polyline => Styled(new XElement(Svg + (polyline.Closed ? "polygon" : "polyline"),
            new XAttribute("points", Points(polyline.Points))), polyline.Stroke, DrawingLineType.Continuous),
        DrawingCircle circle => Styled(new XElement(Svg + "circle",
            new XAttribute("cx", TitleBlockSvg.Format(circle.Center.X)),
            new XAttribute("cy", TitleBlockSvg.Format(circle.Center.Y)),
            new XAttribute("r", TitleBlockSvg.Format(circle.Radius))), circle.Stroke, DrawingLineType.Continuous),
        DrawingArrow arrow => Arrow(arrow),
        DrawingText text => Text(text),
        _ => throw new NotSupportedException($"No SVG form for {element.GetType().Name}."),
    };

    private static XElement Styled(XElement shape, DrawingStroke stroke, DrawingLineType type)
    {
        // ISO 128 line widths: 0.5 mm for visible outlines, 0.25 mm for thin lines, less for hatching.
        shape.SetAttributeValue("stroke-width", stroke switch
        {
            DrawingStroke.Visible => "0.5",
            DrawingStroke.Thin => "0.25",
            _ => "0.18",
        });
        // SetAttributeValue with null removes the attribute, so a continuous line gets no dash
        // pattern.
        shape.SetAttributeValue("stroke-dasharray", type switch
        {
            DrawingLineType.Hidden => "3 1",
            DrawingLineType.Center => "8 1 1 1",
            _ => null,
        });
        return shape;
    }

    /// <summary>A filled head whose tip points along the direction, measured clockwise on the sheet.</summary>
    private static XElement Arrow(DrawingArrow arrow)
    {
        // The base centre lies ArrowLength back from the tip, and the two base corners lie half
        // the head's width to each side along the perpendicular (-dy, dx). Direction 0 points to
        // +x; 90 points down the sheet, since SVG's y grows downward, which makes the angles turn
        // clockwise.
        var angle = arrow.DirectionDegrees * Math.PI / 180;
        var (dx, dy) = (Math.Cos(angle), Math.Sin(angle));
        var baseX = arrow.Tip.X - (dx * PlateHoleRowLayout.ArrowLength);
        var baseY = arrow.Tip.Y - (dy * PlateHoleRowLayout.ArrowLength);
        var half = PlateHoleRowLayout.ArrowHalfWidth;
        return new XElement(Svg + "polygon",
            new XAttribute("points", Points(
            [
                arrow.Tip,
                new DrawingPoint(baseX - (dy * half), baseY + (dx * half)),
                new DrawingPoint(baseX + (dy * half), baseY - (dx * half)),
            ])),
            new XAttribute("fill", "#000"),
            new XAttribute("stroke", "none"));
    }

    /// <summary>
    /// x and y are formatted once so the rotation turns the text about its own anchor point; a
    /// rotation of 0 adds no transform.
    /// </summary>
    private static XElement Text(DrawingText text)
    {
        var x = TitleBlockSvg.Format(text.Position.X);
        var y = TitleBlockSvg.Format(text.Position.Y);
        return new XElement(Svg + "text",
            new XAttribute("x", x),
            new XAttribute("y", y),
            new XAttribute("font-family", "sans-serif"),
            new XAttribute("font-size", TitleBlockSvg.Format(text.Size)),
            new XAttribute("text-anchor", text.Anchor switch
            {
                DrawingTextAnchor.Middle => "middle",
                DrawingTextAnchor.End => "end",
                _ => "start",
            }),
            new XAttribute("fill", "#000"),
            new XAttribute("stroke", "none"),
            text.RotationDegrees == 0 ? null : new XAttribute("transform", $"rotate({TitleBlockSvg.Format(text.RotationDegrees)} {x} {y})"),
            text.Text);
    }

    /// <summary>
    /// Each point becomes an x,y pair, the pairs separated by spaces.
    /// </summary>
    private static string Points(IEnumerable<DrawingPoint> points) =>
        string.Join(" ", points.Select(p => $"{TitleBlockSvg.Format(p.X)},{TitleBlockSvg.Format(p.Y)}"));
}
