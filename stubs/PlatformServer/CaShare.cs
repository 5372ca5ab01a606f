// Stand-in for the CAShare cloud-certificate service (see Program.cs): POST /CAShare/Components,
// checked as CaShareHttpClient signs it. Each QR code is a session (tid) whose scan status is "01"
// until the phone scans it ("03"; the phone is the call /CAShare/scan?tid=) and "02" once expired.
// Every user has an SM2 encryption certificate issued here; uploaded envelopes are decrypted with
// its key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using QRCoder;

namespace PlatformServer
{
    public class CaShare
    {
        class Session
        {
            public DateTime Created = DateTime.UtcNow;
            public string Status = "01";
            public string AccessToken = Guid.NewGuid().ToString("N");
            public List<JObject> Envelopes = new List<JObject>();
        }

        class Cert
        {
            public AsymmetricCipherKeyPair Keys;
            public X509Certificate Certificate;
            public byte[] Ski;
        }

        readonly PlatformData _data;
        readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        readonly Dictionary<string, Cert> _certs = new Dictionary<string, Cert>();

        public CaShare(PlatformData data)
        {
            _data = data;
            foreach (var user in data.users) _certs[user.name] = Issue(user.orgName);
        }

        /// <summary>The user the phone app is signed in as.</summary>
        User PhoneUser => _data.users[0];

        static object Ok(object data) => new { code = 200, success = true, data, msg = "成功" };

        static object Fail(string msg, string errorCode) => new { code = 400, success = false, data = (object)null, msg, errorCode };

        /// <summary>The phone scans a QR code ("03"), or refuses it ("04").</summary>
        public object Scan(string tid, string status)
        {
            if (tid == null || !_sessions.TryGetValue(tid, out var session)) return Fail("二维码不存在", "TID_UNKNOWN");
            session.Status = status ?? "03";
            return Ok(null);
        }

        public object Handle(HttpListenerRequest request, string body)
        {
            var form = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            form.TryGetValue("businessData", out var businessData);
            var cfg = _data.cashare;
            var auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{cfg.clientId}:{cfg.clientSecret}"));
            if (request.Headers["Authorization"] != auth) return Fail("客户端认证失败", "UNAUTHORIZED");
            if (request.Headers["Signature"] != Sign(request, businessData ?? "", cfg.signatureSecret)) return Fail("签名校验失败", "SIGNATURE_INVALID");
            var biz = string.IsNullOrEmpty(businessData) ? new JObject() : JObject.Parse(businessData);
            var feature = request.Headers["FeatureCode"];
            if (feature == "generateMessageEncryptQRCode" || feature == "generateMessageDecryptQRCode")
            {
                var tid = Guid.NewGuid().ToString("N");
                _sessions[tid] = new Session();
                var png = new PngByteQRCode(new QRCodeGenerator().CreateQrCode($"cashare://scan?tid={tid}", QRCodeGenerator.ECCLevel.M)).GetGraphic(8);
                return Ok(new { tid, qrCodeImageBase64 = Convert.ToBase64String(png), qrCodeShowText = "请使用APP扫码" });
            }
            var tidOf = (string)biz["tid"];
            if (tidOf == null || !_sessions.TryGetValue(tidOf, out var s)) return Fail("二维码不存在", "TID_UNKNOWN");
            if (s.Status == "01" && DateTime.UtcNow - s.Created > TimeSpan.FromSeconds(cfg.qrExpireSeconds)) s.Status = "02";
            if (feature == "queryQRCodeScannedStatus")
                return Ok(new { tid = tidOf, scannedStatus = s.Status, qrCodeType = request.Headers["ServiceCode"], createTime = s.Created.ToString("yyyy-MM-dd HH:mm:ss") });
            if (s.Status != "03") return Fail("二维码未扫描", "NOT_SCANNED");
            var user = PhoneUser;
            var cert = _certs[user.name];
            switch (feature)
            {
                case "getUserEncryptionCert":
                    var der = Convert.ToBase64String(cert.Certificate.GetEncoded());
                    var sn = cert.Certificate.SerialNumber.ToString(16);
                    return Ok(new
                    {
                        tid = tidOf, encryptionCert = der, encryptionCertSn = sn, signatureCert = der, signatureCertSn = sn,
                        publicKeyAlgorithm = "00", caOrgCode = cfg.caOrgCode, idCardHash = user.idCardHash, encryptionUserType = "02",
                        orgCode = user.orgCode, orgName = user.orgName,
                    });
                case "getDecryptUserInfo":
                    return Ok(new { tid = tidOf, accessToken = s.AccessToken, decryptionUserType = "02", idCardHash = user.idCardHash, orgCode = user.orgCode });
                case "uploadEncryptedKeyDataEnvelope":
                    if ((string)biz["accessToken"] != s.AccessToken) return Fail("访问令牌无效", "TOKEN_INVALID");
                    lock (s.Envelopes) s.Envelopes.AddRange(biz["decryptData"].Children<JObject>());
                    return Ok("上传成功");
                case "getDecryptedData":
                    lock (s.Envelopes) return Ok(s.Envelopes.Select(e => Decrypt(tidOf, e, cert)).ToList());
            }
            return Fail("不支持的功能", "FEATURE_UNKNOWN");
        }

