/*
 * Unwraps an AES-wrapped content key for the Azure IKeyEncryptionKey interface, using a
 * key-encryption key supplied as Base64. The constructor decodes that key once. UnwrapKey then
 * builds an AES-ECB decryptor from it and passes the whole wrapped buffer to UnwrapAesKeyWrap.
 * That method runs six reverse rounds over the 64-bit blocks and checks the recovered integrity
 * register. Wrapping is not supported, and the async methods call the synchronous ones.
 */
using Azure.Core;
using Azure.Core.Cryptography;
using MelveVia.Migrate.Common;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// An IKeyEncryptionKey implementation that unwraps content keys using AES-KW.
/// </summary>
internal sealed class AesKeyWrapper : IKeyEncryptionKey
{
    /// <summary>
    /// Value the 64-bit register must hold after all unwrap rounds; any other value means the KEK
    /// or the wrapped data does not match.
    /// </summary>
    private static readonly byte[] DefaultKeyWrapIv = { 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6 };

    private readonly byte[] _kek;
    private readonly byte[] _iv;

    /// <summary>
    /// Both arguments are null-checked before Base64 decoding, so a null is reported by argument
    /// name rather than failing inside Convert; malformed Base64 throws FormatException.
    /// </summary>
    public AesKeyWrapper(string key, string iv)
    {
        ThrowIf.Argument.IsNull(key, StringResolver.Lookup(-1450713019));
        ThrowIf.Argument.IsNull(iv, StringResolver.Lookup(-1450713009));

        _kek = Convert.FromBase64String(key);
        _iv = Convert.FromBase64String(iv);
    }

    /// <summary>
    /// Uses the same lookup key that EncryptionMetadataReader requires in a blob's
    /// WrappedContentKey.KeyId, so metadata accepted there names this wrapper.
    /// </summary>
    public string KeyId => StringResolver.Lookup(-1450711069);

    public byte[] WrapKey(string algorithm, ReadOnlyMemory<byte> key, CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException();
    }

    public byte[] UnwrapKey(string algorithm, ReadOnlyMemory<byte> encryptedKey, CancellationToken cancellationToken = default)
    {
        ThrowIf.Argument.IsNull(encryptedKey, StringResolver.Lookup(-1450713002));

        using (var aes = Aes.Create())
        {
            // ECB without padding decrypts each 16-byte block on its own, which the unwrap loop
            // needs because every step feeds a fresh register-plus-block pair and expects exactly
            // 16 bytes back.
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            // KeySize comes from the decoded KEK length, for example 32 bytes gives 256; Aes
            // rejects keys other than 16, 24 or 32 bytes, so a KEK of another size fails here.
            aes.KeySize = _kek.Length * 8;
            aes.Key = _kek;
            var ivLength = aes.BlockSize >> 3;
            var iv = new byte[ivLength];
            Array.Clear(iv, 0, iv.Length);

            aes.IV = iv;
            // The memory is copied to an array and unwrapped whole, from offset 0 through its full
            // length.
            return UnwrapAesKeyWrap(aes, encryptedKey.ToArray(), 0, encryptedKey.Length);
        }
    }

    /// <summary>
    /// Because the method is async, the NotSupportedException from WrapKey ends up on the returned
    /// task rather than being thrown at the call.
    /// </summary>
    public async Task<byte[]> WrapKeyAsync(string algorithm, ReadOnlyMemory<byte> key, CancellationToken cancellationToken = default)
    {
        return WrapKey(algorithm, key, cancellationToken);
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task.
    /// </summary>
    public async Task<byte[]> UnwrapKeyAsync(string algorithm, ReadOnlyMemory<byte> encryptedKey, CancellationToken cancellationToken = default)
    {
        return UnwrapKey(algorithm, encryptedKey, cancellationToken);
    }

    /// <summary>
    /// Encodes the step counter t most significant byte first, as the unwrap XOR expects, on any
    /// host; for example t = 24 becomes 00 00 00 00 00 00 00 18.
    /// </summary>
    private static byte[] ToBigEndian(ulong value)
    {
        var result = BitConverter.GetBytes(value);
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(result);
        }

        return result;
    }

