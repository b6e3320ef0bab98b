using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    /// <summary>
    /// The opening of the CreateItem request the uploader streams: envelope, server version and
    /// impersonation headers, the target folder, and the message's MIME content element, which the
    /// Base64 message data follows and GetEndMessageFragment closes.
    /// </summary>
    public partial class MailMessage
    {
        public string GetStartMessageFragment()
        {
            var changeKey = string.IsNullOrEmpty(ChangeKey) ? string.Empty : $" ChangeKey=\"{StringUtil.ReplaceXmlEntities(ChangeKey)}\"";
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\""
                + " xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\""
                + " xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\">"
                + $"<soap:Header><t:RequestServerVersion Version=\"{ServerVersion}\"/>{GetImpersonationHeader()}</soap:Header>"
                + "<soap:Body><m:CreateItem MessageDisposition=\"SaveOnly\">"
                + $"<m:SavedItemFolderId><t:FolderId Id=\"{StringUtil.ReplaceXmlEntities(FolderId)}\"{changeKey}/></m:SavedItemFolderId>"
                + "<m:Items><t:Message><t:MimeContent CharacterSet=\"UTF-8\">";
        }
    }
}
