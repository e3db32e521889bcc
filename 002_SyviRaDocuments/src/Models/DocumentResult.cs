/*
 * Holds a success flag with optional content bytes, content type, file name and error message for
 * one produced document.
 */
namespace SyviRa.Documents.Models;

public class DocumentResult
{
    public bool Success { get; set; }
    public byte[]? Content { get; set; }
    public string? ContentType { get; set; }
    public string? FileName { get; set; }
    public string? ErrorMessage { get; set; }
}
