namespace MelveVia.Migrate.Common;

public static partial class StringUtil
{
    /// <summary>
    /// The value of each hex digit, indexed by the upper-case character minus '0': '0'-'9' give
    /// 0-9 and 'A'-'F' give 10-15; the punctuation between '9' and 'A' gives 0.
    /// </summary>
    private static readonly int[] hexVals =
    {
        0, 1, 2, 3, 4, 5, 6, 7, 8, 9,
        0, 0, 0, 0, 0, 0, 0,
        10, 11, 12, 13, 14, 15
    };
}
