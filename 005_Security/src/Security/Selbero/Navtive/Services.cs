/*
 * Starts the local signature client and delivers a JSON message to it. Start finds the client's
 * executable through the Windows registry entry for its URL protocol and runs it hidden. WebSocket
 * then connects to a fixed loopback port and sends the message as one text frame. Callers run
 * Start first, then WebSocket.
 */
using System;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Security.Selbero.Navtive
{
    public static class Services
    {
        public static void Start()
        {
            // A new client is launched only while fewer than five processes of that name exist.
            // For example, four running means one more starts, and five means none does.
            if (Process.GetProcessesByName("CAShareSignatureClient").Length < 5)
            {
                string protocolName = "CAShareDetectInstallTool";

                // 获取协议关联的应用程序（exe 路径）
                using RegistryKey command = Registry.ClassesRoot.OpenSubKey(protocolName + "\\shell\\open\\command", false);
                // The protocol's open command normally reads like "path" "%1". Removing the quoted
                // %1 and trimming leaves only the executable path to run.
                string executablePath = command
                    .GetValue("")
                    .ToString()
                    .Replace("\"%1\"", "")
                    .Trim();

                Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.CreateNoWindow = true;
                // The client gets a protocol-style URL as its argument rather than being started
                // plainly.
                process.StartInfo.Arguments = $"CAShareDetectInstallTool://websocket?flag=0";
                        process.StartInfo.FileName = executablePath;
                        process.Start();
            }
        }

        public static async Task WebSocket(string msg)
        {
            try
            {
                using ClientWebSocket _webSocket = new ClientWebSocket();
                CancellationToken _cancellation = new CancellationToken();
                string _uri = "ws://127.0.0.1:" + 12345;
               
           
            
                Console.WriteLine(_webSocket.State);
            
                Console.WriteLine("开始连接 web");
                await _webSocket.ConnectAsync(new Uri(_uri), _cancellation);
                Console.WriteLine(_webSocket.State);
                
               

                byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(msg);

                // endOfMessage is true, so the whole UTF-8 payload goes as a single complete text
                // message.
                await _webSocket.SendAsync(
                    new ArraySegment<byte>(utf8Bytes),
                    WebSocketMessageType.Text,
                    true,
                    cancellationToken: _cancellation
                );

                Console.WriteLine(_webSocket.State);
                Console.WriteLine(_webSocket.State);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Thread.Sleep(1000);
                // On any exception, waits one second and calls itself again with a new socket. The
                // method therefore returns normally only after a send succeeds.
                await WebSocket(msg);
            }
        }
    }
    
 }
