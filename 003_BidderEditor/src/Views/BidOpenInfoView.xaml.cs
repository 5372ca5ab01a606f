/*
 * Code-behind that loads the bid-opening info XAML and exposes a bool ShowHint dependency
 * property, true by default, that a host or binding can change.
 */
using System.Windows;
using System.Windows.Controls;

namespace BidderEditor.Views
{
    public partial class BidOpenInfoView : UserControl
    {
        public BidOpenInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 是否显示提示 
        /// </summary>
        public static readonly DependencyProperty ShowHintProperty =
        DependencyProperty.Register("ShowHint", typeof(bool), typeof(BidOpenInfoView),
        new PropertyMetadata(true, OnShowHintChanged));

        /// <summary>
        /// The property system calls this only after a real change; passing the already-current
        /// value back through ShowHint triggers no second callback.
        /// </summary>
        private static void OnShowHintChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            BidOpenInfoView wnd = sender as BidOpenInfoView;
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
