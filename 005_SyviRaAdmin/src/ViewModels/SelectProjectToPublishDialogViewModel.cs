/*
 * Backs a dialog that lists projects and tracks which one is picked, raising change notifications
 * through its own INotifyPropertyChanged implementation.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using SyviRa.Admin.Models;

namespace SyviRa.Admin.ViewModels;

public class SelectProjectToPublishDialogViewModel : INotifyPropertyChanged
{
    public ObservableCollection<ProjectListItemDto> Projects { get; }

    private ProjectListItemDto? _selectedProject;
    public ProjectListItemDto? SelectedProject
    {
        get => _selectedProject;
        // Raises the notification on every assignment, even when the same project is set again.
        set { _selectedProject = value; OnPropertyChanged(); }
    }

    public SelectProjectToPublishDialogViewModel(IEnumerable<ProjectListItemDto> projects)
    {
        // Enumerates the given sequence once into a new collection, so later changes to the source
        // are not reflected.
        Projects = new ObservableCollection<ProjectListItemDto>(projects);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new(name));
}
