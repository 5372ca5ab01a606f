/*
 * Wraps a UTF-8 string in a CMS EnvelopedData for a single recipient with BouncyCastle and returns
 * its DER encoding as Base64. Both overloads encrypt the content with triple-DES in CBC mode. One
 * names the recipient by a key identifier computed from a bare public key; the other names it by a
 * certificate. Null content is treated as an empty string.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;


namespace Security.Selbero.Utils
{
    public static class RSAUtils
    {

        /**
         * 输出Cms公钥加密数字信封，使用BouncyCastle库
         *
         * @param publicKey  publicKey 公钥
         * @param content 原文字符串
         * @return 密文 base64 字符串
         */
        public static string EnvelopData(AsymmetricKeyParameter publicKey, string content)
        {
            // A null or private key is rejected with ArgumentException before any work is done.
            if (publicKey == null || publicKey.IsPrivate)
                throw new ArgumentException("publicKey 不能为空，且必须为公钥", nameof(publicKey));

            var cmsBytes = new CmsProcessableByteArray(
                System.Text.Encoding.UTF8.GetBytes(content ?? string.Empty));

            // The key identifier is derived from the public key's SubjectPublicKeyInfo, so the
            // recipient entry carries that identifier, not issuer and serial number.
            var subjectKeyIdentifier = new SubjectKeyIdentifier(
                SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(publicKey));

            var edGen = new CmsEnvelopedDataGenerator();
            edGen.AddKeyTransRecipient(publicKey, subjectKeyIdentifier.GetKeyIdentifier());

            var ed = edGen.Generate(cmsBytes, CmsEnvelopedGenerator.DesEde3Cbc);

            return Convert.ToBase64String(ed.GetEncoded());
        }

        /**
         *
         * param recipientCert  证书格式，使用org.bouncycastle.x509.X509Certificate
         *               通过org.bouncycastle.x509.X509CertificateParser获取
         */
        public static string EnvelopData(X509Certificate recipientCert, string content)
        {
            // A null certificate throws ArgumentNullException.
            if (recipientCert == null)
                throw new ArgumentNullException(nameof(recipientCert));

            // 原文转 CMS 需要的格式
            var cmsBytes = new CmsProcessableByteArray(
                System.Text.Encoding.UTF8.GetBytes(content ?? string.Empty));

            var edGen = new CmsEnvelopedDataGenerator();
            // 证书收件人：CmsEnvelopedDataGenerator 内部会用证书的公钥 + 证书标识来建密钥转换收件人
            edGen.AddKeyTransRecipient(recipientCert);

            // 对称算法
            var ed = edGen.Generate(cmsBytes, CmsEnvelopedGenerator.DesEde3Cbc);

            return Convert.ToBase64String(ed.GetEncoded());
        }
    }


}
