namespace MelveVia.Grpc.Common.MessageRequests
{
    /// <summary>
    /// Whose contacts a card holds, stored as the contact's type (private or public contacts).
    /// </summary>
    public enum ContactKind
    {
        E_PrivateContacts,
        E_PublicContacts
    }
}
