/*
 * Plain data for the reading side: a Section holds its bidders' ReaderItems, and each ReaderItem
 * holds the 唱标 entries and file list of one bid file. The scalar properties are auto-properties,
 * so despite the NotifyModel base they raise no PropertyChanged. Only the ObservableCollections
 * report changes, and because they are get-only they are filled rather than replaced.
 */
using System.Collections.ObjectModel;

namespace Core.Model.Reader
{
    /// <summary>A section whose bidders' files are read.</summary>
    public class Section : NotifyModel
    {
        public string ID { get; set; }
        public string 标段名称 { get; set; }
        public string 标段编号 { get; set; }
        /// <summary>
        /// A plain bool here, whereas 文件组成 uses the text 明标 or 暗标.
        /// </summary>
        public bool 暗标 { get; set; }
        public ObservableCollection<ReaderItem> Items { get; } = new ObservableCollection<ReaderItem>();
    }

    /// <summary>One bidder's plaintext file of a section.</summary>
    public class ReaderItem : NotifyModel
    {
        public string bidderName { get; set; }
        public string bidderLicenseNumber { get; set; }
        public string anonymityBidCode { get; set; }
        public string plaintextFileUrl { get; set; }
        public string sectionId { get; set; }
        public string sectionName { get; set; }
        public bool downloaded { get; set; }
        public int retryDownloadTime { get; set; }
        public ObservableCollection<Chant> Chants { get; } = new ObservableCollection<Chant>();
        public ObservableCollection<BiddingDoc> BiddingDocs { get; } = new ObservableCollection<BiddingDoc>();
    }

    /// <summary>A 唱标 entry of a bid file.</summary>
    public class Chant
    {
        public string fieldName { get; set; }
        public string fieldId { get; set; }
        public string fieldType { get; set; }
        public string fieldDesc { get; set; }
    }

    /// <summary>A file listed by a bid file.</summary>
    public class BiddingDoc
    {
        public string fileType { get; set; }
        public string fileId { get; set; }
        public string fileNo { get; set; }
        public string fileSecrecyType { get; set; }
        public string fileName { get; set; }
        public string filePath { get; set; }
        public string fileHASH { get; set; }
        /// <summary>
        /// Sizes and times are kept as text, not numbers.
        /// </summary>
        public string fileSize { get; set; }
        public string ImportTime { get; set; }
        public string SignState { get; set; }
    }
}
