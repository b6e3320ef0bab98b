namespace MelveVia.Migrate.Migration.Zimbra
{
    /// <summary>
    /// The SOAP request templates of the Zimbra client (the server's public SOAP API) and the text
    /// of the stop exception. SOAPHeaders wraps a body ({1}) in the SOAP 1.2 envelope with the user
    /// agent ({0}); ZimbraSoap.SendRequest adds the auth token to its context. Each body template
    /// asks for what its caller reads from the answer.
    /// </summary>
    internal static class Constants
    {
        public const string StopMsg = "MelveVia.Migrate has been stopped by user.";

        public const string SOAPHeaders =
            @"<soap:Envelope xmlns:soap=""http://www.w3.org/2003/05/soap-envelope"">" +
            @"<soap:Header><context xmlns=""urn:zimbra""><userAgent name=""{0}""/></context></soap:Header>" +
            @"<soap:Body>{1}</soap:Body></soap:Envelope>";

        // Admin: the account and calendar resource of a name, as "account" and "calresource" elements.
        public const string SOAPGetAccount = @"<GetAccountRequest xmlns=""urn:zimbraAdmin""><account by=""name"">{0}</account></GetAccountRequest>";
        public const string SOAPGetAccountInfo = @"<GetCalendarResourceRequest xmlns=""urn:zimbraAdmin""><calresource by=""name"">{0}</calresource></GetCalendarResourceRequest>";

        // Admin: directory searches for accounts and resources, all of them, or those of a mail
        // host ({0}), a domain ({0}, or {1} with a host).
        public const string SOAPGetAccountInfoById = @"<SearchDirectoryRequest xmlns=""urn:zimbraAdmin"" types=""accounts"" limit=""0""/>";
        public const string SOAPGetAccountInfoByType = @"<SearchDirectoryRequest xmlns=""urn:zimbraAdmin"" types=""accounts"" limit=""0""><query>(zimbraMailHost={0})</query></SearchDirectoryRequest>";
        public const string SOAPGetAccountInfoByName = @"<SearchDirectoryRequest xmlns=""urn:zimbraAdmin"" types=""accounts"" limit=""0"" domain=""{0}""/>";
        public const string SOAPGetAccountInfoByTypeAndName = @"<SearchDirectoryRequest xmlns=""urn:zimbraAdmin"" types=""accounts"" limit=""0"" domain=""{1}""><query>(zimbraMailHost={0})</query></SearchDirectoryRequest>";
        public const string SOAPGetResourceInfoById = @"<SearchDirectoryRequest xmlns=""urn:zimbraAdmin"" types=""resources"" limit=""0""/>";
        public const string SOAPGetResourceInfoByType = @"<SearchDirectoryRequest xmlns=""urn:zimbraAdmin"" types=""resources"" limit=""0""><query>(zimbraMailHost={0})</query></SearchDirectoryRequest>";
        public const string SOAPGetResourceInfoByName = @"<SearchDirectoryRequest xmlns=""urn:zimbraAdmin"" types=""resources"" limit=""0"" domain=""{0}""/>";
        public const string SOAPGetResourceInfoByTypeAndName = @"<SearchDirectoryRequest xmlns=""urn:zimbraAdmin"" types=""resources"" limit=""0"" domain=""{1}""><query>(zimbraMailHost={0})</query></SearchDirectoryRequest>";
        public const string SOAPGetAllAccounts = @"<GetAllAccountsRequest xmlns=""urn:zimbraAdmin""/>";

        // Admin: a token to act as the account {0}.
        public const string SOAPDelegateAuthBody = @"<DelegateAuthRequest xmlns=""urn:zimbraAdmin""><account by=""name"">{0}</account></DelegateAuthRequest>";

        // Mail: the whole folder tree of the mailbox (read by the folder loader), or the folders
        // below the folder {0}.
        public const string SOAPGetAllResources = @"<GetFolderRequest xmlns=""urn:zimbraMail"" visible=""1""/>";
        public const string SOAPSearchGetFolders = @"<GetFolderRequest xmlns=""urn:zimbraMail""><folder l=""{0}""/></GetFolderRequest>";

        // Mail: one page of 25 items of a type ({1}) from offset {0} matching a query ({2});
        // with calendar items, their instances between {3} and {4} (milliseconds since the epoch).
        public const string SOAPSearchRequest = @"<SearchRequest xmlns=""urn:zimbraMail"" types=""{1}"" offset=""{0}"" limit=""25"" sortBy=""dateAsc""><query>{2}</query></SearchRequest>";
        public const string SOAPSearchRangeRequest = @"<SearchRequest xmlns=""urn:zimbraMail"" types=""{1}"" offset=""{0}"" limit=""25"" sortBy=""dateAsc"" calExpandInstStart=""{3}"" calExpandInstEnd=""{4}""><query>{2}</query></SearchRequest>";

        // Mail: single items by id.
        public const string SOAPGetMessage = @"<GetMsgRequest xmlns=""urn:zimbraMail""><m id=""{0}""/></GetMsgRequest>";
        public const string SOAPGetContacts = @"<GetMsgRequest xmlns=""urn:zimbraMail""><m id=""{0}""/></GetMsgRequest>";
        public const string SOAPGetAppointments = @"<GetAppointmentRequest xmlns=""urn:zimbraMail"" id=""{0}""/>";
        public const string SOAPGetTasks = @"<GetTaskRequest xmlns=""urn:zimbraMail"" id=""{0}""/>";
        public const string SOAPGetNotes = @"<GetNoteRequest xmlns=""urn:zimbraMail""><note id=""{0}""/></GetNoteRequest>";

        // Mail: the folder grants of {1} to {0}, and the mailbox's tags (read as "tag" elements).
        public const string SOAPGetGrant = @"<GetFolderRequest xmlns=""urn:zimbraMail""><folder path=""{1}""/></GetFolderRequest>";
        public const string SOAPGetDistributionLists = @"<GetTagRequest xmlns=""urn:zimbraMail""/>";
    }
}
