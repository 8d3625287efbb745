/*
 * Fills the error text once, at construction, from the CantUninstall resource formatted with the
 * BundleCoreProductName variable read through SafeStringVariable.
 */
namespace SetupPagesLib
{
    using System.Windows;
    using SetupPagesLib.Properties;
    using WixInstallBA;
    using WixInstallBA = global::WixInstallBA;

    /// <summary>
    /// Interaction logic for UpdateErrorControl.xaml
    /// </summary>
    public partial class UpdateErrorControl : UserControlBase
    {
        public UpdateErrorControl()
        {
            InitializeComponent();
            UpdateErrorTextBlock.Text = string.Format(Properties.Resources.UpdateErrorControl_CantUninstall, 
                WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BundleCoreProductName"));
        }
    }
}
