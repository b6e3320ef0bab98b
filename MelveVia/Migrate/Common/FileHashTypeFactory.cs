/*
 * Maps a FileHashType to a freshly created hash algorithm and calls Initialize on it for four of
 * the five types before returning it. Each call creates a new object that the caller owns and
 * should dispose after hashing.
 */
using System.Security.Cryptography;

namespace MelveVia.Migrate.Common;

public class FileHashTypeFactory
{
    #region Methods

    /// <summary>
    ///     Returns an initialized Hash Algorithm with the correct parameters
    /// </summary>
    /// <param name="type">File hash type</param>
    /// <returns>Initialized Hash Algorithm</returns>
    public static HashAlgorithm? GetInitializedHashAlgorithm(FileHashType type)
    {
        // Stays null when the type matches no case, so callers must check for null before hashing.
        HashAlgorithm? hashAlgorithm = default;

        switch (type)
        {
            case FileHashType.Md5:
                hashAlgorithm = MD5.Create();
                hashAlgorithm.Initialize();
                break;
            case FileHashType.Sha1:
                hashAlgorithm = SHA1.Create();
                hashAlgorithm.Initialize();
                break;
            case FileHashType.SHA256:
                hashAlgorithm = SHA256.Create();
                break;
            case FileHashType.DropBoxSha256:
                hashAlgorithm = DropboxContentHasher.Create();
                hashAlgorithm.Initialize();
                break;
            case FileHashType.QuickXor:
                hashAlgorithm = QuickXorHash.Create();
                hashAlgorithm.Initialize();
                break;
        }

        return hashAlgorithm;
    }

    #endregion
}
