// Stand-in for the MahApps.Metro.IconPacks library (not served): the Material icon kinds SyviRa.Admin
// names, and an icon control that shows the kind's name as text instead of drawing the glyph.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks;

/// <summary>The Material icons SyviRa.Admin uses.</summary>
public enum PackIconMaterialKind
{
    None,
    AccountCogOutline,
    AutodeskInventorProfessional,
    CodeTags,
    LanguageTypescript,
    Microsoft,
    MonitorScreenshot,
    NotebookOutline,
    NoteText,
    ServerOutline,
    TextBoxMultiple,
    Web,
}

/// <summary>A Material icon: a text block showing the name of its <see cref="Kind"/>.</summary>
public class PackIconMaterial : TextBlock
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial),
        new PropertyMetadata(PackIconMaterialKind.None, (d, e) =>
            ((PackIconMaterial)d).Text = (PackIconMaterialKind)e.NewValue == PackIconMaterialKind.None ? string.Empty : e.NewValue.ToString()));

    public PackIconMaterial()
    {
        FontSize = 9;
        TextWrapping = TextWrapping.Wrap;
    }

    public PackIconMaterialKind Kind
    {
        get => (PackIconMaterialKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}
