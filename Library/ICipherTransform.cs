/*
 * Block transform contract: TransformBlock maps an input slice into an output array and is handed
 * a RandomNumberGenerator.
 */
using System.Security.Cryptography;

internal interface ICipherTransform
{
    int GetBlockSize();

    int GetOutputSize();

    int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random);
}
