/*
 * Builds one fixed signature request as a nested object graph and serializes it to JSON. The
 * classes below give the shape. MessageModel holds a scene code and a
 * SignatureSealComponentConfig. That config in turn holds the documents, the callback settings and
 * the service credentials. The JSON string is printed to the console and returned, ready for
 * Services.WebSocket to send unchanged.
 */
using System;
using System.Text.Json;

namespace Security.Selbero.Navtive
{
    public static class ClientParameterGeneration
    {
        public static string mockCAShareSignatureClientParameter()
        {
            // A single document describes both the input file and where to save the signed output.
            // It is wrapped into a one-element array below, so the JSON "document" key is always
            // an array.
            Document document = new Document
            {
                awaitingSignatureFilePath = "E:/test/1.pdf",
                awaitingSignatureFileName = "1.pdf",
                signatureFileSavePath = "E://",
                signatureFileName = "1",
                awaitingSignatureFileType = "pdf"
            };
            
            tradingSystemConfig tradingSystemConfig = new tradingSystemConfig
            {
                callbackRequestUrl = "http://localhost:8080/callback/certificateChain"
            };

            // These values travel inside the message as plain JSON strings. Nothing here encrypts
            // them or reads them from configuration.
            CaShareComponentConfig caShareComponentConfig = new CaShareComponentConfig
            {
                tradingSystemCode = "YOUR_TRADING_SYSTEM_CODE",
                serviceUrl = "http://203.0.113.10:83",
                clientId = "YOUR_CLIENT_ID",
                clientSecret = "YOUR_CLIENT_SECRET",
                signatureSecret = "YOUR_SIGNATURE_SECRET",
            };

            SignatureSealComponentConfig signature = new SignatureSealComponentConfig()
            {
                document = new Document[] { document },
                tradingSystemConfig = tradingSystemConfig,
                caShareComponentConfig = caShareComponentConfig 
            };
            

            // The scene code is sent as the string "00", not a number, so it keeps its leading
            // zero.
            MessageModel messageModel = new MessageModel
            {
                CAShareUseScene = "00",
                keyParameter = signature
            };
            
            // Default serializer options apply no naming policy, so JSON keys match the property
            // names exactly, for example "CAShareUseScene" and "keyParameter".
            string json = JsonSerializer.Serialize(messageModel);
            Console.WriteLine();
            Console.WriteLine(json);

            return json;
        }
    }

    /// <summary>
    /// Top-level JSON object. Renaming any property here or in the nested classes changes the keys
    /// the receiver sees.
    /// </summary>
    public class MessageModel
    {
        public string CAShareUseScene { get; set; }
        public SignatureSealComponentConfig keyParameter { get; set; }
    }

    public class SignatureSealComponentConfig
    {
        public Document[] document { get; set; }
        public tradingSystemConfig tradingSystemConfig { get; set; }
        public CaShareComponentConfig caShareComponentConfig { get; set; }
    }

    public class Document
    {
        public string awaitingSignatureFilePath { get; set; }
        public string awaitingSignatureFileName { get; set; }
        public string awaitingSignatureFileType { get; set; }
        public string signatureFileSavePath { get; set; }
        public string signatureFileName { get; set; }
    }

    /// <summary>
    /// The lower-case class name affects only C#. The JSON key comes from the property name
    /// "tradingSystemConfig" on SignatureSealComponentConfig.
    /// </summary>
    public class tradingSystemConfig
    {
        public string callbackRequestUrl { get; set; }
    }

    public class CaShareComponentConfig
    {
        public String tradingSystemCode { get; set; }
        public String serviceUrl { get; set; }
        public String clientId { get; set; }
        public String clientSecret { get; set; }
        public String signatureSecret { get; set; }
    }
}
