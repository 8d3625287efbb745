/*
 * Turns the external payload resolver's proxy-authentication event into a bindable flag. The
 * constructor logs and then subscribes to the shared ResolveExternalPayload instance, and the
 * first event raised sets IsProxyAuthenticationNeeded and notifies listeners.
 */
namespace SetupPagesLib
{
    using System.Threading;
    using WixInstallBA;
    using WixInstallBA = global::WixInstallBA;

    internal class ProxyAuthenticationNeeded : SetupNotifyPropertyChanged
    {
        public bool IsProxyAuthenticationNeeded
        {
            get { return _isProxyAuthenticationNeeded; }
            set { _isProxyAuthenticationNeeded = value; }
        }
        private bool _isProxyAuthenticationNeeded;

        public static AutoResetEvent are = new AutoResetEvent(false);
        
        public ProxyAuthenticationNeeded()
        {
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "Register callbak=ProxySettingsPage");
            ResolveExternalPayload.INSTANCE.ProxyAuthenticationNeeded += ProxyAuthenticationNeededCallBack;
        }

        private void ProxyAuthenticationNeededCallBack(object sender, System.EventArgs e)
        {
            // Once the flag is set, later events are ignored, so listeners get a single change
            // notification. Setting the property directly raises no notification at all.
            if (IsProxyAuthenticationNeeded)
            {
                return;
            }
            _isProxyAuthenticationNeeded = true;
            OnPropertyChanged("IsProxyAuthenticationNeeded");
        }
    }
}
