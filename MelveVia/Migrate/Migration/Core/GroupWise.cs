namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;

    /// <summary>
    /// Summary report layout to display environment scan results for GroupWise.
    /// </summary>
    public class GroupWise : ReportingLayoutCategoryAttribute
    {
        /// <summary>
        /// Empty marker. All of its behaviour comes from ReportingLayoutCategoryAttribute.
        /// </summary>
        public GroupWise()
        {
        }
    }
}
