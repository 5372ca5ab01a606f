// Stand-in for Prism's regions (Prism is not served here): a region is a ContentControl that shows
// the view last added or navigated to; the region context flows to the views' observable context.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Prism.Common;
using Prism.Ioc;

namespace Prism.Common
{
    public class ObservableObject<T> : INotifyPropertyChanged
    {
        T _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get => _value;
            // Raises PropertyChanged on every set, even when the value is unchanged; Prism's
            // ObservableObject raises it only when Value actually changes.
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }
        void Add(object view);
        void RemoveAll();
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
        IRegionManager RegisterViewWithRegion(string regionName, string viewName);
        void RequestNavigate(string regionName, string source);
    }

    /// <summary>WPF work stays in the host's methods, so a region without a host runs where WPF can't load.</summary>
    public class Region : IRegion
    {
        readonly List<object> _views = new List<object>();

        public Region(string name) => Name = name;

        public string Name { get; }

        public object Host { get; private set; }

        public void Attach(object host)
        {
            _views.Clear();
            Host = host;
            Show();
        }

        public void Add(object view)
        {
            _views.Add(view);
            if (Host != null) PassHostContext(view);
            Show();
        }

        public void RemoveAll()
        {
            _views.Clear();
            Show();
        }

        internal void ContextChanged(object context)
        {
            foreach (var view in _views) PassContext(view, context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void PassHostContext(object view) => PassContext(view, RegionManager.GetRegionContext((DependencyObject)Host));

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void PassContext(object view, object context)
        {
            if (view is DependencyObject d) RegionContext.GetObservableContext(d).Value = context;
        }

        void Show()
        {
            if (Host != null) ShowOnHost();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShowOnHost() => ((ContentControl)Host).Content = _views.Count > 0 ? _views[_views.Count - 1] : null;
    }

    public class RegionManager : IRegionManager, IRegionCollection
    {
        readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();
        readonly Dictionary<string, List<Func<object>>> _registered = new Dictionary<string, List<Func<object>>>();
        readonly IContainerProvider _container;

        public RegionManager(IContainerProvider container) => _container = container;

        public IRegionCollection Regions => this;

        /// <summary>
        /// A name never seen creates an empty region here; Prism's region collection throws
        /// KeyNotFoundException for a region it does not hold.
        /// </summary>
        public IRegion this[string regionName] => Get(regionName);

        Region Get(string name)
        {
            if (!_regions.TryGetValue(name, out var region))
                _regions[name] = region = new Region(name);
            return region;
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType) => Register(regionName, () => _container.Resolve(viewType));

        /// <summary>The view is the one registered for navigation under viewName.</summary>
        public IRegionManager RegisterViewWithRegion(string regionName, string viewName) => Register(regionName, () => _container.Resolve(typeof(object), viewName));

        IRegionManager Register(string regionName, Func<object> create)
        {
            if (!_registered.TryGetValue(regionName, out var list))
                _registered[regionName] = list = new List<Func<object>>();
            list.Add(create);
            if (Get(regionName).Host != null)
                Get(regionName).Add(create());
            return this;
        }

        /// <summary>
        /// source is "ViewName" or "ViewName?query"; the view comes from its navigation
        /// registration. An unknown name fails quietly, as Prism's navigation does.
        /// </summary>
        public void RequestNavigate(string regionName, string source)
        {
            // The query after ? is dropped and no INavigationAware method is called; Prism passes
            // the query as NavigationParameters to OnNavigatedTo.
            var name = source.Split('?')[0];
            if (!((IContainerRegistry)_container).IsRegistered(typeof(object), name)) return;
            var region = Get(regionName);
            // Earlier views are removed; Prism keeps them in the region, deactivated, and may
            // reuse one that accepts the navigation.
            region.RemoveAll();
            region.Add(_container.Resolve(typeof(object), name));
        }

        void Attach(string name, object host)
        {
            var region = Get(name);
            region.Attach(host);
            if (_registered.TryGetValue(name, out var list))
                foreach (var create in list)
                    region.Add(create());
        }

        static RegionManager Current => ContainerLocator.Container?.Resolve<IRegionManager>() as RegionManager;

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ContentControl host && e.NewValue is string name)
                Current?.Attach(name, host);
        }

        public static readonly DependencyProperty RegionContextProperty = DependencyProperty.RegisterAttached(
            "RegionContext", typeof(object), typeof(RegionManager), new PropertyMetadata(null, OnRegionContextChanged));

        public static object GetRegionContext(DependencyObject obj) => obj.GetValue(RegionContextProperty);

        public static void SetRegionContext(DependencyObject obj, object value) => obj.SetValue(RegionContextProperty, value);

        static void OnRegionContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var name = GetRegionName(d);
            var manager = Current;
            if (name != null && manager != null)
                manager.Get(name).ContextChanged(e.NewValue);
        }
    }

    public static class RegionContext
    {
        static readonly DependencyProperty ObservableContextProperty = DependencyProperty.RegisterAttached(
            "ObservableContext", typeof(ObservableObject<object>), typeof(RegionContext));

        public static ObservableObject<object> GetObservableContext(DependencyObject view)
        {
            var context = (ObservableObject<object>)view.GetValue(ObservableContextProperty);
            if (context == null)
                view.SetValue(ObservableContextProperty, context = new ObservableObject<object>());
            return context;
        }
    }
}
