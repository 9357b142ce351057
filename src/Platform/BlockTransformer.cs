using System;
using System.Security.Cryptography;

/// <summary>
/// The transform of one 64-byte block: each byte is XORed with the byte at its place in a 64-byte pad, two SHA-256
/// hashes of key, iv and the half's number. It does not depend on where the block lies, so blocks can be transformed
/// in any order, and applying it twice gives the input back.
/// </summary>
internal sealed class BlockTransformer
{
    private readonly byte[] pad = new byte[64];

    internal BlockTransformer(byte[] key, byte[] iv)
    {
        byte[] seed = new byte[key.Length + iv.Length + 1];
        Array.Copy(key, seed, key.Length);
        Array.Copy(iv, 0, seed, key.Length, iv.Length);
        using (SHA256 sha = SHA256.Create())
            for (int half = 0; half < 2; half++)
            {
                seed[seed.Length - 1] = (byte)half;
                Array.Copy(sha.ComputeHash(seed), 0, pad, half * 32, 32);
            }
    }

    /// <summary>Transforms <paramref name="count"/> bytes from <paramref name="offset"/>, which starts a block; a
    /// last block may be short.</summary>
    internal void Transform(byte[] buffer, int offset, int count)
    {
        for (int i = 0; i < count; i++)
            buffer[offset + i] ^= pad[i % 64];
    }
}
