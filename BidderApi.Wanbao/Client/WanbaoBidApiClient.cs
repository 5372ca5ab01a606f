/*
 * Calls the bid platform over HTTP and turns its replies into the shared model types. Get and Post
 * build requests against BaseUrl. Send adds the bearer token once a login has stored one, and
 * reads the JSON envelope. Call returns the envelope's data when code is 0, and otherwise warns
 * the user and returns default. Most public methods therefore return null or false on a platform
 * error. FetchSectionDetail and GetUpdateInfo throw instead. Section calls map the response
 * objects into GEditorModel parts, and GetSectionDetail copies the result into the shared
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using BidderApi.Wanbao.Model.Resp;
using Core.Api;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Newtonsoft.Json;
using Prism.Ioc;

namespace BidderApi.Wanbao.Client
{
    /// <summary>
    /// The bid platform's client. Its base URL is the region setting "baseUrl"; a login keeps the
    /// session token for the later calls.
    /// </summary>
    public class WanbaoBidApiClient : BaseBidApi
    {
        readonly HttpClient _http = new HttpClient();
        readonly IContainerProvider _containerProvider;
        /// <summary>
        /// Null until a login succeeds, then sent with every later request. A failed login leaves
        /// the previous token in place.
        /// </summary>
        string _token;

        public WanbaoBidApiClient(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
        }

        /// <summary>
        /// Read on each request. Trimming "/" avoids a double slash, because every path starts with
        /// "/".
        /// </summary>
        string BaseUrl => RegionCofigLocator.Get("baseUrl", "").TrimEnd('/');

        public async Task<bool> SendSms(string phone)
            => (await Post<object>("/api/sms/send", new { phone })) != null;

        public async Task<bool> LoginBySms(string phone, string verifyCode)
            => KeepToken(await Post<LoginResp>("/api/login/sms", new { phone, verifyCode }));

        public async Task<bool> LoginByName(string name, string password, string verifyCode)
            => KeepToken(await Post<LoginResp>("/api/login/name", new { name, password, verifyCode }));

        /// <summary>The verify code that LoginByName must be given.</summary>
        public async Task<string> GetVerifyCode() => await Get<string>("/api/verifycode");

        /// <summary>Fills GEditorModel.标段列表 with the user's sections.</summary>
        public async Task GetSectionList()
        {
            // A failed call gives an empty list, so the sections are cleared.
            var sections = await Get<List<SectionResp>>("/api/sections") ?? new List<SectionResp>();
            var model = _containerProvider.Resolve<GEditorModel>();
            model.标段列表.Clear();
            foreach (var s in sections)
                model.标段列表.Add(new 标段信息 { ID = s.sectionId, 标段名称 = s.sectionName, 标段编号 = s.sectionCode });
        }

        /// <summary>Fetches the section's detail and applies it to the shared GEditorModel.</summary>
        public async Task GetSectionDetail(string sectionId)
        {
            var detail = await FetchSectionDetail(sectionId);
            var model = _containerProvider.Resolve<GEditorModel>();
            // The detail takes over the current model's NavLoaded entries before copying; a key
            // present in both keeps the current value.
            foreach (var kv in model.NavLoaded) detail.NavLoaded[kv.Key] = kv.Value;
            detail.CopyTo(model);
        }

        public override async Task<GEditorModel> FetchSectionDetail(string sectionId)
        {
            // A failed call, already warned about in Call, becomes an exception here.
            // UpdateInfoViewModel catches and logs it.
            var d = await Get<SectionDetailResp>("/api/sections/" + Uri.EscapeDataString(sectionId))
                ?? throw new InvalidOperationException("获取标段信息失败");
            var model = new GEditorModel
            {
                项目信息 = new 项目信息 { ID = d.projectId, 项目名称 = d.projectName, 项目编号 = d.projectCode, NeedEncrypt = d.needEncrypt },
                标段信息 = new 标段信息 { ID = d.sectionId, 标段名称 = d.sectionName, 标段编号 = d.sectionCode },
                投标单位信息 = new 投标单位信息 { 单位名称 = d.bidder?.name, 信用代码 = d.bidder?.creditCode, 用户类型 = d.bidder?.userType },
                EncryptAlgorithm = d.encryptAlgorithm,
                MaxFileSize = d.maxFileSize,
                ToubuaohanFileSize = d.toubuaohanFileSize,
            };
            foreach (var c in d.chants) model.开标信息.Add(new 开标信息 { ID = c.id, 名称 = c.name, 数据类型 = c.dataType });
            foreach (var f in d.files) model.文件组成.Add(new 文件组成 { ID = f.id, ORD = f.ord, 投标文件组成内容 = f.name, 类型 = f.type });
            foreach (var r in d.reviewItems)
                model.评审项目.Add(new 评审项目 { ItemId = r.id, ID = r.id, 评分项 = r.item, 评分子项 = r.subItem, specifyPosition = r.specifyPosition });
            return model;
        }

        public async Task<BidderFileInfoList> GetSectionBidderDetail(string sectionId)
            => await Get<BidderFileInfoList>($"/api/sections/{Uri.EscapeDataString(sectionId)}/bidders");

        /// <summary>Throws when the platform can't be asked.</summary>
        public async Task<UpdateInfoResp> GetUpdateInfo(string appId)
        {
            // Calls Send directly rather than Call, so a nonzero code throws with the platform's
            // message instead of warning. A null appId is sent as an empty value.
            var resp = await Send<UpdateInfoResp>(new HttpRequestMessage(HttpMethod.Get, $"{BaseUrl}/api/update?appId={Uri.EscapeDataString(appId ?? "")}"));
            if (resp.code != 0) throw new InvalidOperationException(resp.msg);
            return resp.data;
        }

        bool KeepToken(LoginResp login)
        {
            // A null result means Call already warned the user.
            if (login == null) return false;
            _token = login.token;
            return true;
        }

        Task<T> Get<T>(string path) => Call<T>(new HttpRequestMessage(HttpMethod.Get, BaseUrl + path));

        Task<T> Post<T>(string path, object body) => Call<T>(new HttpRequestMessage(HttpMethod.Post, BaseUrl + path)
        {
            Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"),
        });

        /// <summary>The reply's data, or default after warning the user of the platform's message.</summary>
        async Task<T> Call<T>(HttpRequestMessage request)
        {
            var resp = await Send<T>(request);
            // The outcome depends only on the body's code field: 0 gives the data, anything else
            // gives the warning and default.
            if (resp.code == 0) return resp.data;
            _containerProvider.Resolve<SlnService>().Warning(() => { }, resp.msg, "系统提示");
            return default;
        }

        async Task<ApiResp<T>> Send<T>(HttpRequestMessage request)
        {
            // The token is set on each request rather than on the shared HttpClient, so a new
            // login applies from the next call on.
            if (_token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            using var response = await _http.SendAsync(request);
            var json = await response.Content.ReadAsStringAsync();
            // An empty or "null" body deserializes to null and becomes code -1. Callers then take
            // the failure path with that message.
            return JsonConvert.DeserializeObject<ApiResp<T>>(json) ?? new ApiResp<T> { code = -1, msg = "平台无应答" };
        }
    }
}
