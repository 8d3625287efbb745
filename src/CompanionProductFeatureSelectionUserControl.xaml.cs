/*
 * Runs the feature-selection page of the setup UI. When the DataContext changes, a binding ties
 * the PlannedAction dependency property to the data context's PlannedAction. Each change of that
 * property runs a callback that sets the action button's caption, tooltip and visibility. The
 * callback reads the static setup model, not the changed value. Click, mouse-down and selection
 * events on the feature tree rebuild the description pane from the selected FeatureViewModel. The
 * space key toggles the check state of the selected item, and navigation buttons pass their work
 * to the static SetupView.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using WixInstallBA;
using SetupPagesLib.Properties;

using DrawIcon = System.Drawing.Icon;
using DrawSystemIcons = System.Drawing.SystemIcons;
using DrawGraphics = System.Drawing.Graphics;

using static WixInstallBA.LayoutUtil.StrValueInterpreter;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction;
using WUtil = WixInstallBA.LayoutUtil;

#endregion


namespace SetupPagesLib
{
	#region FeatureUserControl.xaml Behaviors

	public partial class CompanionProductFeatureSelectionUserControl : UserControlBase
	{
        //~ Constructor ........................................................

        public CompanionProductFeatureSelectionUserControl ()
		{
            // Required to initialize variables

            InitializeComponent();

            // The shield starts collapsed. Its Source is set only when the system icon converts to
            // a non-null bitmap. Nothing in this file makes the shield visible again.
            this.ShieldIcon.Visibility = Visibility.Collapsed;
            BitmapImage shieldIconBitmap = Util.GetSystemImage(DrawSystemIcons.Shield);
            if (shieldIconBitmap != null)
            {
                this.ShieldIcon.Source = shieldIconBitmap;
            }
        }


        //~ DataContextChanged .................................................

        private void FeaturePage_DataContextChanged (

                object                          sender ,
                DependencyPropertyChangedEventArgs  e
            )
        {
            // The path is resolved against the DataContext held at the moment of the event.
            // Building a new binding on every DataContext change keeps the property tied to the
            // current source object.
            System.Windows.PropertyPath propertyPath = new System.Windows.PropertyPath(
                    "PlannedAction"
                );

            System.Windows.Data.Binding propertyBinding = new System.Windows.Data.Binding()
            {
                Path    = propertyPath ,
                Source  = this.DataContext
            };

            // Replacing the binding on FeatureUserControlProperty means every later change of the
            // source's PlannedAction reaches IsLaunchActionChanged for this instance.
            SetBinding (FeatureUserControlProperty, propertyBinding);
        }


        //~ PlannedActionChanged ...............................................
        //~ a.k.a IsLaunchActionChanged

        public static readonly DependencyProperty
                    FeatureUserControlProperty = DependencyProperty.Register (

                        "PlannedAction"                           ,
                        typeof(LaunchAction)                      ,
                        typeof(CompanionProductFeatureSelectionUserControl)  ,
                        new PropertyMetadata (
                            LaunchAction.Unknown                  ,
                            new PropertyChangedCallback(IsLaunchActionChanged)
                        )
                    );

        /// <summary>
        /// A static callback shared by all instances. It runs only when the bound value actually
        /// changes from its previous value, which starts as LaunchAction.Unknown.
        /// </summary>
        private static void IsLaunchActionChanged (

            DependencyObject                d ,
            DependencyPropertyChangedEventArgs  e
        )
        {
            // Only this control type is handled. Any other DependencyObject makes the callback
            // return without touching the UI.
            CompanionProductFeatureSelectionUserControl sender = d as CompanionProductFeatureSelectionUserControl;

            // *** Undefined sender - cast was unsuccessful ***

            if (sender == null)
            {
                return;
            }

            // These initial values are always overwritten, because the default label sends every
            // action into one of the two branches.
            string actionTitle = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
            string actionText  = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();

            switch (WixInstallBA.WixInstallBA.SetupModel.PlannedAction)
            {
                // Layout, Modify and Repair end the page with a Done caption and tooltip. The Next
                // button takes over from the action button.
                case Layout:
                case Modify:
                case Repair:

                    actionTitle = SetupPagesLib.Properties.Resources.Done_Title;
                    actionText  = SetupPagesLib.Properties.Resources.DoneButton_ToolTip;

                    // Hidden keeps the button's layout slot while it is invisible. Its enclosing
                    // grid is Collapsed, so the grid gives up its space.
                    sender.FeaturePageActionButtonName.Visibility                = Visibility.Hidden;
                    sender.FeaturePageActionButtonNameGrid.Visibility            = Visibility.Collapsed;
                    sender.FeaturePageNextButton.Visibility                      = Visibility.Visible;

                    break;

                case Uninstall:
                case Install:
                default:

                    // Install, Uninstall and any unlisted action show the enum name as both the
                    // caption and the tooltip, and show the action button again.
                    actionTitle = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();
                    actionText  = WixInstallBA.WixInstallBA.SetupModel.PlannedAction.ToString();

                    // This branch never changes FeaturePageNextButton. For example, after a change
                    // from Modify to Install, the Next button stays visible from the earlier call.
                    sender.FeaturePageActionButtonName.Visibility                = Visibility.Visible;
                    sender.FeaturePageActionButtonNameGrid.Visibility            = Visibility.Visible;

                    break;
            }

            // Caption and tooltip are written once after the switch, so both branches share this
            // step.
            sender.FeaturePageActionButtonText.Text                              = actionTitle;
            sender.FeaturePageActionButtonName.ToolTip                           = actionText;
        }


        //~ ActionButton Click Event Handler ...................................

        private void Button_ClickPageAction(

                object                  sender ,
                RoutedEventArgs         e
            )
        {
            // The button is disabled before the page change so that a second click cannot start
            // progress twice. No code in this file enables it again.
            FeaturePageActionButtonName.IsEnabled = false;
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage (sender, e);
        }


        //~ FeatureDiscriptionTextBlock. Update.................................

        private void UpdateDescriptionPane ()
        {
            // Convert the serialized properties into an comprehensive description

            TreeView SettingsTreeView = this.FeatureTreeView;
            // A direct cast: an item of another type in the tree throws here. With no selection
            // the result is null, and the pane is left unchanged.
            FeatureViewModel itemCurrent = (FeatureViewModel)SettingsTreeView.SelectedItem;

            if (itemCurrent == null)
            {
                return;
            }

            // Lines are added in this fixed order: description, installed size, download size,
            // state comments, then the upgrade notice.
            List<string> strDescriptionLines = new List<string> ();

            // Companion features and companion products clear the text block and return, so no
            // description of the previously selected item stays on screen.
            if (YesNoToBool(itemCurrent.FeatureNodeFromLayout.IsCompanionFeature) == true
                || YesNoToBool(itemCurrent.FeatureNodeFromLayout.IsCompanionProduct) == true)
            {
                FeatureDiscriptionTextBlock.Text = string.Empty;
                return;
            }

            // A description of "0" is treated the same as a missing one and produces no line.
            if (itemCurrent.Description != "0" && string.IsNullOrEmpty(itemCurrent.Description) == false)
            {
                strDescriptionLines.Add(itemCurrent.Description);
            }

            long itemSize = itemCurrent.Size;
            // Zero or negative sizes add no line. A positive size is passed through SizeSuffix and
            // inserted into the resource format string.
            if (itemSize > 0)
            {
                strDescriptionLines.Add(
                    string.Format(
                        SetupPagesLib.Properties.Resources.FeatureDescription_Size,
                        WixInstallBA.WixInstallBA.SizeSuffix(itemCurrent.Size)
                    )
                );
            }

            // Only a positive download size adds a line. Otherwise the line is left out entirely.
            if (itemCurrent.DownloadSize > 0)
            {
                strDescriptionLines.Add(
                    string.Format(
                        SetupPagesLib.Properties.Resources.FeatureDescription_DownloadSize,
                        WixInstallBA.WixInstallBA.SizeSuffix(itemCurrent.DownloadSize)
                    )
                );
            }

            if (string.IsNullOrEmpty(itemCurrent.Comments) == false)
            {
                strDescriptionLines.Add(
                    string.Format(
                        SetupPagesLib.Properties.Resources.FeatureDescription_State,
                        itemCurrent.Comments
                    )
                );
            }

            if (itemCurrent.IsPackageMajorUpgradeDetected)
            {
                strDescriptionLines.Add(SetupPagesLib.Properties.Resources.FeatureDescription_PackageUpgradeDetected);
            }

            // If no line was collected, the join produces an empty string. That clears text left
            // over from the previously selected item.
            FeatureDiscriptionTextBlock.Text = string.Join("\n", strDescriptionLines.ToArray());
        }


        //~ FeatureItem. MouseDown/Click. Event Handler (Checkbox/Title)........

        private void FeatureItem_Click (object sender, RoutedEventArgs e)
        {
            // Refreshing on click as well as on selection change updates the pane even when the
            // user clicks the item that is already selected.
            UpdateDescriptionPane();
        }

        private void FeatureItem_MouseDown (

            object                  sender,
            System.Windows.Input.MouseButtonEventArgs e
        )
        {
            // Mouse-down repeats the same refresh for clicks that do not raise a Click event.
            UpdateDescriptionPane();
        }


        //~ ButtonClick_PageChange_Modal .......................................

        private void ButtonClick_PageChange_Modal (

            object                  sender,
            RoutedEventArgs         e
        )
        {
            // Each missing step ends the handler silently: no SetupViewModel, an empty page name,
            // or no page found under that name.
            SetupViewModel viewModel = this.DataContext as SetupViewModel;

            if (viewModel == null)
            {
                return;
            }

            string targetPageName = viewModel.AddedPackagePageName;
            if (string.IsNullOrEmpty (targetPageName))
            {
                return;
            }

            Grid pagePopup = WixInstallBA.WixInstallBA.SetupView.GetPageByName (targetPageName);
            if (pagePopup == null)
            {
                return;
            }

            // The page found by name is handed to SetupView to be shown as a modal page.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal (sender, e, pagePopup, true);
        }


        //~ FeatureTreeView KeyDown Handler.....................................

        private void FeatureTreeView_KeyDown (object sender, System.Windows.Input.KeyEventArgs e)
        {
            // A direct cast: this handler assumes it is attached only to a TreeView.
            TreeView tv = (TreeView)sender;

            // This behavior should only apply to treeviews with something in them

            if (tv.HasItems == false)
            {
                return;
            }

            // Ensure there's an item selected at all times (arrow key defaults null to top item).
            // This will allow use of the space bar to select an element otherwise no action would be performed.

            FeatureViewModel itemCurrent = tv.SelectedItem as FeatureViewModel;
            if (itemCurrent == null)
            {
                // Only the top-level Items collection is scanned. The first visible
                // FeatureViewModel becomes the selection, so Space has an item to act on.
                foreach (var item in tv.Items)
                {
                    FeatureViewModel itemVisible = item as FeatureViewModel;

                    if (itemVisible != null && itemVisible.IsVisible == true)
                    {
                        itemVisible.IsSelected = true;
                        itemCurrent = itemVisible;
                        break;
                    }
                }
            }

            // Space bar activation checks clickable items and toggles state

            if (System.Windows.Input.Key.Space == e.Key && itemCurrent != null)
            {
                bool isClickable = itemCurrent.IsSelectionEnabled;
                // Checked and CheckedDisabled both count as checked, and either one becomes
                // NotChecked. Any other state becomes Checked. For example, a clickable item in
                // CheckedDisabled goes to NotChecked, and a NotChecked item goes to Checked.
                bool isItemLocked         = FeatureTreeNodeState.Checked == itemCurrent.IsCheckedInFeatureTree;
                bool isItemLockedDisabled = FeatureTreeNodeState.CheckedDisabled == itemCurrent.IsCheckedInFeatureTree;

                // Items whose IsSelectionEnabled is false ignore Space completely, whatever their
                // state.
                if (isClickable == true)
                {
                    if (isItemLocked == true || isItemLockedDisabled == true)
                    {
                        itemCurrent.IsCheckedInFeatureTree = FeatureTreeNodeState.NotChecked;
                    }
                    else
                    {
                        itemCurrent.IsCheckedInFeatureTree = FeatureTreeNodeState.Checked;
                    }
                }
            }
        }


        //~ FeatureTreeView SelectionChanged Handler............................

        private void FeatureTreeView_SelectedItemChanged ( object sender,  RoutedPropertyChangedEventArgs<object> e )
        {
            // Keyboard or programmatic selection changes refresh the pane through the same path as
            // mouse clicks.
            UpdateDescriptionPane();
        }


        //~ FeatureConfigPage VisibleChanged Click Handler......................
        //~ used to do some pre-setup.

        private void FeatureConfigPage_IsVisibleChanged (

            object                              sender,
            DependencyPropertyChangedEventArgs  e
        )
        {
            // Clear the description field (used when returning to the page)

            if (this.FeatureTreeView.HasItems == false)
            {
                // The text is cleared only when the tree has no items. A tree with items keeps
                // whatever description was last shown.
                this.FeatureDiscriptionTextBlock.Text = "";
            }

            // This runs on every visibility change, both showing and hiding. The Next button reads
            // Next when the UI sequence holds a forward page, and Done otherwise.
            if (WixInstallBA.WixInstallBA.SetupView.IsUISequenceContainsForwardPage == true)
            {
                this.FeaturePageNextButton.Content = SetupPagesLib.Properties.Resources.NextButton_Title;
                this.FeaturePageNextButton.ToolTip = SetupPagesLib.Properties.Resources.NextButton_ToolTip;
            }
            else
            {
                this.FeaturePageNextButton.Content = SetupPagesLib.Properties.Resources.Done_Title;
                this.FeaturePageNextButton.ToolTip = SetupPagesLib.Properties.Resources.DoneButton_ToolTip;
            }
        }


        //~ MouseDown Behavior..................................................
        //~ this is to fix the (expected) UX of the treeviews behaviour.

        private void FeatureConfigPage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // During a layout action, any mouse-down on the page clears the tree's selection.
            // UpdateDescriptionPane returns early when nothing is selected, so it does not clear
            // the existing text.
            if (WixInstallBA.WixInstallBA.SetupViewModel.IsLayoutAction == true)
            {
                TreeView SettingsTreeView = this.FeatureTreeView;
                // A direct cast, like the one in UpdateDescriptionPane. Only a null selection is
                // guarded against.
                FeatureViewModel itemCurrent = (FeatureViewModel)SettingsTreeView.SelectedItem;

                if (itemCurrent != null)
                {
                    itemCurrent.IsSelected = false;
                }
            }
        }


        //~ ButtonClick_PageChange_Cancel ......................................

        private void ButtonClick_PageChange_Cancel (

            object                          sender ,
            RoutedEventArgs                 e
        )
        {
            // Cancel is handed straight to the shared SetupView handler, with no page-specific
            // cleanup here.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Cancel (sender, e);
        }

	}

	#endregion
}
