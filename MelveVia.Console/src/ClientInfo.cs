/*
 * Holds a channel, a source, a checksum and a list of file names behind plain get/set method pairs
 * with no validation; every value stays null until its setter is called.
 */
using System.Collections.Generic;

public sealed class ClientInfo
{
    private string channel;
    private string source;
    private string checksum;
    private IList<string> files;
    public ClientInfo()
    {
    }
    public string GetChannel()
    {
        return channel;
    }
    public void SetChannel(string value)
    {
        channel = value;
    }
    public string GetSource()
    {
        return source;
    }
    public void SetSource(string value)
    {
        source = value;
    }
    public string GetChecksum()
    {
        return checksum;
    }
    public void SetChecksum(string value)
    {
        checksum = value;
    }
    /// <summary>
    /// Returns the stored list reference itself, so a caller that edits the returned list changes
    /// what this object holds.
    /// </summary>
    public IList<string> GetFiles()
    {
        return files;
    }
    public void SetFiles(IList<string> value)
    {
        files = value;
    }
}
