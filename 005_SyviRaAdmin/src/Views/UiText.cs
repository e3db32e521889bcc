using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SyviRa.Admin.Views;

/// <summary>
/// Acceso uniforme a las cadenas de interfaz. Se buscan primero en los recursos de la
/// aplicación y después en los textos en español empaquetados.
/// Las claves ausentes devuelven la clave, para que un texto faltante se vea de inmediato.
/// </summary>
internal static class UiText
{
    /// <summary>
    /// The bundled Spanish file is loaded once, on first lookup that misses application resources.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, string>> Spanish = new(() =>
    {
        var dictionary = (ResourceDictionary)Application.LoadComponent(
            new Uri("/SyviRa.Admin;component/Resources/Strings.es.xaml", UriKind.Relative));
        // Non-string resource values fall back to their key.
        return dictionary.Keys.OfType<string>()
            .ToDictionary(key => key, key => dictionary[key] as string ?? key);
    });

    public static string Get(string key)
    {
        // With no running application the lookup goes straight to the Spanish texts.
        return Application.Current?.TryFindResource(key) as string
               ?? (Spanish.Value.TryGetValue(key, out var value) ? value : key);
    }

    public static string Format(string key, params object[] values)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Get(key), values);

    /// <summary>
    /// Exactly 1 uses the singular unit; other counts use group separators, for example 1,234.
    /// </summary>
    public static string Rows(int count)
        => count == 1
            ? "1 " + Get("SqlImport_RowUnit")
            : $"{count:N0} {Get("SqlImport_RowsUnit")}";
}
