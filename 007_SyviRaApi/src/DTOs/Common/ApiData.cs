namespace SyviRa.Api.Controllers;

/// <summary>
/// A bare { data } body, for the replies that carry no success flag or message.
/// </summary>
public sealed record ApiData<T>(T Data);
