using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// Production <see cref="IOoxmlWorkingStreamFactory"/> implementation that returns a
/// <see cref="MemoryStream"/> for small inputs and otherwise an encrypted, delete-on-close
/// temporary file in the application's temporary folder.
/// </summary>
public sealed class OoxmlWorkingStreamFactory : IOoxmlWorkingStreamFactory
{
  private readonly Configuration configuration;

  /// <summary>
  /// Initializes a new instance.
  /// </summary>
  /// <param name="configuration">
  /// Migration configuration, used to resolve storage and temporary-folder locations.
  /// </param>
  public OoxmlWorkingStreamFactory(Configuration configuration)
  {
    ThrowIf.Argument.IsNull(configuration, nameof(configuration));
    this.configuration = configuration;
  }

  /// <summary>
  /// Logger scoped to this type, used to log working-file paths.
  /// </summary>
  private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(nameof(OoxmlWorkingStreamFactory));

  /// <inheritdoc />
  public Stream Create(long? fileSize)
  {
    // Inputs of a known size below 10 MiB (10485760 bytes) are kept in memory, with the capacity
    // preset to that size. An unknown, zero or larger size goes to disk.
    if (fileSize.HasValue && fileSize.Value > 0 && fileSize.Value < 10485760L)
    {
      return new MemoryStream((int)fileSize.Value);
    }

    string tempFolder = configuration.StorageContext.GetTempFolder(configuration.ApplicationName);
    if (!Directory.Exists(tempFolder))
    {
      Directory.CreateDirectory(tempFolder);
    }

    string tempPath = configuration.StorageContext.GetTempFileName(configuration.ApplicationName);
    logger.Debug("OOXML rewrite spooling to disk (size={FileSize}): {TempPath}", fileSize, tempPath);

    var fileStream = new FileStream(
      tempPath,
      FileMode.CreateNew,
      FileAccess.ReadWrite,
      FileShare.Read,
      bufferSize: 81920,
      FileOptions.DeleteOnClose);

    // The temp file is wrapped in a crypto stream, so document content is never written to disk as
    // plaintext. DeleteOnClose removes the file when the stream is disposed.
    return new ResettableCryptoStream(fileStream, ResettableCryptoStream.GetAes(), SafeRandom.Next(0, 4096));
  }
}
