/*
 * Hosts the layout-settings page: it binds a new LayoutSettingsPageDataContext and maps the
 * checked display-mode radio button onto the model's LayoutUIMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for DeploymentImageSettingsControl.xaml
    /// </summary>
    public partial class DeploymentImageSettingsUserControl : UserControlBase
    {
        #region Constructor
        public DeploymentImageSettingsUserControl()
            : base()
        {
            this.InitializeComponent();
            this.DataContext = new LayoutSettingsPageDataContext();
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Acts only on the button being checked, and matches on the control's exact Name. A button
        /// with any other name leaves LayoutUIMode unchanged.
        /// </summary>
        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
          
            if ((bool)rb.IsChecked)
            {
                if (rb.Name.Equals("RadioButtonFullUI"))
                {
                    WixInstallBA.WixInstallBA.SetupModel.LayoutUIMode = Display.Full;
                }
                else if (rb.Name.Equals("RadioButtonPassiveUI"))
                {
                    WixInstallBA.WixInstallBA.SetupModel.LayoutUIMode = Display.Passive;
                }
                else if (rb.Name.Equals("RadioButtonNoUI"))
                {
                    WixInstallBA.WixInstallBA.SetupModel.LayoutUIMode = Display.None;
                }
            }            
        }
        #endregion Events
    }
}
