namespace SetupPagesLib
{
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using WixInstallBA;
    using WixInstallBA = global::WixInstallBA;

    /// <summary>
    /// Interaction logic for RepairSelectionUserControl.xaml
    /// </summary>
    public partial class RepairSelectionUserControl : UserControlBase
    {
        public RepairSelectionUserControl()
        {
            this.InitializeComponent();
            this.ShieldIcon.Visibility = Visibility.Collapsed;
            // The shield image stays collapsed unless the system icon could be loaded, so a null
            // image never leaves an empty placeholder.
            BitmapImage imageIcon = Util.GetSystemImage(SystemIcons.Shield);
            if (imageIcon != null)
            {
                this.ShieldIcon.Source = imageIcon;
                this.ShieldIcon.Visibility = Visibility.Visible;
            }
        }

        private void RepairSelectionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Back is hidden and Cancel shown only when the sequence has no back page and the
            // page is becoming visible; in every other case, including the page being hidden,
            // Cancel is hidden and Back shown instead.
            if (!WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsBackPage &&
                (bool)e.NewValue == true)
            {
                this.RepairPageBackButton.Visibility = Visibility.Hidden;
                this.RepairPageCancelButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.RepairPageCancelButton.Visibility = Visibility.Hidden;
                this.RepairPageBackButton.Visibility = Visibility.Visible;
            }
        }

        private void Button_ClickPageAction(object sender, RoutedEventArgs e)
        {
            // Both buttons defer to the shared setup view, so this page holds no navigation logic
            // of its own.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
            return;
        }
    }
}
