/*
 * Records for a project's publication quota and for a publish request's customer and domain.
 */
namespace SyviRa.Admin.Models;
public sealed record PublicationQuota(int? Limit,int Used,int? Remaining,bool AlreadyReserved,string? RequestMoreUrl);
public sealed record PublishProjectRequest(string? CustomerName,string? Domain);
