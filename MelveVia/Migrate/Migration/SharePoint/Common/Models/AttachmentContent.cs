using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Models
{
    /// <summary>
    /// The JSON content of a card attachment that an application posted to a channel.
    /// </summary>
    public class AttachmentContent
    {
        public class Content
        {
            public string Summary { get; set; }

            public List<Section> Sections { get; set; }
        }

        public class Section
        {
            public string ActivityTitle { get; set; }

            public string ActivitySubtitle { get; set; }

            public string ActivityText { get; set; }
        }
    }
}
