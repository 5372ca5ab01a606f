/*
 * Start launches the signature client through Services, waits five seconds, then sends the message
 * over the local WebSocket.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Security.Selbero.Navtive
{
    public class CAShareDetectInstallTool
    {
        public static async Task Start(string msg)
        {
            Services.Start();
            Thread.Sleep(5000);
            await Services.WebSocket(msg);
        }
    }
}
