/*
 * Inserts three built-in PDF document templates the first time it runs against a database that has
 * none. Each template has a fresh Guid, is active, is attributed to "system" and carries a
 * "builtin:" content marker. Their DisplayOrder values of 1 to 3 set their order in the
 * repository's ordered queries.
 */
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace SyviRa.Infrastructure.Seeders;

public static class DocumentTemplateSeeder
{
    public static async Task SeedAsync(AppDbContext context)
    {
        // Verificar si ya existen plantillas
        if (context.DocumentTemplates.Any())
        {
            // Any existing template skips seeding entirely, even an inactive one or an unrelated
            // custom one. A single deleted default is therefore never recreated while other
            // templates remain.
            return;
        }

        // None of these is of type Cost, so all three also appear in a project's fallback list
        // when it has selected no templates.
        var templates = new[]
        {
            new DocumentTemplate
            {
                Id = Guid.NewGuid(),
                Name = "Cotización Estándar",
                Description = "Plantilla por defecto para cotizaciones comerciales",
                Type = DocumentType.Quote,
                Format = DocumentFormat.PDF,
                TemplateContent = "builtin:quote",
                Category = "Ventas",
                ExpectedVariablesJson = "{}",
                IsActive = true,
                DisplayOrder = 1,
                CreatedBy = "system",
                CreatedAt = DateTime.UtcNow
            },
            new DocumentTemplate
            {
                Id = Guid.NewGuid(),
                Name = "Ficha Técnica Estándar",
                Description = "Plantilla por defecto para fichas técnicas de productos",
                Type = DocumentType.TechnicalSheet,
                Format = DocumentFormat.PDF,
                TemplateContent = "builtin:technical",
                Category = "Ingeniería",
                ExpectedVariablesJson = "{}",
                IsActive = true,
                DisplayOrder = 2,
                CreatedBy = "system",
                CreatedAt = DateTime.UtcNow
            },
            new DocumentTemplate
            {
                Id = Guid.NewGuid(),
                Name = "Lista de Materiales (BOM)",
                Description = "Plantilla por defecto para listas de materiales",
                Type = DocumentType.BOM,
                Format = DocumentFormat.PDF,
                TemplateContent = "builtin:bom",
                Category = "Producción",
                ExpectedVariablesJson = "{}",
                IsActive = true,
                DisplayOrder = 3,
                CreatedBy = "system",
                CreatedAt = DateTime.UtcNow
            }
        };

        // All three are added and then saved in one SaveChangesAsync call. Each CreatedAt is read
        // from the clock separately, so the values may differ by a few ticks.
        context.DocumentTemplates.AddRange(templates);
        await context.SaveChangesAsync();
    }
}
