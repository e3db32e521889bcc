/*
 * Groups a hole row's centers, axis, gaps and direction as arrays.
 */
namespace SyviRa.SwWorker.Services;

internal sealed record HoleRow(
    double[][] Centers,
    double[] Axis,
    double[] Gaps,
    double[] Direction);
