namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The kind of address that DomainReplacer rewrites; the types its switch lists can be switched off in the configuration, every other type is always replaced.
    /// </summary>
    public enum DomainReplacementType
    {
        Email,
        Appointment,
        Contact,
        Site,
        Task,
        User,
        Document,
        Comment,
        UserMapping,
        ExportDomain,
        Destination,
        Username,
        UserEmail,
        Sender,
        Principal,
        ExportToImport,
        EmailAddresses,
        EmailAddress,
        All,
        SharingLink,
        ReactionUsers,
        None,
        MailTestUsersWithDomain,
        Full,
        FolderOwner,
        DomainOut,
        Default,
        CurrentUsers,
        Body,
        Automatic,
        AdOfSender
    }
}
