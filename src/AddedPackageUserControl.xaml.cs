using System.Windows;
using System.Windows.Controls;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for AddedPackageUserControl.xaml: the modal page that adds a package as a
    /// new feature.
    /// </summary>
    public partial class AddedPackageUserControl : UserControlBase
    {
        public AddedPackageUserControl()
        {
            InitializeComponent();
            this.DataContext = new AddedPackageViewModel();
        }

        private void PackagePathOptionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is refilled from the new path, which clears the selection again.
            string selectedPath = PackagePathOptionsListBox.SelectedItem as string;
            if (selectedPath != null)
            {
                ((AddedPackageViewModel)DataContext).AddedPackagePath = selectedPath;
            }
        }

        private void CommandLineParameterHelperListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedText = CommandLineParameterHelperListBox.SelectedItem as string;
            if (selectedText != null)
            {
                ((AddedPackageViewModel)DataContext).CompleteCommandText(selectedText);
            }
        }

        /// <summary>
        /// A package that the check refuses keeps the page open with the refusal; an accepted one
        /// is recorded, so that it cannot be added twice, and becomes a feature.
        /// </summary>
        private void ButtonClick_AddPackage(object sender, RoutedEventArgs e)
        {
            AddedPackageViewModel viewModel = (AddedPackageViewModel)DataContext;
            VerifyPackageName.AddedPackPath = viewModel.AddedPackagePath;
            VerifyPackageName.ResultSet verification = VerifyPackageName.VerifyExe();
            if (!verification.result)
            {
                ErrorMsg.Text = verification.message;
                return;
            }
            VerifyPackageName.AddPackage(VerifyPackageName.GetFileID(viewModel.AddedPackagePath));
            viewModel.SavePackageDetails();
            ClosePage(sender, e);
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            ClosePage(sender, e);
        }

        private void ClosePage(object sender, RoutedEventArgs e)
        {
            AddedPackageViewModel viewModel = (AddedPackageViewModel)DataContext;
            viewModel.AddedPackagePath = string.Empty;
            viewModel.CommandLineParameters = string.Empty;
            ErrorMsg.Text = string.Empty;
            ButtonClick_PageChange_ModalBack(sender, e, AddedPackagePage);
        }
    }
}
