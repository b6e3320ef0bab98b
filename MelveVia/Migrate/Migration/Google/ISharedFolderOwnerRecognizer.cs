/*
 * Decides whether an owner email is recognized; the factory builds a recognizer either with
 * defaults or from a given configuration.
 */
namespace MelveVia.Migrate.Migration.Google;

public interface ISharedFolderOwnerRecognizer
{
    bool IsOwnerRecognized(string ownerEmail);
}

public interface ISharedFolderOwnerRecognizerFactory
{
    ISharedFolderOwnerRecognizer Create();

    ISharedFolderOwnerRecognizer Create(MelveVia.Migrate.Migration.Core.Configuration configuration);
}
