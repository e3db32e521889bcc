namespace SyviRa.Admin.Models;

/// <summary>
/// The API's response envelope: whether the call succeeded, a message, the data and any
/// error texts.
/// </summary>
public class SyviRaApiResponse<T>
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public T? Data { get; set; }
    public List<string>? Errors { get; set; }
}
