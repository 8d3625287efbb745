/*
 * Sets up an install-directory page where the user must accept the license before going on. The
 * constructor gives the page its own directory-settings and language-selection view models. It
 * then splits a license-acceptance resource string on braces into leading text, an XML fragment
 * whose Name attribute becomes the hyperlink label, and trailing text. The EULA checkbox state is
 * passed to the shared setup view's button pane when the page is about to appear and again on each
 * click. The hyperlink opens the license document on mouse down, Space or Enter.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for BasicInstallDirectorySelectionUserControl.xaml
    /// </summary>
    public partial class BasicInstallDirectorySelectionUserControl : WixInstallBA.UserControlBase
    {
        public BasicInstallDirectorySelectionUserControl()
        {
            InitializeComponent();
            this.DataContext = new InstallDirectorySettings();
            // Giving the language selector its own DataContext stops it from inheriting the
            // directory settings set just above.
            this.MultiLingualSupport.DataContext = new LanguageSelectionViewModel();

            var d = SetupPagesLib.Properties.Resources.AcceptCheckBoxCompanionApp_Title;
            if (!string.IsNullOrEmpty(d))
            {
                // Example: "Accept the {<a Name=\"terms\"/>} now" splits into "Accept the ", "<a
                // Name=\"terms\"/>" and " now". A string with no braces yields one part, so only
                // the first text is set, and parts past the third are ignored.
                var result = d.Split(new[] { '{', '}' });

                if (result.Length > 0) LicensingAgreement_Text1.Text = result[0];
                if (result.Length > 1)
                {
                    try
                    {
                        var xmlDocument = new XmlDocument();
                        // LoadXml throws on a malformed fragment; the empty catch then leaves the
                        // hyperlink label unchanged, while the outer text parts are still filled.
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