        /// <summary>HMAC-SM3 over the sorted signed headers and businessData, as the client signs them.</summary>
        static string Sign(HttpListenerRequest request, string businessData, string secret)
        {
            var timestamp = request.Headers["Timestamp"] ?? "";
            var nonce = request.Headers["Nonce"] ?? "";
            var signed = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["ServiceCode"] = request.Headers["ServiceCode"], ["FeatureCode"] = request.Headers["FeatureCode"],
                ["Version"] = request.Headers["Version"], ["Timestamp"] = timestamp, ["Nonce"] = nonce,
                ["Authorization"] = request.Headers["Authorization"], ["Cebs-Auth"] = request.Headers["Cebs-Auth"],
                ["businessData"] = businessData,
            };
            if (timestamp.Length < 3 || nonce.Length < 3) return null;
            var text = string.Join(",", signed.Where(kv => !string.IsNullOrWhiteSpace(kv.Value)).Select(kv => $"{kv.Key}={kv.Value}"))
                + timestamp.Substring(0, 3) + nonce.Substring(0, 3);
            var mac = new HMac(new SM3Digest());
            mac.Init(new KeyParameter(Encoding.UTF8.GetBytes(secret)));
            var input = Encoding.UTF8.GetBytes(text);
            mac.BlockUpdate(input, 0, input.Length);
            var result = new byte[mac.GetMacSize()];
            mac.DoFinal(result, 0);
            return Convert.ToHexString(result).ToLowerInvariant();
        }

        static Cert Issue(string orgName)
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, new SecureRandom()));
            var keys = generator.GenerateKeyPair();
            var ski = X509ExtensionUtilities.CreateSubjectKeyIdentifier(keys.Public);
            var builder = new X509V3CertificateGenerator();
            builder.SetSerialNumber(new BigInteger(64, new SecureRandom()).Add(BigInteger.One));
            builder.SetIssuerDN(new X509Name("CN=CAShare Demo CA"));
            builder.SetSubjectDN(new X509Name(new[] { X509Name.CN }, new[] { orgName }));
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            builder.SetNotAfter(DateTime.UtcNow.AddYears(1));
            builder.SetPublicKey(keys.Public);
            builder.AddExtension(X509Extensions.SubjectKeyIdentifier, false, ski);
            var certificate = builder.Generate(new Asn1SignatureFactory("SM3WITHSM2", keys.Private));
            return new Cert { Keys = keys, Certificate = certificate, Ski = ski.GetKeyIdentifier() };
        }

        /// <summary>Opens an SM2 envelope (GB/T 35275) made for the certificate: SM2 unwraps the SM4 key, SM4-CBC the content.</summary>
        static object Decrypt(string tid, JObject envelope, Cert cert)
        {
            var id = (string)envelope["encryptedKeyDataEnvelopeId"];
            try
            {
                var info = ContentInfo.GetInstance(Asn1Object.FromByteArray(Convert.FromBase64String((string)envelope["encryptionKey"])));
                var enveloped = EnvelopedData.GetInstance(info.Content);
                var recipient = KeyTransRecipientInfo.GetInstance(RecipientInfo.GetInstance(enveloped.RecipientInfos[0]).Info);
                var rid = recipient.RecipientIdentifier.ID;
                var ski = (rid as Asn1OctetString)?.GetOctets();
                if (ski == null || !Arrays.AreEqual(ski, cert.Ski))
                    return new { tid, encryptedKeyDataEnvelopeId = id, decryptStatus = "-2", decryptStatusInfo = "数字信封不是为该证书制作的", decryptedKey = "" };
                var parts = Asn1Sequence.GetInstance(recipient.EncryptedKey.GetOctets());
                var x = BigIntegers.AsUnsignedByteArray(32, DerInteger.GetInstance(parts[0]).Value);
                var y = BigIntegers.AsUnsignedByteArray(32, DerInteger.GetInstance(parts[1]).Value);
                var cipher = Arrays.ConcatenateAll(new byte[] { 4 }, x, y, Asn1OctetString.GetInstance(parts[2]).GetOctets(), Asn1OctetString.GetInstance(parts[3]).GetOctets());
                var sm2 = new SM2Engine(new SM3Digest(), SM2Engine.Mode.C1C3C2);
                sm2.Init(false, cert.Keys.Private);
                var key = sm2.ProcessBlock(cipher, 0, cipher.Length);
                var content = enveloped.EncryptedContentInfo;
                var iv = Asn1OctetString.GetInstance(content.ContentEncryptionAlgorithm.Parameters).GetOctets();
                var sm4 = new PaddedBufferedBlockCipher(new CbcBlockCipher(new SM4Engine()), new Pkcs7Padding());
                sm4.Init(false, new ParametersWithIV(new KeyParameter(key), iv));
                var plain = sm4.DoFinal(content.EncryptedContent.GetOctets());
                return new { tid, encryptedKeyDataEnvelopeId = id, decryptStatus = "0", decryptStatusInfo = "解密成功", decryptedKey = Encoding.UTF8.GetString(plain) };
            }
            catch (Exception ex)
            {
                return new { tid, encryptedKeyDataEnvelopeId = id, decryptStatus = "-1", decryptStatusInfo = "数字信封解密失败：" + ex.Message, decryptedKey = "" };
            }
        }
    }
}
