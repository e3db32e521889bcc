/*
 * Pairs an integer value with a display label for a document type.
 */
namespace SyviRa.Admin.ViewModels;

public sealed record DocumentTypeOption(int Value, string Label);
