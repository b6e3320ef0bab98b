/*
 * Holds a width and height pair as two public mutable integer fields.
 */
using System.Security.Cryptography;

internal struct Dimensions
{
    public int Width;

    public int Height;
}
