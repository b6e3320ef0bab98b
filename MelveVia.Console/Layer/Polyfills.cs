// The members of newer .NET that the library's files call and .NET Framework 4.8 lacks, so that
// those files compile unchanged for the console. Each one does what the .NET member does.
using System.Security.Cryptography;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler looks for this type when it compiles `init` accessors and records, and .NET
    /// Framework 4.8 does not declare it.
    /// </summary>
    internal static class IsExternalInit
    {
    }
}

internal static class Polyfills
    {
        /// <summary>
        /// This static extension block lets calls written as
        /// `ArgumentNullException.ThrowIfNull(...)` bind to the method inside it.
        /// </summary>
        extension(ArgumentNullException)
        {
            public static void ThrowIfNull(object argument, string paramName = null)
            {
                if (argument == null)
                {
                    throw new ArgumentNullException(paramName);
                }
            }
        }

        extension(ArgumentException)
        {
            public static void ThrowIfNullOrEmpty(string argument, string paramName = null)
            {
                // A null string throws ArgumentNullException through the check above. Only a
                // non-null string of length 0 reaches the ArgumentException.
                ArgumentNullException.ThrowIfNull(argument, paramName);
                if (argument.Length == 0)
                {
                    throw new ArgumentException("The value cannot be an empty string.", paramName);
                }
            }
        }
    }

// Imported by ConfigurationDatabaseProvider; none of its types is used here.
namespace MelveVia.Migrate.Common.DI
{
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler fills a parameter marked with this attribute with the source text of the
    /// argument named by `parameterName`.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        public CallerArgumentExpressionAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}

// Imported by SafeServiceCaller and StringUtil; none of their types is used here.
namespace MelveVia.Migrate.Migration.Google
{
}

namespace System.Data.SQLite
{
}

namespace System
{
    // The index and range types the compiler needs for `s[..8]` and `^1`.
    internal readonly struct Index
    {
        /// <summary>
        /// A from-end index is stored as its bitwise complement, so every from-end value is
        /// negative, even `^0`, which is stored as -1.
        /// </summary>
        private readonly int _value;

        public Index(int value, bool fromEnd = false)
        {
            // For example, `new Index(1, true)` stores ~1 = -2. Value turns that back into 1, and
            // `GetOffset(10)` gives 10 - 1 = 9, which is the last element of a length-10 sequence.
            _value = fromEnd ? ~value : value;
        }

        public static Index Start => new Index(0);

        public static Index End => new Index(0, true);

        public int Value => _value < 0 ? ~_value : _value;

        public bool IsFromEnd => _value < 0;

        public int GetOffset(int length) => IsFromEnd ? length - Value : Value;

        public static implicit operator Index(int value) => new Index(value);
    }

    internal readonly struct Range
    {
        public Range(Index start, Index end)
        {
            Start = start;
            End = end;
        }

        public Index Start { get; }

        public Index End { get; }

        public static Range StartAt(Index start) => new Range(start, Index.End);

        public static Range EndAt(Index end) => new Range(Index.Start, end);

        public static Range All => new Range(Index.Start, Index.End);

        /// <summary>
        /// For `s[2..^1]` on a string of length 10: start = 2, end = 10 - 1 = 9, so the result is
        /// offset 2 and length 7.
        /// </summary>
        public (int Offset, int Length) GetOffsetAndLength(int length)
        {
            int start = Start.GetOffset(length);
            return (start, End.GetOffset(length) - start);
        }
    }
}

internal static class FrameworkPolyfills
{
    public static string[] Split(this string value, char separator, StringSplitOptions options)
    {
        // The Framework overload takes an array of separators, so the single char is wrapped in
        // one.
        return value.Split(new[] { separator }, options);
    }

    public static bool StartsWith(this string value, char c)
    {
        // An empty string gives false instead of throwing on `value[0]`.
        return value.Length != 0 && value[0] == c;
    }

    /// <summary>
    /// The cipher mode and padding come from the algorithm's Mode and Padding properties; for these
    /// classes the defaults are CBC and PKCS7. TransformFinalBlock encrypts the whole input,
    /// padding included, in one call.
    /// </summary>
    public static byte[] EncryptCbc(this System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] plaintext, byte[] iv)
    {
        using (var encryptor = algorithm.CreateEncryptor(algorithm.Key, iv))
        {
            return encryptor.TransformFinalBlock(plaintext, 0, plaintext.Length);
        }
    }

    /// <summary>
    /// The spans are copied to arrays because the Framework's ICryptoTransform works only on
    /// arrays.
    /// </summary>
    public static byte[] DecryptCbc(this System.Security.Cryptography.SymmetricAlgorithm algorithm, ReadOnlySpan<byte> ciphertext, ReadOnlySpan<byte> iv)
    {
        using (var decryptor = algorithm.CreateDecryptor(algorithm.Key, iv.ToArray()))
        {
            byte[] data = ciphertext.ToArray();
            return decryptor.TransformFinalBlock(data, 0, data.Length);
        }
    }

