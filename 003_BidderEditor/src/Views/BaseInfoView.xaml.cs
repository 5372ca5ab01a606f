/*
 * Code-behind that loads the base info XAML and adds a bool ShowHint dependency property,
 * defaulting to true, which can be set from XAML or through bindings.
 */
using BidderEditor.ViewModels;
using Core.Model;
using System.Windows;
using System.Windows.Controls;

namespace BidderEditor.Views
{
    public partial class BaseInfoView : UserControl
    {
        public BaseInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 是否显示提示 
        /// </summary>
        public static readonly DependencyProperty ShowHintProperty =
        DependencyProperty.Register("ShowHint", typeof(bool), typeof(BaseInfoView),
        new PropertyMetadata(true, OnShowHintChanged));

        /// <summary>
        /// Runs only when the effective value changes, and the sender is always a BaseInfoView;
        /// writing the same value back through ShowHint raises no further change, so this does not
        /// recurse.
        /// </summary>
        private static void OnShowHintChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            BaseInfoView wnd = sender as BaseInfoView;
            if (e.NewValue != null)
                wnd.ShowHint = (bool)e.NewValue;
        }

        public bool ShowHint
        {
            get { return (bool)GetValue(ShowHintProperty); }
            set { SetValue(ShowHintProperty, value); }
        }
    }
}
