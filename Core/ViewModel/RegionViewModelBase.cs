/*
 * Base view model that keeps the Prism container provider given to its constructor, for derived
 * classes to use.
 */
using Core.Model;
using Prism.Ioc;

namespace Core.ViewModel
{
    public class RegionViewModelBase : NotifyModel
    {
        protected IContainerProvider _containerProvider;

        public RegionViewModelBase(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
        }
    }
}
