/*
 * Drives a dataset selection page of an installer, where a tree of DatasetViewModel items decides
 * whether Back and Next/Done are enabled. A DataContext change rebinds the PlannedAction
 * dependency property to the new context. Tree selection, item clicks, mouse downs and the Space
 * key refresh a description pane built from the selected item's feature data, and all but
 * selection re-run the button check. Becoming visible or hidden picks the Next or Done label from
 * the shared SetupView's page sequence, and Cancel and Back are passed to that SetupView.
 */
#region usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;
using SetupPagesLib.Properties;
using System.Windows.Controls;

#endregion

namespace SetupPagesLib
{
    /// <summary>
    /// Interaction logic for Datasets.xaml
    /// </summary>
    public partial class DatasetSelectionUserControl 
    {
        /// <summary>
        /// Registered under the name "PlannedAction" with LaunchAction.Unknown as its default; each
        /// change of value runs IsLaunchActionChanged.
        /// </summary>
        public static readonly DependencyProperty FeatureUserControlProperty = DependencyProperty.Register("PlannedAction", typeof(LaunchAction), typeof(DatasetSelectionUserControl), new PropertyMetadata(LaunchAction.Unknown, IsLaunchActionChanged));

        /// <summary>
        /// Initialize Component.
        /// </summary>
        #region Constructor
        public DatasetSelectionUserControl()
        {
            // Initialize Component.
            InitializeComponent();
        }
        #endregion

        #region EventHandlers
        private void DatasetPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The source is set explicitly to the DataContext at the moment of the change, so the
            // binding has to be rebuilt each time the context is replaced, which this handler
            // does.
            var bind = new Binding()
            {
                Path = new PropertyPath("PlannedAction"),
                Source = DataContext,
            };

            // Setting a new binding replaces the previous one on this property, so only the latest
            // DataContext drives PlannedAction.
            this.SetBinding(FeatureUserControlProperty, bind);
        }

        private static void IsLaunchActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // d is the object whose property changed; anything that is not this control type
                // is ignored.
                var userControl = d as DatasetSelectionUserControl;
                if (userControl == null)
                    return;

