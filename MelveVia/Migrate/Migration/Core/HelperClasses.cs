/*
 * Groups four independent helpers. CloudStorageTempStream is a stream backed by a file it creates
 * and deletes again on disposal. CodeVerifier makes a random verifier string and a challenge
 * derived by hashing it. ColorMapper converts a category color index into a Google color value
 * returned as a string. ColoredCategory pairs a name with such an index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using Microsoft.IdentityModel.Tokens;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Forwards every Stream member to a file stream opened on the given path, and owns that file
    /// for its lifetime.
    /// </summary>
    public class CloudStorageTempStream : Stream
    {
        readonly string _FileName;
        readonly Stream _Stream;
        bool _IsDisposed;
        
        public CloudStorageTempStream(string fileName)
        {
            _FileName = fileName;
            // File.Create truncates any existing file with this name and opens it for reading and
            // writing.
            _Stream = File.Create(fileName);
        }

        /// <summary>
        /// CopyTo reads from the current Position to the end and leaves Position there. Right after
        /// writing, the result is therefore empty unless the caller first seeks to 0. After
        /// disposal this returns null instead.
        /// </summary>
        public byte[] ToArray()
        {
            if (_Stream == null || _IsDisposed)
                return null;

            using MemoryStream ms = new MemoryStream();
            _Stream.CopyTo(ms);
            return ms.ToArray();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _Stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _Stream.Write(buffer, offset, count);
        }

        public override bool CanRead => _Stream.CanRead;
        public override bool CanSeek => _Stream.CanSeek;
        public override bool CanWrite => _Stream.CanWrite;
        public override long Length => _Stream.Length;
        public override long Position
        {
            get => _Stream.Position;
            set => _Stream.Position = value;
        }

        public override void Flush()
        {
            _Stream.Flush();
        }

        public override void SetLength(long value)
        {
            _Stream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _Stream.Seek(offset, origin);
        }

        /// <summary>
        /// The handle is closed before File.Delete so the file is no longer open when deleted. A
        /// second Dispose does not throw: File.Delete ignores a missing file.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _Stream?.Dispose();

            base.Dispose(disposing);
            File.Delete(_FileName);
            _IsDisposed = true;
        }
    }

    public static class CodeVerifier
    {
        /// <summary>
        /// Fills 32 bytes from the cryptographic generator. The verifier is the base64url form of
        /// the standard Base64 text of those bytes: 32 bytes become 44 Base64 characters, and those
        /// 44 bytes become 59 unpadded base64url characters. The challenge is the base64url form of
        /// the string that StringUtil.SHA256 returns for the verifier.
        /// </summary>
        public static void Verify(out string codeVerifier, out string codeChallenge)
        {
            var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
            var bytes = new byte[32];
            rng.GetBytes(bytes);

            codeVerifier = Base64UrlEncoder.Encode(Convert.ToBase64String(bytes));
            var codeVerifierHash = StringUtil.SHA256(codeVerifier);
            codeChallenge = Base64UrlEncoder.Encode(codeVerifierHash);
        }
    }

    public class ColorMapper
    {
        /// <summary>
        /// Many-to-one map: Black, DarkGray, DarkSteel and Gray all become Grey, and Orange,
        /// DarkOrange, Peach and DarkPeach all become Peach.
        /// </summary>
        private static readonly Dictionary<CategoryColor, GoogleColor> _Map;

        static ColorMapper()
        {
            _Map = new Dictionary<CategoryColor, GoogleColor>();

            _Map.Add(CategoryColor.Black, GoogleColor.Grey);
            _Map.Add(CategoryColor.Blue, GoogleColor.LightBlue);
            _Map.Add(CategoryColor.DarkBlue, GoogleColor.Blue);
            _Map.Add(CategoryColor.DarkGray, GoogleColor.Grey);
            _Map.Add(CategoryColor.DarkGreen, GoogleColor.Green);
            _Map.Add(CategoryColor.DarkMaroon, GoogleColor.Pink);
            _Map.Add(CategoryColor.DarkOlive, GoogleColor.Green);
            _Map.Add(CategoryColor.DarkOrange, GoogleColor.Peach);
            _Map.Add(CategoryColor.DarkPeach, GoogleColor.Peach);
            _Map.Add(CategoryColor.DarkPurple, GoogleColor.Purple);
            _Map.Add(CategoryColor.DarkRed, GoogleColor.Red);
            _Map.Add(CategoryColor.DarkSteel, GoogleColor.Grey);
            _Map.Add(CategoryColor.DarkTeal, GoogleColor.Teal);
            _Map.Add(CategoryColor.DarkYellow, GoogleColor.Yellow);
            _Map.Add(CategoryColor.Gray, GoogleColor.Grey);
            _Map.Add(CategoryColor.Green, GoogleColor.LightGreen);
            _Map.Add(CategoryColor.Maroon, GoogleColor.Pink);
            _Map.Add(CategoryColor.Olive, GoogleColor.LightGreen);
            _Map.Add(CategoryColor.Orange, GoogleColor.Peach);
            _Map.Add(CategoryColor.Peach, GoogleColor.Peach);
            _Map.Add(CategoryColor.Purple, GoogleColor.Purple);
            _Map.Add(CategoryColor.Red, GoogleColor.Red);
            _Map.Add(CategoryColor.Steel, GoogleColor.LightBlue);
            _Map.Add(CategoryColor.Teal, GoogleColor.Teal);
            _Map.Add(CategoryColor.Yellow, GoogleColor.Yellow);
        }

        /// <summary>
        /// The int is cast straight to CategoryColor. An index with no entry in the map throws
        /// KeyNotFoundException, which the catch turns into null. Otherwise the result is the
        /// GoogleColor's underlying number as a decimal string.
        /// </summary>
        public static string GetGoogleColor(int colorIndex)
        {
            try
            {
                var googleColor = (int)_Map[(CategoryColor)colorIndex];
                return googleColor.ToString();
            }
            catch
            {
                return null;
            }
        }
    }

    public class ColoredCategory
    {
        /// <summary>
        /// -2 differs from the -1 a new instance starts with, so "explicitly no color" can be told
        /// apart from "never set".
        /// </summary>
        public const int NoColorAssigned = -2;

        string _Name;
        int _ColorIndex = -1;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public int ColorIndex
        {
            get { return _ColorIndex; }
            set { _ColorIndex = value; }
        }
    }
}
