/*
 * Declares internal contracts used across the library: a block transform, a disposable byte buffer
 * addressed by index, a versioned payload with a timestamp, group membership sync and
 * provisioning, a migration session, and a holder for a GData entry and its id. It also declares
 * delegates for string transforms, per-key string lists, processed-file callbacks and status
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal interface IBlockTransform
{
    int GetBlockSize();

    int GetKeySize();

    /// <summary>
    /// The caller passes the random generator on each call, so an implementation does not have to
    /// hold one of its own.
    /// </summary>
    int TransformWithRandom(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, System.Security.Cryptography.RandomNumberGenerator random);
}
internal interface IByteBuffer : IDisposable
{
    int GetLength();

    /// <summary>
    /// Reads through an out parameter and writes through a ref parameter, so single bytes move by
    /// reference instead of being returned.
    /// </summary>
    void ReadByteAt(int index, out byte value);

    void WriteByteAt(int index, ref byte value);

    void Flush();

    /// <summary>
    /// The clone is itself an IDisposable buffer, so the caller must dispose it separately from the
    /// original.
    /// </summary>
    IByteBuffer Clone();
}
internal interface IVersionedPayload
{
    int GetVersion();

    byte[] GetPayload();

    long GetTimestamp();
}
internal interface IOffice365GroupSync
{
    void AddGroupMember(MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces.InternalO365Group group);

    void RemoveGroupMember(MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces.InternalO365Group group);

    void ProvisionGroup(string groupName, List<string> members, string owner, GoogleDriveFileImporter importer);
}
internal delegate string StringTransform(string value);
internal delegate List<string> StringListProvider(string key);
internal delegate void FileProcessedCallback(Google.Apis.Drive.v2.Data.File file, string sourceId, string destinationId);
internal interface IMigrationSession
{
    /// <summary>
    /// success is nullable, so a caller can apply statistics without reporting an outcome; isFinal
    /// marks the last application.
    /// </summary>
    void ApplyStatistics(MelveVia.Migrate.Migration.Core.IUserStatistics statistics, bool isFinal, bool? success);

    void ProcessFiles(List<string> fileIds, Action<Exception> onError, MelveVia.Migrate.Migration.Core.Interfaces.DisposableStreamGetter streamGetter, bool forceRemigration, MelveVia.Migrate.Migration.Core.Interfaces.GetRefreshedSourceFileHash getRefreshedSourceFileHash);

    GoogleDriveFileImporter GetImportLog();

    void Complete();

    /// <summary>
    /// Dispose is declared directly rather than inherited from IDisposable, so a using statement
    /// cannot hold an IMigrationSession and callers have to call it explicitly.
    /// </summary>
    void Dispose();
}
internal interface IGDataEntryHolder
{
    Google.GData.Client.AbstractEntry GetEntry();

    void SetEntry(Google.GData.Client.AbstractEntry entry);

    string GetEntryId();

    void SetEntryId(string entryId);
}
internal delegate void StatusCallback(string userId, string status, string message);
