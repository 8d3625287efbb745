/*
 * Serves as the view model of the install directory page and keeps almost no state of its own.
 * Most properties read and write bundle string variables through SetupModel and expand variable
 * references on each read. The constructor subscribes to BundlePropertyChanged, whose handler
 * routes each known variable change into the matching property setter, so validation and change
 * notifications run as they do for edits from the view. Path setters check values with
 * CheckIfPathIsValid and publish an error text instead of storing a bad path. Flags are stored as
 * "1" or an empty string, and the organization and workspace paths become up to two message lines
 * with tooltips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;
using WixInstallBA;
using LayoutUtil = WixInstallBA.LayoutUtil;
using Path = System.IO.Path;

namespace SetupPagesLib
    {
    /// <summary>
    /// ViewModel class for InstallDirectorySelectionUserControl
    /// </summary>
    public class InstallDirectorySettings : SetupNotifyPropertyChanged
        {
        string _customWorkSpaceFirstLine = string.Empty;
        string _customOrganizationFirstLineToolTip = string.Empty;
        string _customOrganizationSecondLineToolTip = string.Empty;
        string _customWorkSpaceSecondLine = string.Empty;

        string _beWarningMessage = string.Empty;

        /// <summary>
        /// Constructor for InstallDirectorySettings
        /// </summary>
        public InstallDirectorySettings()
            {
            // From here on, every bundle variable change reaches BundlePropertyChanged, which
            // keeps the properties below in step with the engine.
            WixInstallBA.WixInstallBA.SetupModel.BundlePropertyChanged += BundlePropertyChanged;
            }
        /// <summary>
        /// IsDesktopShortcutAvailable
        /// </summary>
        public Visibility IsDesktopShortcutAvailable
            {
            get
                {
                // The result depends on whether the variable exists, as reported by
                // IsWixVariableExists, not on its value. Hidden, unlike Collapsed, keeps the
                // layout space.
                return !WixInstallBA.WixInstallBA.SetupModel.IsWixVariableExists("IsDesktopShortcutAvailable")
                    ? Visibility.Hidden
                    : Visibility.Visible;
                }
            }

        /// <summary>
        /// Starts as true, so the directory stays editable until the IsInstallDirectoryConfigurable
        /// variable says otherwise.
        /// </summary>
        private bool m_isInstallDirectoryConfigurable = true;

        /// <summary>
        /// Changes are sent through the public setters rather than the fields. This means an
        /// expanded InstallDirectory value is validated and written back expanded, and an invalid
        /// one only sets the error text. Names without a case here are ignored.
        /// </summary>
        private void BundlePropertyChanged(object sender, string propertyName, string propertyValue)
            {
            switch (propertyName)
                {
                case "InstallDirectory":
                    {
                    InstallProgramFilesDirectory = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
                    break;
                    }
                case "ConfigurationDirectory":
                    {
                    InstallConfigurationDirectory = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(propertyValue);
                    break;
                    }
                case "InstallDesktopShortcut":
                    {
                    // Any non-empty value, even "0", counts as true, and the setter then writes
                    // "1" back.
                    InstallDesktopShortcut = propertyValue.Length > 0;
                    break;
                    }
                case "IsInstallDirectoryConfigurable":
                    {
                    // A null or empty value means configurable. Any other value is interpreted by
                    // YesNoToBool.
                    IsInstallDirectoryConfigurable = 
                        !string.IsNullOrEmpty(propertyValue) 
                        ? LayoutUtil.StrValueInterpreter.YesNoToBool(propertyValue)
                        : true;
                    break;
                    }
                case "LaunchInstalledApplication":
                    {
                    LaunchInstalledApplication = propertyValue.Length > 0;
                    break;
                    }
                case "BeWarningMessage":
                    {
                    BeWarningMessage = propertyValue;
                    break;
                    }
                case "OrganizationDirectory":
                // A change to either variable rebuilds both lines, because the line layout depends
                // on how many of the two paths are set.
                case "WorkSpacesDirectory":
                    {
                    SetCustomOrganizationLines();
                    break;
                    }
                }
            }

        RelayCommand _launchHelpCommand;

        /// <summary>
        ///  Help document comand
        /// </summary>
        public RelayCommand LaunchHelpCommand
            {
            get
                {
                // The command is created on first access, and the same instance is returned
                // afterwards.
                if (_launchHelpCommand == null)
                    {
                    _launchHelpCommand = new RelayCommand(param => BAHelpDocument.Launch());
                    }
                return _launchHelpCommand;
                }
            }

        /// <summary>
        /// Check if the  Help document  exist or not
        /// </summary>
        public bool IsHelpDocumentAvailable
            {
            get
                {
                return BAHelpDocument.IsHelpDocument();
                }
            }

        /// <summary>
        /// Check if the custom workspace page exists or not
        /// </summary>
        public bool IsCustomWorkSpaceAvailable
            {
            get
                {
                // This is looked up again on every read. No change notification is raised for it.
                return null != WixInstallBA.WixInstallBA.SetupView.GetPageByName(PPCustomWorkSpaces.CUSTOM_WORKSPACE_PAGE_NAME);
                }
        } 
        
        /// <summary>
        /// Install location for the program files
        /// </summary>
        public string InstallProgramFilesDirectory
            {
            // The stored variable may hold variable references, and each read expands them again.
            get { return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("InstallDirectory")); }
            set
                {
                // A rejected path only sets the error text and leaves the variable untouched, so
                // the getter still returns the last accepted value.
                if (!WixInstallBA.WixInstallBA.CheckIfPathIsValid(value))
                    {
                    InvalidInstallProgramFilesDirectoryText = Properties.Resources.ErrorText_InvalidPath;
                    }
                else
                    {
                    InvalidInstallProgramFilesDirectoryText = string.Empty;
                    WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("InstallDirectory", value);
                    }
                // The notification is raised in both branches, so bound views read the getter
                // again even after a rejection.
                OnPropertyChanged("InstallProgramFilesDirectory");
                }
            }

        string _invalidInstallProgramFilesDirectoryText;
        /// <summary>
        /// Error text when the install location is wrong
        /// </summary>
        public string InvalidInstallProgramFilesDirectoryText
            {
            get
                {
                return _invalidInstallProgramFilesDirectoryText;
                }
            set
                {
                _invalidInstallProgramFilesDirectoryText = value;
                OnPropertyChanged("InvalidInstallProgramFilesDirectoryText");
                }
            }

        /// <summary>
        /// First line of lable for messaging user about warning for custom organization and workspace paths for INSTALLDIRECTORY page
        /// </summary>
        public string CustomOrganizationFirstLine
            {
        get
                {
            return _customWorkSpaceFirstLine;
                }
            set
                {
                _customWorkSpaceFirstLine = value;
                OnPropertyChanged("CustomOrganizationFirstLine");
            }
        }

        /// <summary>
        /// First line tooltip of lable for messaging user about warning for custom organization and workspace paths for INSTALLDIRECTORY page
        /// </summary>
        public string CustomOrganizationFirstLineToolTip
            {
            get
                {
                return _customOrganizationFirstLineToolTip;
                }
            set
                {
                _customOrganizationFirstLineToolTip = value;
                OnPropertyChanged("CustomOrganizationFirstLineToolTip");
            }
            }

        /// <summary>
        /// Second line tooltip of lable for messaging user about warning for custom organization and workspace paths for INSTALLDIRECTORY page
        /// </summary>
        public string CustomOrganizationSecondLineToolTip
            {
            get
                {
                return _customOrganizationSecondLineToolTip;
                }
                set
                {
                _customOrganizationSecondLineToolTip = value;
                OnPropertyChanged("CustomOrganizationSecondLineToolTip");
                }
            }

            /// <summary>
            /// Second line of lable for messaging user about warning for custom organization and workspace paths for INSTALLDIRECTORY page
            /// </summary>
            public string CustomOrganizationSecondLine
            {
            get
                {
            return _customWorkSpaceSecondLine;
                }
                set
                {
                _customWorkSpaceSecondLine = value;
                OnPropertyChanged("CustomOrganizationSecondLine");
                }
            }

        /// <summary>
        /// Sets custom organization and workspace paths lines
        /// </summary>
        private void SetCustomOrganizationLines()
            {
            string customOrganizationPath = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("OrganizationDirectory");
            string workSpacesPath = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WorkSpacesDirectory");

            // Each dictionary key is a formatted message and its value is the matching tooltip.
            // Add throws if the two formatted messages come out identical.
            Dictionary<string, string> _dictionaryCustomOrgPathList = new Dictionary<string, string>();

            // An empty or missing path adds no entry, so only paths that are set produce a line.
            if (!string.IsNullOrEmpty(customOrganizationPath))
                {
                _dictionaryCustomOrgPathList.Add(string.Format(Properties.Resources.InstallDirectory_CustomOrganizationMsg, customOrganizationPath),
                                                 string.Format(Properties.Resources.InstallDirectory_CustomOrganizationToolTip, customOrganizationPath));
                }

            if (!string.IsNullOrEmpty(workSpacesPath))
                {
                _dictionaryCustomOrgPathList.Add(string.Format(Properties.Resources.InstallDirectory_CustomWorkSpacesMsg, workSpacesPath),
                                                 string.Format(Properties.Resources.InstallDirectory_CustomWorkSpacesPathToolTip, workSpacesPath));
                }

            // There are at most two Add calls, so the default case is never reached. Example: only
            // WorkSpacesDirectory is set, so the count is 1; the first line shows the workspace
            // message and the second line and its tooltip are cleared.
            switch(_dictionaryCustomOrgPathList.Count)
                {
                case 0:
                    {
                    CustomOrganizationFirstLine = String.Empty;
                    CustomOrganizationFirstLineToolTip = String.Empty;
                    CustomOrganizationSecondLine = String.Empty;
                    CustomOrganizationSecondLineToolTip = String.Empty;
                    break;
                    }
                case 1:
                    {
                    CustomOrganizationFirstLine = _dictionaryCustomOrgPathList.Keys.First();
                    CustomOrganizationFirstLineToolTip = _dictionaryCustomOrgPathList.Values.First();
                    CustomOrganizationSecondLine = String.Empty;
                    CustomOrganizationSecondLineToolTip = String.Empty;
                    break;
                    }
                case 2:
                    {
                    // With both paths set, First and Last pick the two entries, one for each line.
                    CustomOrganizationFirstLine = _dictionaryCustomOrgPathList.Keys.First();
                    CustomOrganizationFirstLineToolTip = _dictionaryCustomOrgPathList.Values.First();
                    CustomOrganizationSecondLine = _dictionaryCustomOrgPathList.Keys.Last();
                    CustomOrganizationSecondLineToolTip = _dictionaryCustomOrgPathList.Values.Last();
                    break;
                    }
                default:
                    break;
                }
            }

        /// <summary>
        /// Program files location for configurations
        /// </summary>
        public string InstallConfigurationDirectory
            {
            get { return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("ConfigurationDirectory")); }
            set
                {
                // An invalid path returns before any notification, so no
                // InstallConfigurationDirectory change is raised. Only the error text updates.
                if (!WixInstallBA.WixInstallBA.CheckIfPathIsValid(value))
                    {
                    InvalidInstallConfigurationDirectoryText = Properties.Resources.ErrorText_InvalidPath;
                    return;
                    }
                InvalidInstallConfigurationDirectoryText = string.Empty;
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("ConfigurationDirectory", value);
                OnPropertyChanged("InstallConfigurationDirectory");
                }
            }

        string _installConfigurationDirectoryText;
        /// <summary>
        /// Error text for configuration directory
        /// </summary>
        public string InvalidInstallConfigurationDirectoryText
            {
            get
                {
                return _installConfigurationDirectoryText;
                }
            set
                {
                _installConfigurationDirectoryText = value;
                OnPropertyChanged("InvalidInstallConfigurationDirectoryText");
                }
            }

        /// <summary>
        /// Warning Message from BE about demote or partical new installation
        /// </summary>
        public string BeWarningMessage
            {
                   get
                {
                return _beWarningMessage;
                    }
            set
                {
                // The visibility property is notified along with the message. Its getter reads the
                // bundle variable rather than this field.
                _beWarningMessage = value;
                OnPropertyChanged("BeWarningMessage");
                OnPropertyChanged("IsBeWarningMessageBoxAvailable");
                }
            }

        /// <summary>
        /// Visibility of the warning message box
        /// </summary>
        public Visibility IsBeWarningMessageBoxAvailable
            {
            get
                {
                // The value comes from the bundle variable, so it matches the field when the
                // message arrives through BundlePropertyChanged.
                return string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeWarningMessage"))
                                                ? Visibility.Hidden
                                                : Visibility.Visible;
                }
            }

        /// <summary>
        /// Whether to write desktop shortcut
        /// </summary>
        public bool InstallDesktopShortcut
            {
            get
                {
                // Any non-empty value counts as true.
                return !string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("InstallDesktopShortcut"));
                }
            set
                {
                // The flag is stored as "1" or an empty string, which matches how the getter and
                // BundlePropertyChanged read it.
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("InstallDesktopShortcut", value ? "1" : string.Empty);
                OnPropertyChanged("InstallDesktopShortcut");
                }
            }

        /// <summary>
        ///  Whether the install directory is configurable or not
        /// </summary>
        public bool IsInstallDirectoryConfigurable
            {
            get
                {
                // Unlike its neighbours, this property is backed by a field. It changes only
                // through this setter, including the calls from BundlePropertyChanged.
                return m_isInstallDirectoryConfigurable;
                }
            set
                {
                m_isInstallDirectoryConfigurable = value;
                OnPropertyChanged("IsInstallDirectoryConfigurable");
                }
            }

        /// <summary>
        /// Whether to start the application after setup.
        /// </summary>
        public bool LaunchInstalledApplication
            {
            get
                {
                return !string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("LaunchInstalledApplication"));
                }
            set
                {
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("LaunchInstalledApplication", value ? "1" : string.Empty);
                OnPropertyChanged("LaunchInstalledApplication");
                }
            }

        /// <summary>
        /// Whether the setup runs the layout action
        /// </summary>
        public bool IsLayoutControlsVisible
            {
            get
                {
                // This is true only when the bundle is launched with the Layout action.
                return WixInstallBA.WixInstallBA.SetupModel.Command.Action == LaunchAction.Layout;
                }
            }
        /// <summary>
        /// Visibility of the configuration button
        /// </summary>
        public bool IsConfigureButtonVisible
            {
            get
                {
                // Any non-empty DisableFeatureConfigButton value hides the button.
                if (!string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("DisableFeatureConfigButton")))
                    {
                    return false;
                    }
                return true;
                }
            }

        /// <summary>
        /// Command variable
        /// </summary>
        public RelayCommand ApplyCommand
                {
                // The shared view model's command is forwarded, so this page triggers the same
                // apply action as the rest of the setup UI.
                get { return WixInstallBA.WixInstallBA.SetupViewModel.ApplyCommand; }
                }
            }
        }
