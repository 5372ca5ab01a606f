/*
 * Builds an SM2 digital envelope by hand from ASN.1 parts. A random SM4 key and IV encrypt the
 * UTF-8 source in CBC mode with PKCS7 padding, and the key itself is encrypted with the
 * certificate's SM2 public key. Both results go into a CMS EnvelopedData labelled with the SM2
 * OIDs declared here. EnvelopData calls GenerateKeyAndIV, ParseToBcCertificate,
 * Sm4EncryptCbcPkcs7, BuildRecipientIdentifierFromSki and BuildSm2CipherOctets in turn and returns
 * the DER ContentInfo as Base64; any exception is written to standard error and rethrown.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using System.Security.Cryptography.X509Certificates;
namespace Security.Selbero.Utils
{
    public static class SM2Utils
    {
        /// <summary>
        /// Holds the SM4 key and IV together. A null for either throws ArgumentNullException, and
        /// the arrays are kept as given, not copied.
        /// </summary>
        public sealed class KeyAndIV
        {
            public byte[] Key { get; }
            public byte[] Iv { get; }

            public KeyAndIV(byte[] key, byte[] iv)
            {
                Key = key ?? throw new ArgumentNullException(nameof(key));
                Iv = iv ?? throw new ArgumentNullException(nameof(iv));
            }
        }
        public const string SM4_CBC_PKCS7 = "SM4/CBC/PKCS7Padding";
        /// <summary>
        /// These OID strings are written into the content type and algorithm fields of the
        /// envelope, so changing any of them changes the encoded output.
        /// </summary>
        public const string SM2_PubKey_Encrypt_Oid = "1.2.156.10197.1.301.3";
        public const string SM2_Data_Oid = "1.2.156.10197.6.1.4.2.1";
        public const string SM2_EnvelopedData_Oid = "1.2.156.10197.6.1.4.2.3";
        public const string SM4_CBC_Oid = "1.2.156.10197.1.104";
        public const string SubjectKey_Oid = "2.5.29.14";
        public static string EnvelopData(X509Certificate2 cert, string source)
        {
            try
            {
                // SM4/CBC/PKC
                var keyAndIV = GenerateKeyAndIV();
                //转换为BC格式证书
                var bcCert = ParseToBcCertificate(cert);
                // The cast requires an EC public key. A certificate with any other key type throws
                // InvalidCastException here, and EnvelopData rethrows it.
                var ecPub = (Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters)bcCert.GetPublicKey();
                // 用证书公钥以 SM2 加密对称密钥
                var sm2Engine = new Org.BouncyCastle.Crypto.Engines.SM2Engine(
                    new Org.BouncyCastle.Crypto.Digests.SM3Digest(),
                    Org.BouncyCastle.Crypto.Engines.SM2Engine.Mode.C1C3C2);

                // true selects encryption, and a fresh SecureRandom supplies the ephemeral value
                // for this call.
                sm2Engine.Init(true, new ParametersWithRandom(ecPub, new SecureRandom()));
                // Only the 16-byte key is SM2-encrypted. The IV is stored unencrypted as the
                // parameters of the content algorithm below.
                var encByte = sm2Engine.ProcessBlock(keyAndIV.Key, 0, keyAndIV.Key.Length);
                var encOctet = BuildSm2CipherOctets(encByte, ecPub);
                //平台加密后的数据
                byte[] encryptedData = Sm4EncryptCbcPkcs7(
                    System.Text.Encoding.UTF8.GetBytes(source),
                    keyAndIV.Key,
                    keyAndIV.Iv
                );
                // ---------- EncryptedContentInfo ----------
                //文件类型为 SM2_Data_Oid = "1.2.156.10197.6.1.4.2.1";
                //iv为初始化向量，对方需要iv才能解密
                var content = new EncryptedContentInfo(
                  new DerObjectIdentifier(SM2_Data_Oid),
                  new AlgorithmIdentifier(new DerObjectIdentifier(SM4_CBC_Oid), new DerOctetString(keyAndIV.Iv)),
                  new BerOctetString(encryptedData)
                );

                // ---------- RecipientIdentifier（SKI）----------
                RecipientIdentifier recipientId = BuildRecipientIdentifierFromSki(bcCert);

                // ---------- KeyTransRecipientInfo ----------
                var keyTransRecipientInfo = new KeyTransRecipientInfo(
                    recipientId,
                    new AlgorithmIdentifier(
                        new DerObjectIdentifier(SM2_PubKey_Encrypt_Oid),
                        DerNull.Instance
                    ),
                    encOctet
                );

                // ---------- RecipientInfos (SET) ----------
                var recipientInfosVector = new Asn1EncodableVector();
                // The envelope holds exactly one recipient, the certificate owner.
                recipientInfosVector.Add(new RecipientInfo(keyTransRecipientInfo));

                // ---------- EnvelopedData ----------
                var envelopedData = new EnvelopedData(
                    null,                       // originatorInfo
                    new DerSet(recipientInfosVector),
                    content,
                    Asn1Set.GetInstance(null)     // unprotectedAttrs
                );

                // ---------- ContentInfo ----------
                var ci = new ContentInfo(
                    new DerObjectIdentifier(SM2_EnvelopedData_Oid),
                    envelopedData
                );
                // ---------- CmsEnvelopedData ----------
                var cms = new CmsEnvelopedData(ci);

                // The DER encoding of the outer ContentInfo is returned, so the result begins with
                // the SM2 enveloped-data OID and not a bare EnvelopedData.
                return Convert.ToBase64String(cms.ContentInfo.GetDerEncoded());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                throw;
            }
        }
        // 生成 Key 固定 16 字节，IV 16 字节
        public static KeyAndIV GenerateKeyAndIV()
        {
            SecureRandom random = new SecureRandom();
            var key_iv_bytes = new byte[32];
            random.NextBytes(key_iv_bytes);
            byte[] key = new byte[16];
            Array.Copy(key_iv_bytes, 0, key, 0, 16);
            byte[] iv = new byte[16];
            Array.Copy(key_iv_bytes, 16, iv, 0, 16);
            return new KeyAndIV(key, iv);

        }
        /// <summary>
        /// SM4/CBC/PKCS7Padding（BouncyCastle 可以原生支持）
        /// </summary>
        /// <param name="plaintext"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        private static byte[] Sm4EncryptCbcPkcs7(byte[] plaintext, byte[] key, byte[] iv)
        {
            // 创建 CBC 模式和 PKCS7 填充的 SM4 引擎
            var engine = new Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher(
             new Org.BouncyCastle.Crypto.Modes.CbcBlockCipher(new Org.BouncyCastle.Crypto.Engines.SM4Engine()),
             new Org.BouncyCastle.Crypto.Paddings.Pkcs7Padding());

            var keyEncodeParam = new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key);
            var ivEncodeParam = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(keyEncodeParam, iv);

            engine.Init(true, ivEncodeParam);
            // GetOutputSize returns the padded length. PKCS7 always adds 1 to 16 bytes, so 20
            // plaintext bytes give 32 output bytes, and 16 plaintext bytes also give 32.
            var encodedData = new byte[engine.GetOutputSize(plaintext.Length)];

            // 正确初始化和调用方式 - 合并处理和完成步骤
            int outputLength = engine.ProcessBytes(plaintext, 0, plaintext.Length, encodedData, 0);
            // DoFinal writes the last block with its padding after the bytes ProcessBytes has
            // already emitted. Its count is added to reach the total length.
            outputLength += engine.DoFinal(encodedData, outputLength);

            // 只返回实际使用的数据
            if (outputLength == encodedData.Length)
            {
                return encodedData;
            }
            else
            {
                // Copies out only the written bytes for the case where the buffer was sized larger
                // than the output.
                var result = new byte[outputLength];
                Array.Copy(encodedData, 0, result, 0, outputLength);
                return result;
            }
        }
        /// <summary>
        /// 将证书由X509Certificate转为Org.BouncyCastle.X509.X509Certificate
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        private static Org.BouncyCastle.X509.X509Certificate ParseToBcCertificate(X509Certificate2 cert)
        {
            // Re-reads the raw DER bytes of the .NET certificate with BouncyCastle, so its public
            // key and extensions are available as BouncyCastle types.
            return new Org.BouncyCastle.X509.X509CertificateParser()
                .ReadCertificate(cert.RawData);
        }
        private static Org.BouncyCastle.Asn1.Cms.RecipientIdentifier BuildRecipientIdentifierFromSki(Org.BouncyCastle.X509.X509Certificate bcCert)
        {
            var oid = new DerObjectIdentifier(SubjectKey_Oid);
            Asn1OctetString extVal = bcCert.GetExtensionValue(oid);
            // A certificate without a Subject Key Identifier extension makes EnvelopData fail,
            // because the recipient can only be named by that identifier.
            if (extVal == null)
                throw new InvalidOperationException("Certificate has no SubjectKeyIdentifier (2.5.29.14) extension.");

            // 从扩展值中还原真正的 SKI 八位组（X509ExtensionUtilities.FromExtensionValue）
            var derOctet = X509ExtensionUtilities.FromExtensionValue(extVal); // 内含裸 SKI 的 OCTET STRING
            SubjectKeyIdentifier ski = SubjectKeyIdentifier.GetInstance(derOctet);

            var skiBytes = ski.GetKeyIdentifier();

            var wrapped = new DerOctetString(skiBytes);
            // Passing an OCTET STRING gives the subjectKeyIdentifier choice of
            // RecipientIdentifier, not the issuer-and-serial choice.
            var rid = new RecipientIdentifier(wrapped);
            return rid;
        }
        /// <summary>
        /// 封装公钥加密数据，用于国密解密
        /// </summary>
        /// <param name="encKey"></param>
        /// <param name="ecPub"></param>
        /// <returns></returns>
        private static Org.BouncyCastle.Asn1.Asn1OctetString
    BuildSm2CipherOctets(byte[] encKey, Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters ecPub)
        {
            // 按 GB/T 32918.4：C1(65) || C3(32) || C2(rest)
            const int c1Len = 65; // 未压缩 P256 公钥
            // With a 16-byte SM4 key the input is 65 + 32 + 16 = 113 bytes, split as C1 = bytes
            // 0–64, C3 = bytes 65–96 and C2 = bytes 97–112.
            const int c3Len = 32; // SM3

            // Input shorter than 97 bytes cannot hold C1 and C3 and is rejected.
            if (encKey.Length < c1Len + c3Len)
                throw new ArgumentException("SM2 cipher text length invalid.");

            var c1Sec1 = new byte[c1Len];
            Array.Copy(encKey, 0, c1Sec1, 0, c1Len);

            var c3 = new byte[c3Len];
            Array.Copy(encKey, c1Len, c3, 0, c3Len);

            var c2 = new byte[encKey.Length - c1Len - c3Len];
            Array.Copy(encKey, c1Len + c3Len, c2, 0, c2.Length);

            // 解出 C1 的仿射坐标
            var curve = ecPub.Parameters.Curve;
            // C1 is parsed as a point on the certificate's curve; ecPub is used only for that
            // curve. Normalize puts the point in affine form so that X and Y are plain
            // coordinates.
            var q = curve.DecodePoint(c1Sec1);
            q = q.Normalize(); // AffineX / AffineY 可用
            var x = q.AffineXCoord.ToBigInteger();
            var y = q.AffineYCoord.ToBigInteger();

            // 组装 KeyTransEncryptedKey = SEQUENCE { x, y, c3, c2 }
            var ktek = new Asn1EncodableVector();
            // The sequence holds X and Y as DER INTEGERs, then C3 and C2 as OCTET STRINGs, in that
            // fixed order.
            ktek.Add(new DerInteger(x));
            ktek.Add(new DerInteger(y));
            ktek.Add(new DerOctetString(c3));
            ktek.Add(new DerOctetString(c2));

            // 放到 RecipientInfo.encryptedKey 里的是上述 SEQUENCE 的 DER
            return new DerOctetString(new DerSequence(ktek));
        }
    }
}
