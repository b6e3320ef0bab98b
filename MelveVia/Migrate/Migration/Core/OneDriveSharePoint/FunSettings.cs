using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Team fun settings. Each flag is nullable, so null stays distinct from an explicit false.
    /// </summary>
    public class FunSettings
    {
        /// <summary>
        /// Gets or sets the AllowGiphy value.
        /// </summary>
        public bool? AllowGiphy { get; set; }

        /// <summary>
        /// Gets or sets the GiphyContentRating value.
        /// </summary>
        public string GiphyContentRating { get; set; }

        /// <summary>
        /// Gets or sets the AllowStickersAndMemes value.
        /// </summary>
        public bool? AllowStickersAndMemes { get; set; }

        /// <summary>
        /// Gets or sets the AllowCustomMemes value.
        /// </summary>
        public bool? AllowCustomMemes { get; set; }
    }
}
