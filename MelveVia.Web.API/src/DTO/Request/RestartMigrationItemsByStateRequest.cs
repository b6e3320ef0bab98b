/*
 * Asks to restart a configuration's migration items by state. States starts as an empty list, and
 * the configuration id carries an authorization mapping.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Enums;

namespace MelveVia.Web.API.DTO.Request;

public class RestartMigrationItemsByStateRequest
{
    private List<RestartableMigrationItemState> states = new();

    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public List<RestartableMigrationItemState> States
    {
        get => states;
        set => states = value;
    }

    public bool EnableTrace { get; set; }
}
