/*
 * Newtonsoft.Json models for a signing-callback payload. CallbackRequest holds the request-level
 * fields and a list of DocumentItem entries, one for each file. Every mapped property starts as
 * null, so a field missing from the JSON stays null and does not become an empty value. Both
 * classes put any keys they don't map into Extra, so unknown fields survive deserialization and
 * are written out again on serialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;

namespace Security.Selbero
{
    /// <summary>
    /// Apart from Documents and Extra, every property is a string, including the completion time,
    /// so values are kept as the text the sender wrote.
    /// </summary>
    public class CallbackRequest
    {
        [JsonProperty("tradingSystemCode")]
        public string TradingSystemCode { get; set; } = null; // 非必填，字符串，交易系统编号
        [JsonProperty("callbackRequestType")]
        // 必填，回调请求类型
        public string CallbackRequestType { get; set; } = null; // 字符串，无格式、长度要求、示例：PersonActorSigner
        [JsonProperty("completedSignatureTime")]
        // 非必填，签署完成时间
        public string CompletedSignatureTime { get; set; } = null; // 字符串，yyyy-MM-dd HH:mm:ss，无长度要求，示例： 2020-07-09 12:00:00
        /// <summary>
        /// The JSON key is the singular "document" even though the property holds a list. The key
        /// must match the payload, not the property name.
        /// </summary>
        [JsonProperty("document")]
        // 非必填，文件列表
        public List<DocumentItem> Documents { get; set; } = null; // List<JObject>，非必填，每个文档包含待签署文件名称、签署后文件名称、待签署文件Hash、签署后文件Hash、文档总页数、文档总印章数、文档当前印章数、文档电子签署状态等
        [JsonProperty("ipAddress")]
        // 字符串，非必填，IP地址
        public string IpAddress { get; set; } = null; // 字符串，192.168.1.10
        [JsonProperty("macAddress")]
        public string MacAddress { get; set; } = null; // 字符串，无格式、长度要求，示例：f8:bc:12:21:54:c7
        [JsonProperty("cpuSn")]
        public string CpuSn { get; set; } = null; // 字符串，无格式要求，示例：BFEBFBFF00050654
        [JsonProperty("hardDiskSn")]
        public string HardDiskSn { get; set; } = null; // 字符串，无格式要求，示例：W3L1YXDA
        /// <summary>
        /// JsonExtensionData collects every JSON key that no property above binds, stored under its
        /// own name with its raw token.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Extra { get; set; }
    }

    public class DocumentItem
    {
        [JsonProperty("awaitingSignatureFileName")]
        public string AwaitingSignatureFileName { get; set; } = null; // 字符串，待签署文件名
        [JsonProperty("signatureFileName")]
        public string SignatureFileName { get; set; } = null; // 字符串，签署后文件名
        [JsonProperty("awaitingSignatureFileHash")]
        public string AwaitingSignatureFileHash { get; set; } = null; // 字符串，待签署文件Hash
        [JsonProperty("signatureFileHash")]
        public string SignatureFileHash { get; set; } = null; // 字符串，签署后文件Hash
        /// <summary>
        /// The counts are nullable, so a missing count reads as null and stays distinct from a real
        /// zero.
        /// </summary>
        [JsonProperty("fileTotalPages")]
        public int? FileTotalPages { get; set; } = null; // 整型，文档总页数
        [JsonProperty("fileTotalSealCount")]
        public int? FileTotalSealCount { get; set; } = null; // 整型，文档总印章数
        [JsonProperty("fileCurrentSealCount")]
        public int? FileCurrentSealCount { get; set; } = null; // 整型，文档当前印章数
        [JsonProperty("fileSignatureStatus")]
        public string FileSignatureStatus { get; set; } = null; // 字符串，文档电子签署状态
        [JsonExtensionData]
        public IDictionary<string, JToken> Extra { get; set; }
    }
}
