/*
 * Code-behind for a setup page whose radio buttons choose between a local-only configuration and a
 * shared configuration with a local one. The constructor gives the view its own
 * WorkSpacesViewModel. RadioButtonChecked shows the local grid for either choice and the shared
 * grid only for the shared choice. Cancel is passed on to the installer's shared SetupView.
 */
#region ConverstionProvider

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using WixInstallBA;

#endregion

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for CompanionProductConfigurationSettingsUserControl.xaml
    /// </summary>
    public partial class CompanionProductConfigurationSettingsUserControl 
    {
        #region Constructor
        /// <summary>
        /// Initialize component
        /// </summary>
        public CompanionProductConfigurationSettingsUserControl()
        {
            // Initialize Component
            InitializeComponent();
            // Each control instance gets a fresh view model, so XAML bindings on this page resolve
            // against it rather than an inherited context.
            this.DataContext = new WorkSpacesViewModel();
        }

        /// <summary>
        /// This function shows the configuration grids that belong to the checked radio button.
        /// </summary>
        /// <param name="sender"> sender of the event</param>
        /// <param name="e">event arguments</param>
        void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Local-only is tested first and returns early, so the shared grid is hidden for
                // that choice; if neither button is checked, both grids keep their current
                // visibility.
                if (RbLocalConfigOnly.IsChecked == true)
                {
                    gridLocalConfigOnly.Visibility = Visibility.Visible;
                    gridSharedConfigurationOnly.Visibility = Visibility.Collapsed;
                    return;
                }

                if (RbSharedWithLocalConfig.IsChecked == true)
                {
                    gridLocalConfigOnly.Visibility = Visibility.Visible;
                    gridSharedConfigurationOnly.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                // Errors are written only to debug output and are not rethrown to the event
                // caller.
                Debug.WriteLine(exception.Message);
            }
        }
        #endregion
        #region Button Events
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }
        #endregion
    }
}
