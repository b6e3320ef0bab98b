/*
 * Plain data holder identifying a failed document by library id, document unique GUID and list
 * item id, plus an optional library creation time. It has no logic.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.FailedItems.Helpers;

public class O365FailedDocumentItem
{
    private string _LibraryId;
    private Guid _DocumentUniqueId;
    private int _DocumentListItemId;
    /// <summary>
    /// Nullable, so an unknown library creation time stays null rather than DateTime.MinValue.
    /// </summary>
    private DateTime? _LibraryCreated;

    public O365FailedDocumentItem()
    {
    }

    public string LibraryId
    {
        get => _LibraryId;
        set => _LibraryId = value;
    }

    public Guid DocumentUniqueId
    {
        get => _DocumentUniqueId;
        set => _DocumentUniqueId = value;
    }

    public int DocumentListItemId
    {
        get => _DocumentListItemId;
        set => _DocumentListItemId = value;
    }

    public DateTime? LibraryCreated
    {
        get => _LibraryCreated;
        set => _LibraryCreated = value;
    }
}
