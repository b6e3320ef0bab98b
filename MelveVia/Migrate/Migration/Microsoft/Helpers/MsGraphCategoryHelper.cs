/*
 * Loads a user's Outlook master categories from Graph into a dictionary keyed by display name,
 * converting Graph preset colours to the local CategoryColor enum. Init resolves the Graph user
 * id, converting input that is not an email with the export domain, and throws if no user is
 * found. It then calls GetCategories, which sets CategoriesLoaded only when Graph returned a list.
 * Two static dictionaries hold the colour mapping in both directions, and ToByte turns a local
 * colour into a byte.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using NLog;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers
{
    public class MsGraphCategoryHelper
    {
        private readonly Configuration _configuration;
        private readonly IGraphService _graphService;
        private string _msGraphUserId;

        private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Exchange.Migration.Microsoft.Helpers.MsGraphCategoryHelper");

        /// <summary>
        /// Maps every local colour to one Graph value, with Red to Preset0 through DarkCranberry to
        /// Preset24. Values must stay unique, because the reverse map is built from them.
        /// </summary>
        private static readonly Dictionary<CategoryColor, global::Microsoft.Graph.Models.CategoryColor> _graphToOutlook = new Dictionary<CategoryColor, global::Microsoft.Graph.Models.CategoryColor>
        {
            { CategoryColor.None, global::Microsoft.Graph.Models.CategoryColor.None },
            { CategoryColor.Red, global::Microsoft.Graph.Models.CategoryColor.Preset0 },
            { CategoryColor.Orange, global::Microsoft.Graph.Models.CategoryColor.Preset1 },
            { CategoryColor.Brown, global::Microsoft.Graph.Models.CategoryColor.Preset2 },
            { CategoryColor.Yellow, global::Microsoft.Graph.Models.CategoryColor.Preset3 },
            { CategoryColor.Green, global::Microsoft.Graph.Models.CategoryColor.Preset4 },
            { CategoryColor.Teal, global::Microsoft.Graph.Models.CategoryColor.Preset5 },
            { CategoryColor.Olive, global::Microsoft.Graph.Models.CategoryColor.Preset6 },
            { CategoryColor.Blue, global::Microsoft.Graph.Models.CategoryColor.Preset7 },
            { CategoryColor.Purple, global::Microsoft.Graph.Models.CategoryColor.Preset8 },
            { CategoryColor.Cranberry, global::Microsoft.Graph.Models.CategoryColor.Preset9 },
            { CategoryColor.Steel, global::Microsoft.Graph.Models.CategoryColor.Preset10 },
            { CategoryColor.Grey, global::Microsoft.Graph.Models.CategoryColor.Preset12 },
            { CategoryColor.DarkRed, global::Microsoft.Graph.Models.CategoryColor.Preset15 },
            { CategoryColor.DarkOrange, global::Microsoft.Graph.Models.CategoryColor.Preset16 },
            { CategoryColor.DarkBrown, global::Microsoft.Graph.Models.CategoryColor.Preset17 },
            { CategoryColor.DarkYellow, global::Microsoft.Graph.Models.CategoryColor.Preset18 },
            { CategoryColor.DarkGreen, global::Microsoft.Graph.Models.CategoryColor.Preset19 },
            { CategoryColor.DarkTeal, global::Microsoft.Graph.Models.CategoryColor.Preset20 },
            { CategoryColor.DarkOlive, global::Microsoft.Graph.Models.CategoryColor.Preset21 },
            { CategoryColor.DarkBlue, global::Microsoft.Graph.Models.CategoryColor.Preset22 },
            { CategoryColor.DarkPurple, global::Microsoft.Graph.Models.CategoryColor.Preset23 },
            { CategoryColor.DarkCranberry, global::Microsoft.Graph.Models.CategoryColor.Preset24 },
            { CategoryColor.DarkSteel, global::Microsoft.Graph.Models.CategoryColor.Preset11 },
            { CategoryColor.DarkGrey, global::Microsoft.Graph.Models.CategoryColor.Preset13 },
            { CategoryColor.Black, global::Microsoft.Graph.Models.CategoryColor.Preset14 }
        };

        /// <summary>
        /// Inverts _graphToOutlook so Graph colours map back to local ones. ToDictionary throws if
        /// two local colours share a Graph value, and then the class's static initialization fails.
        /// </summary>
        private static readonly Dictionary<global::Microsoft.Graph.Models.CategoryColor, CategoryColor> _outlookToGraph = _graphToOutlook
            .ToDictionary(x => x.Value, x => x.Key);

        public MsGraphCategoryHelper(IGraphService graphService, Configuration configuration)
        {
            ThrowIf.Argument.IsNull(graphService, GraphErrorMessages.ErrNotConnected);
            _graphService = graphService;
            _configuration = configuration;
        }

        /// <summary>
        /// Keys use an ordinal, case-insensitive comparer, so lookups by display name ignore letter
        /// case.
        /// </summary>
        public ConcurrentDictionary<string, MsGraphOutlookCategory> Categories { get; } = new ConcurrentDictionary<string, MsGraphOutlookCategory>(StringComparer.OrdinalIgnoreCase);

        public static byte ToByte(CategoryColor categoryColor)
        {
            var colorValue = (int) categoryColor;
            // -1 becomes 255, and every other value is clamped into 0..255; for example, a raw 300
            // gives 255 and -5 gives 0.
            return colorValue == -1 ? (byte) 255 : (byte) Math.Max(0, Math.Min(255, colorValue));
        }

        /// <summary>
        /// Only GetCategories sets this, and it sets it to true; it stays false if every fetch
        /// returned null.
        /// </summary>
        public bool CategoriesLoaded { get; private set; }

        public void GetCategories(string userId)
        {
            // Fetch Categories From Microsoft Graph API
            var categories = TaskHelper.ExecuteSyncTask(() => _graphService.Outlook.GetAllMasterCategories(userId));
            // Null means the fetch failed or was not permitted, and CategoriesLoaded is left as it
            // was. An empty list is not null, so it still marks the categories as loaded with no
            // entries.
            if (categories == null)
            {
                // Something Is Wrong. Skip Category Fetch
                Logger.Warn("User Has No Categories OR No Permission To Access User Categories. {0}", userId);
                return;
            }

            foreach (var c in categories)
            {
                // FromGraphColor turns a null or unmapped Graph colour into CategoryColor.None.
                var category = new MsGraphOutlookCategory
                {
                    Color = FromGraphColor(c.Color),
                    DisplayName = c.DisplayName,
                    Id = c.Id
                };
                // Because the key comparison ignores case, a second category whose name differs
                // only in letter case is dropped. A null DisplayName makes TryAdd throw
                // ArgumentNullException.
                _ = Categories.TryAdd(c.DisplayName, category);
            }

            CategoriesLoaded = true;
        }

        /// <summary>
        /// Looks the colour up in the reverse map. For example, Preset11 returns DarkSteel, while a
        /// null or unlisted value returns None.
        /// </summary>
        public static CategoryColor FromGraphColor(global::Microsoft.Graph.Models.CategoryColor? graphColor)
        {
            if (!graphColor.HasValue)
            {
                return CategoryColor.None;
            }
            return _outlookToGraph.TryGetValue(graphColor.Value, out var categoryColor) ? categoryColor : CategoryColor.None;
        }

        public void Init(string userEmail)
        {
            // Convert UserEmail From ExportFormat to OutlookFormat
            if (!StringUtil.IsValidEmail(userEmail))
            {
                // Input that is not shaped like an email is rebuilt from the configured export
                // domain before the lookup.
                userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(userEmail, _configuration.ExportDomain);
            }

            _msGraphUserId = _graphService.Users.GetUser(userEmail)?.Id;

            // If no user or Id is found, Init throws and no categories are loaded.
            if (string.IsNullOrEmpty(_msGraphUserId))
            {
                throw new InvalidOperationException(GraphErrorMessages.ErrEntityIsNull + userEmail + GraphErrorMessages.ErrCategoryMessage);
            }

            // Categories are fetched with the resolved Graph id, not with the email.
            GetCategories(_msGraphUserId);
        }
    }
}
