using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.ExchangeWS.Export.ExportItemSource
{
    /// <summary>
    /// The keys under which a failed mail item keeps its source ids: the ones
    /// O365FailedItemHelper.CreateFailedMailItemDictionary writes (the message id first, then its
    /// folder's id).
    /// </summary>
    internal static class Properties
    {
        internal static class InternalMail
        {
            public static string ItemId => el.azs(266325208);
        }

        internal static class Mail
        {
            public static string ParentFolderId => el.azs(266325192);
        }
    }
}
