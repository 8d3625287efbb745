// Stand-in for WixInstallBA's SetupView: the wizard window, its pages (each known by the name of
// its root Grid) and the moves along the UI sequences of the layout. It does not animate.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WixInstallBA
{
    public class SetupView
    {
        readonly Window m_window;
        readonly Dictionary<string, Grid> m_pages = new Dictionary<string, Grid>();
        readonly Dictionary<Grid, UserControlBase> m_pageControls = new Dictionary<Grid, UserControlBase>();
        readonly List<Grid> m_modalPages = new List<Grid>();
        List<string> m_uiSequence = new List<string>();
        string m_uiSequenceName;
        int m_uiSequencePosition = -1;

        /// <summary>
        /// Makes the window, with SetupViewModel as DataContext and the SetupPagesLibStyles
        /// dictionary merged, and every page of the layout in it, hidden but the initializing one.
        /// Below the pages, the window's own button opens the package cache page.
        /// </summary>
        public SetupView(SetupViewModel viewModel)
        {
            Grid pageHost = new Grid();
            Button packageCacheButton = new Button { Content = "Package cache...", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(5) };
            packageCacheButton.Click += (sender, e) => ButtonClick_PageChange_Modal(sender, e, GetPageByName("RedefineWixPackageCachePage"), true);
            DockPanel.SetDock(packageCacheButton, Dock.Bottom);
            DockPanel windowContent = new DockPanel();
            windowContent.Children.Add(packageCacheButton);
            windowContent.Children.Add(pageHost);
            m_window = new Window { Title = viewModel.Product_Title, Width = 640, Height = 480, DataContext = viewModel, Content = windowContent };
            m_window.Resources.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/SetupPagesLib;component/SetupPagesLibStyles.xaml", UriKind.Relative)));
            m_window.Closed += (sender, e) =>
            {
                // Closed before the setup succeeded or failed: the user cancelled it.
                if (viewModel.InstallState != InstallState.Success && viewModel.InstallState != InstallState.Error)
                {
                    WixInstallBA.SetupModel.Result = SetupModel.ERROR_INSTALL_USEREXIT;
                }
                WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
            };
            foreach (string typeName in WixInstallBA.SetupModel.LayoutSettings.Pages)
            {
                UserControlBase control = (UserControlBase)Activator.CreateInstance(Type.GetType(typeName, true));
                Grid page = (Grid)control.Content;
                page.Visibility = Visibility.Hidden;
                m_pages[page.Name] = page;
                m_pageControls[page] = control;
                pageHost.Children.Add(control);
            }
            ProgressPage = GetPageByName("ProgressPage");
            ShowPage(GetPageByName("InitializingPage"));
        }

        public Grid CurrentPage { get; private set; }

        public Grid ProgressPage { get; private set; }

        public bool IsUISequenceContainsForwardPage
        {
            get { return m_uiSequencePosition + 1 < m_uiSequence.Count; }
        }

        public bool IsUISequenceContainsBackPage
        {
            get { return m_uiSequencePosition > 0; }
        }

        public void Show()
        {
            m_window.Show();
        }

        /// <summary>
        /// The page whose root Grid has that name, or null.
        /// </summary>
        public Grid GetPageByName(string name)
        {
            Grid page;
            return name != null && m_pages.TryGetValue(name, out page) ? page : null;
        }

        void ShowPage(Grid page)
        {
            if (page == null || page == CurrentPage)
            {
                return;
            }
            if (CurrentPage != null)
            {
                m_pageControls[CurrentPage].PageAnimatingToHide();
                CurrentPage.Visibility = Visibility.Hidden;
            }
            CurrentPage = page;
            m_pageControls[page].PageAnimatingToVisible();
            page.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Follows the UI sequence of that name from its first page.
        /// </summary>
        public void UpdateCurrentPageAndUISequence(string sequenceName)
        {
            UISequence sequence = WixInstallBA.SetupModel.LayoutSettings.UISequences.Find(item => item.Action == sequenceName);
            if (sequence == null || sequence.Pages.Count == 0)
            {
                return;
            }
            m_uiSequenceName = sequenceName;
            m_uiSequence = new List<string>(sequence.Pages);
            m_uiSequencePosition = 0;
            ShowPage(GetPageByName(m_uiSequence[0]));
        }

        public void ClearUISequence()
        {
            m_uiSequence = new List<string>();
            m_uiSequenceName = null;
            m_uiSequencePosition = -1;
        }

        /// <summary>
        /// Puts the pages of a companion product's sequence right after the current page.
        /// </summary>
        public void UpdateSecondaryProductUISequenceItems(UISequence sequence)
        {
            m_uiSequence.InsertRange(m_uiSequencePosition + 1, sequence.Pages);
        }

        /// <summary>
        /// The next page of the sequence; past its end, the sequence of the planned action when
        /// that is another one, else the progress page.
        /// </summary>
        public void ButtonClick_PageChangeNext(object sender, RoutedEventArgs e)
        {
            if (IsUISequenceContainsForwardPage)
            {
                m_uiSequencePosition++;
                ShowPage(GetPageByName(m_uiSequence[m_uiSequencePosition]));
                return;
            }
            string plannedSequenceName = WixInstallBA.SetupModel.PlannedAction.ToString();
            if (m_uiSequenceName != plannedSequenceName && WixInstallBA.SetupModel.LayoutSettings.UISequences.Exists(item => item.Action == plannedSequenceName))
            {
                UpdateCurrentPageAndUISequence(plannedSequenceName);
                return;
            }
            ButtonClick_PageChange_ProgressPage(sender, e);
        }

        public void ButtonClick_PageChangeBack(object sender, RoutedEventArgs e)
        {
            if (!IsUISequenceContainsBackPage)
            {
                return;
            }
            m_uiSequencePosition--;
            ShowPage(GetPageByName(m_uiSequence[m_uiSequencePosition]));
        }

        /// <summary>
        /// Shows the progress page and plans the planned action; the view model applies it once
        /// it is planned.
        /// </summary>
        public void ButtonClick_PageChange_ProgressPage(object sender, RoutedEventArgs e)
        {
            ShowPage(ProgressPage);
            WixInstallBA.SetupModel.Engine.Plan(WixInstallBA.SetupModel.PlannedAction);
        }

        public void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            ButtonClick_PageChange_Modal(sender, e, GetPageByName("CancelPage"), true);
        }

        /// <summary>
        /// Shows the page over the current one, which takes no input until the page is closed.
        /// </summary>
        public void ButtonClick_PageChange_Modal(object sender, RoutedEventArgs e, Grid page, bool animate)
        {
            if (page == null || m_modalPages.Contains(page))
            {
                return;
            }
            m_modalPages.Add(page);
            Panel.SetZIndex(m_pageControls[page], m_modalPages.Count);
            if (CurrentPage != null)
            {
                CurrentPage.IsEnabled = false;
            }
            page.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides a page shown by ButtonClick_PageChange_Modal and returns to the page below.
        /// </summary>
        public void ButtonClick_PageChange_ModalBack(object sender, RoutedEventArgs e, Grid page, bool animate)
        {
            if (!m_modalPages.Remove(page))
            {
                return;
            }
            page.Visibility = Visibility.Hidden;
            Panel.SetZIndex(m_pageControls[page], 0);
            if (m_modalPages.Count == 0 && CurrentPage != null)
            {
                CurrentPage.IsEnabled = true;
            }
        }

        public void CollapseButtonPane(bool isVisible, Grid buttonPane, bool animate)
        {
            buttonPane.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
