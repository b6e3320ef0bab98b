/*
 * Carries paging, search text, sorting and filter options for a user list query, and exposes them
 * through IUserFilters. The nullable booleans let a caller leave a workload filter unset instead
 * of forcing it to true or false.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Request;

public class UserSearchRequest : IUserFilters
{
    public int Echo { get; set; }
    public int PageStart { get; set; }
    public int PageLength { get; set; }
    public string? SearchText { get; set; }
    public string? SortingColumn { get; set; }
    public string? SortingDirection { get; set; }
    /// <summary>
    /// Both user-type lists start empty rather than null.
    /// </summary>
    public List<UserType> ExportUserTypes { get; set; } = [];
    public List<UserType> ImportUserTypes { get; set; } = [];
    public bool? Migrate { get; set; }
    public bool? Priority { get; set; }
    public bool? Mail { get; set; }
    public bool? Contacts { get; set; }
    public bool? Tasks { get; set; }
    public bool? Drive { get; set; }
    public bool? Sites { get; set; }
    public bool? Calendar { get; set; }
    public bool? Notes { get; set; }
    public bool? Channels { get; set; }
    public bool? LinksParser { get; set; }
}
