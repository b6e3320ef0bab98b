/*
 * Stores an uploaded name/value CSV through the upload helper, then parses it into pairs that are
 * returned together with the stored file name and relative path. Parsing first looks for the file
 * under the temp folder by its relative path. If it is not there, the configuration's stored
 * source file is written to a uniquely named temp file, parsed, and then deleted. Configuration
 * parse errors are rethrown as bad-request errors.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Http;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Utils;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class DomainReplacementHelper : IDomainReplacementHelper
{
    private readonly IFileUploadHelper _fileUploadHelper;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IConfigurationFileRepository _configurationFileRepository;

    public DomainReplacementHelper(IFileUploadHelper fileUploadHelper, IStorageLocationManager storageLocationManager, IConfigurationFileRepository configurationFileRepository)
    {
        _fileUploadHelper = fileUploadHelper ?? throw new ArgumentNullException(nameof(fileUploadHelper));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
    }

    public async Task<UploadDomainReplacementFileResponse> Upload(IFormFile uploadedFile, string accept, Guid configurationId)
    {
        ThrowIf.Argument.IsNull(uploadedFile, nameof(uploadedFile));
        ThrowIf.Argument.IsEmpty(accept, nameof(accept));
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

        var fileUploadedResponse = await _fileUploadHelper.UploadFileAsync(uploadedFile, accept, null);
        // Despite its name, this holds the relative path, which ParseCsvFile resolves against the
        // temp folder.
        string fullPath = fileUploadedResponse.RelativePath;
        var response = new UploadDomainReplacementFileResponse()
        {
            FileName = fileUploadedResponse.FileName,
            RelativePath = fileUploadedResponse.RelativePath,
            Items = ParseCsvFile(configurationId, fullPath)
        };
        return response;
    }

    /// <summary>
    /// Works with either a relative path from a prior upload or, failing that, the configuration's
    /// saved source file.
    /// </summary>
    public List<NameValueStringPair> ParseCsvFile(Guid configurationId, string relativePath)
    {
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
        ThrowIf.Argument.IsEmpty(relativePath, nameof(relativePath));
        string fullPath;
        bool isTempFile = false;
        string tempFolder = _storageLocationManager.GetTempFolder(false);
        fullPath = FileHelper.GetSafeFullPath(tempFolder, relativePath);
        if (!SafeFileUtils.Exists(fullPath))
        {
            var configurationFiles = _configurationFileRepository.GetConfigurationFiles(configurationId);
            // First throws InvalidOperationException when the configuration has no source file,
            // and that exception is not turned into a bad request below.
            var configurationFile = configurationFiles.ToList().First(x => x.Name == ConfigurationFile.SourceFileName);
            // A fresh GUID name keeps this copy from colliding with other files in the temp
            // folder.
            fullPath = Path.Combine(tempFolder, Guid.NewGuid().ToString());
            File.WriteAllBytes(fullPath, configurationFile.Data!);
            isTempFile = true;
        }
        try
        {
            return MelveVia.Migrate.Common.CsvHelper.ParseNameValueFile(fullPath, true);
        }
        catch (ConfigurationException ex)
        {
            // Keeps the original exception as the inner exception; any other exception type
            // propagates unchanged.
            throw new BadRequestException(ex.Message, ex);
        }
        finally
        {
            // remove temp file used only for parsing
            if (isTempFile)
            {
                // Only the fallback copy is deleted; a file found at the given relative path is
                // left in place.
                SafeFileUtils.RemoveFileSafe(fullPath);
            }
        }

    }
}
