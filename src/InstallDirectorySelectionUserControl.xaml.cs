/*
 * Sets up the install directory page. The constructor shows the system shield icon when one is
 * available, binds an InstallDirectorySettings view model, and splits a licensing resource string
 * into the text, link and text pieces of the agreement line. The EULA checkbox drives the button
 * pane through SetupView.CollapseButtonPane. The pane stays collapsed while the box is unchecked,
 * both when the page appears and when it hides, and it follows the box on each click. Link
 * handlers react to a mouse press or to Space/Return. The install button sets a skip flag before
 * it moves on to the progress page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using SetupPagesLib.Properties;
using Visibility = System.Windows.Visibility;
using WixInstallBA;

namespace SetupPagesLib
    {
    /// <summary>
    /// A user control for selection of install directory
    /// </summary>
    public partial class InstallDirectorySelectionUserControl : WixInstallBA.UserControlBase
        {
        /// <summary>
        /// Stays true until the first PageAnimatingToVisible call that reaches the collapse step,
        /// so only that first collapse is done without animation.
        /// </summary>
        bool m_firstTimeLoad = true;

        /// <summary>
        /// Constructor for InstallDirectorySelectionUserControl
        /// </summary>
        public InstallDirectorySelectionUserControl()
            {
            InitializeComponent();

            // The icon is collapsed first, so it takes no layout space when no shield image can be
            // obtained. It becomes visible only after a non-null image is set.
            ShieldIcon.Visibility = Visibility.Collapsed;
            BitmapImage MyShieldIcon = Util.GetSystemImage(System.Drawing.SystemIcons.Shield);
            if (MyShieldIcon != null)
                {
                ShieldIcon.Source = (ImageSource)MyShieldIcon;
                ShieldIcon.Visibility = Visibility.Visible;
                }

            DataContext = new InstallDirectorySettings();
            
            string LicensingAgreementText = Properties.Resources.AcceptCheckBoxCompanionApp_Title;
            if (!String.IsNullOrEmpty(LicensingAgreementText))
                {
                char[] lincensingArgeementSplitter = {'{', '}' };
                // Splitting on both braces turns a value such as "Accept {<a Name="EULA"/>} now"
                // into three parts: plain text, an XML fragment and trailing text. Any parts
                // beyond the third are ignored.
                String[] LicensingAgreementParts = LicensingAgreementText.Split(lincensingArgeementSplitter);
                if (LicensingAgreementParts.Length > 0)
                    {
                    LicensingAgreement_Text1.Text = LicensingAgreementParts[0];
                    }
                if (LicensingAgreementParts.Length > 1)
                    {
                    try
                        {
                        // Only the Name attribute of the fragment's root element becomes the link
                        // text. A fragment that fails to parse leaves the link text unchanged.
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(LicensingAgreementParts[1]);
                        if (doc.DocumentElement != null)
                            LicensingAgreement_HyperLink.Text = doc.DocumentElement.GetAttribute("Name");
                        }
                    catch {}
                    }
                if (LicensingAgreementParts.Length > 2)
                    {
                    LicensingAgreement_Text2.Text = LicensingAgreementParts[2];
                    }
            }


            }

        void InstallDirectorySelectionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
        }

        /// <summary>
        /// Method that gets called just before this User Control is going to be displayed.
        /// </summary>
        public override void PageAnimatingToVisible()
            {
            // Comparing with true treats an indeterminate (null) checkbox as unchecked. When the
            // box is already checked, the pane is left as it is.
            bool enableInstallButton = EulaAcceptedCheckBox.IsChecked == true ? true : false;
            if (enableInstallButton)
                return;

            InstallDirectorySetupButtonPage.VerticalAlignment = VerticalAlignment.Top;
            // The third argument is false on the first showing and true afterwards.
            WixInstallBA.WixInstallBA.SetupView.CollapseButtonPane(false, InstallDirectorySetupButtonPage, !m_firstTimeLoad);
            m_firstTimeLoad = false;
            }
            /// <summary>
            /// Method that gets called when this User Control is about to be hidden.
            /// </summary>
            public override void PageAnimatingToHide()
            {
            InstallDirectorySetupButtonPage.VerticalAlignment = VerticalAlignment.Top;
            WixInstallBA.WixInstallBA.SetupView.CollapseButtonPane(false, InstallDirectorySetupButtonPage, true);   // we always animate the hiding, because showing is deferred until eula acceptance is checked
            }

        private void EulaAcceptedCheckBox_Click(object sender, RoutedEventArgs e)
            {
            CheckBox ch = sender as CheckBox;
            if (ch == null)
                return;

            // The new checked state is passed as the first argument, and the change is always
            // animated.
            bool enableInstallButton = ch.IsChecked.Value;
            WixInstallBA.WixInstallBA.SetupView.CollapseButtonPane(enableInstallButton, InstallDirectorySetupButtonPage, true);
            }

        private void timerEvent(object sender, EventArgs args)
            {
            EulaAcceptedCheckBox.IsEnabled = true;
            }

        private void LicensingAgreement_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
            {
            LaunchLicenseAgreementDocument(sender);
            }
        private void LicensingAgreement_HyperLink_KeyDown(object sender, KeyEventArgs e)
            {
            // Space or Return lets keyboard users trigger the link the same way as a mouse press.
            if (e.Key == Key.Space || e.Key == Key.Return)
                {
                LaunchLicenseAgreementDocument(sender);
                }
            }

        private void CustomWorkSpaces_HyperLink_MouseDown(object sender, MouseButtonEventArgs e)
            {
            WorkSpaceConfigurePage();
            }
        private void CustomWorkSpaces_HyperLink_KeyDown(object sender, KeyEventArgs e)
            {
            if (e.Key == Key.Space || e.Key == Key.Return)
                {
                WorkSpaceConfigurePage();
                }
            }

        private void WorkSpaceConfigurePage()
            {
            Grid pageGrid = WixInstallBA.WixInstallBA.SetupView.GetPageByName(PPCustomWorkSpaces.CUSTOM_WORKSPACE_PAGE_NAME);
            // When no page with this name exists, the link does nothing.
            if (pageGrid == null)
                {
                return;
                }
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(this, null, pageGrid, true);
            }
        private void Button_ClickPageChangeInstall(System.Object sender, System.Windows.RoutedEventArgs e)
            {
            // The flag is written before the page change starts.
            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("BeSkipFeatureConfigDialog", "1");
            ButtonClick_PageChange_ProgressPage(sender, e);
            }
        }
}
