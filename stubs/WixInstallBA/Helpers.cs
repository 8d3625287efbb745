// Stand-in for WixInstallBA's helpers that SetupPagesLib calls: change notification, commands,
// the help document, the session mutex, the proxy check and the registry views.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace WixInstallBA
{
    public class SetupNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class RelayCommand : ICommand
    {
        readonly Action<object> m_execute;

        public RelayCommand(Action<object> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }

    /// <summary>
    /// The help document is the file that the BeHelpDocument variable names.
    /// </summary>
    public static class BAHelpDocument
    {
        static string DocumentPath
        {
            get { return WixInstallBA.SetupModel.SafeStringVariable("BeHelpDocument"); }
        }

        public static bool IsHelpDocument()
        {
            return File.Exists(DocumentPath);
        }

        public static void Launch()
        {
            if (IsHelpDocument())
            {
                Process.Start(DocumentPath);
            }
        }

        /// <summary>
        /// The stand-in opens the help document itself rather than its package cache page.
        /// </summary>
        public static void LaunchPackageCacheHelpPageChild()
        {
            Launch();
        }
    }

    /// <summary>
    /// The mutex that one running setup holds for its session.
    /// </summary>
    public static class SessionMutex
    {
        static Mutex s_mutex;

        public static Mutex GetSessionMutex()
        {
            if (s_mutex == null)
            {
                s_mutex = new Mutex(true, "WixInstallBA.SessionMutex");
            }
            return s_mutex;
        }
    }

    /// <summary>
    /// Checks that the address in the BeConnectionCheckUrl variable answers through the system
    /// proxy; a proxy that asks for credentials raises ProxyAuthenticationNeeded.
    /// </summary>
    public class ResolveExternalPayload
    {
        public static readonly ResolveExternalPayload INSTANCE = new ResolveExternalPayload();

        public event EventHandler ProxyAuthenticationNeeded;

        public bool IsInternet { get; private set; }

        /// <summary>
        /// Throws the WebException of a failed request, after raising ProxyAuthenticationNeeded
        /// when the answer was 407.
        /// </summary>
        public void TryBUDDIConnection(NetworkCredential credential)
        {
            IsInternet = false;
            WebRequest request = WebRequest.Create(WixInstallBA.SetupModel.SafeStringVariable("BeConnectionCheckUrl"));
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.Proxy.Credentials = credential;
            try
            {
                using (request.GetResponse())
                {
                    IsInternet = true;
                }
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "The proxy asks for credentials");
                ProxyAuthenticationNeeded?.Invoke(this, EventArgs.Empty);
                throw;
            }
        }
    }

    public enum REGOPTIONS
    {
        KEY_READ = 0x20019
    }

    /// <summary>
    /// A registry key opened in the 32-bit or the 64-bit view.
    /// </summary>
    public class RegistryKeyX
    {
        readonly RegistryKey m_key;

        RegistryKeyX(RegistryKey key)
        {
            m_key = key;
        }

        public static RegistryKeyX LocalMachine64
        {
            get { return OpenLocalMachine(RegistryView.Registry64); }
        }

        public static RegistryKeyX LocalMachine32
        {
            get { return OpenLocalMachine(RegistryView.Registry32); }
        }

        static RegistryKeyX OpenLocalMachine(RegistryView view)
        {
            try
            {
                return new RegistryKeyX(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Null when the key does not exist. KEY_READ, the only option, opens it read-only.
        /// </summary>
        public RegistryKeyX OpenSubKey(string name, REGOPTIONS options)
        {
            RegistryKey key = m_key.OpenSubKey(name, false);
            return key == null ? null : new RegistryKeyX(key);
        }

        public object GetValue(string name)
        {
            return m_key.GetValue(name);
        }
    }
}
