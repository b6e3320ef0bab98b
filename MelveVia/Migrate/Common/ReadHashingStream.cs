using System;
using System.IO;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Common
{
	/// <summary>
	/// A read-only view over a seekable stream that computes an MD5 hex digest
	/// over every byte the caller reads, in a single sequential pass.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The hash is valid only if:
	/// <list type="bullet">
	///   <item>reads started at position 0 of the underlying stream (no seeks before reading), and</item>
	///   <item>every byte of the underlying stream was read through this wrapper before <see cref="GetHashOrNull"/> is called.</item>
	/// </list>
	/// If either condition is violated, <see cref="GetHashOrNull"/> returns <c>null</c>.
	/// </para>
	/// </remarks>
	public sealed class ReadHashingStream : Stream
	{
		private readonly Stream m_inner;
		private readonly MD5 m_md5;
		private long m_hashedPosition;
		private bool m_invalidated;
		private bool m_finalized;
		private string m_cachedHash;

		/// <summary>
		/// Creates a new hashing wrapper over <paramref name="inner"/>.
		/// </summary>
		public ReadHashingStream(Stream inner)
		{
			ThrowIf.Argument.IsNull(inner, nameof(inner));
			if (!inner.CanSeek)
			{
				throw new ArgumentException(
					"ReadHashingStream requires a seekable stream so the digest can be verified as covering the whole content.",
					nameof(inner));
			}

			m_inner = inner;
			// Hashing starts from position 0, so reads that begin anywhere else invalidate the
			// digest.
			m_hashedPosition = 0;
			m_md5 = MD5.Create();
		}

		/// <summary>
		/// True if the digest is still valid. Becomes false the moment any write occurs
		/// or the position is moved away from the end of the hashed content.
		/// </summary>
		public bool HashIsValid => !m_invalidated;

		/// <summary>
		/// Returns the lower-case hex digest if valid, or <c>null</c> if any write or
		/// non-sequential read occurred. Safe to call more than once.
		/// </summary>
		public string GetHashOrNull()
		{
			if (m_invalidated)
			{
				return null;
			}

			// A partial read leaves the digest incomplete, so no hash is returned until every byte
			// has passed through.
			if (m_hashedPosition != m_inner.Length)
			{
				return null;
			}

			if (!m_finalized)
			{
				// Finalizing is one-way; the cached value is returned on later calls and further
				// reads invalidate.
				m_md5.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
				m_cachedHash = Convert.ToHexString(m_md5.Hash).ToLowerInvariant();
				m_finalized = true;
			}

			return m_cachedHash;
		}

		/// <inheritdoc/>
		public override int Read(byte[] buffer, int offset, int count)
		{
			long pos = m_inner.Position;
			int n = m_inner.Read(buffer, offset, count);

			if (n > 0)
			{
				// Only a read starting exactly where the last hashed byte ended extends the
				// digest; anything else would hash bytes out of order.
				if (pos != m_hashedPosition || m_finalized)
				{
					// Either the caller seeked between reads or is re-reading after the
					// digest has already been finalized. Abandon the hash.
					m_invalidated = true;
				}
				else
				{
					m_md5.TransformBlock(buffer, offset, n, null, 0);
					m_hashedPosition += n;
				}
			}

			return n;
		}

		/// <inheritdoc/>
		public override long Seek(long offset, SeekOrigin origin)
		{
			long result = m_inner.Seek(offset, origin);
			// Seeking back to the hashed position keeps the hash valid; any other target abandons
			// it.
			if (result != m_hashedPosition)
			{
				m_invalidated = true;
			}
			return result;
		}

		/// <inheritdoc/>
		public override long Position
		{
			get => m_inner.Position;
			set
			{
				m_inner.Position = value;
				if (value != m_hashedPosition)
				{
					m_invalidated = true;
				}
			}
		}

		/// <inheritdoc/>
		public override void Write(byte[] buffer, int offset, int count)
		{
			// Any write changes content the digest may already cover, so it is invalidated first.
			m_invalidated = true;
			m_inner.Write(buffer, offset, count);
		}

		/// <inheritdoc/>
		public override void SetLength(long value)
		{
			m_invalidated = true;
			m_inner.SetLength(value);
		}

		/// <inheritdoc/>
		public override bool CanRead => m_inner.CanRead;

		/// <inheritdoc/>
		public override bool CanSeek => m_inner.CanSeek;

		/// <inheritdoc/>
		public override bool CanWrite => m_inner.CanWrite;

		/// <inheritdoc/>
		public override long Length => m_inner.Length;

		/// <inheritdoc/>
		public override void Flush() => m_inner.Flush();

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_md5.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
