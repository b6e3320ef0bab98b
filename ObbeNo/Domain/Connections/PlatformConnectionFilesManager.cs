/*
 * Keeps an uploaded file with a connection. The file is looked up under the storage location's
 * temporary folder, read whole, and stored as bytes in one repository row per connection and
 * current instance id, which Save inserts or overwrites. The JSON methods also parse the file: one
 * reads a service account's email and project, and the other refuses anything that is not JSON.
 */
using System.Text.Json;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Common;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Keeps a connection's file in the database (PlatformConnectionFiles), one per connection and
/// instance of the product, read from the temporary upload folder of the storage location.
/// </summary>
public class PlatformConnectionFilesManager : IPlatformConnectionFilesManager
{
    private readonly IPlatformConnectionFileRepository _platformConnectionFileRepository;
    private readonly IStorageLocationManager _storageLocationManager;

    public PlatformConnectionFilesManager(IPlatformConnectionFileRepository platformConnectionFileRepository, IStorageLocationManager storageLocationManager)
    {
        _platformConnectionFileRepository = platformConnectionFileRepository ?? throw new ArgumentNullException(nameof(platformConnectionFileRepository));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
    }

    public long? GetConnectionFileSize(int connectionId)
    {
        // This is the size in bytes of the stored data. It is null when the connection has no row
        // for this instance or the row has no data.
        return _platformConnectionFileRepository.GetConnectionFileByConnectionId(connectionId, InstanceHelper.GetInstanceId())?.Data?.LongLength;
    }

    public FileInfo? GetUploadedPlatformConnectionFileInfo(string filePath)
    {
        ThrowIf.Argument.IsNull(filePath);

        var uploadFolder = Path.GetFullPath(_storageLocationManager.GetTempFolder(false));
        // Both paths are made absolute before the check. With upload folder /tmp/up, "a.json"
        // gives /tmp/up/a.json and passes, while "../a.json" gives /tmp/a.json and fails. A
        // sibling such as /tmp/up2/a.json also fails, because the check needs a separator right
        // after the folder name.
        var fullPath = Path.GetFullPath(Path.Combine(uploadFolder, filePath));
        // Only files inside the upload folder count; a path that leads out of it names none.
        if (!fullPath.StartsWith(uploadFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            return null;
        }

        var fileInfo = new FileInfo(fullPath);
        return fileInfo.Exists ? fileInfo : null;
    }

    public JsonFileDataParams? GetParsedJsonFileDataParams(string filePath)
    {
        var fileInfo = GetUploadedPlatformConnectionFileInfo(filePath);
        if (fileInfo == null)
        {
            return null;
        }

        try
        {
            // Only malformed JSON gives null here, since a missing file already gave null above.
            // Errors while reading the file are not caught.
            return JsonSerializer.Deserialize<JsonFileDataParams>(File.ReadAllText(fileInfo.FullName));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public void UpdatePlatformConnectionFile(string filePath, int connectionId, string mappedFilePath)
    {
        var fileInfo = GetUploadedPlatformConnectionFileInfo(filePath);
        if (fileInfo != null)
        {
            // A missing upload is skipped without error, and any stored file stays as it was.
            Save(connectionId, mappedFilePath, File.ReadAllBytes(fileInfo.FullName));
        }
    }

    public void UpdatePlatformConnectionFileJson(string filePath, int connectionId, string mappedFilePath)
    {
        var fileInfo = GetUploadedPlatformConnectionFileInfo(filePath);
        if (fileInfo == null)
        {
            return;
        }

        var data = File.ReadAllBytes(fileInfo.FullName);
        try
        {
            // The data is parsed only as a check and disposed at once. Invalid JSON throws
            // InvalidDataException, naming just the file, before Save runs, so the stored file is
            // unchanged.
            using var _ = JsonDocument.Parse(data);
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException($"The file '{Path.GetFileName(filePath)}' holds no valid JSON.", ex);
        }

        Save(connectionId, mappedFilePath, data);
    }

    public void RemovePlatformConnectionFile(int connectionId, string mappedFilePath)
    {
        var stored = _platformConnectionFileRepository.GetConnectionFileByConnectionId(connectionId, InstanceHelper.GetInstanceId());
        // The row is deleted only when its stored name matches exactly, ordinal and
        // case-sensitive; a row with another name is left in place.
        if (stored != null && string.Equals(stored.Name, mappedFilePath, StringComparison.Ordinal))
        {
            _platformConnectionFileRepository.Delete(stored.Id);
        }
    }

    /// <summary>
    /// This is an upsert keyed by connection and instance. The first file inserts a row, and any
    /// later one overwrites that row's name and data.
    /// </summary>
    private void Save(int connectionId, string name, byte[] data)
    {
        var stored = _platformConnectionFileRepository.GetConnectionFileByConnectionId(connectionId, InstanceHelper.GetInstanceId());
        if (stored == null)
        {
            _platformConnectionFileRepository.Insert(new PlatformConnectionFileEntry
            {
                ConnectionId = connectionId,
                InstanceId = InstanceHelper.GetInstanceId(),
                Name = name,
                Data = data
            });
            return;
        }

        stored.Name = name;
        stored.Data = data;
        _platformConnectionFileRepository.Update(stored);
    }
}
