/*
 * Turns drawing numbers into text with at most three decimals, no trailing zeros and an invariant
 * period separator, so 3.14159 becomes "3.142" and 12.500 becomes "12.5".
 */
using System.Globalization;

namespace SyviRa.Documents.Models.Drawing;

public static class DrawingNumber
{
    public static string Format(double value)
    {
        var rounded = Math.Round(value, 3);

        // Values that round to zero, including negative ones such as -0.0004, are reset to
        // positive zero so the output is "0" and not "-0".
        if (rounded == 0)
        {
            rounded = 0;
        }

        return rounded.ToString(
            "0.###",
            CultureInfo.InvariantCulture);
    }
}
