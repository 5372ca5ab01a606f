/*
 * Holds the property-name strings as constants, so raises and checks share one spelling.
 */
namespace BidderEditor.ViewModels
{
    /// <summary>Property names the view models raise.</summary>
    internal static class af
    {
        public const string AllowFileSize = "AllowFileSize";
        public const string FileSize = "FileSize";
        public const string ImportFileCommand = "ImportFileCommand";
        public const string IsShowGetBookMark = "IsShowGetBookMark";
        public const string MaxFileSize = "MaxFileSize";
        public const string QueryCommand = "QueryCommand";
        public const string SelectItem = "SelectItem";
        /// <summary>
        /// Each constant's value is its own identifier. g评审项 and 评审项 are distinct names.
        /// </summary>
        public const string g评审项 = "g评审项";
        public const string 投标文件组成 = "投标文件组成";
        public const string 文件组成 = "文件组成";
        public const string 评审项 = "评审项";
        public const string 项目名称 = "项目名称";
        public const string 项目编号 = "项目编号";
    }
}
