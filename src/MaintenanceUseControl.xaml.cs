/*
 * Drives the maintenance page through a chain of three dependency properties bound to the
 * SetupViewModel DataContext. A DataContext change binds InstallState, and once that reports
 * Present the page binds PlannedAction and MaintenanceModeAction. When either of these changes
 * while the planned action is Modify, Repair, Layout or Uninstall, the flow advances. If the
 * maintenance page is visible, it steps to the next page; otherwise, unless display is Passive or
 * lower, it jumps to the page sequence named after the action. Buttons start this chain by writing
 * their Tag into PlannedAction.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WixInstallBA;

#pragma warning disable CA1707

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for MaintenanceUserControl.xaml
    /// </summary>
    public partial class MaintenanceUserControl : UserControlBase
    {
        public static readonly DependencyProperty MaitenanceUserControlProperty = DependencyProperty.Register(nameof(InstallState), typeof(WixInstallBA.InstallState), typeof(MaintenanceUserControl), new PropertyMetadata(WixInstallBA.InstallState.Unknown, IsMaitenanceModeOccuredCallBack));
        public static readonly DependencyProperty MaitenanceUserControlPlannedActionProperty = DependencyProperty.Register("PlannedAction", typeof(LaunchAction), typeof(MaintenanceUserControl), new PropertyMetadata(LaunchAction.Unknown, IsPlannedActionChangeOccuredCallBack));
        public static readonly DependencyProperty MaitenanceUserControlActionModifiedProperty = DependencyProperty.Register("MaintenanceModeAction", typeof(string), typeof(MaintenanceUserControl), new PropertyMetadata(string.Empty, IsActionModifiedChangeOccuredCallBack));

        public MaintenanceUserControl() : base()
        {
            InitializeComponent();
        }

        private void MaintenancePage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The binding's Source is the DataContext object as it stands now. A later DataContext
            // change runs this handler again and replaces the binding.
            var path = new PropertyPath("InstallState", null);
            var setBinding = new Binding() { Path = path, Source = DataContext};
            SetBinding(MaitenanceUserControlProperty, setBinding);
        }

        /// <summary>
        /// The button's Tag names the action; the planned action's callback moves on.
        /// </summary>
        private void ButtonClick_MaintenanceAction(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is WixInstallBA.SetupViewModel viewModel)) return;
            // Tag must be a string that exactly matches a LaunchAction member name, such as
            // "Repair" giving LaunchAction.Repair. Enum.Parse throws on any other text, and the
            // cast throws on a non-string Tag.
            viewModel.PlannedAction = (LaunchAction)System.Enum.Parse(typeof(LaunchAction), (string)((FrameworkElement)sender).Tag);
        }

        private static void IsMaitenanceModeOccuredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is MaintenanceUserControl src) || WixInstallBA.WixInstallBA.SetupView == null) return;
            if (!(src.DataContext is WixInstallBA.SetupViewModel viewModel)) return;
            var supportedActionFlows = new[] { LaunchAction.Modify, LaunchAction.Repair, LaunchAction.Layout, LaunchAction.Uninstall };
            if (viewModel.InstallState != InstallState.Present) return;
            // If the engine command's action is Install or Unknown, the view is sent to the
            // "Maintenance" sequence. A command already asking for Modify, Repair, Layout or
            // Uninstall keeps its current sequence.
            if (!supportedActionFlows.Contains(WixInstallBA.WixInstallBA.SetupModel.Command.Action)) WixInstallBA.WixInstallBA.SetupView.UpdateCurrentPageAndUISequence("Maintenance");
            var pathPlannedAction = new PropertyPath(nameof(WixInstallBA.WixInstallBA.SetupModel.PlannedAction), null);
            var setBindingPlannedAction = new Binding() { Path = pathPlannedAction, Source = src.DataContext };
            // SetBinding evaluates at once, so a PlannedAction already holding, say, Repair moves
            // this value off its Unknown default. That fires IsPlannedActionChangeOccuredCallBack
            // straight away.
            src.SetBinding(MaitenanceUserControlPlannedActionProperty, setBindingPlannedAction);
            var pathMaintenanceModeAction = new PropertyPath("MaintenanceModeAction", null);
            var setUserActionModificationBinding = new Binding() { Path = pathMaintenanceModeAction, Source = src.DataContext };
            src.SetBinding(MaitenanceUserControlActionModifiedProperty, setUserActionModificationBinding);
        }

#pragma warning disable S2696 // Instance methods should not write to "static" fields
        // Static is required for property calback
        private static void IsPlannedActionChangeOccuredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var supportedActionFlows = new[] { LaunchAction.Modify, LaunchAction.Repair, LaunchAction.Layout, LaunchAction.Uninstall };
            var newActionValue = (LaunchAction)e.NewValue;
            if (!supportedActionFlows.Contains(newActionValue)) return;
            if (!(d is MaintenanceUserControl src)) return;
            RoutedEventArgs rEventArgs = new RoutedEventArgs();
            // A visible maintenance page just advances. At Passive display or lower, nothing
            // switches, and otherwise the sequence named by the action's enum text is loaded.
            if (src.MaintenancePage.Visibility == Visibility.Visible) src.ButtonClick_PageChangeNext(src, rEventArgs);
            else if (WixInstallBA.WixInstallBA.SetupModel.Display <= Display.Passive) return;
            else WixInstallBA.WixInstallBA.SetupView.UpdateCurrentPageAndUISequence(newActionValue.ToString());
        }

        private static void IsActionModifiedChangeOccuredCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var supportedActionFlows = new[] { LaunchAction.Modify, LaunchAction.Repair, LaunchAction.Layout, LaunchAction.Uninstall };
            // The planned action is read from the static SetupModel rather than from the change,
            // so any change to MaintenanceModeAction re-runs the flow for the current plan.
            var plannedActionValue = WixInstallBA.WixInstallBA.SetupModel.PlannedAction;

            if (!supportedActionFlows.Contains(plannedActionValue)) return;
            if (!(d is MaintenanceUserControl src)) return;
            RoutedEventArgs rEventArgs = new RoutedEventArgs();
            if (src.MaintenancePage.Visibility == Visibility.Visible)
            {
                // The UI sequence is cleared before stepping forward, which the planned-action
                // callback does not do.
                WixInstallBA.WixInstallBA.SetupView.ClearUISequence();
                src.ButtonClick_PageChangeNext(src, rEventArgs);
            }
            else if (WixInstallBA.WixInstallBA.SetupModel.Display <= Display.Passive) return;
            else WixInstallBA.WixInstallBA.SetupView.UpdateCurrentPageAndUISequence(plannedActionValue.ToString());
        }
#pragma warning restore S2696 // Instance methods should not write to "static" fields
    }
}
