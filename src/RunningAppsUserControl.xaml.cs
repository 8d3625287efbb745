/*
 * Shows the running-apps modal and passes the user's choice to the view model. The constructor
 * records the UI dispatcher and stores itself in a static field. ShowRunningApps uses them from
 * any thread to bind a view model and open the modal. Retry and Cancel then release the view
 * model's Wait.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WixInstallBA;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    public partial class RunningProcessesUserControl : UserControlBase
    {
        public RunningProcessesUserControl()
        {
            InitializeComponent();
            // Captured here so ShowRunningApps, which may run on another thread, can marshal its
            // work onto this control's thread.
            sUIThread = Dispatcher.CurrentDispatcher;
            // The most recently constructed control becomes the one ShowRunningApps targets.
            sRunningAppView = this;
        }

        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            if (m_runningAppsViewModel != null)
            {
                m_runningAppsViewModel.ReScan();
                // Completes and closes the modal only when the rescan finds no apps left;
                // otherwise the modal stays open with the refreshed list.
                if (m_runningAppsViewModel.Applications.Count == 0)
                {
                    // We have now not got any running apps. Mission complete
                    m_runningAppsViewModel.Complete();
                    ButtonClick_PageChange_ModalBack(this, null, RunningProcessesPage);
                }
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (m_runningAppsViewModel != null)
            {
                m_runningAppsViewModel.Cancel();
            }
            // Cancel is recorded before the application cancel runs, so a thread blocked in Wait
            // returns CANCELLED.
            ButtonClick_CancelApplication(sender, e);
        }

        public static void ShowRunningApps(RunningAppsViewModel runningApps)
        {
            if (sRunningAppView != null)
            {
                // BeginInvoke queues the work without blocking the caller. If no control has been
                // constructed yet, nothing is shown.
                sUIThread.BeginInvoke(new Action(() =>
                {
                    sRunningAppView.m_runningAppsViewModel = runningApps;
                    sRunningAppView.DataContext = runningApps;
                    // We are showing this in a modal dialog so call the complete when we closed the modal.
                    WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(sRunningAppView, null, sRunningAppView.RunningProcessesPage, true);
                }));
            }
        }

        private static RunningProcessesUserControl sRunningAppView = null;
        private RunningAppsViewModel m_runningAppsViewModel;
        private static Dispatcher sUIThread;
    }
}
