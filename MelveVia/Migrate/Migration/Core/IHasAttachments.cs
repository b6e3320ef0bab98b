using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// An item that carries file attachments.
    /// </summary>
    public interface IHasAttachments
    {
        List<ItemAttachment> Attachments { get; set; }

        bool HasAttachments { get; }
    }
}
