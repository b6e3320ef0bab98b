/*
 * Checks raw image bytes against custom emoji limits: not empty, at most 256 KB, PNG, JPEG or GIF
 * by leading signature bytes, square, and 64 to 500 pixels per side. ValidateCustomEmojiImage runs
 * these checks in that order, stops at the first failure, and keeps in the ValidationResult
 * whatever it had measured up to that point. The format is detected once and handed to
 * GetImageDimensions, which picks a header reader for that format and turns any exception into a
 * null result. The Is* helpers each run format detection again and compare the returned string.
 */
using System;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    /// <summary>
    /// Validates custom emoji image files according to Google Chat requirements.
    /// </summary>
    public class CustomEmojiValidator
    {
        /// <summary>
        /// Validation result for custom emoji images.
        /// </summary>
        public class ValidationResult
        {
            /// <summary>
            /// Stays false unless every check in ValidateCustomEmojiImage passes.
            /// </summary>
            public bool IsValid { get; set; }
            /// <summary>
            /// Null on success; on failure it describes only the first check that failed.
            /// </summary>
            public string? ErrorMessage { get; set; }
            /// <summary>
            /// Holds "png", "jpg" or "gif" once detection has run; null if detection was not
            /// reached or nothing matched.
            /// </summary>
            public string? Format { get; set; }
            /// <summary>
            /// Width and Height stay 0 unless a header reader returned dimensions.
            /// </summary>
            public int Width { get; set; }
            public int Height { get; set; }
            /// <summary>
            /// Set for any non-empty input, including input that is over the size limit.
            /// </summary>
            public long SizeInBytes { get; set; }
        }

        /// <summary>
        /// Validates a custom emoji image file.
        /// </summary>
        /// <param name="imageData">The image data as a byte array.</param>
        /// <returns>Validation result with details about the image.</returns>
        public static ValidationResult ValidateCustomEmojiImage(byte[] imageData)
        {
            var result = new ValidationResult();

            // Null or empty input fails with SizeInBytes left at 0.
            if (imageData == null || imageData.Length == 0)
            {
                result.ErrorMessage = "No image data provided";
                return result;
            }

            // Recorded before the limit check, so an oversized result still reports its size.
            result.SizeInBytes = imageData.Length;

            // 262144 is 256 × 1024, so a 262144-byte image passes and a 262145-byte image fails;
            // the message formats the count with the culture's group separators.
            if (imageData.Length > 262144L)
            {
                result.ErrorMessage = $"Image size ({imageData.Length:N0} bytes) exceeds 256 KB limit";
                return result;
            }

            // Detection uses the leading signature bytes only, so a file name or extension plays
            // no part.
            result.Format = GetImageFormat(imageData);
            if (result.Format == null)
            {
                result.ErrorMessage = "Invalid or unsupported image format. Only PNG, JPG, and GIF are supported.";
                return result;
            }

            // A null result here means the header was too short, no JPEG frame header was found,
            // or reading threw.
            var dimensions = GetImageDimensions(imageData, result.Format);
            if (dimensions == null)
            {
                result.ErrorMessage = "Unable to read image dimensions";
                return result;
            }

            result.Width = dimensions.Value.Width;
            result.Height = dimensions.Value.Height;

            // The square check comes before the range check, so a 64x600 image reports the square
            // error rather than the range error.
            if (result.Width != result.Height)
            {
                result.ErrorMessage = $"Image must be square. Current dimensions: {result.Width}x{result.Height}";
                return result;
            }

            // Both bounds are inclusive: 64x64 and 500x500 pass, while 63x63 and 501x501 fail.
            if (result.Width < 64 ||
                result.Width > 500)
            {
                result.ErrorMessage = $"Image dimensions ({result.Width}x{result.Height}) must be between 64x64 and 500x500 pixels";
                return result;
            }

            result.IsValid = true;
            return result;
        }

        private static (int Width, int Height)? GetImageDimensions(byte[] data, string format)
        {
            try
            {
                // GetImageFormat returns only these three lowercase strings; any other value
                // yields null.
                switch (format.ToLower())
                {
                    case "png":
                        return GetPngDimensions(data);
                    case "jpg":
                        return GetJpgDimensions(data);
                    case "gif":
                        return GetGifDimensions(data);
                    default:
                        return null;
                }
            }
            catch
            {
                // Any exception while reading the header, such as an index past the end of the
                // data, is reported to the caller as unreadable dimensions.
                return null;
            }
        }

        private static (int Width, int Height)? GetPngDimensions(byte[] data)
        {
            // After the 8-byte signature come a 4-byte chunk length and a 4-byte chunk type, then
            // width and height as big-endian 32-bit values at 16–19 and 20–23; fewer than 24 bytes
            // cannot hold them.
            if (data.Length < 24)
                return null;

            // Big-endian assembly: bytes 00 00 00 80 give 128.
            int width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];

            return (width, height);
        }

        private static (int Width, int Height)? GetJpgDimensions(byte[] data)
        {
            // Scanning starts past the two signature bytes that GetImageFormat already matched.
            int offset = 2; // Skip SOI marker

            // The loop stops once fewer than five bytes remain from offset.
            while (offset < data.Length - 4)
            {
                // Bytes other than 0xFF are passed over one at a time until a marker start is
                // found.
                if (data[offset] == 0xFF)
                {
                    byte marker = data[offset + 1];

                    // SOF0, SOF1, SOF2 markers (Start of Frame)
                    if (marker == 0xC0 || marker == 0xC1 || marker == 0xC2)
                    {
                        // In a frame header, the segment length sits at +2..+3 and precision at
                        // +4, followed by big-endian height at +5..+6 and width at +7..+8.
                        if (offset + 9 < data.Length)
                        {
                            int height = (data[offset + 5] << 8) | data[offset + 6];
                            int width = (data[offset + 7] << 8) | data[offset + 8];
                            return (width, height);
                        }
                    }

                    // Skip to next marker
                    if (offset + 3 < data.Length)
                    {
                        // The length counts its own two bytes but not the two marker bytes, hence
                        // the +2; for example, a segment FF E0 00 10 at offset 2 moves offset to
                        // 20.
                        int length = (data[offset + 2] << 8) | data[offset + 3];
                        offset += length + 2;
                    }
                    else
                    {
                        // Without room for the length bytes the scan ends and the method returns
                        // null.
                        break;
                    }
                }
                else
                {
                    offset++;
                }
            }

            return null;
        }

        private static (int Width, int Height)? GetGifDimensions(byte[] data)
        {
            // After the 6-byte signature, the logical screen width is at 6–7 and the height at
            // 8–9, both little-endian; bytes 80 00 give a width of 128.
            if (data.Length < 10)
                return null;

            int width = data[6] | (data[7] << 8);
            int height = data[8] | (data[9] << 8);

            return (width, height);
        }

        /// <summary>
        /// Gets the image format from file data.
        /// </summary>
        public static string? GetImageFormat(byte[] data)
        {
            // With fewer than two bytes no signature can match, so the format is null.
            if (data == null || data.Length < 2)
                return null;

            // PNG: 89 50 4E 47 0D 0A 1A 0A
            if (data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47 &&
                data[4] == 0x0D && data[5] == 0x0A && data[6] == 0x1A && data[7] == 0x0A)
            {
                // PNG is tested first and needs all eight signature bytes.
                return "png";
            }

            // JPEG: FF D8
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                // Only two bytes are compared for JPEG, so any data starting FF D8 is classed as
                // jpg.
                return "jpg";
            }

            // GIF: GIF87a or GIF89a
            if (data.Length >= 6 && data[0] == 0x47 && data[1] == 0x49 && data[2] == 0x46 && data[3] == 0x38)
            {
                // Accepts only the two GIF versions named above.
                if ((data[4] == 0x37 || data[4] == 0x39) && data[5] == 0x61)
                {
                    return "gif";
                }
            }

            // Any other leading bytes leave the format unrecognized.
            return null;
        }

        /// <summary>
        /// Validates if a byte array is a valid image format (PNG, JPG, or GIF).
        /// </summary>
        public static bool IsValidImageFormat(byte[] data)
        {
            // This and the three checks below each run full signature detection again.
            return GetImageFormat(data) != null;
        }

        /// <summary>
        /// Validates if the image is a PNG format.
        /// </summary>
        public static bool IsPng(byte[] data)
        {
            return GetImageFormat(data) == "png";
        }

        /// <summary>
        /// Validates if the image is a JPG format.
        /// </summary>
        public static bool IsJpg(byte[] data)
        {
            return GetImageFormat(data) == "jpg";
        }

        /// <summary>
        /// Validates if the image is a GIF format.
        /// </summary>
        public static bool IsGif(byte[] data)
        {
            return GetImageFormat(data) == "gif";
        }
    }
}
