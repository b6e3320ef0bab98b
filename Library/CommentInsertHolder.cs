/// <summary>
/// Pairs a comment's text with a Google Drive v2 comment insert request through plain getters and
/// setters; both start null and are never checked.
/// </summary>
internal sealed class CommentInsertHolder {
    private string commentText;
    private Google.Apis.Drive.v2.CommentsResource.InsertRequest insertRequest;

    public string GetCommentText() {
        return commentText;
    }

    public void SetCommentText(string value) {
        commentText = value;
    }

    public Google.Apis.Drive.v2.CommentsResource.InsertRequest GetInsertRequest() {
        return insertRequest;
    }

    /// <summary>
    /// Stores the request as given, replacing any earlier one without touching the stored text.
    /// </summary>
    public void SetInsertRequest(Google.Apis.Drive.v2.CommentsResource.InsertRequest value) {
        insertRequest = value;
    }
}
