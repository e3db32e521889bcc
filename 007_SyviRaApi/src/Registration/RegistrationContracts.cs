using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.Registration;

/// <summary>A customer row of the directory view, its values trimmed.</summary>
public sealed record CustomerRecord(string TaxId, string Name, string Number, string Email);

public sealed class CustomerLookupRequest
{
    [Required] public string TaxId { get; set; } = "";
}

public sealed class CustomerVerificationRequest
{
    [Required] public string TaxId { get; set; } = "";
    [Required] public string ChallengeId { get; set; } = "";
    [Required] public string Code { get; set; } = "";
}

public sealed class CustomerSignupRequest
{
    [Required] public string TaxId { get; set; } = "";
    [Required] public string ChallengeId { get; set; } = "";
    [Required] public string Code { get; set; } = "";
    [Required] public string UserName { get; set; } = "";
    [Required] public string Password { get; set; } = "";
}

/// <summary>A table or view of the directory database (Kind "Table" or "View").</summary>
public sealed record DirectoryObject(string Schema, string Name, string Kind);

public sealed record DirectoryColumn(string Name, string DataType);
