// Stand-in for WixInstallBA's view models: the state of the wizard and its feature, dataset and
// companion-product lists, as the pages of SetupPagesLib bind and call them.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using static WixInstallBA.LayoutUtil.StrValueInterpreter;

namespace WixInstallBA
{
    public enum InstallState
    {
        Unknown,
        Present,
        Loaded,
        Success,
        Error,
        Interrupted,
        BlockedByCondition
    }

    public enum FeatureTreeNodeState
    {
        Unchecked,
        Checked,
        CheckedMixed,
        CheckedDisabled,
        NotChecked = Unchecked
    }

    public class SetupViewModel : SetupNotifyPropertyChanged
    {
        readonly SetupModel m_model;
        InstallState m_installState;
        bool m_isCancelEnabled = true;
        string m_maintenanceModeAction = string.Empty;
        FeatureViewModel m_selectedFeatureViewModel;
        bool m_installFailedForAFeature;
        WarningViewModel m_warningViewModel;
        RelayCommand m_applyCommand;

        /// <summary>
        /// The lists are made from the features of the layout: datasets, companion products and
        /// the rest.
        /// </summary>
        public SetupViewModel(SetupModel model)
        {
            m_model = model;
            FlatenedFeatureList = new ObservableCollection<FeatureViewModel>();
            BeDatasetPackagesList = new ObservableCollection<DatasetViewModel>();
            CompanionProductsList = new ObservableCollection<CompanionProductViewModel>();
            AddedPackagePageName = model.LayoutSettings.AddedPackagePage;
            foreach (LayoutFeature feature in model.LayoutSettings.Features)
            {
                FeatureViewModel featureViewModel = new FeatureViewModel(feature);
                if (YesNoToBool(feature.IsDataset))
                {
                    BeDatasetPackagesList.Add(new DatasetViewModel(featureViewModel));
                    continue;
                }
                if (YesNoToBool(feature.IsCompanionProduct))
                {
                    CompanionProductsList.Add(new CompanionProductViewModel(feature));
                }
                FlatenedFeatureList.Add(featureViewModel);
            }
        }

        public InstallState InstallState
        {
            get { return m_installState; }
            set
            {
                m_installState = value;
                OnPropertyChanged("InstallState");
            }
        }

        public bool IsCancelEnabled
        {
            get { return m_isCancelEnabled; }
            set
            {
                m_isCancelEnabled = value;
                OnPropertyChanged("IsCancelEnabled");
            }
        }

        public LaunchAction PlannedAction
        {
            get { return m_model.PlannedAction; }
            set
            {
                m_model.PlannedAction = value;
                OnPropertyChanged("PlannedAction");
                OnPropertyChanged("IsLayoutAction");
            }
        }

        public string MaintenanceModeAction
        {
            get { return m_maintenanceModeAction; }
            set
            {
                m_maintenanceModeAction = value;
                OnPropertyChanged("MaintenanceModeAction");
            }
        }

        public bool IsLayoutAction
        {
            get { return PlannedAction == LaunchAction.Layout; }
        }

        public ObservableCollection<FeatureViewModel> FlatenedFeatureList { get; private set; }

        public ObservableCollection<DatasetViewModel> BeDatasetPackagesList { get; private set; }

        public ObservableCollection<CompanionProductViewModel> CompanionProductsList { get; private set; }

        public FeatureViewModel SelectedFeatureViewModel
        {
            get { return m_selectedFeatureViewModel; }
            set
            {
                m_selectedFeatureViewModel = value;
                OnPropertyChanged("SelectedFeatureViewModel");
            }
        }

        /// <summary>
        /// Root grid name of the page that adds a package, named in the layout; null while the
        /// layout has none.
        /// </summary>
        public string AddedPackagePageName { get; set; }

        public bool InstallFailedForAFeature
        {
            get { return m_installFailedForAFeature; }
            set
            {
                m_installFailedForAFeature = value;
                OnPropertyChanged("InstallFailedForAFeature");
            }
        }

        public string ZipPathAllLogFiles { get; set; }

        public string ApplicationToLaunchAfterInstallation
        {
            get { return m_model.SafeStringVariable("BeApplicationToLaunchAfterInstallation"); }
        }

        /// <summary>
        /// Moves to the progress page, which plans and then applies the planned action.
        /// </summary>
        public RelayCommand ApplyCommand
        {
            get
            {
                if (m_applyCommand == null)
                {
                    m_applyCommand = new RelayCommand(param => WixInstallBA.SetupView.ButtonClick_PageChange_ProgressPage(this, null));
                }
                return m_applyCommand;
            }
        }

        public string Product_Title
        {
            get { return m_model.ExpandStringVariables("[WixBundleName]"); }
        }

        public WarningViewModel WarningViewModel
        {
            get { return m_warningViewModel; }
            set
            {
                m_warningViewModel = value;
                OnPropertyChanged("WarningViewModel");
            }
        }

        /// <summary>
        /// A bundle that is present is left to the maintenance page; otherwise the full UI shows
        /// the sequence of the planned action, and the other displays plan it at once.
        /// </summary>
        internal void OnDetectComplete()
        {
            if (m_model.IsBundleInstalled)
            {
                InstallState = InstallState.Present;
            }
            if (m_model.Display != Display.Full)
            {
                m_model.Engine.Plan(PlannedAction);
                return;
            }
            if (!m_model.IsBundleInstalled)
            {
                WixInstallBA.SetupView.UpdateCurrentPageAndUISequence(PlannedAction.ToString());
            }
        }

