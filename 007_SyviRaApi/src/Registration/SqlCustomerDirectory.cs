/*
 * Looks up one customer by tax ID in a SQL Server view whose schema, view and column names come
 * from the registration settings. Names are bracket-quoted because identifiers can't be
 * parameters. The tax ID itself is a parameter, compared against the column after trimming,
 * removing spaces and hyphens, and upper-casing. It therefore only matches a value passed in that
 * normalized form.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System.Net.Mail;

namespace SyviRa.Api.Registration;

public sealed class SqlCustomerDirectory(IOptions<CustomerRegistrationOptions> options) :
    ICustomerDirectory
{
    public static string QuoteIdentifier(string value)
    {
        // Rejects empty, over-128-character or NUL-containing names, since SQL Server identifiers
        // are limited to 128 characters.
        if (string.IsNullOrWhiteSpace(value) || value.Length > 128 || value.Contains('\0'))
            throw new InvalidOperationException("Invalid customer directory identifier.");
        // Closing brackets are doubled, so a]b becomes [a]]b].
        return "[" + value.Replace("]", "]]") + "]";
    }
    public async Task<CustomerRecord?> FindAsync(string taxId, CancellationToken cancellationToken)
    {
        var o = options.Value;
        if (!o.Enabled || string.IsNullOrWhiteSpace(o.ConnectionString))
            throw new InvalidOperationException("Customer registration is not configured.");
        // The split happens at the first dot only. "dbo.Customers" gives two parts, while
        // "Customers" alone is rejected.
        var parts = o.View.Split('.', 2);
        if (parts.Length != 2)
            throw new InvalidOperationException("Use schema.view for the customer directory.");
        var view = string.Join(".", parts.Select(QuoteIdentifier));
        var tax = QuoteIdentifier(o.TaxIdColumn);
        await using var connection = new SqlConnection(o.ConnectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandTimeout = 10;
        // TOP (2) is enough to tell a unique match from an ambiguous one.
        command.CommandText =
            $"SELECT TOP (2) {tax}, {QuoteIdentifier(o.NameColumn)}, {QuoteIdentifier(o.NumberColumn)}, {QuoteIdentifier(o.EmailColumn)} FROM {view} WHERE UPPER(REPLACE(REPLACE(LTRIM(RTRIM({tax})), ' ', ''), '-', '')) = @taxId";
        command.Parameters.Add("@taxId", System.Data.SqlDbType.NVarChar, 32).Value = taxId;
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        if (!await reader.ReadAsync(cancellationToken)) return null;
        // Null columns read as empty strings so the completeness check below rejects them.
        string Value(int index) => reader.IsDBNull(index) ? "" : Convert.ToString(reader.GetValue(index))!.Trim();
        // The record keeps the caller's tax ID rather than column 0.
        var customer = new CustomerRecord(taxId, Value(1), Value(2), Value(3));
        if (await reader.ReadAsync(cancellationToken))
            throw new InvalidOperationException("Ambiguous customer tax ID.");
        if (string.IsNullOrWhiteSpace(customer.Number) || string.IsNullOrWhiteSpace(customer.Name) ||
            !MailAddress.TryCreate(customer.Email, out var address) || address.Address != customer.Email)
            throw new InvalidOperationException("Customer record is incomplete.");
        return customer;
    }
}
