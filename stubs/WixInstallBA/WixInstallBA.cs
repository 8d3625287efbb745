// Stand-in for WixInstallBA, the bootstrapper application that Burn loads and whose wizard window
// shows the pages of SetupPagesLib. Only the members that SetupPagesLib calls are here.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(WixInstallBA.WixInstallBA))]

namespace WixInstallBA
{
    /// <summary>
    /// The bootstrapper application: it holds the model, the view model and the wizard window
    /// that the pages reach through its statics.
    /// </summary>
    public class WixInstallBA : BootstrapperApplication
    {
        /// <summary>
        /// Exit code used when the wizard window cannot be made (ERROR_INSTALL_FAILURE).
        /// </summary>
        public const int ERROR_INSTALL_FAILURE = 1603;

        static readonly string[] s_sizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB" };

        public static SetupModel SetupModel { get; private set; }
        public static SetupViewModel SetupViewModel { get; private set; }
        public static SetupView SetupView { get; private set; }
        public static Dispatcher WixInstallBADispatcher { get; private set; }

        /// <summary>
        /// Called by BootstrapperApplicationFactory; the engine and the command are handed over
        /// right after, so the model reads them through this application.
        /// </summary>
        public WixInstallBA()
        {
            SetupModel = new SetupModel(this);
            SetupViewModel = new SetupViewModel(SetupModel);
            DetectBegin += (sender, e) => SetupModel.IsBundleInstalled = e.Installed;
            // Burn calls back on its own thread; the view model is changed on the window's.
            DetectComplete += (sender, e) => WixInstallBADispatcher.Invoke(new Action(SetupViewModel.OnDetectComplete));
            PlanComplete += (sender, e) => WixInstallBADispatcher.Invoke(new Action(() => SetupViewModel.OnPlanComplete(e.Status)));
            ApplyComplete += (sender, e) => WixInstallBADispatcher.Invoke(new Action(() => SetupViewModel.OnApplyComplete(e.Status)));
        }

        /// <summary>
        /// Shows the wizard window and runs its dispatcher; the engine is told to quit when the
        /// dispatcher ends, or at once when the window cannot be made.
        /// </summary>
        protected override void Run()
        {
            Engine.Log(LogLevel.Standard, string.Format("WixInstallBA created with action {0} and display {1}", Command.Action, Command.Display));
            WixInstallBADispatcher = Dispatcher.CurrentDispatcher;
            // The package cache page runs its helper from this folder.
            SetupModel.SetStringVariable("WixExtractedTempFolder", SetupModel.AssemblyFolder);
            try
            {
                ShowWizard();
            }
            catch (Exception e)
            {
                Engine.Log(LogLevel.Error, string.Format("The wizard window cannot be shown: {0}: {1}", e.GetType().Name, e.Message));
                SetupModel.Result = ERROR_INSTALL_FAILURE;
            }
            Engine.Quit(SetupModel.Result);
        }

        /// <summary>
        /// Kept apart from Run so that a missing WPF fails here, inside Run's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShowWizard()
        {
            SetupView = new SetupView(SetupViewModel);
            SetupView.Show();
            // Detects from inside the dispatcher, which the end of a setup shuts down.
            WixInstallBADispatcher.BeginInvoke(new Action(Engine.Detect));
            Dispatcher.Run();
        }

        /// <summary>
        /// Size in bytes as text: "512 bytes", "1.5 KB", "2.3 MB".
        /// </summary>
        public static string SizeSuffix(long value)
        {
            if (value < 1024)
            {
                return string.Format("{0} bytes", value);
            }
            int magnitude = (int)(Math.Log(value) / Math.Log(1024));
            double adjusted = value / Math.Pow(1024, magnitude);
            return string.Format("{0:0.0} {1}", adjusted, s_sizeSuffixes[magnitude]);
        }

        /// <summary>
        /// True for a non-empty rooted path without invalid path characters.
        /// </summary>
        public static bool CheckIfPathIsValid(string path)
        {
            return !string.IsNullOrEmpty(path)
                && path.IndexOfAny(Path.GetInvalidPathChars()) < 0
                && Path.IsPathRooted(path);
        }
    }
}
