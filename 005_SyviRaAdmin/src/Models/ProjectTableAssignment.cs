/*
 * Describes a project's access to one lookup table: its alias, the read, update, insert and delete
 * flags (read on by default), and optional column names used for recording on generate.
 */
namespace SyviRa.Admin.Models;
public sealed class ProjectTableAssignment{public int LookupTableId{get;set;}public string Alias{get;set;}="";public bool CanRead{get;set;}=true;public bool CanUpdate{get;set;}public bool CanInsert{get;set;}public bool CanDelete{get;set;}public bool RecordOnGenerate{get;set;}public string? RecordCustomerColumn{get;set;}public string? RecordLotColumn{get;set;}public string? RecordOutputColumn{get;set;}public string? RecordDateColumn{get;set;}}
