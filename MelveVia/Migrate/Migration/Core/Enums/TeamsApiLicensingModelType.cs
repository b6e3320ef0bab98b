/*
 * Teams API licensing model choice, with display text from Description attributes.
 */
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core.Enums
{
    public enum TeamsApiLicensingModelType
    {
        [Description("None")]
        None,
        [Description("Model A")]
        A,
        [Description("Model B")]
        B
    }

}
