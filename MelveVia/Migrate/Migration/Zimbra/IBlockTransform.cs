/*
 * Declares a block transform that reports its block and output sizes and writes transformed input
 * into an output buffer using a supplied random number generator.
 */
using System.Security.Cryptography;
#pragma warning disable 1591

namespace MelveVia.Migrate.Migration.Zimbra;

interface IBlockTransform
{
    int GetBlockSize();
    int GetOutputSize();
    int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random);
}
