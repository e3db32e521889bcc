/*
 * Holds the editable fields of one template and turns them into a create or an update call. The
 * constructor copies a given template into the properties and keeps its id. With no template the
 * fields keep their defaults and the id stays null, which makes IsNew true. SaveAsync checks the
 * name, sends the request that fits and reports refusals through ErrorMessage and a false result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// Edits one document template, or a new one when none is given. New templates are PDF templates
/// of one of the <see cref="DocumentTypes.Creatable"/> types.
/// </summary>
public partial class DocumentTemplateEditorViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;
    /// <summary>
    /// Null for a new template. It is set only in the constructor and is the key of the update
    /// call, so IsNew cannot change later.
    /// </summary>
    private readonly Guid? _id;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string? _description;

    [ObservableProperty]
    private int _type = DocumentTypes.Quote;

    [ObservableProperty]
    private string? _category;

    [ObservableProperty]
    private int _displayOrder;

    [ObservableProperty]
    private bool _isActive = true;

    [ObservableProperty]
    private string _templateContent = string.Empty;

    [ObservableProperty]
    private bool _isSaving;

    [ObservableProperty]
    private string? _errorMessage;

    public DocumentTemplateEditorViewModel(ISyviRaApi api, DocumentTemplateDto? template)
    {
        _api = api;
        // Built before the early return, so new and existing templates both get the list; only the
        // creatable types are offered.
        TypeOptions = DocumentTypes.Creatable.Select(t => new DocumentTypeOption(t, DocumentTypes.Label(t))).ToList();
        if (template is null) return;

        _id = template.Id;
        Name = template.Name;
        Description = template.Description;
        Type = template.Type;
        // Format has no setter, so it can be assigned only here; a new template keeps the PDF
        // default.
        Format = template.Format;
        Category = template.Category;
        DisplayOrder = template.DisplayOrder;
        IsActive = template.IsActive;
        TemplateContent = template.TemplateContent ?? string.Empty;
    }

    public bool IsNew => _id is null;

    /// <summary>
    /// The API makes new templates active, so the switch applies only to existing ones.
    /// </summary>
    public bool IsExisting => !IsNew;

    public string Title => IsNew ? "Nueva plantilla" : $"Editar plantilla · {Name}";

    public int Format { get; } = DocumentTypes.Pdf;

    public IReadOnlyList<DocumentTypeOption> TypeOptions { get; }

    /// <summary>
    /// Creates or updates the template; false when the name is missing or the API refuses.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        // A second call while a save is still running returns false without sending anything.
        if (IsSaving) return false;
        if (string.IsNullOrWhiteSpace(Name))
        {
            ErrorMessage = "El nombre es obligatorio.";
            return false;
        }

        try
        {
            IsSaving = true;
            ErrorMessage = null;
            // The create request carries Type and Format but no active flag. The update request
            // carries IsActive but neither Type nor Format, so those two cannot change once the
            // template exists. A null Category goes as null on create but as an empty string on
            // update.
            var response = IsNew
                ? await _api.CreateDocumentTemplateAsync(new CreateDocumentTemplateRequest
                {
                    Name = Name.Trim(),
                    Description = Description ?? string.Empty,
                    Type = Type,
                    Format = Format,
                    TemplateContent = TemplateContent,
                    Category = Category,
                    DisplayOrder = DisplayOrder
                })
                : await _api.UpdateDocumentTemplateAsync(_id!.Value, new UpdateDocumentTemplateRequest
                {
                    Name = Name.Trim(),
                    Description = Description ?? string.Empty,
                    TemplateContent = TemplateContent,
                    Category = Category ?? string.Empty,
                    IsActive = IsActive,
                    DisplayOrder = DisplayOrder
                });
            if (response.Success) return true;
            ErrorMessage = response.Message ?? "No se pudo guardar la plantilla";
            return false;
        }
        catch (Exception ex)
        {
            ErrorMessage = ApiErrorMessage.From(ex) ?? ex.Message;
            return false;
        }
        finally
        {
            // Clears the saving flag after success, refusal and exception alike.
            IsSaving = false;
        }
    }
}
