using System.Runtime.InteropServices;

/// <summary>
/// Copies unmanaged memory at a pointer into a new value of type T.
/// </summary>
internal static class StructMarshal
{
    public static T ReadStructure<T>(IntPtr pointer)
    {
        return (T)Marshal.PtrToStructure(pointer, typeof(T))!;
    }
}
