/*
 * Declares vCard input for a named address book, taken from a file path or from lines already in
 * memory.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public interface IVCardProcessor
    {
        void ProcessVCF(string addressbook, string filePath);

        void ProcessVCF(string addressbook, List<string> lines);
    }
}
