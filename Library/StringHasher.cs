/// <summary>
/// Computes a 32-bit FNV-1a hash over the string's UTF-16 chars and returns zero for null.
/// </summary>
internal sealed class StringHasher
{
    internal static uint ComputeFnv1aHash(string input)
    {
        uint hval = 0;
        if (input != null)
        {
            hval = 2166136261;
            for (int i = 0; i < input.Length; i++)
            {
                hval = (input[i] ^ hval) * 16777619;
            }
        }
        return hval;
    }
}
