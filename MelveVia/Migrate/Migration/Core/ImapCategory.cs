/*
 * Empty subclass of ReportingLayoutCategoryAttribute that adds no members or behaviour of its own.
 */
using System.Text.Json;
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.DI.DIProvider;

namespace MelveVia.Migrate.Migration.Core
{
    public class ImapCategory : ReportingLayoutCategoryAttribute
    {

    }
}
