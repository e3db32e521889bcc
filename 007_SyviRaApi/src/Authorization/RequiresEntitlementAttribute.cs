namespace SyviRa.Api.Authorization;

/// <summary>
/// Marca un controlador o una acción que solo puede ejecutarse si la licencia activa lo permite.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public sealed class RequiresEntitlementAttribute : Attribute
{
}
