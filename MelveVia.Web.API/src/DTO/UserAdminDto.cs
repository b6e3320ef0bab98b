using System;

namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents a user with administrative-level data, including the associated customer
///     and the lockout setting.
/// </summary>
public class UserAdminDto : BaseUserAdminDto
{
    public Guid CustomerId { get; set; }

    public bool LockoutEnabled { get; set; }
}
