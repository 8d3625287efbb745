/*
 * Shows the uninstall confirmation page: a shield icon, an optional warning and Cancel, Back and
 * Uninstall buttons. Button visibility and the warning text are recomputed each time the page's
 * visibility changes. Navigation itself is handed to the shared setup view.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for UninstallVerificationUserConstrol.xaml
    /// </summary>
    public partial class UninstallVerificationUserConstrol : WixInstallBA.UserControlBase
    {
        /// <summary>
        /// The shield starts collapsed and is shown only when the system shield icon converts to a
        /// non-null image, so a failed conversion leaves no empty image slot.
        /// </summary>
        public UninstallVerificationUserConstrol()
        {
            InitializeComponent();

            ShieldIcon.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Media.Imaging.BitmapImage shieldImage = Util.GetSystemImage(System.Drawing.SystemIcons.Shield);
            if (null != shieldImage)
            {
                ShieldIcon.Source = shieldImage;
                ShieldIcon.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Runs both when the page appears and when it disappears, so the button setup below
        /// happens on every toggle. The Cancel button is made visible only in the branch where a
        /// back page exists.
        /// </summary>
        void UninstallVerificationPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsBackPage)
            {
                UninstallVerificationPageBackButton.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                UninstallVerificationPageCancelButton.Visibility = System.Windows.Visibility.Visible;
                UninstallVerificationPageBackButton.Visibility = System.Windows.Visibility.Visible;
            }

            // Only Hidden stops the handler here, so the warning is refreshed on every other
            // visibility change.
            if (UninstallVerificationPage.Visibility == System.Windows.Visibility.Hidden)
                return;

            // A missing or empty BeWarningOnUninstall variable hides both the warning text and its
            // image. Otherwise the variable's value becomes the text.
            if (String.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeWarningOnUninstall")))
            {
                warningMessageTextBlock.Visibility = System.Windows.Visibility.Hidden;
                warningImage.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                warningMessageTextBlock.Visibility = System.Windows.Visibility.Visible;
                warningImage.Visibility = System.Windows.Visibility.Visible;
                warningMessageTextBlock.Text = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeWarningOnUninstall");
            }
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancelling is delegated unchanged to the setup view.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }
        private void ButtonClick_PageChangeUnInstall(object sender, RoutedEventArgs e)
        {
            // Disabled before navigation so further clicks cannot start the progress page again.
            UninstallButton.IsEnabled = false;
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }
    }
}
