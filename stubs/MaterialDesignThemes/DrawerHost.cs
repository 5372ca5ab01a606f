// Stand-in for MaterialDesignThemes' DrawerHost (not served here): a content control with a top
// drawer that OpenDrawerCommand / CloseDrawerCommand (parameter Dock.Top) show and hide.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Only a top drawer exists in this stub; the library's DrawerHost also has left, right and
    /// bottom drawers, each with its own content and open property.
    /// </summary>
    public class DrawerHost : ContentControl
    {
        public static readonly RoutedCommand OpenDrawerCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseDrawerCommand = new RoutedCommand();

        public static readonly DependencyProperty TopDrawerContentProperty = DependencyProperty.Register(
            nameof(TopDrawerContent), typeof(object), typeof(DrawerHost));

        public static readonly DependencyProperty IsTopDrawerOpenProperty = DependencyProperty.Register(
            nameof(IsTopDrawerOpen), typeof(bool), typeof(DrawerHost));

        public object TopDrawerContent
        {
            get => GetValue(TopDrawerContentProperty);
            set => SetValue(TopDrawerContentProperty, value);
        }

        public bool IsTopDrawerOpen
        {
            get => (bool)GetValue(IsTopDrawerOpenProperty);
            set => SetValue(IsTopDrawerOpenProperty, value);
        }

        public DrawerHost()
        {
            CommandBindings.Add(new CommandBinding(OpenDrawerCommand, (s, e) => Set(e.Parameter, true)));
            CommandBindings.Add(new CommandBinding(CloseDrawerCommand, (s, e) => Set(e.Parameter, false)));
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var drawer = new FrameworkElementFactory(typeof(ContentPresenter));
            drawer.SetValue(DockPanel.DockProperty, Dock.Top);
            drawer.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding(nameof(TopDrawerContent)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            // Opening just toggles Visibility here, with no slide or overlay over the content as
            // the library shows.
            drawer.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(IsTopDrawerOpen)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            panel.AppendChild(drawer);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(DrawerHost)) { VisualTree = panel };
        }

        void Set(object dock, bool open)
        {
            if (dock == null || (dock is Dock d && d == Dock.Top))
                IsTopDrawerOpen = open;
        }
    }
}
