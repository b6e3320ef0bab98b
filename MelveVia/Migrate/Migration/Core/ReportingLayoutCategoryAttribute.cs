/*
 * Empty attribute type that Pst derives from as a category marker.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class ReportingLayoutCategoryAttribute : Attribute
    {
    }
}
