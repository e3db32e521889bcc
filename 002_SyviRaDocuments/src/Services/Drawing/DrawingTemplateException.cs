namespace SyviRa.Documents.Services.Drawing;

/// <summary>
/// A drawing template, its title block or the values bound to it cannot be drawn; the message
/// names every problem found.
/// </summary>
public sealed class DrawingTemplateException(string message) : Exception(message);