    extension(RandomNumberGenerator)
    {
        public static byte[] GetBytes(int count)
        {
            // A count of 0 returns an empty array. A negative count makes the array allocation
            // throw OverflowException.
            byte[] data = new byte[count];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(data);
            }

            return data;
        }
    }

    extension(Rfc2898DeriveBytes)
    {
        // The Rfc2898DeriveBytes instance is disposed once `outputLength` bytes have been read
        // from it.
        public static byte[] Pbkdf2(string password, byte[] salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
        {
            using (var derive = new Rfc2898DeriveBytes(password, salt, iterations, hashAlgorithm))
            {
                return derive.GetBytes(outputLength);
            }
        }
    }
}

internal static class RuntimePolyfills
{
    extension(OperatingSystem)
    {
        // Only Win32NT counts as Windows; Mono on Linux reports Unix.
        public static bool IsWindows() => Environment.OSVersion.Platform == PlatformID.Win32NT;
    }

    extension(Convert)
    {
        // BitConverter gives "0A-FF" for { 0x0A, 0xFF }; removing the dashes leaves "0AFF", in
        // upper case.
        public static string ToHexString(byte[] inArray) => BitConverter.ToString(inArray).Replace("-", string.Empty);
    }

    extension(SHA256)
    {
        public static byte[] HashData(byte[] source)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(source);
            }
        }
    }

    extension(Random)
    {
        // Each thread gets its own Random, because one Random instance must not be used from
        // several threads at once.
        public static Random Shared => SharedRandom.Value;
    }

    /// <summary>
    /// Each per-thread Random is seeded from a new Guid's hash code, so instances created at the
    /// same moment do not share a seed.
    /// </summary>
    private static readonly System.Threading.ThreadLocal<Random> SharedRandom = new System.Threading.ThreadLocal<Random>(() => new Random(Guid.NewGuid().GetHashCode()));

    public static long NextInt64(this Random random, long minValue, long maxValue)
    {
        if (minValue > maxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(minValue));
        }

        // The subtraction wraps in an unchecked context, but the cast to ulong still gives the
        // true width. For long.MinValue to long.MaxValue the long result is -1, which becomes 2^64
        // - 1.
        ulong range = (ulong)(maxValue - minValue);
        byte[] bytes = new byte[8];
        random.NextBytes(bytes);
        // The result is between minValue and maxValue - 1. For example, min 5 and max 15 give a
        // range of 10, so a remainder from 0 to 9 yields 5 to 14. When min equals max, the result
        // is min.
        return range == 0 ? minValue : minValue + (long)(BitConverter.ToUInt64(bytes, 0) % range);
    }

    extension(RandomNumberGenerator)
    {
        public static string GetString(ReadOnlySpan<char> choices, int length)
        {
            var result = new char[length];
            // This call binds to the static GetBytes in FrameworkPolyfills: 4 bytes for each
            // output character.
            byte[] data = RandomNumberGenerator.GetBytes(4 * length);
            for (int i = 0; i < length; i++)
            {
                // Each character is picked by a 32-bit number modulo the choice count. With
                // choices "abc", a value of 7 gives 7 % 3 = 1, so 'b'. With length 0 the loop
                // never runs; empty choices with a positive length throw DivideByZeroException.
                result[i] = choices[(int)(BitConverter.ToUInt32(data, 4 * i) % (uint)choices.Length)];
            }

            return new string(result);
        }
    }

    extension(Enum)
    {
        // Enum.Parse throws ArgumentException for an unknown name, a non-enum type, or an empty or
        // blank value. A null value throws ArgumentNullException, which derives from
        // ArgumentException. All of these are caught and turned into false with a null result.
        public static bool TryParse(Type enumType, string value, bool ignoreCase, out object result)
        {
            try
            {
                result = Enum.Parse(enumType, value, ignoreCase);
                return true;
            }
            catch (ArgumentException)
            {
                result = null;
                return false;
            }
        }
    }

    /// <summary>
    /// The builder's text is compared character by character with the span, using ordinal
    /// comparison.
    /// </summary>
    public static bool Equals(this System.Text.StringBuilder builder, ReadOnlySpan<char> span) => builder.ToString().AsSpan().SequenceEqual(span);

    /// <summary>
    /// The span is copied to an array because Framework streams only take arrays.
    /// </summary>
    public static void Write(this System.IO.Stream stream, ReadOnlySpan<byte> buffer) => stream.Write(buffer.ToArray(), 0, buffer.Length);

    public static string[] Split(this string value, string separator, StringSplitOptions options) => value.Split(new[] { separator }, options);
}
