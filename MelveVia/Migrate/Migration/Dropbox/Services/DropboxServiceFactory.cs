/*
 * Builds Dropbox services from a shared set of init args: every call returns a new reader or SDK
 * service around the args it is given, and nothing is cached between calls.
 */
using MelveVia.Migrate.Migration.Dropbox.Interfaces;

namespace MelveVia.Migrate.Migration.Dropbox.Services;

public class DropboxServiceFactory : IDropboxServiceFactory
{
    public IDropboxServiceReader CreateServiceReader(IDropboxServiceInitArgs dropboxServiceInitArgs)
    {
        return new DropboxServiceReader(dropboxServiceInitArgs);
    }

    public IDropboxSdkService CreateDropboxSdkService(IDropboxServiceInitArgs dropboxServiceInitArgs)
    {
        return new DropboxSdkService(dropboxServiceInitArgs);
    }
}
