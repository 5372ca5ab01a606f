/*
 * Backs a WPF user control whose constructor loads the XAML and sets a new
 * CertificateQrCodeViewModel, built from the container, code type and parameters, as its data
 * context.
 */
using Prism.Ioc;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Security.Selbero
{
    /// <summary>
    /// CertificateQrCodeView.xaml 的交互逻辑
    /// </summary>
    public partial class CertificateQrCodeView : UserControl
    {
        public CertificateQrCodeView(IContainerProvider containerProvider, int qrCodeType, Dictionary<string, string> param)
        {
            InitializeComponent();
            this.DataContext = new CertificateQrCodeViewModel(containerProvider, qrCodeType, param);
        }
    }
}