    /// <summary>
    /// XORs value into input in place; the unwrap loop always passes two 8-byte arrays.
    /// </summary>
    private static void Xor(byte[] input, byte[] value)
    {
        if (input.Length != value.Length)
        {
            throw new ArgumentException(StringResolver.Lookup(-1450712925));
        }

        for (var i = 0; i < input.Length; i++)
        {
            input[i] ^= value[i];
        }
    }
    // AES key unwrap (RFC 3394) as defined http://csrc.nist.gov/groups/ST/toolkit/documents/kms/key-wrap.pdf
    //
    // 1) Initialize variables.
    // Input is C[], C[0], C[1]...C[n]. for n+1 64 bit blocks
    // A = C[0]
    // for i = 1 to n
    // R[i] = C[i]
    //
    // 2) Compute intermediate values.
    // for j = 5 to 0
    // for i = n to 1
    // B = AES-1(K, (A XOR t) | R[i]) where t = n*j+i
    // A = MSB(64, B)
    // R[i] = LSB(64, B)
    //
    // 3) Output results.
    // If A is not the default initial value, report an error
    // for i = 1 to n
    // P[i] = R[i]
    //

    /// <summary>
    ///    Performs Key Unwrap as in <a href="http://www.w3.org/TR/xmlenc-core/#sec-Alg-SymmetricKeyWrap">w3 spec</a>
    /// </summary>
    /// <param name="kek">KEK</param>
    /// <param name="input">Input Key</param>
    /// <param name="inputOffset">Input Key Offset</param>
    /// <param name="inputLength">Input Key Length</param>
    /// <returns></returns>
    internal static byte[] UnwrapAesKeyWrap(Aes kek, byte[] input, int inputOffset, int inputLength)
    {
        // Validation requires the data to sit inside the buffer: length positive, a multiple of 8,
        // offset non-negative, and offset plus length within input.
        if (input == null)
        {
            throw new ArgumentNullException(StringResolver.Lookup(-1450712943));
        }

        if (input.Length == 0)
        {
            throw new ArgumentNullException(StringResolver.Lookup(-1450712934), StringResolver.Lookup(-1450712849));
        }

        if (inputLength <= 0)
        {
            throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1450712798), StringResolver.Lookup(-1450712777));
        }

        if (inputLength % 8 != 0)
        {
            throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1450712725), StringResolver.Lookup(-1450712708));
        }

        if (inputOffset < 0)
        {
            throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1450712653), StringResolver.Lookup(-1450712700));
        }

        if (inputOffset + inputLength > input.Length)
        {
            throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1450712589), StringResolver.Lookup(-1450712636));
        }

        int i;
        int blockCount;
        int j;

        var register = new byte[8];
        Array.Copy(input, inputOffset, register, 0, 8);
        // Parsed as (inputLength - 8) >> 3: the first 8 bytes are the register and the rest are n
        // data blocks. A 40-byte input gives n = 4, while an 8-byte input gives n = 0, so the
        // loops are skipped and only the integrity check runs.
        blockCount = inputLength - 8 >> 3;
        var blocks = new byte[blockCount << 3];
        Array.Copy(input, inputOffset + 8, blocks, 0, inputLength - 8);

        // One decryptor is reused for all 6·n steps, since ECB carries no state between blocks.
        var cryptoTransform = kek.CreateDecryptor();

        int k;
        byte[] buffer;
        buffer = new byte[16];
        for (j = 5; j >= 0; j--)
        {
            for (i = blockCount; i > 0; i--)
            {
                // t counts down from 6n to 1; with n = 4 the first step uses t = 4*5+4 = 24 and
                // the last uses t = 4*0+1 = 1.
                var t = (ulong)(blockCount * j + i);
                // The register is XORed with t before it is copied into the buffer, so the
                // decryption sees the register combined with this step's counter.
                Xor(register, ToBigEndian(t));
                Array.Copy(register, buffer, 8);
                // Parsed as (i - 1) << 3, the byte offset of block R[i] in the zero-based blocks
                // array.
                Array.Copy(blocks, i - 1 << 3, buffer, 8, 8);
                var decrypted = cryptoTransform.TransformFinalBlock(buffer, 0, 16);
                // The first half of the plaintext becomes the new register and the second half
                // overwrites R[i] in place, so later rounds read the updated blocks.
                Array.Copy(decrypted, register, 8);
                Array.Copy(decrypted, 8, blocks, i - 1 << 3, 8);
            }
        }

        // FixedTimeEquals takes the same time wherever the bytes differ; on a mismatch nothing is
        // returned and the unwrap fails.
        if (!CryptographicOperations.FixedTimeEquals(register, DefaultKeyWrapIv))
        {
            throw new CryptographicException("The wrapped key could not be unwrapped: integrity check failed.");
        }

        // Copies out the n unwrapped blocks, so the result is 8 bytes shorter than the input.
        var result = new byte[blockCount << 3];
        for (k = 0; k < blockCount; k++)
        {
            Array.Copy(blocks, k << 3, result, k << 3, 8);
        }

        return result;
    }
}
