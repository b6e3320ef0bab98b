/*
 * Writes the Atom entry to an in-memory stream, rewinds it, and reads the whole stream back as
 * text.
 */
using Google.GData.Client;

internal sealed class AtomEntrySerializer {
    public static string ToXmlString(AtomEntry fEntry) {
        using MemoryStream ms = new MemoryStream();
        fEntry.SaveToXml(ms);
        ms.Seek(0, SeekOrigin.Begin);
        using var sr = new StreamReader(ms);
        return sr.ReadToEnd();
    }
}
