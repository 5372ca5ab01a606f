using System.Threading.Tasks;
using Core.Model;

namespace Core.Api
{
    /// <summary>A bid platform's client.</summary>
    public abstract class BaseBidApi
    {
        /// <summary>Fetches a section's latest detail into a new model, leaving the shared one as it is.</summary>
        public abstract Task<GEditorModel> FetchSectionDetail(string sectionId);
    }
}
