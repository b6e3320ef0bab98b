/*
 * Wraps a FileStream so that disposing the wrapper also deletes the file behind it, while every
 * Stream member forwards to the wrapped stream. Create and OpenRead build these wrappers from a
 * path, and OpenRead can instead return a plain FileStream that leaves the file in place. The file
 * also declares two serializable result types. Each holds a client id and either certificate
 * details or a client secret, plus a flag for the script outcome.
 */
namespace MelveVia.Migrate.Common
{
    using System;
    using System.IO;

    public class AutoDeleteFileStream : Stream
    {
        readonly FileStream stream;
        readonly string fileName;

        /// <summary>
        /// Both arguments are checked up front, so a wrapper always has a stream to forward to and
        /// a path to delete.
        /// </summary>
        public AutoDeleteFileStream(FileStream stream, string fileName)
        {
            ThrowIf.Argument.IsNull(stream, "stream");
            ThrowIf.Argument.IsEmpty(fileName, "fileName");
            this.stream = stream;          
            this.fileName = fileName;
        }

        public override bool CanRead
        {
            get { return this.stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return this.stream.CanWrite; }
        }

        public override long Length
        {
            get
            {
                return this.stream.Length;
            }
        }

        /// <summary>
        /// The stream is disposed before the delete so that this handle no longer holds the file
        /// open when File.Delete runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.stream != null)
            {
                this.stream.Dispose();
            }

            if (this.fileName != null)
            {
                Delete(this.fileName);
            }

            base.Dispose(disposing);
        }

        public override long Position
        {
            get
            {
                return this.stream.Position;
            }
            set
            {
                this.stream.Position = value;
            }
        }

        public override void Flush()
        {
            this.stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// File.Create creates or truncates the file, and the returned wrapper removes the file
        /// again once it is disposed.
        /// </summary>
        public static Stream Create(string fileName)
        {
            return new AutoDeleteFileStream(File.Create(fileName), fileName);
        }

        /// <summary>
        /// Only BackingFileOperation.Delete wraps the stream; any other value returns a bare
        /// FileStream, and the file survives disposal.
        /// </summary>
        public static Stream OpenRead(string fileName, BackingFileOperation fileOperation = BackingFileOperation.Delete)
        {
            if (fileOperation == BackingFileOperation.Delete)
            {
                return new AutoDeleteFileStream(File.OpenRead(fileName), fileName);
            }

            return File.OpenRead(fileName);
        }

        /// <summary>
        /// Dispose also calls this method, so any exception other than FileNotFoundException
        /// surfaces from disposing the wrapper.
        /// </summary>
        public static void Delete(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            // swallow FileNotFoundException because we don't really care
            catch (FileNotFoundException)
            { }
        }
    }

    [Serializable()]
    public class AzureAppResult
    {
        public AzureAppResult() { }

        public string ClientId { get; set; }
        public string CertificatePath { get; set; }
        public string CertificatePassword { get; set; }
        public bool ScriptResult { get; set; }
    }

    [Serializable()]
    public class AzureAppResultDelegated
    {
        public AzureAppResultDelegated() { }

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public bool ScriptResult { get; set; }
    }
}
