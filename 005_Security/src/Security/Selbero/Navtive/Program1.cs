/*
 * Main1 builds the sample request JSON and passes it to CAShareDetectInstallTool.Start for
 * delivery.
 */
using System;
using System.Threading.Tasks;

namespace Security.Selbero.Navtive
{
    public class Program1
    {
        private static async Task Main1(string[] args)
        {
            await CAShareDetectInstallTool.Start(ClientParameterGeneration.mockCAShareSignatureClientParameter());
        }
    }
}
