/*
 * Holds the reader side's sections, the current one and a section id. These are auto-properties,
 * so setting them raises no change notification.
 */
using System.Collections.ObjectModel;
using Core.Model.Reader;

namespace Core.Model
{
    /// <summary>The sections and bidders' files being read.</summary>
    public class GReaderModel : NotifyModel
    {
        public string SectionId { get; set; }
        public Section Current { get; set; }
        public ObservableCollection<Section> 标段列表 { get; } = new ObservableCollection<Section>();
    }
}
