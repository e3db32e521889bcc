namespace SyviRa.Core.Cad;

/// <summary>
/// A CAD configuration that fails validation. The message is meant for the user.
/// </summary>
public class CadConfigurationException : Exception
{
    public CadConfigurationException(string message) : base(message)
    {
    }
}
