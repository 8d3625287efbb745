/*
 * Sets up the install-directory page in a variant that also shows a system shield icon next to its
 * controls. The constructor tries to load the shield image and attaches fresh directory-settings
 * and language-selection view models. It then fills the license sentence from a brace-delimited
 * resource string: text, an XML fragment whose Name attribute labels the hyperlink, then more
 * text. The EULA checkbox state is handed to the shared setup view's button pane on page entry and
 * on every click. The hyperlink opens the license document by mouse or by Space or Enter.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for InstallDirectoryOnlySelectionUserControl.xaml
    /// </summary>
    public partial class InstallDirectoryOnlySelectionUserControl : UserControlBase
    {
        public InstallDirectoryOnlySelectionUserControl()
        {
            InitializeComponent();
            // The icon starts collapsed and becomes visible only once an image is obtained, so a
            // null result leaves no empty image slot on the page.
            this.ShieldIcon.Visibility = System.Windows.Visibility.Collapsed;
            var bitmapImage = Util.GetSystemImage(SystemIcons.Shield);
            if (bitmapImage != null)
            {
                this.ShieldIcon.Source = bitmapImage;
                this.ShieldIcon.Visibility = System.Windows.Visibility.Visible;
            }
            this.DataContext = new InstallDirectorySettings();
            this.MultiLingualSupport.DataContext = new LanguageSelectionViewModel();

            var d = Properties.Resources.AcceptCheckBoxCompanionApp_Title;
            if (!string.IsNullOrEmpty(d))
            {
                var result = d.Split(new[] { '{', '}' });

                if (result.Length > 0) LicensingAgreement_Text1.Text = result[0];
                if (result.Length > 1)
                {
                    try
                    {
                        var xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(result[1]);
                        if (xmlDocument.DocumentElement != null)
                            LicensingAgreement_HyperLink.Text = xmlDocument.DocumentElement.GetAttribute("Name");
                    }
                    catch
                    {
                    }
                }

                if (result.Length > 2) LicensingAgreement_Text2.Text = result[2];

            }
        }

        private void InstallDirectorySelectionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            if (value)
            {
                bool isChecked = EulaAcceptedCheckBox.IsChecked ?? false;
            }
        }

        public override void PageAnimatingToVisible()
        {
            bool isChecked = EulaAcceptedCheckBox.IsChecked ?? false;
            // Passes false here but true from the click handler; in both cases the checkbox state
            // decides the button pane.
            WixInstallBA.WixInstallBA.SetupView.CollapseButtonPane(isChecked, InstallDirectorySetupButtonPage, false);
        }

        public override void PageAnimatingToHide()
        {
            // Nothing to be done
        }

        private void EulaAcceptedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var source = sender as CheckBox;
            WixInstallBA.WixInstallBA.SetupView.CollapseButtonPane(source.IsChecked ?? false, InstallDirectorySetupButtonPage, true);
        }

        private void LicensingAgreement_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.LaunchLicenseAgreementDocument(sender);
        }

        private void LicensingAgreement_HyperLink_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                this.LaunchLicenseAgreementDocument(sender);
            }
        }
    }
}
