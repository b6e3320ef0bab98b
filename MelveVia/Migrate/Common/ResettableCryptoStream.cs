/*
 * Wraps a stream, or a file it opens itself, and can encrypt and hash what passes through. When an
 * Aes is present, the byte at position p is XORed with the AES-ECB encryption of the counter p /
 * 16 + RandomBlock, so one Transform both encrypts on Write and decrypts on Read, and reading can
 * start anywhere after a seek. Write also feeds plaintext to optional source and destination
 * hashes, which the getters finalize once. Reset rewinds and restarts both hashes. Dispose closes
 * the inner stream and may delete the backing file.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using NLog;

namespace MelveVia.Migrate.Common
{
	public class ResettableCryptoStream : Stream
	{
		private FileHashType m_sourceHashType = FileHashType.None;
		private FileHashType m_destinationHashType = FileHashType.None;
		private bool m_isDisposed = false;
		private Stream m_stream;
		private string m_backingFile;
		private Aes m_aes;
		private ICryptoTransform m_transform;
		private int m_blockSize;
		/// <summary>
		/// Counter offset added to every block index, so streams sharing a key but with different
		/// values draw different keystreams.
		/// </summary>
		private int m_randomBlock;
		private HashAlgorithm m_sourceHashAlgorithm;
		private HashAlgorithm m_destinationHashAlgorithm;
		private string m_sourceHash;
		private string m_destinationHash;
		private readonly object m_sourceLock = new object();
		private readonly object m_destinationLock = new object();
		/// <summary>
		/// m_ivA holds the counter block given to AES and m_ivB the keystream block it yields; only
		/// the first 8 bytes of m_ivA are ever written, and the rest stay zero.
		/// </summary>
		private byte[] m_ivA;
		private byte[] m_ivB;
		/// <summary>
		/// Scratch space for the 8-byte counter before it is copied into m_ivA.
		/// </summary>
		private byte[] m_xorBuffer = new byte[8];
		private BackingFileOperation m_backingFileOperation;
		private static readonly Logger Logger = LogManager.GetLogger(nameof(ResettableCryptoStream));

		/// <summary>
		/// Rewinds to position 0 and discards both running hashes, so a second full pass rebuilds
		/// them from scratch.
		/// </summary>
		public void Reset()
		{
			Seek(0, SeekOrigin.Begin);
			InitializeFileHashType(true);
		}

		/// <summary>
		/// Makes a fresh random 256-bit key; ECB without padding is enough because only single
		/// whole blocks are encrypted, to make keystream.
		/// </summary>
		public static Aes GetAes()
		{
			Aes aes = Aes.Create();
			aes.KeySize = 256;
			aes.Mode = CipherMode.ECB;
			aes.Padding = PaddingMode.None;
			aes.GenerateKey();
			aes.GenerateIV();
			return aes;
		}

		/// <summary>
		/// Rebuilds the cipher from a saved key so earlier output can be read back; the same
		/// randomBlock must also be used.
		/// </summary>
		public static Aes GetAes(byte[] key, byte[] iv)
		{
			Aes aes = Aes.Create();
			aes.KeySize = 256;
			aes.Mode = CipherMode.ECB;
			aes.Padding = PaddingMode.None;
			aes.Key = key;
			aes.IV = iv;
			return aes;
		}


		/// <summary>
		/// Without an Aes, bytes pass through unchanged and only hashing applies.
		/// </summary>
		public ResettableCryptoStream(
			Stream stream,
			FileHashType sourceType = FileHashType.None,
			FileHashType destinationType = FileHashType.None)
		{
			ThrowIf.Argument.IsNull(stream, nameof(stream));
			InitilizeStreams(null, stream, null, -1, sourceType, destinationType);
		}


		public ResettableCryptoStream(
			Stream stream, 
			Aes aes, 
			int randomBlock)
		{
			ThrowIf.Argument.IsNull(stream, nameof(stream));
			ThrowIf.Argument.IsNull(aes, nameof(aes));
			InitilizeStreams(null, stream, aes, randomBlock, FileHashType.None, FileHashType.None);
		}


		/// <summary>
		/// Encrypts with a new random key and starting block; the key is reachable only through the
		/// Aes property.
		/// </summary>
		public ResettableCryptoStream(
			string filePath,
			FileHashType sourceType = FileHashType.None,
			FileHashType destinationType = FileHashType.None,
			BackingFileOperation backingFileOperation = BackingFileOperation.Delete)
		{
			ThrowIf.Argument.IsNull(filePath, nameof(filePath));
			m_backingFileOperation = backingFileOperation;
			InitilizeStreams(filePath, null, GetAes(), SafeRandom.Next(0, 4096), sourceType, destinationType);
		}


		public ResettableCryptoStream(
			string filePath,
			Aes aes,
			int randomBlock,
			BackingFileOperation backingFileOperation = BackingFileOperation.Delete)
		{
			ThrowIf.Argument.IsNull(filePath, nameof(filePath));
			ThrowIf.Argument.IsNull(aes, nameof(aes));
			m_backingFileOperation = backingFileOperation;
			InitilizeStreams(filePath, null, aes, randomBlock, FileHashType.None, FileHashType.None);
		}


		public ResettableCryptoStream(
			string filePath,
			Aes aes,
			int randomBlock,
			FileHashType sourceType = FileHashType.None,
			FileHashType destinationType = FileHashType.None,
			BackingFileOperation backingFileOperation = BackingFileOperation.Delete)
		{
			ThrowIf.Argument.IsNull(filePath, nameof(filePath));
			ThrowIf.Argument.IsNull(aes, nameof(aes));
			m_backingFileOperation = backingFileOperation;
			InitilizeStreams(filePath, null, aes, randomBlock, sourceType, destinationType);
		}

		private void InitilizeStreams(
			string filePath, 
			Stream stream, 
			Aes aes, 
			int randomBlock, 
			FileHashType sourceType = FileHashType.None, 
			FileHashType destinationType = FileHashType.None)
		{
			m_backingFile = filePath;
			// The stream passed in, or the opened file, is owned from here on: Dispose closes it.
			m_stream = stream ?? System.IO.File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

			if (aes != null)
			{
				m_aes = aes;
				// Only an encryptor is needed, because XOR with the same keystream undoes itself.
				m_transform = m_aes.CreateEncryptor(m_aes.Key, m_aes.IV);
				m_blockSize = m_aes.BlockSize / 8;
				m_randomBlock = randomBlock;
				m_ivA = new byte[m_blockSize];
				m_ivB = new byte[m_blockSize];
			}

			m_sourceHashType = sourceType;
			m_destinationHashType = destinationType;

			InitializeFileHashType(false);
		}

		/// <summary>
		/// Old hash objects are disposed only on a reset, since at construction they are still
		/// null. A null from the factory turns hashing off for that side.
		/// </summary>
		private void InitializeFileHashType(bool overwriteReset)
		{
			object lockObj = m_sourceLock;
			lock (lockObj)
			{
				if (m_sourceHashAlgorithm != null && overwriteReset)
				{
					m_sourceHashAlgorithm.Dispose();
				}
				m_sourceHashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(m_sourceHashType);
				m_sourceHash = null;
			}
			
			lockObj = m_destinationLock;
			lock (lockObj)
			{
				if (m_destinationHashAlgorithm != null && overwriteReset)
				{
					m_destinationHashAlgorithm.Dispose();
				}

				m_destinationHashAlgorithm = FileHashTypeFactory.GetInitializedHashAlgorithm(m_destinationHashType);
				m_destinationHash = null;
			}
		}

		public virtual string GetSourceHash(HashConversion resultType = HashConversion.ByteArrayString)
		{
			if (m_sourceHashAlgorithm == null)
			{
				return string.Empty;
			}

			lock(m_sourceLock)
			{
				// The first call finalizes and fixes the format; later calls return that cached
				// string whatever resultType they pass.
				if (m_sourceHash == null)
				{
					m_sourceHashAlgorithm.TransformFinalBlock(new byte[] { }, 0, 0);
					switch (resultType)
					{
						case HashConversion.Base64:
							m_sourceHash = Convert.ToBase64String(m_sourceHashAlgorithm.Hash);
							break;
						case HashConversion.ByteArrayString:
						default:
							m_sourceHash = StringUtil.ByteArrayToString(m_sourceHashAlgorithm.Hash);
							break;
					}
				}
			}
			return m_sourceHash;
		}

		public virtual string GetDestinationHash(HashConversion resultType = HashConversion.ByteArrayString)
		{
			if (m_destinationHashAlgorithm == null)
			{
				return string.Empty;
			}

			lock (m_destinationLock)
			{
				if (m_destinationHash == null)
				{
					m_destinationHashAlgorithm.TransformFinalBlock(new byte[] { }, 0, 0);
					switch (resultType)
					{
						case HashConversion.Base64:
							m_destinationHash = Convert.ToBase64String(m_destinationHashAlgorithm.Hash);
							break;
						case HashConversion.ByteArrayString:
						default:
							m_destinationHash = StringUtil.ByteArrayToString(m_destinationHashAlgorithm.Hash);
							break;
					}
				}
			}
			return m_destinationHash;
		}


		/// <summary>
		/// XORs count bytes in place with the keystream for the positions starting at streamOffset.
		/// With 16-byte blocks, randomBlock 5 and streamOffset 20, the first byte uses keystream
		/// block 6 at index 4; twelve bytes later blockOffset reaches 16, block 7 is made and
		/// blockOffset goes back to 0.
		/// </summary>
		private void Transform(byte[] buffer, int offset, int count, long streamOffset)
		{
			long blockIndex = (streamOffset / m_blockSize) + m_randomBlock;

			   long blockOffset = streamOffset % m_blockSize;

			for (int i = offset; i < count + offset; i++)
			{
				if (CanMoveFile(m_blockSize, blockOffset, i, offset))
				{
					ConvertLongToByteArray(blockIndex, ref m_xorBuffer);
					m_xorBuffer.CopyTo(m_ivA, 0);
					m_transform.TransformBlock(m_ivA, 0, m_blockSize, m_ivB, 0);
					// The first block may be entered mid-block, so its offset taken from
					// streamOffset is kept; later blocks start at 0.
					if (i != offset)
					{
						blockOffset = 0;
					}
					blockIndex++;
				}
				buffer[i] ^= m_ivB[blockOffset];
				blockOffset++;
			}
		}

		/// <summary>
		/// Writes the long into the 8-byte buffer in the machine's byte order.
		/// </summary>
		private static unsafe void ConvertLongToByteArray(long number, ref byte[] bytes)
		{
			Array.Clear(bytes, 0, bytes.Length);
			fixed (byte* numPtr = bytes)
			{
				*(long*)numPtr = number;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool CanMoveFile(int blockSize, long blockOffset, int i, int offset)
		{
			// True for the first byte and whenever blockOffset sits on a block boundary, which is
			// when a new keystream block is needed.
			return i == offset || blockOffset % blockSize == 0;
		}

		/// <summary>
		/// The position is taken before reading so the keystream lines up with the first byte
		/// fetched; Read does not touch the hashes.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			long streamOffset = m_stream.Position;
			int numberOfBytesRead = m_stream.Read(buffer, offset, count);
			if (m_aes != null)
			{
				Transform(buffer, offset, numberOfBytesRead, streamOffset);
			}
			return numberOfBytesRead;
		}

		/// <summary>
		/// Set while a subclass writes bytes that the source did not hold: they count in the
		/// destination hash only.
		/// </summary>
		protected bool SkipSourceHash { get; set; }

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The hashes must see plaintext, so they run before Transform overwrites buffer in
			// place; after Write, the caller's buffer holds the encrypted bytes.
			if (m_sourceHashAlgorithm != null && !SkipSourceHash)
			{
				lock (m_sourceLock)
				{
					m_sourceHashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
				}
			}

			if (m_destinationHashAlgorithm != null)
			{
				lock (m_destinationLock)
				{
					m_destinationHashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
				}
			}

			if (m_aes != null)
			{
				Transform(buffer, offset, count, m_stream.Position);
			}

			m_stream.Write(buffer, offset, count);
		}

		public override bool CanRead
		{
			get
			{
				return m_stream.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return m_stream.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return m_stream.CanWrite;
			}
		}

		public override long Length
		{
			get
			{
				return m_stream.Length;
			}
		}

		public override long Position
		{
			get
			{
				return m_stream.Position;
			}
			set
			{
				m_stream.Position = value;
			}
		}

		public override void Flush()
		{
			m_stream.Flush();
		}

		public override void SetLength(long value)
		{
			m_stream.SetLength(value);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return m_stream.Seek(offset, origin);
		}

		public Aes Aes
		{
			get
			{
				return m_aes;
			}
			set
			{
				m_aes = value;
			}
		}

		public int RandomBlock
		{
			get
			{
				return m_randomBlock;
			}
			// Changing this shifts the keystream for all later reads and writes, so bytes written
			// under the old value no longer read back as written.
			set
			{
				m_randomBlock = value;
			}
		}

		public BackingFileOperation BackingFileOperation
		{
			get
			{
				return m_backingFileOperation;
			}
			set
			{
				m_backingFileOperation = value;
			}
		}

		/// <summary>
		/// Runs only once. The inner stream is closed before the backing file is deleted, because
		/// the file stays open until then; only FileNotFoundException is caught on delete.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (m_isDisposed)
			{
				return;
			}

			if (m_transform != null)
			{
				m_transform.Dispose();
			}

			if (m_aes != null)
			{
				m_aes.Dispose();
			}

			if (m_stream != null)
			{
				m_stream.Dispose();
			}

			if (m_sourceHashAlgorithm != null)
			{
				m_sourceHashAlgorithm.Dispose();
			}

			if (m_destinationHashAlgorithm != null)
			{
				m_destinationHashAlgorithm.Dispose();
			}

			base.Dispose(disposing);

			if (m_backingFileOperation == BackingFileOperation.Delete && m_backingFile != null)
			{
				try
				{
					System.IO.File.Delete(m_backingFile);
				}
				catch (System.IO.FileNotFoundException)
				{
					Logger.Debug("Could Not Delete Backing File: {FilePath}", m_backingFile);
				}
			}

			m_isDisposed = true;
		}
	} // class
} // namespace
