namespace SyviRa.Core.Entities;

/// <summary>
/// The Identity roles the API seeds and its endpoints authorize against.
/// </summary>
public static class Roles
{
    public const string Admin = "Admin";
    public const string Autor = "Autor";
    public const string Worker = "Worker";
    public const string User = "User";
}
