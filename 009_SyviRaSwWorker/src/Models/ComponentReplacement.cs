/*
 * Records one replacement token, its candidate file paths and the chosen path.
 */
namespace SyviRa.SwWorker.Models;

public sealed record ComponentReplacement(
    string Token,
    IReadOnlyList<string> CandidatePaths,
    string ChosenPath);
