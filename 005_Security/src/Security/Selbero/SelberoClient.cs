/*
 * Wraps the messageEncrypt and messageDecrypt services in typed async calls. Each call posts
 * through one shared CaShareHttpClient and returns its ApiResponseWrapper unchanged. The generate
 * calls return a tid, and the status, certificate, user-info, upload and decrypt calls each
 * require a non-blank tid. The three polling methods share one instance-level cancel flag that
 * each clears when it starts and Cancel sets, so Cancel can only stop a poll that is already
 * running on the same instance.
 */
using Selbero.Signature.CSharp.Utils;
using Core.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Security.Selbero
{
    /// <summary>
    /// The JSON keys must match the service's camelCase names. By default Newtonsoft ignores keys
    /// that have no matching property.
    /// </summary>
    public sealed class EncryptQrCodeResponse
    {
        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("qrCodeImageBase64")]
        public string QrCodeImageBase64 { get; set; }

        [JsonProperty("qrCodeShowText")]
        public string QrCodeShowText { get; set; }

        [JsonProperty("qrCodeJumpUrl")]
        public string QrCodeJumpUrl { get; set; }

        [JsonProperty("hyperLinkText")]
        public string HyperLinkText { get; set; }
    }

    /// <summary>
    /// ScannedStatus is compared as a string by the polling loop in SelberoClient.
    /// </summary>
    public sealed class EncryptQrCodeStatusResponse
    {
        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("scannedStatus")]
        public string ScannedStatus { get; set; }

        [JsonProperty("qrCodeType")]
        public string QrCodeType { get; set; }

        [JsonProperty("createTime")]
        public string CreateTime { get; set; }
    }

    /// <summary>
    /// Every field is a string, so certificates, serial numbers and hashes arrive in whatever text
    /// form the service sends.
    /// </summary>
    public sealed class UserEncryptCertResponse
    {
        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("orgTransactionCode")]
        public string OrgTransactionCode { get; set; }

        [JsonProperty("personalTransactionCode")]
        public string PersonalTransactionCode { get; set; }

        [JsonProperty("personalName")]
        public string PersonalName { get; set; }

        [JsonProperty("telephoneNumber")]
        public string TelephoneNumber { get; set; }

        [JsonProperty("loginUserType")]
        public string LoginUserType { get; set; }

        [JsonProperty("encryptionCert")]
        public string EncryptionCert { get; set; }

        [JsonProperty("encryptionCertSn")]
        public string EncryptionCertSn { get; set; }

        [JsonProperty("signatureCert")]
        public string SignatureCert { get; set; }

        [JsonProperty("signatureCertSn")]
        public string SignatureCertSn { get; set; }

        [JsonProperty("publicKeyAlgorithm")]
        public string PublicKeyAlgorithm { get; set; }

        [JsonProperty("caOrgCode")]
        public string CaOrgCode { get; set; }

        [JsonProperty("idCardHash")]
        public string IdCardHash { get; set; }

        [JsonProperty("encryptionUserType")]
        public string EncryptionUserType { get; set; }

        [JsonProperty("orgCode")]
        public string OrgCode { get; set; }

        [JsonProperty("orgName")]
        public string OrgName { get; set; }

        [JsonProperty("orgLicenceType")]
        public string OrgLicenceType { get; set; }

        [JsonProperty("dataSignatureValue")]
        public string DataSignatureValue { get; set; }

        [JsonProperty("signatureData")]
        public string SignatureData { get; set; }
    }

    public sealed class DecryptQrCodeResponse
    {
        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("qrCodeImageBase64")]
        public string QrCodeImageBase64 { get; set; }

        [JsonProperty("qrCodeShowText")]
        public string QrCodeShowText { get; set; }

        [JsonProperty("qrCodeJumpUrl")]
        public string QrCodeJumpUrl { get; set; }

        [JsonProperty("hyperLinkText")]
        public string HyperLinkText { get; set; }
    }

    /// <summary>
    /// Same shape as EncryptQrCodeStatusResponse, and QueryDecryptQRCodeStatusAsync compares
    /// ScannedStatus the same way.
    /// </summary>
    public sealed class DecryptQrCodeStatusResponse
    {
        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("scannedStatus")]
        public string ScannedStatus { get; set; }

        [JsonProperty("qrCodeType")]
        public string QrCodeType { get; set; }

        [JsonProperty("createTime")]
        public string CreateTime { get; set; }
    }

    public sealed class DecryptUserInfoResponse
    {
        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("decryptionUserType")]
        public string DecryptionUserType { get; set; }

        [JsonProperty("idCardHash")]
        public string IdCardHash { get; set; }

        [JsonProperty("orgCode")]
        public string OrgCode { get; set; }
    }

    /// <summary>
    /// DecryptStatus is compared as a string by GetDecryptedMessageAsync, which reads only the
    /// first item of the returned list.
    /// </summary>
    public sealed class DecryptMessageResponse
    {
        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("decryptStatusInfo")]
        public string DecryptStatusInfo { get; set; }

        [JsonProperty("decryptedKey")]
        public string DecryptedKey { get; set; }

        [JsonProperty("encryptedKeyDataEnvelopeId")]
        public string EncryptedKeyDataEnvelopeId { get; set; }

        [JsonProperty("decryptStatus")]
        public string DecryptStatus { get; set; }
    }

    public class SelberoClient
    {
        /// <summary>
        /// Static, so the configuration is read once, when SelberoClient is first used.
        /// </summary>
        private static CaShareHttpClient _client = new CaShareHttpClient();

        /// <summary>
        /// Used by all polling methods of this instance. Each poll clears it when it starts and
        /// checks it again after every response, so setting it takes effect only once the current
        /// request returns. A second poll started on the same instance clears a cancel meant for
        /// the first.
        /// </summary>
        private bool cancel { get; set; } = false;

        public SelberoClient()
        {
        }
        /// <summary>
        /// 生成消息加密二维码
        /// </summary>
        public async Task<CaShareHttpClient.ApiResponseWrapper<EncryptQrCodeResponse>> GenerateMessageEncryptQRCodeAsync(string serviceCode = "messageEncrypt", string featureCode = "generateMessageEncryptQRCode")
        {
            // With null business data, the client sends an empty businessData form field and
            // leaves it out of the signed string.
            return await _client.PostAsync<EncryptQrCodeResponse>(serviceCode, featureCode, null);
        }

        /// <summary>
        /// 查询消息加密二维码状态
        /// </summary>
        public async Task<CaShareHttpClient.ApiResponseWrapper<EncryptQrCodeStatusResponse>> QueryEncryptQRCodeStatusAsync(string tid,int intervalTime, string serviceCode = "messageEncrypt", string featureCode = "queryQRCodeScannedStatus")
        {
            // Cleared first so that a Cancel left over from an earlier poll on this instance does
            // not end this one after its first request.
            cancel = false;
            if (string.IsNullOrWhiteSpace(tid))
            {
                throw new ArgumentException("tid 不能为空", nameof(tid));
            }
            // The anonymous object serializes to {"tid":"..."}, which is the only business data
            // the status query sends.
            var biz = new { tid = tid };

            CaShareHttpClient.ApiResponseWrapper<EncryptQrCodeStatusResponse> result = null;
            do
            {
                result = await _client.PostAsync<EncryptQrCodeStatusResponse>(serviceCode, featureCode, biz);
                // Only "02", "03" and "04" end the poll, or cancel, or an error response without a
                // status. Any other status polls again. The last response is what gets returned.
                if (result?.Data?.ScannedStatus == null || result.Data.ScannedStatus.Equals("02") || result.Data.ScannedStatus.Equals("04") || result.Data.ScannedStatus.Equals("03") ||  cancel)
                {
                    break;
                }
                // The wait passed to DispatcherUtil.Delay is intervalTime * 1000, so 3 passes 3000
                // and 0 passes 0. There is no limit on attempts: a status that never reaches 02,
                // 03 or 04 keeps polling until Cancel is called.
                DispatcherUtil.Delay(intervalTime * 1000);
            } while (true);
            return result;
        }

        /// <summary>
        /// 获取用户加密证书（新接口）
        /// </summary>
        public async Task<CaShareHttpClient.ApiResponseWrapper<UserEncryptCertResponse>> GetUserEncryptCertAsync(string tid, string serviceCode = "messageEncrypt", string featureCode = "getUserEncryptionCert")
        {
            if (string.IsNullOrWhiteSpace(tid))
            {
                throw new ArgumentException("tid 不能为空", nameof(tid));
            }

            var biz = new { tid = tid };
            // Sent once with no polling, and the cancel flag is not touched. Whatever the service
            // answers for this tid is returned as is.
            return await _client.PostAsync<UserEncryptCertResponse>(serviceCode, featureCode, biz);
        }

        /// <summary>
        /// 消息解密-生成消息解密二维码
        /// </summary>
        public async Task<CaShareHttpClient.ApiResponseWrapper<DecryptQrCodeResponse>> GenerateMessageDecryptQRCodeAsync(string decryptionUserType, string orgCode, string idCardHash,string serviceCode = "messageDecrypt", string featureCode = "generateMessageDecryptQRCode")
        {
            // These arguments are not checked. A null value is serialized as a JSON null and sent
            // that way.
            var Parameter = new
            {
                idCardHash = idCardHash,
                orgCode = orgCode,
                decryptionUserType = decryptionUserType
            };
            return await _client.PostAsync<DecryptQrCodeResponse>(serviceCode, featureCode, Parameter);
        }

        /// <summary>
        /// 消息解密-查询解密二维码状态
        /// </summary>
        public async Task<CaShareHttpClient.ApiResponseWrapper<DecryptQrCodeStatusResponse>> QueryDecryptQRCodeStatusAsync(string tid, int intervalTime, string serviceCode = "messageDecrypt", string featureCode = "queryQRCodeScannedStatus")
        {
            cancel = false;
            if (string.IsNullOrWhiteSpace(tid))
            {
                throw new ArgumentException("tid 不能为空", nameof(tid));
            }
            // Same stop rules as the encrypt poll: "02", "03", "04", cancel or no status.
            var biz = new { tid = tid };
            CaShareHttpClient.ApiResponseWrapper<DecryptQrCodeStatusResponse> result = null;
            do
            {
                result = await _client.PostAsync<DecryptQrCodeStatusResponse>(serviceCode, featureCode, biz);
                if (result?.Data?.ScannedStatus == null || result.Data.ScannedStatus.Equals("02") || result.Data.ScannedStatus.Equals("04") || result.Data.ScannedStatus.Equals("03") || cancel)
                {
                    break;
                }
                // Uses the same intervalTime * 1000 wait. The two status loops differ only in
                // their default service code and response type.
                DispatcherUtil.Delay(intervalTime * 1000);
            } while (true);
            return result;
        }

        /// <summary>
        /// 消息解密-获取解密客户端用户信息
        /// </summary>
        public async Task<CaShareHttpClient.ApiResponseWrapper<DecryptUserInfoResponse>> GetDecryptUserInfoAsync(string tid, string serviceCode = "messageDecrypt", string featureCode = "getDecryptUserInfo")
        {
            // Clears the cancel flag even though this call doesn't poll, so calling it drops any
            // pending Cancel on this instance.
            cancel = false;
            if (string.IsNullOrWhiteSpace(tid))
            {
                throw new ArgumentException("tid 不能为空", nameof(tid));
            }
            var biz = new { tid = tid };
            return await _client.PostAsync<DecryptUserInfoResponse>(serviceCode, featureCode, biz);
        }

        /// <summary>
        /// 消息解密-上传加密密钥数据信封
        /// </summary>
        public async Task<CaShareHttpClient.ApiResponseWrapper<string>> UploadEncryptKeyEnvelopeAsync(string tid, string accessToken, string encryptedKeyDataEnvelopeId, string caOrgCode, string encryptionCertSn, string encryptionKey, string publicKeyAlgorithm, string serviceCode = "messageDecrypt", string featureCode = "uploadEncryptedKeyDataEnvelope")
        {
            if (string.IsNullOrWhiteSpace(tid))
            {
                throw new ArgumentException("tid 不能为空", nameof(tid));
            }

            // Only tid and the key are checked. The other envelope fields are sent as JSON nulls
            // if they are missing.
            if (string.IsNullOrWhiteSpace(encryptionKey))
            {
                throw new ArgumentException("keyEnvelopeBase64 不能为空", nameof(encryptionKey));
            }

            // The envelope is sent as a one-element JSON array under decryptData, so the service
            // receives a list even for a single key.
            var decryptData = new[]
            {
                new
                {
                    encryptedKeyDataEnvelopeId = encryptedKeyDataEnvelopeId,
                    caOrgCode = caOrgCode,
                    encryptionCertSn = encryptionCertSn,
                    encryptionKey = encryptionKey,
                    publicKeyAlgorithm = publicKeyAlgorithm
                }
            };

            var biz = new
            {
                tid = tid,
                accessToken = accessToken,
                decryptData = decryptData
            };

            // Returns the wrapper directly without polling, so callers learn the upload outcome
            // from Success and Msg.
            return await _client.PostAsync<string>(serviceCode, featureCode, biz);
        }

        /// <summary>
        /// 消息解密
        /// </summary>
        public async Task<CaShareHttpClient.ApiResponseWrapper<List<DecryptMessageResponse>>> GetDecryptedMessageAsync(string tid,int intervalTime, string serviceCode = "messageDecrypt", string featureCode = "getDecryptedData")
        {
            cancel = false;
            if (string.IsNullOrWhiteSpace(tid))
            {
                throw new ArgumentException("tid 不能为空", nameof(tid));
            }
            var biz = new { tid = tid };
            CaShareHttpClient.ApiResponseWrapper<List<DecryptMessageResponse>> result = null;
            while (true)
            {
                result = await _client.PostAsync<List<DecryptMessageResponse>>(serviceCode, featureCode, biz);
                // Because && binds tighter than ||, cancel alone always ends the loop. The status
                // test applies only to a non-null, successful response, so a null or failed
                // response keeps polling, unlike in the QR status loops. Only Data[0] is checked,
                // which assumes a successful response carries at least one item with a
                // DecryptStatus. Any status other than 0, -1, -2, -3 or -4 polls again.
                if (result != null && result.Success && (result.Data[0].DecryptStatus.Equals("0") || result.Data[0].DecryptStatus.Equals("-4") || result.Data[0].DecryptStatus.Equals("-3") || result.Data[0].DecryptStatus.Equals("-2") || result.Data[0].DecryptStatus.Equals("-1")) || cancel)
                {
                    break;
                }
                // There is no limit on attempts. Failures and unlisted statuses keep polling with
                // the intervalTime * 1000 wait until a listed status arrives or Cancel is called.
                DispatcherUtil.Delay(intervalTime * 1000);

            }
            // After a cancel, this is the last response received, which may be a failure or an
            // unfinished status.
            return result;
        }

        /// <summary>
        /// Only sets the flag. A running poll notices it after its current request returns, and the
        /// next poll started on this instance clears it again.
        /// </summary>
        public void Cancel()
        {
            cancel = true;
        }
    }
}
