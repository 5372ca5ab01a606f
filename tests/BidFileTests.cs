/*
 * Runs the bid file round trip against PlatformStandIn: Project builds a fresh container and a
 * GEditorModel with one opening item and two imported PDFs, Generate repeats the encryption steps
 * to produce a .jmbs, Decrypt drives BidderDecryptViewModel and the QR decrypt flow to unpack it,
 * and AssertBidFile checks the result. These calls run in that order and share the container, the
 * model and the work folder of sln.CurrentSln. Decrypt gets the envelope and certificate values
 * only from the SecurityEvent request that the view model publishes. The last test checks request
 * signing, QR polling and certificate handling on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using BidderEditor.ViewModels;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Core.Utils;
using Core.Utils.Crypto;
using BidderRegion.TalvoRia;
using Prism.Events;
using Prism.Ioc;
using Security.Selbero;
using Security.Selbero.Utils;
using Selbero.Signature.CSharp.Utils;
using Xunit;

namespace Tests
{
    /// <summary>The region's settings, with another CAShare signature secret.</summary>
    class WrongSecretRegion : TalvoRiaRegion
    {
        /// <summary>
        /// Only the signatureSecret item changes; every other item and its default come from
        /// TalvoRiaRegion, so the last test can expect SIGNATURE_INVALID from an otherwise normal
        /// request.
        /// </summary>
        public override string Get(string item, string def) => item == "signatureSecret" ? "not-the-secret" : base.Get(item, def);
    }

    public class BidFileTests
    {
        /// <summary>
        /// Reads the template from the editor's source folder under TestPaths.RepoRoot, so a moved
        /// or renamed template throws here.
        /// </summary>
        static string Template(string name) => File.ReadAllText(Path.Combine(TestPaths.RepoRoot, "003_BidderEditor", "src", "Template", name));

        static void Scan(string tid)
        {
            using var http = new HttpClient();
            // The reply is not checked: a scan that fails shows up only when the following status
            // query does not give 03.
            http.PostAsync($"{PlatformStandIn.Url}/CAShare/scan?tid={tid}", null).Wait();
        }

        /// <summary>A project of the stand-in's section with its parts imported into the work folder.</summary>
        static (IContainerProvider, GEditorModel, SlnService) Project(string algorithm)
        {
            PlatformStandIn.EnsureStarted();
            var c = Harness.NewContainer();
            new SecurityModule().RegisterTypes(c);
            var sln = c.Resolve<SlnService>();
            sln.CurrentSln.InitSln(null, true);
            var model = c.Resolve<GEditorModel>();
            // Generate reads this back: AES encrypts with AESFileUtil, and any other value
            // encrypts with SM4FileUtil.
            model.EncryptAlgorithm = algorithm;
            model.标段信息.标段名称 = "示例道路改造工程施工一标段";
            model.投标单位信息.单位名称 = "示例建设工程有限公司";
            model.投标单位信息.信用代码 = "91110000MA01ABCD1X";
            // AssertBidFile expects this item as the first child of 唱标信息, with 投标报价 and 1280000 in
            // both of its attribute pairs.
            model.开标信息.Add(new 开标信息 { ID = "C1", 名称 = "投标报价", 数据类型 = "数字", 显示内容 = "1280000" });
            foreach (var (name, kind) in new[] { ("投标函", "明标"), ("技术标", "暗标") })
            {
                // For (技术标, 暗标) the file is 技术标(暗标).PDF, made with two pages under WorkDir/投标文件组成
                // and recorded by its relative 文件路径; AssertBidFile expects 投标函.PDF to come first.
                var file = kind == "明标" ? name + ".PDF" : name + "(暗标).PDF";
                Pdfs.Make(Path.Combine(sln.CurrentSln.WorkDir, "投标文件组成", file), 2);
                model.文件组成.Add(new 文件组成 { ID = name, 投标文件组成内容 = name, 类型 = kind, 导入状态 = "已导入", 文件名称 = file, 文件路径 = Path.Combine("投标文件组成", file) });
            }
            return (c, model, sln);
        }

        /// <summary>What BidderEncryptionViewModel does once the certificate is got, in its order; returns the .jmbs.</summary>
        static string Generate(IContainerProvider c, GEditorModel model, SlnService sln)
        {
            // This is the symmetric key for EFile.enc; the same key is sealed in 数字信封 below and is
            // what Decrypt must get back from the QR flow.
            var key = CryptoDefine.GenerateKey(128);
            var client = new SelberoClient();
            var qr = client.GenerateMessageEncryptQRCodeAsync().Result;
            Assert.True(qr.Success);
            Scan(qr.Data.Tid);
            Assert.Equal("03", client.QueryEncryptQRCodeStatusAsync(qr.Data.Tid, 1).Result.Data.ScannedStatus);
            var cert = client.GetUserEncryptCertAsync(qr.Data.Tid).Result.Data;

            var vm = c.Resolve<BidderEncryptionViewModel>();
            // 标书Data is looked up by name in the view model's assembly and built by reflection
            // with model, GConfig and sln; its properties are set the same way below.
            var data = (Core.Utils.DataInterface)Activator.CreateInstance(typeof(BidderEncryptionViewModel).Assembly.GetType("BidderEditor.ViewModels.标书Data"), model, c.Resolve<GConfig>(), sln);
            void Set(string name, string value) => data.GetType().GetProperty(name).SetValue(data, value);
            Set("EncryptCert", cert.EncryptionCert);
            Set("EncryptSerialNum", cert.EncryptionCertSn);
            // A code of 00 maps to SM2 and any other code maps to RSA; Decrypt maps back, so 00
            // becomes SM2 and then 00 again, while 01 becomes RSA and then 01.
            Set("CertAlgorithmType", cert.PublicKeyAlgorithm == "00" ? "SM2" : "RSA");
            Set("CaOrgCode", cert.CaOrgCode);
            Set("证书单位代码", cert.OrgCode);
            Set("证书证件号哈希值", cert.IdCardHash);
            Set("证书用户类型", cert.EncryptionUserType);
            // The key is Base64-encoded and enveloped with SM2 to the encryption certificate; the
            // last test shows this call throws for an RSA certificate.
            Set("数字信封", SM2Utils.EnvelopData(CertUtils.LoadCertificate2(cert.EncryptionCert), Base64Util.Base64EncodeByte(key)));

            var work = Path.Combine(sln.CurrentSln.WorkDir, "标书");
            foreach (var f in model.文件组成) FileUtil.FileCopy(Path.Combine(sln.CurrentSln.WorkDir, f.文件路径), Path.Combine(work, "EFile", f.文件名称));
            vm.RunCompile(Template("投标文件.xml"), Path.Combine(work, "EFile", "投标文件.xml"), data);
            TarUtil.tar(Path.Combine(work, "EFile"), Path.Combine(work, "TAR", "EFile.tar"));
            FileUtil.DirectoryCreate(Path.Combine(work, "ENC"));
            if (model.EncryptAlgorithm == "AES") AESFileUtil.EncryptCBC(Path.Combine(work, "TAR", "EFile.tar"), Path.Combine(work, "ENC", "EFile.enc"), key, CryptoDefine.GetDefaultIV());
            else SM4FileUtil.EncryptCBC(Path.Combine(work, "TAR", "EFile.tar"), Path.Combine(work, "ENC", "EFile.enc"), key, CryptoDefine.GetDefaultIV());
            vm.RunCompile(Template("Encrypt.xml"), Path.Combine(work, "ENC", "Encrypt.xml"), data);
            var jmbs = Path.Combine(TestPaths.NewTempDir(), "(投标上传文件)标段.jmbs");
            // The .jmbs holds only ENC, that is EFile.enc and Encrypt.xml; EFile and TAR stay in
            // the work folder, where the AES test reads Encrypt.xml.
            TarUtil.tar(Path.Combine(work, "ENC"), jmbs);
            return jmbs;
        }

        /// <summary>Runs a view model step up to where it hands its lists to WPF's dispatcher, which can't load here.</summary>
        static void UpToTheDispatcher(Action step)
        {
            // Only a FileNotFoundException for a PresentationFramework assembly is swallowed; any
            // other exception fails the test, and whatever the step did before the throw is kept.
            try
            {
                step();
            }
            catch (FileNotFoundException e) when (e.FileName.StartsWith("PresentationFramework"))
            {
            }
        }

        /// <summary>The decrypt view model's steps: its Encrypt.xml reading, then the QR flow of CertificateQrCodeViewModel.</summary>
        static string Decrypt(IContainerProvider c, string jmbs)
        {
            var decrypt = c.Resolve<BidderDecryptViewModel>();
            // asked is set up before the command runs, because PubSubEvent.Publish synchronously
            // calls only the subscribers present at that moment, so a later subscription would
            // miss the request.
            var asked = PlatformStandIn.Next<SecurityEvent>(c, "security://DecryptDigitalEnvelope?");
            decrypt.path = jmbs;
            decrypt.BidderDecryptCommond.Execute(null);
            var p = UrlUtil.ParseQueryString(PlatformStandIn.Wait(asked));

            var client = new SelberoClient();
            var qr = client.GenerateMessageDecryptQRCodeAsync(p["UserType"], p["OrgCode"], p["IdCardHash"]).Result;
            Scan(qr.Data.Tid);
            Assert.Equal("03", client.QueryDecryptQRCodeStatusAsync(qr.Data.Tid, 1).Result.Data.ScannedStatus);
            var user = client.GetDecryptUserInfoAsync(qr.Data.Tid).Result.Data;
            // The envelope is uploaded with the algorithm name mapped back to a code, SM2 to 00
            // and anything else to 01, under a fresh GUID.
            Assert.True(client.UploadEncryptKeyEnvelopeAsync(qr.Data.Tid, user.AccessToken, Guid.NewGuid().ToString(), p["CaOrgCode"], p["EncryptionCertSn"],
                p["DigitalEnvelope"], p["CertAlgorithmType"] == "SM2" ? "00" : "01").Result.Success);
            var decrypted = client.GetDecryptedMessageAsync(qr.Data.Tid, 1).Result.Data[0];
            Assert.Equal("0", decrypted.DecryptStatus);

            // Publishing the success message with the recovered key lets the view model decrypt
            // and unpack into decrypt.Tmp; it then stops at the dispatcher, which
            // UpToTheDispatcher allows.
            UpToTheDispatcher(() => c.Resolve<IEventAggregator>().GetEvent<SecurityEvent>()
                .Publish($"security://DecryptDigitalEnvelopeSucessed?EncryptionKey={decrypted.DecryptedKey}"));
            return Path.Combine(decrypt.Tmp, "EFile");
        }

        static void AssertBidFile(string eFile)
        {
            var xml = new XmlDocument();
            xml.Load(Path.Combine(eFile, "投标文件.xml"));
            var chant = (XmlElement)xml.SelectSingleNode("/项目信息/唱标信息").ChildNodes[0];
            Assert.Equal(("投标报价", "1280000"), (chant.GetAttribute("唱标名称"), chant.GetAttribute("唱标内容")));
            Assert.Equal(("投标报价", "1280000"), (chant.GetAttribute("字段名称"), chant.GetAttribute("字段描述")));
            var files = xml.SelectSingleNode("/项目信息/文件列表").ChildNodes.Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "投标函.PDF", "技术标(暗标).PDF" }, files.Select(f => f.GetAttribute("文件路径")));
            Assert.All(files, f => Assert.True(Itext5Util.IsPDF(Path.Combine(eFile, f.GetAttribute("文件路径")))));
            // The SM3 hash of the unpacked 投标函.PDF, Base64-encoded, must equal the 文件HASH written
            // at generation, so any change to its bytes during the round trip fails here.
            Assert.Equal(Convert.ToBase64String(SM3.HashFile(Path.Combine(eFile, "投标函.PDF"))), files[0].GetAttribute("文件HASH"));
        }

        [Fact]
        public void AnSM4BidFileIsGeneratedAndDecrypted()
        {
            var (c, model, sln) = Project("SM4");
            var jmbs = Generate(c, model, sln);
            AssertBidFile(Decrypt(c, jmbs));
        }

        [Fact]
        public void AnAESBidFileIsDecryptedTheSameWay()
        {
            var (c, model, sln) = Project("AES");
            var jmbs = Generate(c, model, sln);
            // Encrypt.xml is read from the work folder, not from the .jmbs, to check that the
            // chosen algorithm was recorded as AES.
            var enc = new XmlDocument();
            enc.Load(Path.Combine(sln.CurrentSln.WorkDir, "标书", "ENC", "Encrypt.xml"));
            Assert.Equal("AES", ((XmlElement)enc.SelectSingleNode("/Encrypt/文件数字信息")).GetAttribute("对称加密算法类型"));
            AssertBidFile(Decrypt(c, jmbs));
        }

        [Fact]
        public void AnUnencryptedBidFileReadsWithoutTheCertificate()
        {
            var (c, model, sln) = Project("SM4");
            // These are the same steps as Generate up to the EFile tar, but with no certificate,
            // envelope or encryption: the .mwbs holds MWBS/EFile.tar only.
            var data = (Core.Utils.DataInterface)Activator.CreateInstance(typeof(BidderEncryptionViewModel).Assembly.GetType("BidderEditor.ViewModels.标书Data"), model, c.Resolve<GConfig>(), sln);
            var work = Path.Combine(sln.CurrentSln.WorkDir, "标书");
            foreach (var f in model.文件组成) FileUtil.FileCopy(Path.Combine(sln.CurrentSln.WorkDir, f.文件路径), Path.Combine(work, "EFile", f.文件名称));
            c.Resolve<BidderEncryptionViewModel>().RunCompile(Template("投标文件.xml"), Path.Combine(work, "EFile", "投标文件.xml"), data);
            TarUtil.tar(Path.Combine(work, "EFile"), Path.Combine(work, "MWBS", "EFile.tar"));
            var mwbs = Path.Combine(TestPaths.NewTempDir(), "标段.mwbs");
            TarUtil.tar(Path.Combine(work, "MWBS"), mwbs);

            var decrypt = c.Resolve<BidderDecryptViewModel>();
            decrypt.path = mwbs;
            // Without a digital envelope, the command is run directly and no SecurityEvent or QR
            // flow is driven.
            UpToTheDispatcher(() => decrypt.BidderDecryptCommond.Execute(null));
            AssertBidFile(Path.Combine(decrypt.Tmp, "EFile"));
        }

        [Fact]
        public void CAShareRefusesAWrongSignatureTheQrPollEndsOnScanExpiryOrErrorAndTheCertificateLoads()
        {
            PlatformStandIn.EnsureStarted();
            Harness.NewContainer();
            // RegionCofigLocator.Current is shared state, so the wrong secret is set back to
            // TalvoRiaRegion below before any further client call.
            RegionCofigLocator.Current = new WrongSecretRegion();
            var refused = new CaShareHttpClient().PostAsync<EncryptQrCodeResponse>("messageEncrypt", "generateMessageEncryptQRCode", null).Result;
            Assert.False(refused.Success);
            Assert.Equal("SIGNATURE_INVALID", refused.ErrorCode);

            RegionCofigLocator.Current = new TalvoRiaRegion();
            var client = new SelberoClient();
            var scanned = client.GenerateMessageEncryptQRCodeAsync().Result.Data.Tid;
            // The poll runs on its own task; because it is still not done after 1.5 seconds, this
            // shows that the status query waits for the scan rather than returning early.
            var poll = Task.Run(() => client.QueryEncryptQRCodeStatusAsync(scanned, 1).Result.Data.ScannedStatus);
            Task.Delay(1500).Wait();
            Assert.False(poll.IsCompleted);
            Scan(scanned);
            Assert.Equal("03", PlatformStandIn.Wait(poll));
            var der = client.GetUserEncryptCertAsync(scanned).Result.Data.EncryptionCert;
            // The certificate comes as Base64 DER; wrapping it in PEM armour must load the same
            // certificate, and ?. turns a null result into a failed comparison.
            var pem = $"-----BEGIN CERTIFICATE-----\r\n{der}\r\n-----END CERTIFICATE-----\r\n";
            Assert.Equal(CertUtils.LoadCertificate2(der).Thumbprint, CertUtils.LoadCertificate2(pem)?.Thumbprint);
            Assert.Equal(CertUtils.LoadCertificate(der).SerialNumber, CertUtils.LoadCertificate(pem)?.SerialNumber);
            using var rsa = System.Security.Cryptography.RSA.Create(2048);
            var rsaCert = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=RSA", rsa, System.Security.Cryptography.HashAlgorithmName.SHA256,
                System.Security.Cryptography.RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
            // An SM2 envelope to an RSA certificate must throw rather than produce an envelope.
            Assert.ThrowsAny<Exception>(() => SM2Utils.EnvelopData(rsaCert, "key"));
            Assert.Equal("TID_UNKNOWN", client.QueryEncryptQRCodeStatusAsync("no-such-tid", 1).Result.ErrorCode);
            Assert.Equal("TID_UNKNOWN", client.QueryDecryptQRCodeStatusAsync("no-such-tid", 1).Result.ErrorCode);

            var lapsed = client.GenerateMessageDecryptQRCodeAsync("02", "91110000MA01ABCD1X", "hash").Result.Data.Tid;
            // A decrypt QR code that is never scanned must still end its poll, with 02 instead of
            // 03.
            Assert.Equal("02", client.QueryDecryptQRCodeStatusAsync(lapsed, 1).Result.Data.ScannedStatus);
        }
    }
}
