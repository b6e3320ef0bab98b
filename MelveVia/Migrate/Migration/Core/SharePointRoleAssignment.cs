using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// A principal with the role definitions bound to it; ToString emits JSON for logging.
/// </summary>
public class SharePointRoleAssignment
{
    /// <summary>
    ///     Gets or sets the member.
    /// </summary>
    /// <value>The member.</value>
    public SharePointUser? Member { get; set; }

    /// <summary>
    ///     Gets or sets the role definition bindings.
    /// </summary>
    /// <value>The role definition bindings.</value>
    public List<RoleDefinition>? RoleDefinitionBindings { get; set; }

    /// <summary>
    ///     Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
    public override string ToString() => JsonConvert.SerializeObject(this);

    #region RoleDefinition

    /// <summary>
    /// A single role binding given by numeric id and SharePoint role type.
    /// </summary>
    public class RoleDefinition
    {
        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; set; }

        /// <summary>
        ///     Gets or sets the role type kind.
        /// </summary>
        /// <value>The role type kind.</value>
        public SharePointRoleType RoleTypeKind { get; set; }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    #endregion
}
