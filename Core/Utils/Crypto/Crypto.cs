using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace Core.Utils.Crypto
{
    public static class SM3
    {
        public static byte[] HashFile(string path)
        {
            var digest = new SM3Digest();
            var buffer = new byte[81920];
            using (var input = File.OpenRead(path))
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0) digest.BlockUpdate(buffer, 0, read);
            }
            var result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            return result;
        }
    }

    public static class CryptoDefine
    {
        public static byte[] GenerateKey(int bits) => RandomNumberGenerator.GetBytes(bits / 8);

        /// <summary>The IV both sides of the bid file use.</summary>
        public static byte[] GetDefaultIV() => new byte[16];
    }

    /// <summary>SM4/CBC/PKCS7 over files.</summary>
    public static class SM4FileUtil
    {
        public static void EncryptCBC(string src, string dst, byte[] key, byte[] iv) => BlockFileCipher.Run(new SM4Engine(), true, src, dst, key, iv);

        public static void DecryptCBC(string src, string dst, byte[] key, byte[] iv) => BlockFileCipher.Run(new SM4Engine(), false, src, dst, key, iv);
    }

    /// <summary>AES/CBC/PKCS7 over files.</summary>
    public static class AESFileUtil
    {
        public static void EncryptCBC(string src, string dst, byte[] key, byte[] iv) => BlockFileCipher.Run(new AesEngine(), true, src, dst, key, iv);

        public static void DecryptCBC(string src, string dst, byte[] key, byte[] iv) => BlockFileCipher.Run(new AesEngine(), false, src, dst, key, iv);
    }

    static class BlockFileCipher
    {
        public static void Run(IBlockCipher engine, bool encrypt, string src, string dst, byte[] key, byte[] iv)
        {
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(engine), new Pkcs7Padding());
            cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv));
            var buffer = new byte[81920];
            var output = new byte[cipher.GetOutputSize(buffer.Length)];
            using var input = File.OpenRead(src);
            using var result = File.Create(dst);
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                result.Write(output, 0, cipher.ProcessBytes(buffer, 0, read, output, 0));
            result.Write(output, 0, cipher.DoFinal(output, 0));
        }
    }
}
