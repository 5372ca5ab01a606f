/*
 * Plain data classes that the platform's JSON replies are read into. ApiResp<T> wraps each reply
 * and carries a payload of type T in data. LoginResp, UpdateInfoResp, SectionResp and
 * SectionDetailResp are such payloads. SectionDetailResp adds the project, the file size limits,
 * the bidder and three lists to a section's basic fields. BidderFileInfoList carries a section's
 * bidders and the URL of each one's plaintext file. The list properties start as empty lists, so a
 * reply that omits them leaves an empty list rather than null.
 */
using System.Collections.Generic;

namespace BidderApi.Wanbao.Model.Resp
{
    /// <summary>The platform's reply: code 0 is success, msg says why not.</summary>
    public class ApiResp<T>
    {
        public int code { get; set; }
        public string msg { get; set; }
        public T data { get; set; }
    }

    public class LoginResp
    {
        public string token { get; set; }
    }

    public class UpdateInfoResp
    {
        public string notice { get; set; }
        public string version { get; set; }
        public int updateType { get; set; }
        public string downloadUrl { get; set; }
        public string updateAt { get; set; }
        public int forceStatus { get; set; }
    }

    public class SectionResp
    {
        public string sectionId { get; set; }
        public string sectionName { get; set; }
        public string sectionCode { get; set; }
    }

    /// <summary>
    /// Inherits sectionId, sectionName and sectionCode, so one detail reply also fills the fields
    /// that a section list entry has.
    /// </summary>
    public class SectionDetailResp : SectionResp
    {
        public string projectId { get; set; }
        public string projectName { get; set; }
        public string projectCode { get; set; }
        public int needEncrypt { get; set; }
        public string encryptAlgorithm { get; set; }
        public long maxFileSize { get; set; }
        public long toubuaohanFileSize { get; set; }
        public BidderResp bidder { get; set; }
        public List<ChantResp> chants { get; set; } = new List<ChantResp>();
        public List<FileResp> files { get; set; } = new List<FileResp>();
        public List<ReviewItemResp> reviewItems { get; set; } = new List<ReviewItemResp>();
    }

    public class BidderResp
    {
        public string name { get; set; }
        public string creditCode { get; set; }
        public string userType { get; set; }
    }

    public class ChantResp
    {
        public string id { get; set; }
        public string name { get; set; }
        public string dataType { get; set; }
    }

    public class FileResp
    {
        public string id { get; set; }
        public string ord { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }

    public class ReviewItemResp
    {
        public string id { get; set; }
        public string item { get; set; }
        public string subItem { get; set; }
        public bool specifyPosition { get; set; }
    }

    public class BidderFileInfoList
    {
        public string sectionName { get; set; }
        public string sectionCode { get; set; }
        public List<BidderFileInfo> bidderFileInfoList { get; set; } = new List<BidderFileInfo>();
    }

    public class BidderFileInfo
    {
        public string bidderName { get; set; }
        public string bidderLicenseNumber { get; set; }
        public string anonymityBidCode { get; set; }
        /// <summary>
        /// Named plainFileUrl here but plaintextFileUrl on ReaderItem, so copying between the two
        /// needs an explicit assignment rather than matching by name.
        /// </summary>
        public string plainFileUrl { get; set; }
    }
}
