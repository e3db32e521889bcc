/*
 * Exposes lookup tables to a project under per-project aliases, each with read, update, insert and
 * delete flags. Admins read the alias set and replace it as a whole inside one transaction. Other
 * callers reach a project's tables only when it is published, holds a valid license grant and is
 * shared with one of their user groups. Reads and row changes both end in Data, which calls
 * SynchronizeLinkedAsync on the table and reports which edits its linked columns allow. Row
 * changes go to the SQL editing controller when the table has a stored link. Otherwise they
 * rewrite the table's JSON row array under a per-table gate.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using SyviRa.Api.DTOs.LookupTables;
using SyviRa.Api.Licensing;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace SyviRa.Api.Controllers;

[ApiController]
[Route("api/projects/{projectId:guid}/tables")][Authorize][ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
public sealed class ProjectTablesController:LocalizedControllerBase {
 /// <summary>
 /// The storage and protection services are not used directly here; they are handed to the helpers
 /// that Sql and Links build on each call.
 /// </summary>
 AppDbContext db;IOptions<SyviRa.Core.Configuration.StorageOptions> storage;IDataProtectionProvider protection;IPublishedConfiguratorLicenseService licenses;
 public ProjectTablesController(AppDbContext db,IOptions<SyviRa.Core.Configuration.StorageOptions> storage,IDataProtectionProvider protection,IPublishedConfiguratorLicenseService licenses){this.db=db;this.storage=storage;this.protection=protection;this.licenses=licenses;}

 [HttpGet("assignments")][Authorize(Roles="Admin")]
 public async Task<IActionResult> Assignments(Guid projectId,CancellationToken ct){
  // An unknown project yields 404 before any assignment is queried.
  if(!await db.Projects.AnyAsync(p=>p.Id==projectId,ct))return NotFound();
  var assignments=await db.ProjectTableAccesses.Where(a=>a.ProjectId==projectId).OrderBy(a=>a.Alias)
   .Select(a=>new ProjectTableAssignment{LookupTableId=a.LookupTableId,Alias=a.Alias,CanRead=a.CanRead,CanUpdate=a.CanUpdate,CanInsert=a.CanInsert,CanDelete=a.CanDelete,RecordOnGenerate=a.RecordOnGenerate,RecordCustomerColumn=a.RecordCustomerColumn,RecordLotColumn=a.RecordLotColumn,RecordOutputColumn=a.RecordOutputColumn,RecordDateColumn=a.RecordDateColumn})
   .ToListAsync(ct);
  return Ok(assignments);
 }

 [HttpPut("assignments")][Authorize(Roles="Admin")]
 public async Task<IActionResult> Assign(Guid projectId,List<ProjectTableAssignment> assignments,CancellationToken ct){
  if(!await db.Projects.AnyAsync(p=>p.Id==projectId,ct))return NotFound();
  // At most 100 entries are allowed. Table ids must be unique, and trimmed aliases must be unique
  // ignoring case. An alias must be non-blank, at most 100 characters after trimming, and not "."
  // or "..". It must not be "assignments", which would collide with the GET route of the same
  // name, and it must contain no slash. Any write flag requires CanRead, so {CanRead=false,
  // CanUpdate=true} is rejected.
  if(assignments.Count>100 || assignments.Select(a=>a.LookupTableId).Distinct().Count()!=assignments.Count
   || assignments.Select(a=>a.Alias.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count()!=assignments.Count
   || assignments.Any(a=>string.IsNullOrWhiteSpace(a.Alias)||a.Alias.Trim().Length>100||a.Alias.Trim()=="."||a.Alias.Trim()==".."
    || string.Equals(a.Alias.Trim(),"assignments",StringComparison.OrdinalIgnoreCase)
    || a.Alias.Contains('/') || a.Alias.Contains('\\') || (!a.CanRead && (a.CanUpdate||a.CanInsert||a.CanDelete))))
   return BadRequest(new{error=Text(ApiTexts.ProjectTableAliases)});
  // An alias that records on generate needs SystemColumns to return at least one name from its
  // four record columns.
  if(assignments.Any(a=>a.RecordOnGenerate && GenerationRecordWriter.SystemColumns([a.RecordCustomerColumn,a.RecordLotColumn,a.RecordOutputColumn,a.RecordDateColumn]).Count==0))
   return BadRequest(new{error=Text(ApiTexts.ProjectTableRecordColumns)});
  // Rejects the entry if the returned names contain two that are equal ignoring case, such as
  // "Code" and "code".
  if(assignments.Any(a=>GenerationRecordWriter.SystemColumns([a.RecordCustomerColumn,a.RecordLotColumn,a.RecordOutputColumn,a.RecordDateColumn])
   .GroupBy(c=>c,StringComparer.OrdinalIgnoreCase).Any(g=>g.Count()>1)))return BadRequest(new{error=Text(ApiTexts.ProjectTableRecordColumnUnique)});
  var ids=assignments.Select(a=>a.LookupTableId).ToArray();
  // Comparing the count against ids.Length works because the ids were already proven distinct.
  if(await db.LookupTables.CountAsync(t=>ids.Contains(t.Id),ct)!=ids.Length)return BadRequest(new{error=Text(ApiTexts.ProjectTableMissing)});

  var current=await db.ProjectTableAccesses.Where(a=>a.ProjectId==projectId).ToListAsync(ct);
  await using var transaction=await db.Database.BeginTransactionAsync(ct);
  // The old rows are deleted and saved before the new ones are added. Both saves run in the same
  // transaction, so if anything fails before the commit, the previous set stays in place.
  db.ProjectTableAccesses.RemoveRange(current);await db.SaveChangesAsync(ct);
  db.ProjectTableAccesses.AddRange(assignments.Select(a=>new ProjectTableAccess{ProjectId=projectId,LookupTableId=a.LookupTableId,Alias=a.Alias.Trim(),CanRead=a.CanRead,CanUpdate=a.CanUpdate,CanInsert=a.CanInsert,CanDelete=a.CanDelete,RecordOnGenerate=a.RecordOnGenerate,RecordCustomerColumn=Column(a.RecordCustomerColumn),RecordLotColumn=Column(a.RecordLotColumn),RecordOutputColumn=Column(a.RecordOutputColumn),RecordDateColumn=Column(a.RecordDateColumn)}));
  await db.SaveChangesAsync(ct);await transaction.CommitAsync(ct);return NoContent();
 }
 /// <summary>
 /// Blank record column names are stored as null, and all others are trimmed.
 /// </summary>
 static string? Column(string name)=>string.IsNullOrWhiteSpace(name)?null:name.Trim();

 /// <summary>
 /// Admins pass for any existing project. Every other caller needs a user id from NameIdentifier or
 /// the JWT sub claim, a Published project, a valid license grant, and membership in a group that
 /// has access to the project. Callers turn false into 404, so a forbidden project looks the same
 /// as a missing one.
 /// </summary>
 async Task<bool> CanUseProject(Guid projectId,CancellationToken ct){
  var project=await db.Projects.AsNoTracking().SingleOrDefaultAsync(p=>p.Id==projectId,ct);if(project is null)return false;if(User.IsInRole("Admin"))return true;
  var userId=User.FindFirstValue(ClaimTypes.NameIdentifier)??User.FindFirstValue(JwtRegisteredClaimNames.Sub);
  if(userId is null || project.Status!=SyviRa.Core.Enums.ProjectStatus.Published || !licenses.HasValidGrant(project))return false;
  return await db.UserGroupMembers.Where(m=>m.UserId==userId).Join(db.UserGroupProjectAccesses,m=>m.UserGroupId,a=>a.UserGroupId,(m,a)=>a.ProjectId).AnyAsync(id=>id==projectId,ct);
 }
 [HttpGet]
 public async Task<IActionResult> List(Guid projectId,CancellationToken ct){
  if(!await CanUseProject(projectId,ct))return NotFound();
  // Aliases stored without CanRead are hidden from the list.
  var accesses=await db.ProjectTableAccesses.Where(a=>a.ProjectId==projectId&&a.CanRead).OrderBy(a=>a.Alias)
   .Select(a=>new {a.Alias,a.CanRead,a.CanUpdate,a.CanInsert,a.CanDelete}).ToListAsync(ct);
  return Ok(accesses);
 }
 /// <summary>
 /// Each call builds a new SqlTableEditingController. It shares this database context and
 /// ControllerContext, so it works for the same user and request.
 /// </summary>
 SqlTableEditingController Sql()=>new(db,storage,protection){ControllerContext=ControllerContext};
 SqlTableLinkStore Links()=>new(storage,protection);
 /// <summary>
 /// Throws InvalidOperationException if synchronizing returns null. If a link exists but none of
 /// its columns is a primary key, every write flag is reported false. For example, CanUpdate=true
 /// on a link with no key column comes back as update false. Without a link, the stored flags apply
 /// unchanged.
 /// </summary>
 async Task<ProjectTableData> Data(ProjectTableAccess access,CancellationToken ct){
  var table=await Sql().SynchronizeLinkedAsync(access.LookupTableId,ct)??throw new InvalidOperationException(ApiTexts.TableNoLongerExists.Original());
  var columns=Links().Load(access.LookupTableId)?.Columns;
  var linkable=columns is null || columns.Any(c=>c.PrimaryKey);
  return new ProjectTableData(access.Alias,JsonNode.Parse(table.DataJson)!.AsArray(),access.CanRead,
   access.CanUpdate&&linkable,access.CanInsert&&linkable,access.CanDelete&&linkable,
   columns?.Where(c=>c.ReadOnly||c.PrimaryKey).Select(c=>c.Name).ToArray()??[],
   columns?.Where(c=>c.PrimaryKey).Select(c=>c.Name).ToArray()??[],
   columns?.Select(c=>new ProjectTableColumn(c.Name,c.ReadOnly,c.PrimaryKey)).ToArray()??[]);
 }
 [HttpGet("{alias}")]
 public async Task<IActionResult> Read(Guid projectId,string alias,CancellationToken ct){
  if(!await CanUseProject(projectId,ct))return NotFound();
  // The alias must match the stored value, and the assignment must be readable.
  var access=await db.ProjectTableAccesses.SingleOrDefaultAsync(a=>a.ProjectId==projectId&&a.Alias==alias&&a.CanRead,ct);if(access is null)return NotFound();
  // SQL and invalid-operation failures are reported as a generic read error rather than their own
  // message.
  try{return Ok(await Data(access,ct));}
  catch(Exception ex) when(ex is SqlException or InvalidOperationException)
  {return BadRequest(new{error=Text(ApiTexts.ProjectTableReadFailed)});}
 }
 /// <summary>
 /// The three verbs share Mutate and differ only in the operation string.
 /// </summary>
 [HttpPost("{alias}/rows")]public Task<IActionResult> Insert(Guid projectId, string alias,ProjectTableMutation request,CancellationToken ct)=>Mutate(projectId,alias,"insert",request,ct);
 [HttpPut("{alias}/rows")]public Task<IActionResult> Update(Guid projectId, string alias,ProjectTableMutation request,CancellationToken ct)=>Mutate(projectId,alias,"update",request,ct);
 [HttpDelete("{alias}/rows")]public Task<IActionResult> Delete(Guid projectId, string alias,ProjectTableMutation request,CancellationToken ct)=>Mutate(projectId,alias,"delete",request,ct);
 async Task<IActionResult> Mutate(Guid projectId,string alias,string operation,ProjectTableMutation request,CancellationToken ct)
 {
  if(!await CanUseProject(projectId,ct))return NotFound();
  var access=await db.ProjectTableAccesses.SingleOrDefaultAsync(a=>a.ProjectId==projectId&&a.Alias==alias&&a.CanRead,ct);if(access is null)return NotFound();
  // insert checks CanInsert, delete checks CanDelete, and any other operation checks CanUpdate. A
  // denied flag gives 403, while a missing alias gives 404.
  if(operation=="insert"?!access.CanInsert:operation=="delete"?!access.CanDelete:!access.CanUpdate)return Forbid();
  // Update and delete locate their target row by the original row's content, so they need it.
  if(operation!="insert" && request.Original is null)return BadRequest(new{error=Text(ApiTexts.ProjectTableOriginalRequired)});
  try
  {
   // For linked tables, update calls Save with one-element arrays holding the original row and the
   // new row. Insert and delete call MutateRowAsync instead. Any result other than OK is returned
   // as is.
   if(Links().Load(access.LookupTableId) is not null){
    var sql=Sql();var result=operation=="update"
     ? await sql.Save(access.LookupTableId,new SqlTableEditRequest{OriginalJson=new JsonArray(request.Original!.DeepClone()).ToJsonString(),DataJson=new JsonArray(request.Row.DeepClone()).ToJsonString()},ct)
     : await sql.MutateRowAsync(access.LookupTableId,operation,request,ct);
    if(result is not OkObjectResult && result is not OkResult)return result;
   }
   else{
   // The gate is keyed by table id, so JSON rewrites of one table run one at a time. It is
   // released in finally, even on early returns.
   var gate=SqlTableLinkStore.Gate(access.LookupTableId);
   await gate.WaitAsync(ct);
   try{
   var table=await db.LookupTables.SingleAsync(t=>t.Id==access.LookupTableId,ct);
   // Reloading discards any tracked copy, so the change starts from the stored JSON.
   await db.Entry(table).ReloadAsync(ct);var rows=JsonNode.Parse(table.DataJson)!.AsArray();
   if(operation=="insert")rows.Add(request.Row.DeepClone());
   else
   {
    // Rows are matched by deep JSON equality. Exactly one row must match. No match means the row
    // has changed or been removed, and two identical rows are ambiguous, so both cases give 409.
    var matches=rows.Select((row,index)=>(row,index)).Where(item=>JsonNode.DeepEquals(item.row,request.Original)).ToArray();
    if(matches.Length!=1)return Conflict(new{error=Text(ApiTexts.ProjectTableRowChanged)});
    if(operation=="delete")rows.RemoveAt(matches[0].index);else rows[matches[0].index]=request.Row.DeepClone();
   }
   // The limits are checked after the change but before saving, so an oversized result is rejected
   // without touching stored data. The byte limit is 64 MiB of UTF-8 text.
   if(rows.Count>SqlTableImportController.MaximumRows || Encoding.UTF8.GetByteCount(rows.ToJsonString())>SqlTableImportController.MaximumBytes)return BadRequest(new{error=Text(ApiTexts.ProjectTableTooLarge)});
   table.DataJson=rows.ToJsonString();table.UpdatedAt=DateTime.UtcNow;await db.SaveChangesAsync(ct);
   }finally{gate.Release();}
   }
   // Returns the whole refreshed table so the client can replace its copy.
   return Ok(await Data(access,ct));
  }
  catch(Exception ex) when(ex is InvalidOperationException or JsonException or ArgumentException){return BadRequest(new{error=Translate(ex.Message)});}
 }
}
