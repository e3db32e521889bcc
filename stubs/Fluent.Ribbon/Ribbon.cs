// Stand-in for the Fluent.Ribbon library (not served): plain WPF controls under its names, with only
// the members SyviRa.Admin's code and XAML use. Not a ribbon: a tab control holding buttons.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]

namespace Fluent;

/// <summary>Window that hosts a ribbon; a plain Window here.</summary>
public class RibbonWindow : Window
{
}

/// <summary>The ribbon: a plain tab control whose tabs are <see cref="RibbonTabItem"/>s.</summary>
public class Ribbon : System.Windows.Controls.TabControl
{
}

/// <summary>A ribbon tab: a plain tab item.</summary>
public class RibbonTabItem : System.Windows.Controls.TabItem
{
}

/// <summary>A group of ribbon controls: an items control laying them out in a row.</summary>
public class RibbonGroupBox : System.Windows.Controls.ItemsControl
{
    static RibbonGroupBox()
    {
        var row = new FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
        row.SetValue(System.Windows.Controls.StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
        var panel = new System.Windows.Controls.ItemsPanelTemplate(row);
        panel.Seal();
        ItemsPanelProperty.OverrideMetadata(typeof(RibbonGroupBox), new FrameworkPropertyMetadata(panel));
    }
}

/// <summary>A ribbon button: a plain button whose caption is its <see cref="Header"/>.</summary>
public class Button : System.Windows.Controls.Button
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header), typeof(object), typeof(Button),
        new PropertyMetadata(null, (d, e) => ((Button)d).Content = e.NewValue));

    public object? Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }
}
