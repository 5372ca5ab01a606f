// Stand-in for the CAShare signature client, a device-backed seal program that can't be had here.
// It listens on ws://127.0.0.1:12345; for each document of a request it writes a signed copy of
// the PDF (a real PDF signature, made with a key and self-signed certificate it creates at start)
// to the requested save path, then posts the request's callback URL a CallbackRequest body.
//   CAShareSignatureClient [CAShareDetectInstallTool://websocket?flag=0]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

var generator = new RsaKeyPairGenerator();
generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
var keys = generator.GenerateKeyPair();
var builder = new X509V3CertificateGenerator();
builder.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
builder.SetIssuerDN(new X509Name("CN=CAShare Seal Stand-in"));
builder.SetSubjectDN(new X509Name("CN=CAShare Seal Stand-in"));
builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
builder.SetNotAfter(DateTime.UtcNow.AddYears(1));
builder.SetPublicKey(keys.Public);
var certificate = builder.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private));
var http = new HttpClient();

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:12345/");
listener.Start();
Console.WriteLine("CAShareSignatureClient listening on ws://127.0.0.1:12345");
while (true)
{
    var context = await listener.GetContextAsync();
    _ = Task.Run(() => Serve(context));
}

async Task Serve(HttpListenerContext context)
{
    if (!context.Request.IsWebSocketRequest)
    {
        context.Response.StatusCode = 400;
        context.Response.Close();
        return;
    }
    var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
    var buffer = new byte[65536];
    var message = new MemoryStream();
    while (socket.State == WebSocketState.Open)
    {
        WebSocketReceiveResult result;
        try
        {
            result = await socket.ReceiveAsync(buffer, CancellationToken.None);
        }
        catch (WebSocketException)
        {
            return;
        }
        if (result.MessageType == WebSocketMessageType.Close) return;
        message.Write(buffer, 0, result.Count);
        if (!result.EndOfMessage) continue;
        var text = Encoding.UTF8.GetString(message.ToArray());
        message.SetLength(0);
        try
        {
            await Handle(JObject.Parse(text));
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }
}

async Task Handle(JObject request)
{
    var config = request["keyParameter"];
    var documents = new List<object>();
    foreach (var document in config["document"])
    {
        var source = (string)document["awaitingSignatureFilePath"];
        var name = (string)document["signatureFileName"] + ".pdf";
        var target = Path.Combine((string)document["signatureFileSavePath"], name);
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        Sign(source, target);
        int pages, seals;
        using (var reader = new PdfReader(target))
        {
            pages = reader.NumberOfPages;
            seals = reader.AcroFields.GetSignatureNames().Count;
        }
        documents.Add(new
        {
            awaitingSignatureFileName = (string)document["awaitingSignatureFileName"],
            signatureFileName = name,
            awaitingSignatureFileHash = Hash(source),
            signatureFileHash = Hash(target),
            fileTotalPages = pages,
            fileTotalSealCount = seals,
            fileCurrentSealCount = 1,
            fileSignatureStatus = "01",
        });
    }
    var callback = new
    {
        tradingSystemCode = (string)config["caShareComponentConfig"]?["tradingSystemCode"],
        callbackRequestType = "PersonActorSigner",
        completedSignatureTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        document = documents,
        ipAddress = "127.0.0.1",
    };
    var body = new StringContent(JsonConvert.SerializeObject(callback), Encoding.UTF8, "application/json");
    await http.PostAsync((string)config["tradingSystemConfig"]["callbackRequestUrl"], body);
}

void Sign(string source, string target)
{
    using var reader = new PdfReader(source);
    using var output = File.Create(target);
    var stamper = PdfStamper.CreateSignature(reader, output, '\0', null, true);
    var appearance = stamper.SignatureAppearance;
    appearance.SetCrypto(keys.Private, new[] { certificate }, null, PdfSignatureAppearance.WincerSigned);
    appearance.Reason = "电子签章";
    appearance.SetVisibleSignature(new Rectangle(400, 40, 560, 120), 1, null);
    stamper.Close();
}

static string Hash(string file)
{
    using var stream = File.OpenRead(file);
    return Convert.ToHexString(SHA256.HashData(stream));
}
