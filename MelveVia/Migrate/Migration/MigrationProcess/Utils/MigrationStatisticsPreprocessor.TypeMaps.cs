namespace MelveVia.Migrate.Migration.MigrationProcess.Utils
{
    using System.Collections.Generic;

    /// <summary>
    /// The statistic rules of <see cref="MigrationStatisticsPreprocessor"/>: for each item type, the
    /// user-statistics columns that hold our count, our backlog, their count and their backlog.
    /// </summary>
    public partial class MigrationStatisticsPreprocessor
    {
        /// <summary>
        /// The link-parser rule's keys start with "Link", so the totals leave them out.
        /// </summary>
        private static readonly IReadOnlyList<StatisticRule> TypeMaps = new[]
        {
            Rule(MapPlatformType.Exchange),
            Rule(MapPlatformType.SharePoint),
            Rule(MapPlatformType.ContentManager),
            Rule(MapPlatformType.LinkParser),
        };

        /// <summary>
        /// The type names that the SharePoint child of a parallel migration owns.
        /// </summary>
        private static readonly HashSet<string> ParallelSharePointMapTypes = new() { MapPlatformType.SharePoint };

        private static StatisticRule Rule(string typeName) =>
            new(typeName + "OurCount", typeName + "OurBacklog", typeName + "TheirCount", typeName + "TheirBacklog", typeName);

        private static class MapPlatformType
        {
            public const string Exchange = nameof(Exchange);
            public const string SharePoint = nameof(SharePoint);
            public const string ContentManager = nameof(ContentManager);
            public const string LinkParser = "Link";
        }

        /// <summary>
        /// The item type names written to <c>ParallelStatistics.TypesToMigrate</c>.
        /// </summary>
        private static class ModelType
        {
            public const string Calendar = nameof(Calendar);
            public const string Contact = nameof(Contact);
            public const string Chat = nameof(Chat);
            public const string SlackChannel = nameof(SlackChannel);
            public const string Mail = nameof(Mail);
            public const string StickyNote = nameof(StickyNote);
            public const string SpSite = nameof(SpSite);
            public const string Task = nameof(Task);
        }
    }
}