        internal void OnPlanComplete(int status)
        {
            if (status == 0)
            {
                m_model.Engine.Apply(IntPtr.Zero);
                return;
            }
            OnApplyComplete(status);
        }

        /// <summary>
        /// Records the status and zips the bundle log; the error or finish page follows the new
        /// state, and without the full UI the wizard ends here.
        /// </summary>
        internal void OnApplyComplete(int status)
        {
            m_model.Result = status;
            ZipLogFile();
            InstallState = status == 0 ? InstallState.Success : InstallState.Error;
            if (m_model.Display != Display.Full)
            {
                WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Zips the bundle log into a .zip beside it, for the pages' "Show all log files".
        /// </summary>
        void ZipLogFile()
        {
            string logFile = m_model.LogFilePath;
            if (!File.Exists(logFile))
            {
                return;
            }
            string zipPath = Path.ChangeExtension(logFile, ".zip");
            File.Delete(zipPath);
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(logFile, Path.GetFileName(logFile));
            }
            ZipPathAllLogFiles = zipPath;
        }
    }

    public class FeatureViewModel : SetupNotifyPropertyChanged
    {
        FeatureTreeNodeState m_state;
        bool m_isSelected;
        string m_visibilityOnInstallStatus = "Visible";

        public FeatureViewModel(LayoutFeature feature)
        {
            FeatureNodeFromLayout = feature;
            m_state = feature.State;
            IsVisible = true;
            Items = new ObservableCollection<FeatureViewModel>();
        }

        public LayoutFeature FeatureNodeFromLayout { get; private set; }

        public string Title
        {
            get { return FeatureNodeFromLayout.Title; }
        }

        public string Description
        {
            get { return FeatureNodeFromLayout.Description; }
        }

        public long Size
        {
            get { return FeatureNodeFromLayout.Size; }
        }

        public long DownloadSize
        {
            get { return FeatureNodeFromLayout.DownloadSize; }
        }

        public string Comments { get; set; }

        public bool IsPackageMajorUpgradeDetected { get; set; }

        public bool IsVisible { get; set; }

        public ObservableCollection<FeatureViewModel> Items { get; private set; }

        public InstallState InstallState { get; set; }

        /// <summary>
        /// A feature checked and disabled cannot be changed by the user.
        /// </summary>
        public bool IsSelectionEnabled
        {
            get { return m_state != FeatureTreeNodeState.CheckedDisabled; }
        }

        public FeatureTreeNodeState IsCheckedInFeatureTree
        {
            get { return m_state; }
            set
            {
                m_state = value;
                OnPropertyChanged("IsCheckedInFeatureTree");
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// IsCheckedInFeatureTree seen as a bool: Checked and CheckedDisabled are true.
        /// </summary>
        public bool IsChecked
        {
            get { return m_state == FeatureTreeNodeState.Checked || m_state == FeatureTreeNodeState.CheckedDisabled; }
            set { IsCheckedInFeatureTree = value ? FeatureTreeNodeState.Checked : FeatureTreeNodeState.Unchecked; }
        }

        /// <summary>
        /// The feature selected last becomes the view model's SelectedFeatureViewModel.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                m_isSelected = value;
                if (value)
                {
                    WixInstallBA.SetupViewModel.SelectedFeatureViewModel = this;
                }
                OnPropertyChanged("IsSelected");
            }
        }

        public string VisibilityOnInstallStatus
        {
            get { return m_visibilityOnInstallStatus; }
            set
            {
                m_visibilityOnInstallStatus = value;
                OnPropertyChanged("VisibilityOnInstallStatus");
            }
        }
    }

    public class DatasetViewModel : SetupNotifyPropertyChanged
    {
        /// <summary>
        /// The pages check and uncheck the feature too; its IsChecked is raised as this one's.
        /// </summary>
        public DatasetViewModel(FeatureViewModel featureViewModel)
        {
            FeatureViewModel = featureViewModel;
            featureViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsChecked")
                {
                    OnPropertyChanged("IsChecked");
                }
            };
        }

        public FeatureViewModel FeatureViewModel { get; private set; }

        public bool IsChecked
        {
            get { return FeatureViewModel.IsChecked; }
            set { FeatureViewModel.IsChecked = value; }
        }
    }

    public class CompanionProductViewModel : SetupNotifyPropertyChanged
    {
        public CompanionProductViewModel(LayoutFeature feature)
        {
            CheckBoxContent = feature.Title;
            SecSeqName = feature.SecondarySequence;
        }

        public string CheckBoxContent { get; private set; }

        /// <summary>
        /// Action of the product's secondary UI sequence.
        /// </summary>
        public string SecSeqName { get; private set; }
    }

    public class WarningViewModel : SetupNotifyPropertyChanged
    {
        bool m_resultIsPending = true;

        public string Message { get; set; }

        public bool ResultIsPending
        {
            get { return m_resultIsPending; }
            set
            {
                m_resultIsPending = value;
                OnPropertyChanged("ResultIsPending");
            }
        }
    }
}
