/*
 * Declares a disposable exporter that takes a mail archive either by path or as an open stream,
 * with a folder name and two optional flags.
 */
using System;
using System.IO;

namespace MelveVia.Migrate.Migration.Core.EmailArchive
{
    public interface IMailArchiveExporter : IDisposable
    {
        void ProcessFile(string filePath, string folderName, bool hasCachedLabels = false, bool isChat = false);

        void ProcessStream(Stream stream, string filePath, string folderName, bool hasCachedLabels = false,
            bool isChat = false);
    }
}
