/*
 * Shows a modal proxy-credentials page when network access needs proxy authentication, and retries
 * the connection with the entered credentials. The constructor binds a dependency property to a
 * ProxyAuthenticationNeeded flag, so each flag change raises the callback that opens the page.
 * That callback first polls, for a bounded time, until the setup view's current page is the
 * progress page. A source-resolve failure also opens the page unless it is already visible. A
 * successful retry signals the shared ProxyAuthenticationNeeded.are handle and closes the modal
 * page; any exception clears the password and shows a retry message.
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for ProxySettingsUserControl.xaml
    /// </summary>
    public partial class ProxySettingsUserControl : UserControlBase
    {
        /// <summary>
        /// Bound to IsProxyAuthenticationNeeded on the DataContext; each value change shows the
        /// proxy page. It starts as false, the flag's own first value, so binding it shows nothing.
        /// </summary>
        public static readonly DependencyProperty ProxySettingsNeededProperty = DependencyProperty.Register("IsProxyAuthenticationNeededProperty", typeof(object), typeof(ProxySettingsUserControl), new PropertyMetadata(false, IsProxyAuthenticationNeededChangedCallBack));

        public object IsProxyAuthenticationNeededProperty
        {
            get { return GetValue(ProxySettingsNeededProperty); }
            set { SetValue(ProxySettingsNeededProperty, value); }
        }

        public ProxySettingsUserControl() : base()
        {
            InitializeComponent();
            // This page's DataContext is a new ProxyAuthenticationNeeded rather than the setup
            // view model, so the binding below watches only this object's flag.
            DataContext = new ProxyAuthenticationNeeded();
            var pathNeeded = new PropertyPath("IsProxyAuthenticationNeeded", null);
            var setBindingNeeded = new Binding() { Path = pathNeeded, Source = this.DataContext };
            this.SetBinding(ProxySettingsNeededProperty, setBindingNeeded);
        }

#pragma warning disable S2696 // Instance methods should not write to "static" fields
        private void ResolveSourceFailed(object sender, System.EventArgs e)
        {
            // Can happen after Authentication initiated...
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "ProxySettingsPage::ResolveSourceFailed Failed to resolve source");
            if (ProxySettingsPage.Visibility == Visibility.Visible) return; // Already set
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(null, null, ProxySettingsPage, false);
        }

        private void ButtonClick_RetryConnection(object sender, RoutedEventArgs e)
        {
            // Any exception from the attempt lands in the catch, not only rejected credentials. A
            // call that returns with IsInternet false changes nothing on screen.
            try
            {
                var resolveExternalPayLoad = ResolveExternalPayload.INSTANCE;
                resolveExternalPayLoad.TryBUDDIConnection(new NetworkCredential(ProxyUserName.Text, ProxyPassword.Password));
                if (resolveExternalPayLoad.IsInternet)
                {
                    ProxyAuthenticationNeeded.are.Set();                 // Lets the Installation Engine to proceed...
                    WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(sender, e, ProxySettingsPage, true);
                }
            }
            catch
            {
                // Invalid Credentials: Try again in same Page to retype proxy credentials...
                ProxyPassword.Password = string.Empty;
                ProxyCredentialsRetryMessage.Visibility = Visibility.Visible;
            }
        }

        private static void CheckAndWaitForProgressPageAsLastPage()
        {
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Wait for CheckAndWaitForProgressPageAsLastPage");
            // The loop is capped at 5000 passes of Sleep(1). Each sleep lasts at least about a
            // millisecond, so giving up takes roughly five seconds or more.
            uint waitCount = 5000; // NOT using Timer, 5 seconds should be fine...
            uint retry = 0;
            while (true)
            {
                retry++;
                // With no progress page or no current page, the method returns without waiting.
                if (WixInstallBA.WixInstallBA.SetupView.ProgressPage == null) return;
                if (WixInstallBA.WixInstallBA.SetupView.CurrentPage == null) return;
                // The loop stops as soon as the names match, or on pass 5001.
                if (WixInstallBA.WixInstallBA.SetupView.CurrentPage.Name == WixInstallBA.WixInstallBA.SetupView.ProgressPage.Name || retry > waitCount) break;
                Thread.Sleep(1); // Essential as its loop without delay
            }
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Wait Completed for CheckAndWaitForProgressPageAsLastPage");
        }

        private static void IsProxyAuthenticationNeededChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProxySettingsUserControl pSuc = d as ProxySettingsUserControl;
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Display Page=ProxySettingsPage");
            // If the setup view isn't created yet, or the object isn't this control, the page is
            // only logged as not shown.
            if (WixInstallBA.WixInstallBA.SetupView != null && pSuc != null)
            {
                // Make sure the Progress Page is already rendered & ready...
                CheckAndWaitForProgressPageAsLastPage();
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(null, null, pSuc.ProxySettingsPage, false);
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Display called Page=ProxySettingsPage");
            }
            else
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Cannot Display Page=ProxySettingsPage");
            }
        }
#pragma warning restore S2696 // Instance methods should not write to "static" fields
    }
}
