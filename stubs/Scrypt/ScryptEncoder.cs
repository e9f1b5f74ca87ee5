// Stand-in for the scrypt library that the proxy password key derivation calls (no registry serves one):
// scrypt as RFC 7914 defines it, over the framework's PBKDF2-HMAC-SHA256.
using System;
using System.Security.Cryptography;

public static class ScryptEncoder
{
    public static byte[] CryptoScrypt(byte[] password, byte[] salt, int N, int r, int p, int dkLen)
    {
        int blockSize = 128 * r;
        byte[] B = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1, HashAlgorithmName.SHA256, p * blockSize);
        var X = new uint[32 * r];
        var V = new uint[32 * r * N];
        var Y = new uint[32 * r];
        for (int i = 0; i < p; i++)
        {
            Buffer.BlockCopy(B, i * blockSize, X, 0, blockSize);
            if (!BitConverter.IsLittleEndian)
                throw new PlatformNotSupportedException("scrypt stand-in expects a little-endian machine");
            RoMix(X, V, Y, N, r);
            Buffer.BlockCopy(X, 0, B, i * blockSize, blockSize);
        }
        return Rfc2898DeriveBytes.Pbkdf2(password, B, 1, HashAlgorithmName.SHA256, dkLen);
    }

    private static void RoMix(uint[] X, uint[] V, uint[] Y, int N, int r)
    {
        int words = 32 * r;
        for (int i = 0; i < N; i++)
        {
            Array.Copy(X, 0, V, i * words, words);
            BlockMix(X, Y, r);
        }
        for (int i = 0; i < N; i++)
        {
            int j = (int)(X[words - 16] & (uint)(N - 1));
            for (int k = 0; k < words; k++)
                X[k] ^= V[j * words + k];
            BlockMix(X, Y, r);
        }
    }

    private static void BlockMix(uint[] B, uint[] Y, int r)
    {
        var X = new uint[16];
        Array.Copy(B, (2 * r - 1) * 16, X, 0, 16);
        for (int i = 0; i < 2 * r; i++)
        {
            for (int k = 0; k < 16; k++)
                X[k] ^= B[i * 16 + k];
            Salsa208(X);
            // Even blocks go to the first half of the output, odd blocks to the second.
            Array.Copy(X, 0, Y, ((i & 1) * r + i / 2) * 16, 16);
        }
        Array.Copy(Y, B, 32 * r);
    }

    private static uint R(uint a, int b) => (a << b) | (a >> (32 - b));

    private static void Salsa208(uint[] B)
    {
        var x = (uint[])B.Clone();
        for (int i = 0; i < 8; i += 2)
        {
            x[4] ^= R(x[0] + x[12], 7); x[8] ^= R(x[4] + x[0], 9); x[12] ^= R(x[8] + x[4], 13); x[0] ^= R(x[12] + x[8], 18);
            x[9] ^= R(x[5] + x[1], 7); x[13] ^= R(x[9] + x[5], 9); x[1] ^= R(x[13] + x[9], 13); x[5] ^= R(x[1] + x[13], 18);
            x[14] ^= R(x[10] + x[6], 7); x[2] ^= R(x[14] + x[10], 9); x[6] ^= R(x[2] + x[14], 13); x[10] ^= R(x[6] + x[2], 18);
            x[3] ^= R(x[15] + x[11], 7); x[7] ^= R(x[3] + x[15], 9); x[11] ^= R(x[7] + x[3], 13); x[15] ^= R(x[11] + x[7], 18);
            x[1] ^= R(x[0] + x[3], 7); x[2] ^= R(x[1] + x[0], 9); x[3] ^= R(x[2] + x[1], 13); x[0] ^= R(x[3] + x[2], 18);
            x[6] ^= R(x[5] + x[4], 7); x[7] ^= R(x[6] + x[5], 9); x[4] ^= R(x[7] + x[6], 13); x[5] ^= R(x[4] + x[7], 18);
            x[11] ^= R(x[10] + x[9], 7); x[8] ^= R(x[11] + x[10], 9); x[9] ^= R(x[8] + x[11], 13); x[10] ^= R(x[9] + x[8], 18);
            x[12] ^= R(x[15] + x[14], 7); x[13] ^= R(x[12] + x[15], 9); x[14] ^= R(x[13] + x[12], 13); x[15] ^= R(x[14] + x[13], 18);
        }
        for (int i = 0; i < 16; i++)
            B[i] += x[i];
    }
}
