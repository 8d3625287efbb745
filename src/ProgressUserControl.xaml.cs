/*
 * Progress page whose cancel handler hands the click to the shared setup view's cancel handling.
 */
using WixInstallBA;
using System.Windows;
using System.Windows.Forms.VisualStyles;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for ProgressUserControl.xaml
    /// </summary>
    public partial class ProgressUserControl : UserControlBase
    {
        public ProgressUserControl()
        {
            InitializeComponent();
        }

        public void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }
    }
}
