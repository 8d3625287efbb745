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
    /// Finish user control for managing the Finish page actions
    /// </summary>
    public partial class FinishUserControl : UserControlBase
    {
        /// <summary>
        /// The property is registered as "InstallState" and bound to the view model's InstallState,
        /// so every state change runs IsFinishOccuredCallBack.
        /// </summary>
        public static readonly DependencyProperty FinishUserControlProperty =
        DependencyProperty.Register("InstallState", typeof(InstallState), typeof(FinishUserControl), new PropertyMetadata(InstallState.Unknown, IsFinishOccuredCallBack));

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FinishUserControl"/> class
        /// </summary>
        public FinishUserControl()
        {
            this.InitializeComponent();
            // The launch text is read from the model, so it is skipped when the model is not yet
            // set. The box then has no text.
            if (WixInstallBA.WixInstallBA.SetupModel == null) { return; }
            // The BePostInstallLaunchText variable replaces the default resource text when it is
            // not empty.
            if (!string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BePostInstallLaunchText")))
            {
                PostInstallLaunchTextBlock.Text = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BePostInstallLaunchText");
            }
            else
            {
                PostInstallLaunchTextBlock.Text = Properties.Resources.LaunchActivationWizard_Title;
            }

        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Method FinishPage_DataContextChanged checks the DataContextChanged event argument
        /// </summary>
        /// <param name="sender">instance of the sender</param>
        /// <param name="e">instance of the event emitted when the DataContext changed</param>
        private void FinishPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var installStateBinding = new Binding()
            {
                Path = new PropertyPath("InstallState"),
                Source = this.DataContext
            };
            this.SetBinding(FinishUserControlProperty, installStateBinding);
        }

        /// <summary>
        /// ButtonClick_CloseApplicationRestart click event handler
        /// </summary>
        /// <param name="sender">instance of the sender</param>
        /// <param name="e">instance of the RoutedEventArgs</param>
        public void ButtonClick_CloseApplicationRestart(object sender, RoutedEventArgs e)
        {
            // This variable is set before the base close runs, so the engine can see that a
            // restart is allowed when setup completes.
            WixInstallBA.WixInstallBA.SetupModel.Engine.StringVariables["BeRestartAllowedAtCompletion"] = "1";
            base.ButtonClick_CloseApplication(sender, e);
        }

        /// <summary>
        /// ButtonClick_CloseApplication click event handler, In here we are checking whether the require PostInstallApplicationLaunchCheckBox status is true and executing the application
        /// </summary>
        /// <param name="sender">instance of the sender</param>
        /// <param name="e">instance of the RoutedEventArgs</param>
        protected override void ButtonClick_CloseApplication(object sender, RoutedEventArgs e)
        {
            string applicationPath = WixInstallBA.WixInstallBA.SetupViewModel.ApplicationToLaunchAfterInstallation;
            string parameters = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeApplicationToLaunchAfterInstallationArgs");
            // The application starts only when the box is checked and a path is given. A missing
            // file is only logged and does not block closing.
            if (this.PostInstallApplicationLaunchCheckBox.IsChecked == true && !string.IsNullOrEmpty(applicationPath))
            {
                if (System.IO.File.Exists(applicationPath))
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, String.Format("Launching application {0} {1}", applicationPath, parameters));
                    // The launch comes before the base close, so it happens while the setup is
                    // still running.
                    System.Diagnostics.Process.Start(applicationPath, parameters);
                }
                else
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, String.Format("Cannot find application {0}", applicationPath));
                }
            }

            base.ButtonClick_CloseApplication(sender, e);
        }

        /// <summary>
        /// HyperLinkZipAllLogFiles click event handler
        /// </summary>
        /// <param name="sender">instance of the sender</param>
        /// <param name="e">instance of the RoutedEventArgs</param>
        private void HyperLinkZipAllLogFiles_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SetupViewModel;

            if (vm == null)
            {
                return;
            }

            if (System.IO.File.Exists(vm.ZipPathAllLogFiles))
            {
                string arg = String.Format("/Select, \"{0}\"", vm.ZipPathAllLogFiles);
                ProcessStartInfo startInfo = new ProcessStartInfo("Explorer.exe", arg);
                Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Callback when DataContext changed
        /// </summary>
        /// <param name="d">instance of the this</param>
        /// <param name="e">instance of the event emitted when the DataContext changed</param>
        private static void IsFinishOccuredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as FinishUserControl;
            if (sender == null || WixInstallBA.WixInstallBA.SetupView == null)
            {
                return;
            }

            var vm = sender.DataContext as SetupViewModel;

            if (vm == null)
            {
                return;
            }

            // Only the Success state leads to the finish page. Features in Error, Interrupted or
            // BlockedByCondition stay listed and raise the failed-feature flag; all other features
            // are collapsed out of the list.
            if (vm.InstallState == InstallState.Success)
            {
                vm.IsCancelEnabled = false;
                foreach (FeatureViewModel fvm in vm.FlatenedFeatureList)
                {
                    if (fvm.InstallState.Equals(InstallState.Error) || fvm.InstallState.Equals(InstallState.Interrupted) || fvm.InstallState.Equals(InstallState.BlockedByCondition))
                    {
                        // The flag is only ever set here, never cleared, so a single failed
                        // feature is enough for the warning to show.
                        vm.InstallFailedForAFeature = true;
                    }
                    else
                    {
                        fvm.VisibilityOnInstallStatus = "Collapsed";
                    }
                }
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(null, null, sender.FinishPage, true);
                // Cancel is turned off on both the local view model and the shared one, which may
                // be different objects.
                WixInstallBA.WixInstallBA.SetupViewModel.IsCancelEnabled = false;
            }
        }

        #endregion Public Methods
    }
}
