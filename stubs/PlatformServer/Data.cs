// Stand-in data model: what platform-data.json holds.
using System.Collections.Generic;

namespace PlatformServer
{
    public class PlatformData
    {
        public List<User> users { get; set; } = new List<User>();
        public List<Section> sections { get; set; } = new List<Section>();
        public UpdateInfo update { get; set; }
        public CaShareConfig cashare { get; set; }
    }

    public class User
    {
        public string name { get; set; }
        public string password { get; set; }
        public string phone { get; set; }
        public string orgName { get; set; }
        public string orgCode { get; set; }
        public string idCardHash { get; set; }
        public List<string> sections { get; set; } = new List<string>();
    }

    public class Section
    {
        public string sectionId { get; set; }
        public string sectionName { get; set; }
        public string sectionCode { get; set; }
        public string projectId { get; set; }
        public string projectName { get; set; }
        public string projectCode { get; set; }
        public int needEncrypt { get; set; }
        public string encryptAlgorithm { get; set; }
        public long maxFileSize { get; set; }
        public long toubuaohanFileSize { get; set; }
        public List<Dictionary<string, object>> chants { get; set; }
        public List<Dictionary<string, object>> files { get; set; }
        public List<Dictionary<string, object>> reviewItems { get; set; }
        public List<Bidder> bidders { get; set; } = new List<Bidder>();
    }

    public class Bidder
    {
        public string bidderName { get; set; }
        public string bidderLicenseNumber { get; set; }
        public string anonymityBidCode { get; set; }
        public List<Dictionary<string, string>> chants { get; set; } = new List<Dictionary<string, string>>();
        public List<BidderFile> files { get; set; } = new List<BidderFile>();
    }

    public class BidderFile
    {
        public string fileId { get; set; }
        public string name { get; set; }
        public string secrecyType { get; set; }
        public string content { get; set; }

        /// <summary>Listed in 投标文件.xml but left out of the tar, as a broken upload would be.</summary>
        public bool missing { get; set; }
    }

    public class UpdateInfo
    {
        public string notice { get; set; }
        public string version { get; set; }
        public int updateType { get; set; }
        public string updateAt { get; set; }
        public int forceStatus { get; set; }
        public string installer { get; set; }
    }

    public class CaShareConfig
    {
        public string clientId { get; set; }
        public string clientSecret { get; set; }
        public string signatureSecret { get; set; }
        public string tradingSystemCode { get; set; }
        public string caOrgCode { get; set; }
        public int qrExpireSeconds { get; set; } = 120;
    }
}
