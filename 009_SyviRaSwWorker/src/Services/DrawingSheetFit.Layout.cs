using SolidWorks.Interop.sldworks;

namespace SyviRa.SwWorker.Services;

internal static partial class DrawingSheetFit
{
    private sealed record Layout(View View, double Scale, SheetRect Before, SheetRect Extent, double[] Position, List<(Annotation, double X, double Y)> Anchors)
    {
        internal static Layout Of(View view)
        {
            return new(
                view,
                view.ScaleDecimal,
                Outline(view),
                DrawingSheetFit.Extent(view),
                (double[])view.Position,
                ((object[])view.GetAnnotations() ?? []).Cast<Annotation>()
                    .Select(Anchor)
                    .ToList());
        }

        private static (Annotation Annotation, double X, double Y) Anchor(Annotation annotation)
        {
            var position = (double[])annotation.GetPosition();
            return (annotation, position[0], position[1]);
        }

        // Moves each annotation back to where it stood relative to the view's outline. The margin
        // is the part of the outline that does not scale with the view, found from the scale ratio
        // and how the outline's size changed.
        internal void Restore()
        {
            // The ratio is the current scale divided by the scale captured in Of. A ratio of 2
            // means the view is now drawn twice as large.
            var ratio = View.ScaleDecimal / Scale;
            var now = Outline(View);
            var mx = Margin(Before.Width, now.Width, ratio);
            var my = Margin(Before.Height, now.Height, ratio);
            foreach (var (annotation, px, py) in Anchors)
            {
                annotation.SetPosition2(
                    Follow(px, Before.X0 + mx, Before.X1 - mx, now.X0 + mx, now.X1 - mx),
                    Follow(py, Before.Y0 + my, Before.Y1 - my, now.Y0 + my, now.Y1 - my),
                    0);
            }
        }

        private static double Margin(double before, double after, double ratio)
        {
            // The outline is taken as a scaled core plus a fixed margin on each side: before = s +
            // 2m, after = ratio·s + 2m. Example: before 0.10, after 0.18, ratio 2 gives m = (0.20
            // − 0.18) / 2 = 0.01. The result is clamped to 0 through half the original size, and
            // at a ratio of 1 the margin is 0 to avoid dividing by zero.
            return Math.Abs(ratio - 1) < 1e-9 ? 0 : Math.Clamp((ratio * before - after) / (2 * (ratio - 1)), 0, before / 2);
        }
    }
}
