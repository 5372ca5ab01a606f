/*
 * Computes HMAC-SM3 signatures over UTF-8 text and returns them as lowercase hex. It also offers a
 * plain SM3 hash helper and fixed signer metadata. SignString and HexEncode are static, and the
 * HTTP client in this document calls SignString to build its Signature header. The instance
 * methods keep no state.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;

namespace Com.Selbero.Auth.Signers
{
    public class HmacSM3Signer
    {

        private const string ALGORITHM_NAME = "HMAC-SM3";

        private const string HASH_SM3 = "SM3";

        public const string ENCODING = "UTF-8";

        /// <summary>
        /// 签名字符串
        /// </summary>
        public static string SignString(string stringToSign, string accessKeySecret)
        {

            // A null input fails here with the parameter's name, before either value reaches the
            // UTF-8 encoding calls below.
            if (stringToSign == null)
            {
                throw new ArgumentNullException(nameof(stringToSign));
            }
            if (accessKeySecret == null)
            {
                throw new ArgumentNullException(nameof(accessKeySecret));
            }

            // A new HMac is made on each call, so the method shares no state and concurrent
            // callers never mix their inputs.
            HMac mac = new HMac(new SM3Digest());
            // 取key的字节数组
            byte[] key = Encoding.UTF8.GetBytes(accessKeySecret);
            // 初始化HMAC密钥
            mac.Init(new KeyParameter(key));

            byte[] inputBytes = Encoding.UTF8.GetBytes(stringToSign);
            mac.BlockUpdate(inputBytes, 0, inputBytes.Length);
            // The buffer size comes from the MAC itself. For SM3 that is 32 bytes, so the hex
            // result is 64 characters.
            byte[] resBuf = new byte[mac.GetMacSize()];
            mac.DoFinal(resBuf, 0);

            return HexEncode(resBuf);
        }


        public string GetSignerName()
        {
            return "ACS3-HMAC-SM3";
        }

        public string GetSignerVersion()
        {
            return "3.0";
        }

        public string GetSignerType()
        {
            return null;
        }

        /// <summary>
        /// A null input gives null instead of an exception. Any other input, an empty array
        /// included, gives a 32-byte SM3 digest.
        /// </summary>
        public byte[] Hash(byte[] raw)
        {
            if (raw == null)
            {
                return null;
            }
            SM3Digest md = new SM3Digest();
            md.BlockUpdate(raw, 0, raw.Length);
            byte[] result = new byte[md.GetDigestSize()];
            md.DoFinal(result, 0);
            return result;
        }

        public string GetContent()
        {
            return "x-acs-content-sm3";
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, so 0x0A gives "0a" and the output is twice
        /// the input length.
        /// </summary>
        public static string HexEncode(byte[] raw)
        {
            if (raw == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(raw.Length * 2);
            foreach (byte b in raw)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
