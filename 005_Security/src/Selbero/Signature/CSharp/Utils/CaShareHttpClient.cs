/*
 * Sends signed form POSTs to the CAShare Components endpoint and turns each JSON reply into an
 * ApiResponseWrapper. PostAsync builds the headers, signs them together with the business data
 * using HmacSM3Signer, and posts the business data as a single form field. ExtractDataFromResponse
 * catches parse errors and returns Success false for a reply it cannot parse. Settings are read
 * when the client is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Com.Selbero.Auth.Signers;
using Newtonsoft.Json;

namespace Selbero.Signature.CSharp.Utils
{
    public class CaShareHttpClient
    {
        /// <summary>
        /// The settings file path is the executing assembly's path with its extension changed, so
        /// X.dll becomes X.ini in the same folder.
        /// </summary>
        private static string Ini = Path.ChangeExtension(System.Reflection.Assembly.GetExecutingAssembly().Location, "ini");

        private readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// These ini reads run first as field initializers, but the constructor then overwrites all
        /// five with RegionCofigLocator values, so requests never use the ini values.
        /// </summary>
        private string _serviceUrl = Core.Utils.IniUtil.Get(CaShareHttpClient.Ini, "serviceUrl", "");

        private string _clientId = Core.Utils.IniUtil.Get(CaShareHttpClient.Ini, "clientId", "");

        private string _clientSecret = Core.Utils.IniUtil.Get(CaShareHttpClient.Ini, "clientSecret", "");

        private string _signatureSecret  =Core.Utils.IniUtil.Get(CaShareHttpClient.Ini, "signatureSecret", "");

        private string _tradingSystemCode = Core.Utils.IniUtil.Get(CaShareHttpClient.Ini, "tradingSystemCode", "");

        public CaShareHttpClient()
        {
            _serviceUrl = Core.UI.Pdf.RegionCofigLocator.Get("serviceUrl", "");
            _clientId = Core.UI.Pdf.RegionCofigLocator.Get("clientId", "");
            _clientSecret = Core.UI.Pdf.RegionCofigLocator.Get("clientSecret", "");
            _signatureSecret = Core.UI.Pdf.RegionCofigLocator.Get("signatureSecret", "");
            _tradingSystemCode = Core.UI.Pdf.RegionCofigLocator.Get("tradingSystemCode", "");
        }

    

        public async Task<ApiResponseWrapper<T>> PostAsync<T>(string serviceCode, string featureCode, object businessData)
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            var nonce = Guid.NewGuid().ToString();

            var authHeader = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_clientId}:{_clientSecret}"));

            // Ordinal sorting puts uppercase keys before lowercase ones, so the signed order is
            // Authorization, Cebs-Auth, FeatureCode, Nonce, ServiceCode, Timestamp, Version, and
            // businessData last.
            var sorted = new SortedDictionary<string, object>(StringComparer.Ordinal)
            {
                { "ServiceCode", serviceCode },
                { "FeatureCode", featureCode },
                { "Version", "V1.0.0" },
                { "Timestamp", timestamp },
                { "Nonce", nonce },
                { "Authorization", authHeader },
                { "Cebs-Auth", "" },
                { "businessData", businessData == null ? "" : JsonConvert.SerializeObject(businessData) }
            };

            // Empty and whitespace values are dropped, so Cebs-Auth is never signed and
            // businessData is left out when it is null. The rest are joined as Key=Value with
            // commas and no escaping, for example "Authorization=Basic
            // ...,FeatureCode=...,Nonce=...".
            var stringToSign = string.Join(",", sorted.Where(kv => kv.Value is not null && !string.IsNullOrWhiteSpace(kv.Value.ToString())).Select(kv => $"{kv.Key}={kv.Value}"));
            

            // Adds the first three timestamp characters and the first three nonce characters. A
            // timestamp starting 171 and a nonce starting 3fa give the suffix "1713fa".
            var nonceTimestamp = timestamp.Substring(0, 3) + nonce.Substring(0, 3);
            // TradingSystemCode is sent as a header below but is not part of this signed text.
            var signature = HmacSM3Signer.SignString(stringToSign + nonceTimestamp, _signatureSecret);

            // The data is serialized a second time with the same default settings, so the form
            // value matches the businessData text that was signed.
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "businessData", businessData == null ? "" : JsonConvert.SerializeObject(businessData) }
            });

            var request = new HttpRequestMessage(HttpMethod.Post, $"{_serviceUrl}/CAShare/Components")
            {
                Content = content
            };
            request.Headers.Add("ServiceCode", serviceCode);
            request.Headers.Add("FeatureCode", featureCode);
            request.Headers.Add("Version", "V1.0.0");
            request.Headers.Add("Authorization", authHeader);
            request.Headers.Add("Timestamp", timestamp);
            request.Headers.Add("Nonce", nonce);
            request.Headers.Add("TradingSystemCode", _tradingSystemCode);
            request.Headers.Add("Signature", signature);

            // The HTTP status code is not checked, so any body, an error page included, goes to
            // ExtractDataFromResponse. Network failures from SendAsync propagate to the caller.
            var response = await _httpClient.SendAsync(request);
            var responseContent = await response.Content.ReadAsStringAsync();

            return ExtractDataFromResponse<T>(responseContent);
        }

        private ApiResponseWrapper<T> ExtractDataFromResponse<T>(string responseContent)
        {
            try
            {
                var result = JsonConvert.DeserializeObject<ApiResponseWrapper<T>>(responseContent);
                // A body that deserializes to null, such as an empty body or JSON null, becomes a
                // failure wrapper instead of null, so callers can read Success without checking
                // for null.
                return result ?? new ApiResponseWrapper<T> { Success = false, Data = default, Msg = "Failed to parse response" };
            }
            catch (Exception ex)
            {
                // Malformed JSON, or a data field that does not fit T, ends up here with the
                // parser's message in Msg.
                return new ApiResponseWrapper<T> { Success = false, Data = default, Msg = ex.Message };
            }
        }

        /// <summary>
        /// Holds the service's data field as T. On local parse failures Data is default(T), which
        /// is null for reference types.
        /// </summary>
        public class ApiResponseWrapper<T>
        {
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("success")]
            public bool Success { get; set; }

            [JsonProperty("data")]
            public T Data { get; set; }

            [JsonProperty("msg")]
            public string Msg { get; set; }

            [JsonProperty("errorCode")]
            public string ErrorCode { get; set; }
        }
    }
}
