using System.Collections.ObjectModel;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// Tree node used by <see cref="MainViewModel"/> to expose the loaded
/// workspace's model tree as a hierarchy. The document type is kept on the
/// node so the row icon stays trivial.
/// </summary>
public sealed class ModelTreeNode
{
    public ModelTreeNode(
        Guid? modelId,
        string title,
        string documentType,
        bool isMaster,
        int dimensionsCount)
    {
        ModelId = modelId;
        Title = title;
        DocumentType = documentType;
        IsMaster = isMaster;
        DimensionsCount = dimensionsCount;
    }

    /// <summary>
    /// <c>models.id</c> for model nodes; <c>null</c> for root nodes.
    /// </summary>
    public Guid? ModelId { get; }

    public string Title { get; }
    public string DocumentType { get; } // 'Assembly' | 'Part' | 'Drawing'

    public bool IsMaster { get; }
    public int DimensionsCount { get; }

    /// <summary>
    /// Child nodes of this node.
    /// </summary>
    public ObservableCollection<ModelTreeNode> Children { get; } = new();

    /// <summary>
    /// Matches are exact and case-sensitive. Any other type, including different casing, falls back
    /// to the generic shape icon.
    /// </summary>
    public string IconKind => DocumentType switch
    {
        "Assembly" => "FolderMultipleOutline",
        "Drawing" => "FileDocumentOutline",
        "Part" => "Cube",
        _ => "ShapeOutline",
    };

    /// <summary>
    /// A null ModelId is what marks a root; a model node must carry an id or it will be treated as
    /// a root.
    /// </summary>
    public bool IsRoot => ModelId is null;
}
