/*
 * Defines dimension rule rows, rule test requests and results, and document template requests for
 * the admin app. DocumentTypes maps integer type codes to localized labels, maps names back to
 * codes, and lists the creatable types.
 */
using System.Collections.Generic;

namespace SyviRa.Admin.Models;

public class DimensionRuleDto
{
    public Guid DimensionId { get; set; }
    public string ModelDisplayName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string SwName { get; set; } = string.Empty;
    public double DefaultValue { get; set; }
    public string Unit { get; set; } = "mm";
    /// <summary>
    /// RuleId, Expression and the last-test fields are nullable, so a row can carry a dimension
    /// without any rule data.
    /// </summary>
    public Guid? RuleId { get; set; }
    public string? Expression { get; set; }
    public string? LastTestResult { get; set; }
    public DateTime? LastTestedAt { get; set; }
}

public class UpsertDimensionRuleRequest
{
    public string? Expression { get; set; }
}

public class TestRulesRequest
{
    public Dictionary<string, object>? VariableOverrides { get; set; }
}

public class TestRulesResult
{
    public Dictionary<string, string> Results { get; set; } = new();
    public List<RuleTestError> Errors { get; set; } = new();
    public List<string> EvaluationOrder { get; set; } = new();
}

public class RuleTestError
{
    public string Alias { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}

public static class DocumentTypes
{
    public const int Quote = 1;
    public const int TechnicalSheet = 2;
    public const int Bom = 3;
    public const int Certificate = 4;
    public const int Manual = 5;
    public const int Drawing = 6;
    public const int Custom = 99;
    /// <summary>
    /// Pdf and Docx form a separate code set whose values equal Quote and TechnicalSheet; Label
    /// handles only type codes, so Label(Pdf) returns the quote label.
    /// </summary>
    public const int Pdf = 1;
    public const int Docx = 2;

    public static string Label(int type)
    {
        var (key, fallback) = type switch
        {
            Quote => ("DocType_Quote", "Cotización"),
            TechnicalSheet => ("DocType_TechnicalSheet", "Ficha técnica"),
            Bom => ("DocType_BOM", "BOM"),
            Certificate => ("DocType_Certificate", "Certificado"),
            Manual => ("DocType_Manual", "Manual"),
            Drawing => ("DocType_Drawing", "Plano"),
            Custom => ("DocType_Custom", "Personalizada"),
            _ => ("DocType_Custom", "Personalizada")
        };

        // Uses the running WPF application's resources; with no application, or a resource that is
        // not a string, the Spanish fallback is used. Label(6) tries "DocType_Drawing", else
        // "Plano", and an unknown code such as 42 gets the Custom label.
        return System.Windows.Application.Current?.TryFindResource(key) as string ?? fallback;
    }

    /// <summary>
    /// Matching is case-sensitive: the constant is named Bom but the accepted name is "BOM", so
    /// "Bom", null and unknown names all return null.
    /// </summary>
    public static int? FromName(string? name) => name switch
    {
        nameof(Quote) => Quote,
        nameof(TechnicalSheet) => TechnicalSheet,
        "BOM" => Bom,
        nameof(Certificate) => Certificate,
        nameof(Manual) => Manual,
        nameof(Drawing) => Drawing,
        nameof(Custom) => Custom,
        _ => null
    };

    /// <summary>
    /// Certificate, Manual and Custom are recognized by Label and FromName but are left out of this
    /// list.
    /// </summary>
    public static IReadOnlyList<int> Creatable { get; } = [Quote, TechnicalSheet, Bom, Drawing];
}

public class UpdateDocumentTemplateRequest
{
    /// <summary>
    /// Every property is nullable, so a request can leave any field unset.
    /// </summary>
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? TemplateContent { get; set; }
    public bool? IsActive { get; set; }
    public int? DisplayOrder { get; set; }
    public string? Category { get; set; }
}

public class ProjectDocumentTemplatesResponse
{
    public bool IsRestricted { get; set; }
    public List<ProjectDocumentTemplateDto> Templates { get; set; } = new();
}

public class SetProjectDocumentTemplatesRequest
{
    public List<Guid> TemplateIds { get; set; } = new();
}
