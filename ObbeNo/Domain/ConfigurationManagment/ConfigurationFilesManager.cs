/*
 * Copies one uploaded file from the temp folder into the ConfigurationFiles table, under the batch
 * id and user of the current request, and can then delete the upload. An empty path, or a path
 * whose file no longer exists in the temp folder, returns without storing anything or raising an
 * error.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Common;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Utils;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Keeps a batch's files in the ConfigurationFiles table, read from the upload folder; the batch
/// is the one the current request names.
/// </summary>
public class ConfigurationFilesManager : IConfigurationFilesManager
{
    private readonly IConfigurationFileRepository _configurationFileRepository;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IUserInfoProvider _userInfoProvider;

    public ConfigurationFilesManager(IConfigurationFileRepository configurationFileRepository, IStorageLocationManager storageLocationManager, IUserInfoProvider userInfoProvider)
    {
        _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public void UpdateConfigurationFile(string filePath, string name, bool removeUpload)
    {
        // The name is checked before the path, so a missing name throws even when there is no file
        // to store.
        ArgumentException.ThrowIfNullOrEmpty(name);
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }

        // The path is resolved under the temp folder by FileHelper.GetSafeFullPath, and the
        // resolved path is the one that is both read and deleted below.
        var fullPath = FileHelper.GetSafeFullPath(_storageLocationManager.GetTempFolder(false), filePath);
        if (!File.Exists(fullPath))
        {
            return;
        }

        // The whole file is read into memory as the row's data.
        _configurationFileRepository.Insert(new ConfigurationFile
        {
            ConfigurationId = _userInfoProvider.ConfigurationId,
            Name = name,
            Data = File.ReadAllBytes(fullPath)
        }, _userInfoProvider.CurrentUser.UserId, true);

        // The upload is deleted only after the insert has returned, so an insert that throws
        // leaves the upload in place.
        if (removeUpload)
        {
            SafeFileUtils.RemoveFileSafe(fullPath);
        }
    }
}
