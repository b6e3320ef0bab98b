/*
 * Lists place types; each member's Description attribute holds its Graph OData type name.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Models;

public enum PlaceType
{
    /// <summary>
    /// Room.
    /// </summary>
    [System.ComponentModel.Description("microsoft.graph.room")]
    Room
}
