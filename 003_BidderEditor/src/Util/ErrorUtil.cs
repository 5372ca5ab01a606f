/*
 * HasError ignores both arguments and returns false for every path.
 */
using System.IO;
using Prism.Ioc;

namespace BidderEditor.Util
{
    public class ErrorUtil
    {
        public bool HasError(IContainerProvider containerProvider, string Path)
        {
            return false;
        }
    }
}
