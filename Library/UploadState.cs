/*
 * Holds mutable state for a single upload: an optional attachment data reference and an optional
 * uploaded document, read and written through get/set pairs without validation.
 */
using global::Google.Apis.HangoutsChat.v1.Data;
using MelveVia.Migrate.Migration.Core;

internal sealed class UploadState
{
    /// <summary>
    /// Both values start as null and setters accept null, which clears them.
    /// </summary>
    private AttachmentDataRef? attachmentDataRef;
    private UploadedDocument? uploadedDocument;

    public UploadState()
    {
    }

    internal AttachmentDataRef? GetAttachmentDataRef()
    {
        return this.attachmentDataRef;
    }

    internal void SetAttachmentDataRef(AttachmentDataRef? value)
    {
        this.attachmentDataRef = value;
    }

    internal UploadedDocument? GetUploadedDocument()
    {
        return this.uploadedDocument;
    }

    internal void SetUploadedDocument(UploadedDocument? value)
    {
        this.uploadedDocument = value;
    }
}
