using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using ICSharpCode.SharpZipLib.Zip;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public static class ZipUtils
    {
        /// <summary>
        /// Level 9 is the highest level SharpZipLib's deflater accepts; it costs more CPU and
        /// memory than MEDIUM_COMPRESSION_LEVEL.
        /// </summary>
        public const int BEST_COMPRESSION_LEVEL = 9;

        /// <summary>
        /// Good file compression but with very limited memory and cpu usage, ideal for large files.
        /// </summary>
        public const int MEDIUM_COMPRESSION_LEVEL = 5;

        private static readonly Logger _migrationLog = LogManager.GetLogger("Migration.Core");

        /// <summary>
        /// Extract files zipped in a resource
        /// </summary>
        /// <param name="zipFileName">The zip file name</param>
        /// <param name="outputDirectory">The location to extract the files into</param>
        public static void ExtractZippedResources(string zipFileName, string outputDirectory)
        {
            // Validate
            ThrowIf.Argument.IsEmpty(zipFileName, nameof(zipFileName));
            ThrowIf.Argument.IsEmpty(outputDirectory, nameof(outputDirectory));

            // Ensure the output directory exists
            if (Directory.Exists(outputDirectory) == false)
            {
                Directory.CreateDirectory(outputDirectory);
            }

            // Unzip
            FastZip zipUtilities = new FastZip();
            // Passing a null file filter extracts every entry in the archive.
            zipUtilities.ExtractZip(zipFileName, outputDirectory, null);
        }

        /// <summary>
        /// Zips the given files into a new zip file.
        /// </summary>
        public static void ZipFiles(string zipFilePath, IEnumerable<string> filesToZipPaths, bool deleteFileAfterZipping = false, int compressionLevel = ZipUtils.MEDIUM_COMPRESSION_LEVEL, bool useZip64 = false)
        {
            ThrowIf.Argument.IsEmpty(zipFilePath, nameof(zipFilePath));
            ThrowIf.Argument.IsEmpty(filesToZipPaths, nameof(filesToZipPaths));

            // File.Create truncates an existing file at this path, so any earlier archive there is
            // replaced rather than appended to.
            using (FileStream zipFileStream = File.Create(zipFilePath))
            using (ZipOutputStream zipStream = new ZipOutputStream(zipFileStream))
            {
                // The returned flag is dropped here, so a zip holding no entries is still written
                // when none of the paths exist.
                ZipFilesToStreamInternal(zipStream, filesToZipPaths, deleteFileAfterZipping, compressionLevel, useZip64);
            }
        }

        /// <summary>
        /// Zips the given files into a new zip file.
        /// </summary>
        public static void ZipFiles(string zipFilePath, IEnumerable<System.IO.FileInfo> filesToZipPaths, bool deleteFileAfterZipping = false, int compressionLevel = ZipUtils.MEDIUM_COMPRESSION_LEVEL, bool useZip64 = false)
        {
            ThrowIf.Argument.IsEmpty(zipFilePath, nameof(zipFilePath));
            ThrowIf.Argument.IsEmpty(filesToZipPaths, nameof(filesToZipPaths));

            ZipUtils.ZipFiles(zipFilePath, filesToZipPaths.Select((x) => x.FullName), deleteFileAfterZipping, compressionLevel, useZip64);
        }

        /// <summary>
        /// Zips the given files into a file and returns a stream over it, positioned at the start.
        /// </summary>
        public static System.IO.Stream ZipFilesAndReturnStream(string zipFilePath, IEnumerable<string> filesToZipPaths, bool deleteFileAfterZipping = false, int compressionLevel = ZipUtils.MEDIUM_COMPRESSION_LEVEL, bool useZip64 = false)
        {
            ThrowIf.Argument.IsEmpty(zipFilePath, nameof(zipFilePath));
            ThrowIf.Argument.IsEmpty(filesToZipPaths, nameof(filesToZipPaths));

            // We need to use an auto-delete stream here as it is used in a "using" block
            AutoDeleteFileStream zipFileStream = new AutoDeleteFileStream(new FileStream(zipFilePath, FileMode.Create, FileAccess.ReadWrite), zipFilePath);
            ZipOutputStream zipStream = new ZipOutputStream(zipFileStream);
            try
            {
                // The zip wrapper must not own the file stream; disposing it would close the
                // stream this method returns.
                zipStream.IsStreamOwner = false;

                ZipFilesToStreamInternal(zipStream, filesToZipPaths, deleteFileAfterZipping, compressionLevel, useZip64);
            }
            finally
            {
                // Disposing the zip stream writes the central directory. It must run before the
                // seek, or the returned stream holds an incomplete archive.
                zipStream.Dispose();
            }

            // Need to reset the stream's position
            zipFileStream.Seek(0, SeekOrigin.Begin);
            // The caller owns the returned stream and must dispose it; disposing it also deletes
            // the file at zipFilePath.
            return zipFileStream;
        }

        /// <summary>
        /// Zips the given files into a file and returns a stream over it, positioned at the start.
        /// </summary>
        public static System.IO.Stream ZipFilesAndReturnStream(string zipFilePath, IEnumerable<System.IO.FileInfo> filesToZipPaths, bool deleteFileAfterZipping = false, int compressionLevel = ZipUtils.MEDIUM_COMPRESSION_LEVEL, bool useZip64 = false)
        {
            ThrowIf.Argument.IsEmpty(zipFilePath, nameof(zipFilePath));
            ThrowIf.Argument.IsEmpty(filesToZipPaths, nameof(filesToZipPaths));

            return ZipUtils.ZipFilesAndReturnStream(zipFilePath, filesToZipPaths.Select((x) => x.FullName), deleteFileAfterZipping, compressionLevel, useZip64);
        }

        public static bool ZipFilesToStream(Stream zipStream, IEnumerable<string> filesToZipPaths, bool deleteFileAfterZipping = false, int compressionLevel = ZipUtils.MEDIUM_COMPRESSION_LEVEL, bool useZip64 = false)
        {
            ThrowIf.Argument.IsNull(zipStream, nameof(zipStream));
            ThrowIf.Argument.IsEmpty(filesToZipPaths, nameof(filesToZipPaths));

            bool result = false;
            using (ZipOutputStream zipStreamWrapper = new ZipOutputStream(zipStream))
            {
                // The caller's stream stays open after the archive is finished, so the caller
                // remains responsible for closing it.
                zipStreamWrapper.IsStreamOwner = false;

                result = ZipFilesToStreamInternal(zipStreamWrapper, filesToZipPaths, deleteFileAfterZipping, compressionLevel, useZip64);
            }

            return result;
        }

        public static bool ZipFilesToStream(Stream zipStream, IEnumerable<System.IO.FileInfo> filesToZipPaths, bool deleteFileAfterZipping = false, int compressionLevel = ZipUtils.MEDIUM_COMPRESSION_LEVEL, bool useZip64 = false)
        {
            ThrowIf.Argument.IsNull(zipStream, nameof(zipStream));
            ThrowIf.Argument.IsEmpty(filesToZipPaths, nameof(filesToZipPaths));

            return ZipUtils.ZipFilesToStream(zipStream, filesToZipPaths.Select((x) => x.FullName), deleteFileAfterZipping, compressionLevel, useZip64);
        }

        public static void AddStreamToZipFile(ZipOutputStream zipFile, string fileToZipName, Stream fileToZipStream, int compressionLevel = ZipUtils.MEDIUM_COMPRESSION_LEVEL, bool useZip64 = false)
        {
            ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));
            ThrowIf.Argument.IsEmpty(fileToZipName, nameof(fileToZipName));
            ThrowIf.Argument.IsNull(fileToZipStream, nameof(fileToZipStream));

            // Compress file
            zipFile.IsStreamOwner = false;
            zipFile.SetLevel(compressionLevel);
            if (useZip64)
                zipFile.UseZip64 = UseZip64.On;

            // Non-seekable streams are copied from their current position, so a partly read stream
            // yields a truncated entry.
            if (fileToZipStream.CanSeek)
                fileToZipStream.Seek(0, SeekOrigin.Begin);

            zipFile.PutNextEntry(new ZipEntry(fileToZipName));

            fileToZipStream.CopyTo(zipFile);
        }

        /// <summary>
        /// 
        /// Returns a stream for content "compressed" as a .zip file. 
        /// The returned stream MUST be closed by the caller.
        /// 
        /// </summary>
        public static Stream ZipStream(Stream contentToZipStream, string fileName, int compressionLevel = ZipUtils.MEDIUM_COMPRESSION_LEVEL, bool useZip64 = false)
        {
            ThrowIf.Argument.IsNull(contentToZipStream, nameof(contentToZipStream));
            ThrowIf.Argument.IsEmpty(fileName, nameof(fileName));

            // reset the stream position if we can
            if (contentToZipStream.CanSeek)
                contentToZipStream.Seek(0, SeekOrigin.Begin);

            // The whole compressed result is held in memory, so very large content raises memory
            // use accordingly.
            MemoryStream memoryStream = new MemoryStream();
            var zipOutputStream = new ZipOutputStream(memoryStream);
            try
            {
                // Without this, disposing the zip stream would close the MemoryStream before it is
                // returned.
                zipOutputStream.IsStreamOwner = false;
                zipOutputStream.SetLevel(compressionLevel);
                if (useZip64)
                    zipOutputStream.UseZip64 = UseZip64.On;

                zipOutputStream.PutNextEntry(new ZipEntry(fileName));

                // Original content
                contentToZipStream.CopyTo(zipOutputStream);
            }
            finally
            {
                zipOutputStream.Dispose();
            }

            // reset the stream position
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }

        /// <summary>
        /// Writes the existing files into the zip stream and returns whether any file was included.
        /// </summary>
        private static bool ZipFilesToStreamInternal(ZipOutputStream zipFile, IEnumerable<string> filesToZipPaths, bool deleteFileAfterZipping, int compressionLevel, bool useZip64)
        {
            bool filesIncluded = false;

            zipFile.SetLevel(compressionLevel);
            if (useZip64)
                zipFile.UseZip64 = UseZip64.On;

            foreach (string filename in filesToZipPaths)
            {
                // Missing files are skipped with only a trace log, so one bad path never aborts
                // the batch.
                if (SafeFileUtils.Exists(filename))
                {
                    // NOTE: IMPORTANT TO ZIP WITH THE FILE NAME ONLY AS THIS MAKES IT AGNOSTIC TO THE UNDERLYING STORAGE MECHANISM AND OPERATING SYSTEM
                    zipFile.PutNextEntry(new global::ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.GetFileName(filename)));

                    // FileShare.ReadWrite lets files still open for writing elsewhere be read;
                    // such files may be captured mid-write.
                    using (FileStream fileStream = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        fileStream.CopyTo(zipFile);
                    }

                    // Deletion happens only after the file's bytes are fully copied into the
                    // archive.
                    if (deleteFileAfterZipping)
                    {
                        // Remove the file safely
                        SafeFileUtils.RemoveFileSafe(filename);
                    }

                    filesIncluded = true;
                }
                else
                {
                    _migrationLog.Trace("File does not exist: {0}", filename);
                }
            }

            return filesIncluded;
        }
    }
}
