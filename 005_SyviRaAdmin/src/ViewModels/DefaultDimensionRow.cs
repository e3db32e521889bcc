using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// Editable grid row for a default dimension value. Only <see cref="Value"/> is
/// writable; everything else is presented as read-only context. Not a DTO because
/// we want <see cref="INotifyPropertyChanged"/> and a stable shape for the XAML binding.
/// </summary>
public sealed class DefaultDimensionRow : INotifyPropertyChanged
{
    public DefaultDimensionRow(
        Guid id,
        Guid projectId,
        string? alias,
        string swName,
        double defaultValue,
        string? unit,
        string? component)
    {
        Id = id;
        ProjectId = projectId;
        Alias = alias;
        SwName = swName;
        // Writes the field directly so constructing a row raises no PropertyChanged.
        _value = defaultValue;
        Unit = unit;
        Component = component;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public Guid Id { get; }
    public Guid ProjectId { get; }
    public string? Alias { get; }
    public string SwName { get; }
    public string? Unit { get; }
    public string? Component { get; }

    /// <summary>
    /// Constant marker: every row visible on this grid is a dimension.
    /// </summary>
    public string Type => "Dimension";

    private double _value;
    public double Value
    {
        get => _value;
        set
        {
            // Exact comparison: a different value always notifies. NaN never equals itself, so
            // assigning NaN notifies every time.
            if (_value != value)
            {
                _value = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// CallerMemberName fills in "Value" when called from the setter, so the binding receives the
    /// right property name.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
