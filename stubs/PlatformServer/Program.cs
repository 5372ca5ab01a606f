// Stand-in for the bid platform and the CAShare cloud-certificate service, which can't be had here.
// It serves 127.0.0.1 only, keeps its data in platform-data.json beside it, and checks what the
// real services would: credentials, the SMS and verify codes it issued, session tokens, and the
// HMAC-SM3 signature of every CAShare request.
//   PlatformServer [--port 18080] [--data platform-data.json] [--qr-expire-seconds N]
using System;
using System.IO;
using PlatformServer;

var port = 18080;
var dataFile = Path.Combine(AppContext.BaseDirectory, "platform-data.json");
int? qrExpire = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    if (args[i] == "--data") dataFile = args[i + 1];
    if (args[i] == "--qr-expire-seconds") qrExpire = int.Parse(args[i + 1]);
}
var data = Newtonsoft.Json.JsonConvert.DeserializeObject<PlatformData>(File.ReadAllText(dataFile));
if (qrExpire != null) data.cashare.qrExpireSeconds = qrExpire.Value;
var server = new Server(data, port);
Console.WriteLine($"PlatformServer listening on http://127.0.0.1:{port}/");
server.Run();