                LaunchAction action = WixInstallBA.WixInstallBA.SetupModel.PlannedAction;
            }
            catch (Exception exception)
            {
                // Failures are logged through the bootstrapper engine at error level instead of
                // being rethrown from the property-change callback.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Exception: DatasetSelectionUserControl IsLaunchActionChanged:" + exception.Message);
            }
        }
        private void Button_ClickPageAction(object sender, RoutedEventArgs e)
        {
            // Button is clicked to change the page
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(sender, e);
        }

        private void FeatureTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // The cast expects the handler to sit on a TreeView; an empty tree returns before any
            // selection or button work.
            var datasetTreeView = (TreeView)sender;
            // check whether control contains child or not
            if (!datasetTreeView.HasItems)
            {
                return;
            }

            // get the selected item in the tree.
            var dataset = datasetTreeView.SelectedItem as DatasetViewModel;

            // if selected item is null then select the first visible item
            if (null == dataset)
            {
                // With no selection, the first DatasetViewModel whose feature is visible is
                // selected and becomes the target, so Space works before the user picks an item.
                // Example: items [hidden A, visible B, visible C] select and target B; if none are
                // visible, dataset stays null and Space does nothing.
                foreach (var currentDataset in datasetTreeView.Items)
                {
                    var item = currentDataset as DatasetViewModel;
                    if (item == null || !item.FeatureViewModel.IsVisible) continue;
                    item.FeatureViewModel.IsSelected = true;
                    dataset = item;
                    break;
                }
            }

            // Only Space toggles the dataset's own IsChecked; every other key falls through to the
            // button check below.
            if (System.Windows.Input.Key.Space == e.Key && dataset != null)
            {
                dataset.IsChecked = !dataset.IsChecked;
            }

            // Check whether atleast one dataset is selected and back and done button are disbled or enabled
            DisableActionButtonsBackAndDone(sender);
        }

        /// <summary>
        /// Builds the pane text from the selected item's FeatureViewModel, one line per part that
        /// applies, in this order: description, installed size, download size, state comments,
        /// upgrade notice. An empty tree or no selection returns early and leaves the previous text
        /// in place.
        /// </summary>
        private void UpdateDescriptionPane()
        {
            TreeView datasetTreeView = this.FeatureTreeView;
            // check whether control contains child or not
            if (!datasetTreeView.HasItems)
            {
                return;
            }

            // get the selected item in the tree.
            DatasetViewModel selectedItem = (DatasetViewModel)datasetTreeView.SelectedItem;
            // The cast above expects a DatasetViewModel; null means nothing is selected.
            if (selectedItem == null)
            {
                return;
            }
            //show description text and feature sizes
            var sb = new List<string>();

            // A description of "0" is treated like an empty one and left out.
            if (selectedItem.FeatureViewModel.Description != "0" && !string.IsNullOrEmpty(selectedItem.FeatureViewModel.Description))
            {
                sb.Add(selectedItem.FeatureViewModel.Description);
            }

            long featureSize = selectedItem.FeatureViewModel.Size;
            // Zero or negative sizes are left out; positive ones are turned into text by
            // SizeSuffix and placed into the resource format string.
            if (featureSize > 0)
            {
                sb.Add(string.Format(Properties.Resources.FeatureDescription_Size, WixInstallBA.WixInstallBA.SizeSuffix(selectedItem.FeatureViewModel.Size)));
            }
            if (selectedItem.FeatureViewModel.DownloadSize > 0)
            {
                sb.Add(string.Format(Properties.Resources.FeatureDescription_DownloadSize, WixInstallBA.WixInstallBA.SizeSuffix(selectedItem.FeatureViewModel.DownloadSize)));
            }
            if (!string.IsNullOrEmpty(selectedItem.FeatureViewModel.Comments))
            {
                sb.Add(string.Format(Properties.Resources.FeatureDescription_State, selectedItem.FeatureViewModel.Comments));
            }
            // The upgrade notice is a fixed resource string, added only when a major upgrade of
            // the package was detected.
            if (selectedItem.FeatureViewModel.IsPackageMajorUpgradeDetected)
            {
                sb.Add(Properties.Resources.FeatureDescription_PackageUpgradeDetected);
            }
            // Parts are joined with newlines; if none apply, the pane becomes empty. Example: a
            // description plus a positive size gives two lines.
            FeatureDiscriptionTextBlock.Text = String.Join("\n", sb.ToArray());
        }

        private void DatasetTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateDescriptionPane();
        }

        /// <summary>
        /// Runs on both showing and hiding. An empty tree clears the description. The button reads
        /// Next when the setup sequence has a further page and Done otherwise.
        /// </summary>
        private void DatasetConfigPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // check whether control contains child or not
            if (!this.FeatureTreeView.HasItems)
            {
                this.FeatureDiscriptionTextBlock.Text = "";
            }

            if (WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsForwardPage)
            {
                this.FeaturePageNextButton.Content = Properties.Resources.NextButton_Title;
                this.FeaturePageNextButton.ToolTip = Properties.Resources.NextButton_ToolTip;
                return;
            }
            this.FeaturePageNextButton.Content = Properties.Resources.Done_Title;
            this.FeaturePageNextButton.ToolTip = Properties.Resources.DoneButton_ToolTip;
        }

        /// <summary>
        /// Scans the tree items in order and enables Back and Next/Done, restoring the normal
        /// button colours and hiding the error text, as soon as one item's FeatureViewModel is
        /// checked. If none is checked, both buttons are disabled, Next is greyed and transparent,
        /// and the error text is shown. Example: [unchecked, checked] enables the buttons; all
        /// unchecked disables them.
        /// </summary>
        private void DisableActionButtonsBackAndDone(object sender)
        {
            TreeView datasetTreeView = this.FeatureTreeView;
            // check whether control contains child or not
            if (!datasetTreeView.HasItems)
            {
                // An empty tree leaves the buttons and the error text as they are.
                return;
            }
            bool isAtleastOnedatasetSelected = false;
            foreach (var currentDataset in datasetTreeView.Items)
            {
                var item = currentDataset as DatasetViewModel;
                if (item == null || !item.FeatureViewModel.IsChecked) continue;

                // Check whether atleast one features is selected
                isAtleastOnedatasetSelected = true;
                // One checked item is enough, so the scan stops at the first.
                break;
            }

            if (isAtleastOnedatasetSelected)
            {
                // Enable Back and Done buttons
                this.BackButton.IsEnabled = true;
                this.FeaturePageNextButton.IsEnabled = true;
                this.FeaturePageNextButton.Foreground = Brushes.DarkBlue;
                this.FeaturePageNextButton.Background = Brushes.White;
                ErrorSelectAtleastonedataset.Visibility = Visibility.Hidden;
            }
            else
            {
                // Disable Back and Done buttons
                this.BackButton.IsEnabled = false;
                this.FeaturePageNextButton.IsEnabled = false;
                this.FeaturePageNextButton.Foreground = Brushes.LightGray;
                this.FeaturePageNextButton.Background = Brushes.Transparent;
                ErrorSelectAtleastonedataset.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Page is clicked; in layout mode the selected dataset is unchecked
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Argument</param>
        private void FeatureConfigPage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Outside layout mode a mouse down on the page changes nothing here.
            if (WixInstallBA.WixInstallBA.SetupViewModel.IsLayoutAction)
            {
                TreeView datasetTreeView = this.FeatureTreeView;
                // The cast expects the selected item to be a DatasetViewModel; with no selection
                // nothing is unchecked.
                var dataset = (DatasetViewModel)datasetTreeView.SelectedItem;
                if (null != dataset)
                {
                    dataset.FeatureViewModel.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Get list of selected items.
        /// </summary>
        private List<DatasetViewModel> GetListOfCheckedAndSelectedItems()
        {
            // Reads the shared view model's package list rather than the tree items, and keeps
            // entries whose feature is both checked and visible.
            var datasets = WixInstallBA.WixInstallBA.SetupViewModel.BeDatasetPackagesList.ToList();
            var selectedItems = datasets.FindAll(item => item.FeatureViewModel.IsChecked && true == item.FeatureViewModel.IsVisible && item.FeatureViewModel.IsChecked).ToList();
            return selectedItems;
        }

        private void FeatureItem_Click(object sender, RoutedEventArgs e)
        {
            // A click refreshes the pane and re-checks the buttons, so a toggled check box shows
            // up at once in both.
            UpdateDescriptionPane();
            DisableActionButtonsBackAndDone(sender);
        }

        private void FeatureItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse down does the same as a click, so the pane and buttons also follow items
            // picked with the mouse.
            UpdateDescriptionPane();
            DisableActionButtonsBackAndDone(sender);
        }
        #endregion

        #region Button Events
        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel is passed to the shared SetupView with the original sender and arguments.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }
        private void ButtonClick_DatasetPageChangeBack(object sender, RoutedEventArgs e)
        {
            // Back is also handed to the shared SetupView; this control only enables or disables
            // the button.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChangeBack(sender, e);
        }
        #endregion
    }
}
