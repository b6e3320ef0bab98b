/*
 * Empty subclass of ReportingLayoutCategoryAttribute that adds no members.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class Box : ReportingLayoutCategoryAttribute
{
}
