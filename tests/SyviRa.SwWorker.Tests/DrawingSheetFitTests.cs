/*
 * Tests DrawingSheetFit on three points. Place repositions a view along one axis after its primary
 * view has moved and grown. FreeAreas lists the empty rectangles left around a block on a sheet.
 * Apply rescales and recentres a drawing that is saved as a DocumentFile in a temp file and opened
 * through the SldWorks interop types.
 */
using Microsoft.Extensions.Logging.Abstractions;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.StandIn;
using SolidWorks.Interop.swconst;
using SyviRa.SwWorker.Services;

namespace SyviRa.SwWorker.Tests;

public class DrawingSheetFitTests
{
    /// <summary>
    /// The result is the view's new start. In the third case the view's centre, 0.10, lies halfway
    /// along 0..0.20. Halfway along 0.05..0.30 is 0.175, and taking off half the 0.10 width gives
    /// 0.125.
    /// </summary>
    [Theory]
    [InlineData(0.30, 0.40, 0.40)] // past the primary's far end: keeps its gap to the new end
    [InlineData(-0.20, -0.10, -0.15)] // before the primary: keeps its gap to the new start
    [InlineData(0.05, 0.15, 0.125)] // across the primary: its centre follows proportionally
    public void Place_KeepsAViewWhereItStoodAgainstThePrimaryView(double view0, double view1, double expected)
    {
        // The primary spanned 0..0.20 and now spans 0.05..0.30; the view is 0.10 wide.
        Assert.Equal(expected, DrawingSheetFit.Place(view0, view1, 0, 0.20, 0.05, 0.30, 0.10), 9);
    }

    [Fact]
    public void FreeAreas_ListsTheGapsAroundABlock()
    {
        // The areas asserted are full-width bands below and above the block and a full-height band
        // to its left. They overlap one another; the only rule checked is that none overlaps the
        // block.
        var areas = DrawingSheetFit.FreeAreas(new SheetRect(0, 0, 1, 1), [new SheetRect(0.4, 0.4, 0.6, 0.6)]);

        Assert.Contains(new SheetRect(0, 0, 1, 0.4), areas);
        Assert.Contains(new SheetRect(0, 0.6, 1, 1), areas);
        Assert.Contains(new SheetRect(0, 0, 0.4, 1), areas);
        Assert.DoesNotContain(areas, a => a.Overlaps(new SheetRect(0.4, 0.4, 0.6, 0.6)));
    }

    [Fact]
    public void Apply_GivesTheSheetTheLargestScaleAtWhichItsViewFitsAndCentresIt()
    {
        var path = Path.Combine(Path.GetTempPath(), $"fit-{Guid.NewGuid():N}.SLDDRW");
        new DocumentFile
        {
            Type = "Drawing",
            Sheets = [new SheetData { Width = 0.42, Height = 0.297, Views = [new ViewData { Position = [0.1, 0.1], Width = 0.5, Height = 0.2 }] }]
        }.Save(path);
        try
        {
            var app = new SldWorks();
            int errors = 0, warnings = 0;
            var doc = app.OpenDoc6(path, (int)swDocumentTypes_e.swDocDRAWING, 0, "", ref errors, ref warnings);

            DrawingSheetFit.Apply(doc, NullLogger.Instance);

            var sheet = (Sheet)((DrawingDoc)doc).GetCurrentSheet();
            var scale = (double[])sheet.GetProperties2();
            // Items 2 and 3 of GetProperties2 are the scale's two terms. At 1:1.5 the 0.5 view is
            // about 0.333 wide and fits the 0.42 sheet.
            Assert.Equal((1.0, 1.5), (scale[2], scale[3]));
            var view = (View)((View)((DrawingDoc)doc).GetFirstView()).GetNextView();
            // GetFirstView returns the sheet itself, so GetNextView is the drawn view. 0.21 and
            // 0.1485 are half of 0.42 and 0.297, the sheet's centre.
            Assert.Equal([0.21, 0.1485], ((double[])view.Position).Select(v => Math.Round(v, 9)));
        }
        finally
        {
            // The temp drawing is deleted even when an assertion fails.
            File.Delete(path);
        }
    }
}
