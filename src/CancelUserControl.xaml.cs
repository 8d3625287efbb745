/*
 * Pauses the install engine while a cancel-confirmation page is shown. A static ManualResetEvent
 * is reset when the page becomes visible and set when it is hidden. The engine's Progress,
 * ExecuteProgress and ExecuteMsiMessage handlers all call WaitForCancelPageSelection, which blocks
 * the calling thread on that event while the page is visible. The "No" button leaves the page, and
 * the resulting visibility change releases the wait. Cancel is disabled while the page is up.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WixInstallBA;
using System.Threading;
using System.Diagnostics;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for CancelUserControl.xaml
    /// </summary>
    public partial class CancelUserControl : UserControlBase
    {
        #region DependencyProperties
        /// <summary>
        /// Starts signaled, so engine callbacks pass straight through until the page is first
        /// shown. Because it is static, every instance shares it.
        /// </summary>
        private static ManualResetEvent _resetCancelHoldProgressEvent = new ManualResetEvent(true);
        #endregion

        #region Constructor
        public CancelUserControl() 
            : base()
        {
            this.InitializeComponent();
            WixInstallBA.WixInstallBA.SetupModel.BootStrapperApplication.Progress += BootStrapperApplication_Progress;
            WixInstallBA.WixInstallBA.SetupModel.BootStrapperApplication.ExecuteProgress += BootStrapperApplication_ExecuteProgress;
            WixInstallBA.WixInstallBA.SetupModel.BootStrapperApplication.ExecuteMsiMessage += BootStrapperApplication_ExecuteMsiMessage;
       }
        #endregion

        #region Events
        /// <summary>
        /// Going back hides the page, which sets the event in CancelPage_IsVisibleChanged and lets
        /// the engine continue.
        /// </summary>
        protected virtual void ButtonClick_PageChange_CancelNo(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(sender, e, CancelPage, true);
        }



        private void CancelPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                bool isVisible = (bool)e.NewValue;                
                if (isVisible)
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Set WaitCancelStart for User to select Cancel Option");
                    _resetCancelHoldProgressEvent.Reset();
                    WixInstallBA.WixInstallBA.SetupViewModel.IsCancelEnabled = false;
                }
                else
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Set WaitCancelComplete for User to select Cancel Option");
                    _resetCancelHoldProgressEvent.Set(); 
                    WixInstallBA.WixInstallBA.SetupViewModel.IsCancelEnabled = true;                
                }
                // Checked after either branch, so in the Loaded state Cancel stays disabled even
                // when the page hides.
                if (WixInstallBA.WixInstallBA.SetupViewModel.InstallState == InstallState.Loaded )
                {
                    WixInstallBA.WixInstallBA.SetupViewModel.IsCancelEnabled = false;        
                }                
            }
            catch
            {
                // Any failure releases the event, so engine threads are not left blocked.
                _resetCancelHoldProgressEvent.Set(); //Setting it as safe
            }
        }

        /// <summary>
        /// It holds the installation progress until user selects Cancel option. Using self contained stopwatch Class for Time profiling only. 
        /// </summary>
        private void WaitForCancelPageSelection()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Reset();
            if (stopWatch.IsRunning)
            {
                stopWatch.Stop();
            }
            // Blocks the engine callback thread until the page is hidden again; the stopwatch only
            // measures the wait for the log.
            // The page's properties are read on its own thread.
            if (CancelPage.Dispatcher.Invoke(() => CancelPage.Visibility) == Visibility.Visible)
            {
                stopWatch.Start();
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "WaitCancelStarted");
                // If the page is hidden between the visibility check and this call, the event is
                // already set and the wait returns at once.
                _resetCancelHoldProgressEvent.WaitOne();
            }

            // Running only when a wait took place, so elapsed time is logged only for real pauses.
            if (stopWatch.IsRunning)
            {
                stopWatch.Stop();
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, String.Format("WaitCancelCompleted : {0}", stopWatch.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Each handler holds its engine callback until the page is dismissed; the event arguments
        /// are not changed.
        /// </summary>
        private void BootStrapperApplication_Progress(object sender, ProgressEventArgs e)
        {          
            WaitForCancelPageSelection();
        }

        private void BootStrapperApplication_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            WaitForCancelPageSelection();
        }

        private void BootStrapperApplication_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {            
              WaitForCancelPageSelection();
        }
        #endregion
    }
}
