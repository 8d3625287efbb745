/*
 * Runs the feature-selection page. A dependency property is bound to the data context's
 * PlannedAction, and each change relabels the action button from the shared setup model. For
 * Install, Modify, Repair and Uninstall it also hides the cancel button. A description pane is
 * rebuilt from the selected feature whenever the tree selection changes or an item is clicked or
 * pressed. Keyboard handling selects the first visible top-level node when nothing is selected and
 * toggles the node's check state with Space. Other handlers hide the back button, open a page
 * named by the view model, or forward cancel to the shared setup view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WixInstallBA;

namespace SetupPagesLib
{
    /// <summary>
    /// Feature Configure user control for managing the Feature Configure page actions
    /// </summary>
    public partial class FeatureUserControl : UserControlBase
    {
        /// <summary>
        /// Registered under the name "PlannedAction" with default Unknown; the callback runs only
        /// when the bound value actually changes.
        /// </summary>
        public static readonly DependencyProperty FeatureUserControlProperty =
       DependencyProperty.Register("PlannedAction", typeof(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction), typeof(FeatureUserControl), new PropertyMetadata(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Unknown, IsLaunchActionChanged));

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureUserControl"/> class
        /// </summary>
        public FeatureUserControl()
        {
            this.InitializeComponent();
            // The icon starts collapsed, so it takes no space unless a shield image is found; it
            // becomes visible only when GetSystemImage returns non-null.
            this.ShieldIcon.Visibility = Visibility.Collapsed;
            var shieldImage = Util.GetSystemImage(SystemIcons.Shield);
            if (shieldImage != null)
            {
                this.ShieldIcon.Source = shieldImage;
                this.ShieldIcon.Visibility = Visibility.Visible;
            }
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Method FeaturePage_DataContextChanged checks the DataContextChanged event argument
        /// </summary>
        /// <param name="sender">instance of the sender</param>
        /// <param name="e">instance of the event emitted when the DataContext changed</param>
        private void FeaturePage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The binding's source is the current context object, so every data-context change
            // builds a fresh binding; SetBinding replaces the earlier one.
            var installStateBinding = new Binding()
            {
                Path = new PropertyPath("PlannedAction"),
                Source = this.DataContext
            };
            this.SetBinding(FeatureUserControlProperty, installStateBinding);
        }

        /// <summary>
        /// Callback when DataContext changed
        /// </summary>
        /// <param name="d">instance of the this</param>
        /// <param name="e">instance of the event emitted when the DataContext changed</param>
        private static void IsLaunchActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as FeatureUserControl;
            if (sender == null)
            {
                return;
            }

            //Initializing the buttons header text
            string actionButtonName = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
            // These ToString values serve as the fallback label; for an action with no case, such
            // as Unknown, the button reads "Unknown".
            string actionButtonToolTip = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
            // The switch reads the shared model's PlannedAction rather than e.NewValue, so the
            // label follows whatever the model holds when the callback runs.
            switch (WixInstallBA.WixInstallBA.SetupModel.PlannedAction)
            {
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install:
                    actionButtonName = Properties.Resources.ActionButtonName_Install;
                    actionButtonToolTip = Properties.Resources.ActionButtonToolTip_Install;
                    // Hiding the cancel button
                    sender.FeaturePageCancelButton_Grid.Visibility = Visibility.Collapsed;
                    // The grid is collapsed so it takes no layout space, and the button itself is
                    // hidden. Nothing in this callback makes them visible again, so they stay
                    // hidden after later action changes.
                    sender.FeaturePageCancelButton.Visibility = Visibility.Hidden;
                    break;
                // Layout keeps the cancel button as it is and changes only the label and tooltip.
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Layout:
                    actionButtonName = Properties.Resources.ActionButtonName_Layout;
                    actionButtonToolTip = Properties.Resources.ActionButtonToolTip_Layout;
                    break;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Modify:
                    actionButtonName = Properties.Resources.ActionButtonName_Modify;
                    actionButtonToolTip = Properties.Resources.ActionButtonToolTip_Modify;
                    // Hiding the cancel button
                    sender.FeaturePageCancelButton_Grid.Visibility = Visibility.Collapsed;
                    sender.FeaturePageCancelButton.Visibility = Visibility.Hidden;
                    break;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair:
                    actionButtonName = Properties.Resources.ActionButtonName_Repair;
                    actionButtonToolTip = Properties.Resources.ActionButtonToolTip_Repair;
                    // Hiding the cancel button
                    sender.FeaturePageCancelButton_Grid.Visibility = Visibility.Collapsed;
                    sender.FeaturePageCancelButton.Visibility = Visibility.Hidden;
                    break;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall:
                    actionButtonName = Properties.Resources.ActionButtonName_Uninstall;
                    actionButtonToolTip = Properties.Resources.ActionButtonToolTip_Uninstall;
                    // Hiding the cancel button
                    sender.FeaturePageCancelButton_Grid.Visibility = Visibility.Collapsed;
                    sender.FeaturePageCancelButton.Visibility = Visibility.Hidden;
                    break;
                // The default case repeats the fallback values, so unlisted actions show their
                // enum name and leave the cancel button alone.
                default:
                    actionButtonName = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                    actionButtonToolTip = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                    break;
            }
            // The label text and the tooltip go to two different elements: a text element inside
            // the button and the button itself.
            sender.FeaturePageActionButtonText.Text = actionButtonName;
            sender.FeaturePageActionButtonName.ToolTip = actionButtonToolTip;
        }

        /// <summary>
        /// Collects up to four lines about the selected feature and joins them into the description
        /// text block.
        /// </summary>
        private void UpdateDescriptionPane()
        {
            TreeView treeView = this.FeatureTreeView;
            // The cast expects tree items to be FeatureViewModel; with no selection the pane keeps
            // its previous text.
            FeatureViewModel node = (FeatureViewModel)treeView.SelectedItem;
            if (node == null)
            {
                return;
            }

            List<string> descriptions = new List<string>();

            // Add the feature description
            if (node.Description != "0" && !string.IsNullOrEmpty(node.Description))
            {
                // A description of "0" is treated like an empty one and left out.
                descriptions.Add(node.Description);
            }

            // Add the feature size
            long size = node.Size;
            // Sizes of zero or less add no line; positive sizes are formatted by SizeSuffix into
            // the size resource string.
            if (size > 0)
            {
                descriptions.Add(String.Format(Properties.Resources.FeatureDescription_Size, WixInstallBA.WixInstallBA.SizeSuffix(node.Size)));
            }

            // Add the feature download size
            if (node.DownloadSize > 0)
            {
                descriptions.Add(String.Format(Properties.Resources.FeatureDescription_DownloadSize, WixInstallBA.WixInstallBA.SizeSuffix(node.DownloadSize)));
            }

            // Add the state of the feature
            if (!String.IsNullOrEmpty(node.Comments))
            {
                // The Comments value is shown through the state resource string and is left out
                // when it is null or empty.
                descriptions.Add(String.Format(Properties.Resources.FeatureDescription_State, node.Comments));
            }

            // Lines are joined with newlines; for example, a feature with a description and a
            // positive size gives two lines. An empty list sets the text to an empty string,
            // clearing the old text.
            this.FeatureDiscriptionTextBlock.Text = String.Join("\n", descriptions.ToArray());

        }
        #endregion Public Methods

        #region Event Handlers


        private void FeatureItem_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateDescriptionPane();
        }

        private void FeatureItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.UpdateDescriptionPane();
        }
        private void FeatureConfigPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The back button is hidden only when the UI sequence has no back page; otherwise it
            // is left alone.
            if (!WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsBackPage)
            {
                // Only the change to visible hides the button, and nothing here shows it again.
                bool isVisible = (bool)e.NewValue;
                if (isVisible)
                {
                    FeaturePageBackButton_Grid.Visibility = Visibility.Collapsed;
                    FeaturePageBackButton.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Opens the page named by the view model's AddedPackagePageName; a missing view model, an
        /// empty name or an unknown page ends the handler silently.
        /// </summary>
        private void ButtonClick_PageChange_Modal(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SetupViewModel;

            if (vm == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(vm.AddedPackagePageName))
            {
                return;
            }

            var page = WixInstallBA.WixInstallBA.SetupView.GetPageByName(vm.AddedPackagePageName);

            if (page == null)
            {
                return;
            }

            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(sender, e, page, true);
        }
        private void FeatureTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            TreeView treeView = (TreeView)sender;
            // An empty tree ends the handler, so key presses on it do nothing.
            if (!treeView.HasItems)
            {
                return;
            }

            FeatureViewModel node = treeView.SelectedItem as FeatureViewModel;

            // Select the first available node if none is selected.
            if (node == null)
            {
                // Only top-level items are scanned, and the first visible one is selected; child
                // nodes are never chosen here.
                foreach (var item in treeView.Items)
                {
                    var candidate = item as FeatureViewModel;
                    if (candidate != null && candidate.IsVisible)
                    {
                        candidate.IsSelected = true;
                        node = candidate;
                        break;
                    }
                }
            }
            {

                // Toggle feature on and off.
                if (Key.Space == e.Key && node != null && node.IsSelectionEnabled)
                {
                    // Checked and CheckedMixed both become Unchecked, and any other state becomes
                    // Checked; for example, a partly checked parent goes to Unchecked on Space.
                    bool itemNotChecked = FeatureTreeNodeState.Checked == node.IsCheckedInFeatureTree;

                    bool itemNotCheckedMixed = FeatureTreeNodeState.CheckedMixed == node.IsCheckedInFeatureTree;

                    if (itemNotChecked || itemNotCheckedMixed)
                    {
                        node.IsCheckedInFeatureTree = FeatureTreeNodeState.Unchecked;
                    }
                    else
                    {
                        node.IsCheckedInFeatureTree = FeatureTreeNodeState.Checked;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the description pane in step with keyboard and programmatic selection changes as
        /// well as clicks.
        /// </summary>
        private void FeatureTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.UpdateDescriptionPane();
        }

        private void FeatureConfigPage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only for a layout action does a mouse press reaching the page clear the selected
            // node's IsSelected flag; in other actions the selection is kept.
            if (WixInstallBA.WixInstallBA.SetupViewModel.IsLayoutAction)
            {
                TreeView feautureTree = this.FeatureTreeView;
                FeatureViewModel node = (FeatureViewModel)feautureTree.SelectedItem;
                if (node != null)
                {
                    node.IsSelected = false;
                }
            }
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel is handled by the shared setup view, not by this page.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel(sender, e);
        }

        #endregion Event Handlers
    }
}
