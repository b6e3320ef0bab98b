/*
 * Byte-count constants derived from one gibibyte by division and multiplication.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class FileSize
{
    public FileSize()
    {
    }

    #region Constants

    /// <summary>
    /// 1024 * 1024 * 1024 is computed as an int. It fits, being below 2,147,483,647, before
    /// widening to long.
    /// </summary>
    public static long BYTES_1GB = 1024 * 1024 * 1024; //1,073,741,824
    public static long BYTES_512MB = BYTES_1GB / 2;
    public static long BYTES_256MB = BYTES_1GB / 4;
    public static long BYTES_128MB = BYTES_1GB / 8;
    public static long BYTES_64MB = BYTES_1GB / 16;
    public static long BYTES_32MB = BYTES_1GB / 32;
    /// <summary>
    /// 1,073,741,824 / 1024 gives 1,048,576, and times 350 gives 367,001,600.
    /// </summary>
    public static long BYTES_350MB = BYTES_1GB / 1024 * 350; //367001600;

    #endregion
}
