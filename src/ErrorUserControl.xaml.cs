/*
 * Shows the installer's error page and reacts to the bound install state. When the data context
 * changes, a new binding ties a dependency property to that context's InstallState, and each
 * change of the bound value runs the static callback. When the state is Error, the callback
 * disables cancel, points the error-report link at the setup log, and switches the shared setup
 * view to this control's error page. On every change that reaches it, the callback also logs the
 * result code and shows or hides the knowledge-base text. The click handlers open the link targets
 * or an Explorer window on the zipped logs.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Error UserControl for managing the error page
    /// </summary>
    public partial class ErrorUserControl : UserControlBase
    {

        /// <summary>
        /// Registered under the name "InstallState" with default Unknown; WPF runs the callback
        /// only when the bound value differs from the current one, so a first binding that yields
        /// Unknown triggers nothing.
        /// </summary>
        public static readonly DependencyProperty ErrorUserControlProperty =
        DependencyProperty.Register("InstallState", typeof(InstallState), typeof(ErrorUserControl), new PropertyMetadata(InstallState.Unknown, IsErrorOccuredCallBack));

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorUserControl"/> class
        /// </summary>
        public ErrorUserControl()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Method ErrorPage_DataContextChanged checks the DataContextChanged event argument
        /// </summary>
        /// <param name="sender">instance of the sender</param>
        /// <param name="e">instance of the event emitted when the DataContext changed</param>
        private void ErrorPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Source is the current DataContext object itself, so the binding stays on that
            // object; a later context change needs a new binding, which this handler makes each
            // time.
            var installStateBinding = new Binding()
            {
                Path = new PropertyPath("InstallState"),
                Source = this.DataContext
            };
            // SetBinding replaces any earlier binding on the property, so only the newest data
            // context drives the callback.
            this.SetBinding(ErrorUserControlProperty, installStateBinding);
        }

        /// <summary>
        /// Callback when DataContext changed
        /// </summary>
        /// <param name="d">instance of the this</param>
        /// <param name="e">instance of the event emitted when the DataContext changed</param>
        private static void IsErrorOccuredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as ErrorUserControl;
            // The callback can fire before the shared setup view exists; it then returns and
            // leaves the page unchanged.
            if (sender == null || WixInstallBA.WixInstallBA.SetupView == null)
            {
                return;
            }

            var vm = sender.DataContext as SetupViewModel;

            if (vm == null)
            {
                return;
            }

            // Only the Error state switches to the error page; any other state still goes on to
            // logging and the knowledge-base layout below.
            if (vm.InstallState == InstallState.Error)
            {
                vm.IsCancelEnabled = false;
                sender.HyperLinkErrorReport.NavigateUri = new Uri(WixInstallBA.WixInstallBA.SetupModel.LogFilePath);
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(null, null, sender.ErrorPage, false);
            }

            // Runs for every state change that gets past the null checks, not only for errors.
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, String.Format("ErrorPage Code: {0}", WixInstallBA.WixInstallBA.SetupModel.Result.ToString()));

            // A result of -2 shows the knowledge-base text and points its link at the model's
            // requirement URL; any other result collapses that text.
            if (WixInstallBA.WixInstallBA.SetupModel.Result == -2)
            {
                sender.KbReqUrl.NavigateUri = new Uri(WixInstallBA.WixInstallBA.SetupModel.KBRequirementUrl);
                sender.KbTblock.Visibility = Visibility.Visible;
                sender.ErrorMessageTextBlock.TextAlignment = TextAlignment.Left;
                // UpdateLayout forces a layout pass at once, so the visibility change is applied
                // before the page is shown.
                sender.UpdateLayout();
            }
            else
            {
                sender.KbTblock.Visibility = Visibility.Collapsed;
                sender.ErrorMessageTextBlock.TextAlignment = TextAlignment.Left;
                sender.UpdateLayout();
            }
        }

        #endregion Public Methods

        #region Event Handlers

        private void HyperLinkErrorReport_Click(object sender, RoutedEventArgs e)
        {
            // An empty link target ends the handler without launching anything.
            if (String.IsNullOrEmpty(this.HyperLinkErrorReport.NavigateUri.ToString()))
            {
                return;
            }

            // Process.Start receives the URI string, and the system handler for that kind of
            // target opens it.
            Process.Start(this.HyperLinkErrorReport.NavigateUri.ToString());
        }

        private void KbReqUrl_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.KbReqUrl.NavigateUri.ToString()))
            {
                return;
            }

            Process.Start(this.KbReqUrl.NavigateUri.ToString());
        }

        private void HyperLinkZipAllLogFiles_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SetupViewModel;

            if (vm == null)
            {
                return;
            }

            // If the zip file is absent, the click does nothing.
            if (System.IO.File.Exists(vm.ZipPathAllLogFiles))
            {
                // Explorer's /Select switch opens the containing folder with the file highlighted,
                // and the quotes keep paths with spaces intact.
                string arg = String.Format("/Select, \"{0}\"", vm.ZipPathAllLogFiles);
                ProcessStartInfo startInfo = new ProcessStartInfo("Explorer.exe", arg);
                Process.Start(startInfo);
            }
        }

        #endregion Event Handlers
    }
}
