using CommunityToolkit.Mvvm.ComponentModel;
using SyviRa.Core.Cad;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// One row of the fill-from-Fusion preview checklist. Bound to the dialog's grid;
/// flipping <see cref="IsSelected"/> fires the owner's changed callback so the
/// dialog can refresh "N matchable now" / rebuild its status line.
/// </summary>
public sealed partial class FusionParameterPreviewRow : ObservableObject
{
    private readonly Action _changed;

    public FusionParameterPreviewRow(FusionCapturedParameter parameter, Action changed)
    {
        _changed = changed;
        Parameter = parameter;
        // Rows start checked, and assigning the backing field skips the generated setter, so
        // building a row never fires the owner's changed callback.
        _isSelected = true;
    }

    public FusionCapturedParameter Parameter { get; }

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Runs only when the value actually changes; setting the same bool again does not call back.
    /// </summary>
    partial void OnIsSelectedChanged(bool value) => _changed();
}
