/*
 * Shows a warning page and holds the bootstrapper engine's progress and MSI message callbacks
 * while that page is on screen. Two dependency properties are bound from the data context. A new
 * WarningViewModel whose result is still pending opens the page as a modal, and ResultIsPending
 * turning false navigates back from it. Page visibility drives a shared ManualResetEvent: showing
 * the page resets it and hiding the page sets it. Each engine callback waits on that event
 * whenever the page is visible.
 */
namespace SetupPagesLib
{
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using WixInstallBA;
    using WixInstallBA = global::WixInstallBA;

    /// <summary>
    /// Interaction logic for WarningUserControl.xaml
    /// </summary>
    public partial class WarningUserControl : UserControlBase
    {
        /// <summary>
        /// Bound to the data context's WarningViewModel path in WarningPage_DataContextChanged; its
        /// change callback decides whether to open the warning modal.
        /// </summary>
        public static readonly DependencyProperty WarningUserControlProperty =
            DependencyProperty.Register("WarningViewModel", typeof(WarningViewModel), typeof(WarningUserControl), new PropertyMetadata(null, IsWarningViewModelSetCallBack));
        /// <summary>
        /// Defaults to true, so the back-navigation callback does nothing until a bound value turns
        /// false.
        /// </summary>
        public static readonly DependencyProperty WarningUserControlResultProperty =
            DependencyProperty.Register("ResultIsPending", typeof(bool), typeof(WarningUserControl), new PropertyMetadata(true, IsResultValueChanged));
        /// <summary>
        /// Static, so all instances share one gate. It starts signaled, so engine callbacks pass
        /// freely until the warning page first becomes visible.
        /// </summary>
        private static ManualResetEvent _resetWarningHoldProgressEvent = new ManualResetEvent(true);
        public WarningUserControl()
        {
            InitializeComponent();
            // Each of these engine events calls WaitForCancelPageSelection, which blocks it while
            // the warning page is shown.
            WixInstallBA.WixInstallBA.SetupModel.BootStrapperApplication.Progress += BootStrapperApplication_Progress;
            WixInstallBA.WixInstallBA.SetupModel.BootStrapperApplication.ExecuteProgress += BootStrapperApplication_ExecuteProgress;
            WixInstallBA.WixInstallBA.SetupModel.BootStrapperApplication.ExecuteMsiMessage += BootStrapperApplication_ExecuteMsiMessage;
        }
        private void WarningPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PropertyPath warningPropertyBinding = new PropertyPath("WarningViewModel");
            Binding warningPropertyBindingSource = new Binding { Path = warningPropertyBinding, Source = DataContext };
            SetBinding(WarningUserControlProperty, warningPropertyBindingSource);

            PropertyPath resultPropertyBinding = new PropertyPath("ResultIsPending");
            // The result binding needs the view model object itself, so it is skipped when the
            // context is not a SetupViewModel.
            SetupViewModel setupViewModel = this.DataContext as SetupViewModel;
            if (setupViewModel == null)
            {
                return;
            }
            // The source is the WarningViewModel held at this moment, so a later replacement of
            // that property is not followed until the data context changes again.
            Binding resultPropertyBindingSource = new Binding { Path = resultPropertyBinding, Source = setupViewModel.WarningViewModel };
            SetBinding(WarningUserControlResultProperty, resultPropertyBindingSource);
        }
        private static void IsWarningViewModelSetCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WarningViewModel warningViewModel = e.NewValue as WarningViewModel;
            if (warningViewModel == null)
            {
                return;
            }
            // The modal opens only for a warning still awaiting an answer, and only in full UI
            // display.
            if (!warningViewModel.ResultIsPending)
            {
                return;
            }
            if (WixInstallBA.WixInstallBA.SetupModel.Display != Display.Full)
            {
                return;
            }
            WarningUserControl warningUserControl = d as WarningUserControl;
            if (warningUserControl == null)
            {
                return;
            }
            RoutedEventArgs routedEventArgs = new RoutedEventArgs();
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(warningUserControl, routedEventArgs, warningUserControl.WarningPage, false);
        }
        private static void IsResultValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null value is treated as still pending, matching the property's default.
            bool resultIsPending = (bool)(e.NewValue ?? true);
            if (resultIsPending)
            {
                return;
            }
            if (WixInstallBA.WixInstallBA.SetupModel.Display != Display.Full)
            {
                return;
            }
            WarningUserControl warningUserControl = d as WarningUserControl;
            if (warningUserControl == null)
            {
                return;
            }
            // Navigation back happens only while this control is on screen, so a result settled
            // while it is hidden leaves page navigation alone.
            if(!warningUserControl.IsVisible)
            {
                return;
            }
            RoutedEventArgs routedEventArgs = new RoutedEventArgs();
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(warningUserControl, routedEventArgs, warningUserControl.WarningPage,true);
        }

        private void Button_Click_WarningPageDone(object sender, RoutedEventArgs e)
        {
            if (WarningPage.IsVisible)
            {
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(sender, e, WarningPage,true);
            }
        }
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
            return;
        }

        private void WarningPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Showing the page closes the gate so engine callbacks wait; hiding it opens the
                // gate again.
                bool currentPageVisibility = (bool)e.NewValue;
                if (currentPageVisibility)
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Set WaitWarningStart for User to select Warning Option");
                    _resetWarningHoldProgressEvent.Reset();
                }
                else
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "Set WaitWarningComplete for User to select Warning Option");
                    _resetWarningHoldProgressEvent.Set();
                }
            }
            catch
            {
                // If anything above throws, the gate is opened so that waiting engine callbacks
                // are released.
                _resetWarningHoldProgressEvent.Set();
            }
        }
        /// <summary>
        /// Called from the three engine event handlers and blocks the calling thread until the gate
        /// is set by the page being hidden. The stopwatch runs only when a wait actually happens,
        /// so the timing is logged only then; for example, a 1500 ms wait logs
        /// "WaitWarningCompleted : 1500ms".
        /// </summary>
        private void WaitForCancelPageSelection()
        {
            Stopwatch stopWatchCancelPage = new Stopwatch();
            stopWatchCancelPage.Reset();
            if (stopWatchCancelPage.IsRunning)
            {
                stopWatchCancelPage.Stop();
            }
            // The wait happens only if the page is visible at call time; a page shown afterwards
            // does not hold this callback.
            // The page's properties are read on its own thread.
            if (WarningPage.Dispatcher.Invoke(() => WarningPage.Visibility) == Visibility.Visible)
            {
                stopWatchCancelPage.Start();
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "WaitWarningStarted");
                // Returns at once if the gate is already set, for example when the page was hidden
                // between the visibility check and this call.
                _resetWarningHoldProgressEvent.WaitOne();
            }
            if (stopWatchCancelPage.IsRunning)
            {
                stopWatchCancelPage.Stop();
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("WaitWarningCompleted : {0}ms", stopWatchCancelPage.ElapsedMilliseconds));
            }
        }
        /// <summary>
        /// Progress, ExecuteMsiMessage and ExecuteProgress share the same wait, so whichever fires
        /// while the warning is shown is held.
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
    }
}
