/*
 * Holds, for one source document id, the matching destination id, that destination's parent id,
 * and two flags about which root the destination sits under. It is a plain mutable carrier with no
 * logic, filled and read through its properties.
 */
using System;

public class DestinationDocumentBySourceId
{
    #region Private Variables
    /// <summary>
    /// Both id strings start as String.Empty rather than null, so reading an instance that was
    /// never filled yields empty ids, not a null reference.
    /// </summary>
    private string _sourceId = String.Empty;
    private string _destinationId = String.Empty;
    private string _destinationParentId = String.Empty;
    /// <summary>
    /// The two flags are set independently and start false; nothing here keeps them exclusive, so
    /// both may be true at once.
    /// </summary>
    private bool _isUnderDestinationRoot = false;
    private bool _isUnderOrphanedDocumentsRoot = false;
    #endregion
    #region Constructor
    public DestinationDocumentBySourceId()
    {
    }
    #endregion
    #region Getters / Setters
    public string SourceId
    {
        get { return _sourceId; }
        set { _sourceId = value; }
    }
    public string DestinationId
    {
        get { return _destinationId; }
        set { _destinationId = value; }
    }
    public string DestinationParentId
    {
        get { return _destinationParentId; }
        set { _destinationParentId = value; }
    }
    public bool IsUnderDestinationRoot
    {
        get { return _isUnderDestinationRoot; }
        set { _isUnderDestinationRoot = value; }
    }
    public bool IsUnderOrphanedDocumentsRoot
    {
        get { return _isUnderOrphanedDocumentsRoot; }
        set { _isUnderOrphanedDocumentsRoot = value; }
    }
    #endregion
}
