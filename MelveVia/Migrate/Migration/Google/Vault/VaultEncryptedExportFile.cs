/*
 * Bundles an encrypted export file on disk with the ResettableCryptoStream over it and the key, IV
 * and random value stored with it. Disposing it disposes the stream and deletes the backing file
 * together.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class VaultEncryptedExportFile : IDisposable
{
    private string name = null!;
    private string backingFilePath = null!;
    private ResettableCryptoStream stream = null!;
    /// <summary>
    /// The key and IV start as empty arrays, and StoreRandomValue starts at -1, until callers set
    /// them.
    /// </summary>
    private byte[] storeKeyBytes = [];
    private byte[] storeIVBytes = [];
    private int storeRandomValue = -1;

    public VaultEncryptedExportFile()
    {
    }

    public string Name
    {
        get
        {
            return name;
        }

        set
        {
            name = value;
        }
    }

    public string? BackingFilePath
    {
        get
        {
            return backingFilePath;
        }

        set
        {
            backingFilePath = value!;
        }
    }

    public ResettableCryptoStream? Stream
    {
        get
        {
            return stream;
        }

        set
        {
            stream = value!;
        }
    }

    public byte[] StoreKeyBytes
    {
        get
        {
            return storeKeyBytes;
        }

        set
        {
            storeKeyBytes = value;
        }
    }

    public byte[] StoreIVBytes
    {
        get
        {
            return storeIVBytes;
        }

        set
        {
            storeIVBytes = value;
        }
    }

    public int StoreRandomValue
    {
        get
        {
            return storeRandomValue;
        }

        set
        {
            storeRandomValue = value;
        }
    }
    public void Dispose()
    {
        // The stream is disposed before the file is deleted, since the file may still be open
        // through it. A second Dispose skips the stream and calls RemoveFileSafe again.
        Stream?.Dispose();

        Stream = null!;

        // Delete the backing file from disk
        SafeFileUtils.RemoveFileSafe(BackingFilePath);
    }
}
