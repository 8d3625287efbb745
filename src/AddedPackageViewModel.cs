/*
 * Lets the user pick an .exe or .msi package to add to the bundle and build its command line, with
 * suggestions at each step. Setting AddedPackagePath rebuilds PackagePathOptionsList from the
 * folders and package files that match the typed path. If the path names an existing file, it
 * instead loads the all-uppercase names from the MSI's Directory and Property tables into
 * _propertyNames. Setting CommandLineParameters parses the text to tell whether a property name or
 * a value is being typed, then fills CommandLineParameterHelperList from _propertyNames or from
 * the bracketed placeholders built in the constructor. CompleteCommandText splices a chosen
 * suggestion in, and SavePackageDetails hands the path and parameters to the setup model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using WixInstallBA;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    public class AddedPackageViewModel : SetupNotifyPropertyChanged
    {
        #region Static fields

        /// <summary>
        /// Only files with these extensions are offered as suggestions; the file's extension is
        /// lowercased first, so ".MSI" also matches.
        /// </summary>
        static List<string> allowedExtensions = new List<string>()
        {
            ".exe",
            ".msi"
        };

        /// <summary>
        /// Each entry is used as both column and table name, so the query reads the key column of
        /// each table: directory identifiers and property names.
        /// </summary>
        static List<string> msiTablesToPopulateProperties = new List<string>() {"Directory", "Property" };
        static List<string> addedPackageProperties = new List<string>();
        static List<string> uniquenessMsiProperties = new List<string>() { "ProductCode", "UpgradeCode", "ProductName" };
        /// <summary>
        /// Names excluded from suggestions, together with every name starting with "ARP". The
        /// lookup is case-sensitive, but only all-uppercase names are ever checked against it.
        /// </summary>
        static List<string> _blackListPropertyNames = new List<string>()
        { "ACTION",
"ALLUSERS",
"AVAILABLEFREEREG",
"CCP_DRIVE",
"DISABLEADVTSHORTCUTS",
"DISABLEMEDIA",
"DISABLEROLLBACK",
"EXECUTEACTION",
"EXECUTEMODE",
"FASTOEM",
"INSTALLLEVEL",
"LIMITUI",
"LOGACTION",
"MEDIAPACKAGEPATH",
"MSIARPSETTINGSIDENTIFIER",
"MSIDISABLEEEUI",
"MSIFASTINSTALL",
"MSIINSTALLPERUSER",
"MSINODISABLEMEDIA",
"MSIENFORCEUPGRADECOMPONENTRULES",
"MSIUNINSTALLSUPERSEDEDCOMPONENTS",
"PRIMARYFOLDER",
"PROMPTROLLBACKCOST",
"REBOOT",
"REBOOTPROMPT",
"ROOTDRIVE",
"SEQUENCE",
"SHORTFILENAMES",
"TRANSFORMS",
"TRANSFORMSATSOURCE",
"TRANSFORMSSECURE",
"MSIUSEREALADMINDETECTION"};
        #endregion

        #region public fields           
    
        /// <summary>
        /// Backing field for IsAddedPackageControlInEditMode.
        /// </summary>
        private bool _addedPackageEditButton;
        #endregion


        /// <summary>
        /// True only when the path ends with ".exe" in exactly that case. The AddedPackagePath
        /// setter raises its change notification, because the value depends only on the path.
        /// </summary>
        public bool SilentInstallSuggest_Visibility
        {
            get
            {
                if (AddedPackagePath.EndsWith(".exe"))
                {
                    return true;
                }
                
                    return false;                
                }
        }
        #region Constructor
      
        /// <summary>
        /// Forwards both collections' changes as property notifications and seeds _propertyValues,
        /// which is the value-side suggestion list. It starts with the fixed Windows Installer
        /// folder properties and adds each bundle property whose Type ends with "Path". It then
        /// adds each name from the AddedPackageAvailablePropertyList variable whose own variable is
        /// non-empty. Every entry is wrapped in brackets, e.g. "[TempFolder]".
        /// </summary>
        public AddedPackageViewModel()
        {
            PackagePathOptionsList.CollectionChanged += PackagePathOptionsList_CollectionChanged;
            CommandLineParameterHelperList.CollectionChanged += CommandLineParameterHelperList_CollectionChanged;
            _propertyNames.Clear();
            _propertyValues.Clear();
            _propertyValues.Add("[AppDataFolder]");
            _propertyValues.Add("[CommonAppDataFolder]");
            _propertyValues.Add("[CommonFilesFolder]");
            _propertyValues.Add("[DesktopFolder]");
            _propertyValues.Add("[FavoritesFolder]");
            _propertyValues.Add("[FontsFolder]");
            _propertyValues.Add("[LocalAppDataFolder]");
            _propertyValues.Add("[MyPicturesFolder]");
            _propertyValues.Add("[PersonalFolder]");
            _propertyValues.Add("[ProgramFilesFolder]");
            _propertyValues.Add("[ProgramMenuFolder]");
            _propertyValues.Add("[SendToFolder]");
            _propertyValues.Add("[StartMenuFolder]");
            _propertyValues.Add("[StartupFolder]");
            _propertyValues.Add("[System16Folder]");
            _propertyValues.Add("[SystemFolder]");
            _propertyValues.Add("[TempFolder]");
            _propertyValues.Add("[TemplateFolder]");
            _propertyValues.Add("[WindowsFolder]");
            _propertyValues.Add("[CommonFiles64Folder]");
            _propertyValues.Add("[ProgramFiles64Folder]");
            _propertyValues.Add("[System64Folder]");
            _propertyValues.Add("[NetHoodFolder]");
            _propertyValues.Add("[PrintHoodFolder]");
            _propertyValues.Add("[RecentFolder]");
            _propertyValues.Add("[WindowsVolume]");
            foreach (Property bundleProperty in WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.Properties)
            {
                // A property whose Type is "FolderPath" in any case, with Id INSTALLROOT, becomes
                // "[INSTALLROOT]".
                if (bundleProperty.Type.EndsWith("Path", StringComparison.InvariantCultureIgnoreCase))
                {
                    _propertyValues.Add("[" + bundleProperty.Id + "]");
                }
            }
            string availableProperties = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("AddedPackageAvailablePropertyList");
            // The list is semicolon-separated and each entry is trimmed, so "A; B" yields "A" and
            // "B".
            foreach (string s in availableProperties.Split(';'))
            {
                string propertyVar = s.Trim();

                if (!string.IsNullOrEmpty(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(propertyVar)))
                {
                    _propertyValues.Add("[" + propertyVar + "]");
                }
            }
        }
        #endregion

        #region ModelPropertyies
        /// <summary>
        /// Each assignment raises both notifications and then rebuilds the path suggestions, which
        /// may also reload the MSI property names.
        /// </summary>
        public string AddedPackagePath
        {
            get
            {
                return _addedPackagePath;
            }
            set
            {
                _addedPackagePath = value;
                OnPropertyChanged("AddedPackagePath");
                OnPropertyChanged("SilentInstallSuggest_Visibility");

                UpdatePackagePathOptionsList();
            }
        }
        private string _addedPackagePath = "";

        public string AddedPackageSelectedPath
        {
            get
            {
                return _addedPackageSelectedPath;
            }
            set
            {
                _addedPackageSelectedPath = value;
                OnPropertyChanged("AddedPackageSelectedPath");
            }
        }
        private string _addedPackageSelectedPath = "";

        public string PackageCommandLineParams
        {
            get
            {
                return _packageCommandLineParams;
            }
            set
            {
                _packageCommandLineParams = value;
                OnPropertyChanged("PackageCommandLineParams");
            }
        }
        private string _packageCommandLineParams = "";

        public ObservableCollection<String> PackagePathOptionsList
        {
            get
            {
                return _possiblePathList;
            }
        }
        private ObservableCollection<String> _possiblePathList = new ObservableCollection<string>();

        /// <summary>
        /// Shown only when the last rebuild found at least one matching entry.
        /// </summary>
        public Visibility IsPathValueList
        {
            get
            {
                return _pathValuesListVisible;
            }
            set
            {
                _pathValuesListVisible = value;
                OnPropertyChanged("IsPathValueList");
            }
        }
        private Visibility _pathValuesListVisible = Visibility.Hidden;

        public bool IsAddedPackageControlInEditMode
        {
            get
            {
                return _addedPackageEditButton;
            }
            set
            {
                _addedPackageEditButton = value;
                OnPropertyChanged("IsAddedPackageControlInEditMode");
            }
        }

        /// <summary>
        /// Re-raises collection edits as a change of the whole property.
        /// </summary>
        void PackagePathOptionsList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("PackagePathOptionsList");
        }        
        #endregion

        /// <summary>
        /// Clears the suggestions and then takes one of three routes. An existing file loads its
        /// MSI names. A missing folder returns with nothing listed. Otherwise matching subfolders
        /// are listed first, then matching package files. The two early returns leave
        /// IsPathValueList at its earlier value.
        /// </summary>
        private void UpdatePackagePathOptionsList()
        {
            try
            {
                PackagePathOptionsList.Clear();
                if (File.Exists(AddedPackagePath))
                {
                    UpdatePropertyNameValueList();
                    return;
                }

                string pathToCheck = AddedPackagePath;
                string filter = "";
                // A path that is not an existing folder is split: "C:\Kits\se" lists entries of
                // "C:\Kits" whose name contains "se".
                if (!Directory.Exists(AddedPackagePath))
                {
                    // For a root such as "C:\" the directory name is null, so the Directory.Exists
                    // check below fails and nothing is listed.
                    pathToCheck = Path.GetDirectoryName(AddedPackagePath);
                    filter = Path.GetFileName(AddedPackagePath);
                }
                if (!Directory.Exists(pathToCheck))
                {
                    return;
                }

                // Folders get no extension check, and an empty filter matches every name, so an
                // existing folder path lists all of its subfolders.
                foreach (string directoryPath in Directory.GetDirectories(pathToCheck))
                {
                      // The filter is matched against the entry's name, not its parent folders.
                      if (Path.GetFileName(directoryPath).ToLower().Contains(filter.ToLower()))
                         {
                             PackagePathOptionsList.Add(directoryPath);                        
                         };
                }

                string extension;
                    foreach (string filePath in Directory.GetFiles(pathToCheck))
                {
                         extension =  Path.GetExtension(filePath).ToLower();
                               // A file must match the filter case-insensitively and have an
                               // allowed extension. For example, with filter "se", "Setup.MSI" is
                               // kept and "setup.txt" is not.
                               if (Path.GetFileName(filePath).ToLower().Contains(filter.ToLower()) || filter == "")
                          {
                                   if (allowedExtensions.Contains(extension))
                                  {
                                       PackagePathOptionsList.Add(filePath);
                                   }
                               }
                }
                    IsPathValueList = PackagePathOptionsList.Count == 0 ? Visibility.Hidden : Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Failures such as access denied or illegal path characters are only logged.
                // Entries added before the failure stay in the list.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, ex.Message);
            }
        }

        #region CommandLineParameterHelperList

        public ObservableCollection<String> CommandLineParameterHelperList
        {
            get
            {
                return _propertyNameValueListControl;
            }
        }
        /// <summary>
        /// Backing list for CommandLineParameterHelperList. _propertyNames holds the current MSI's
        /// names, and _propertyValues holds the placeholders built in the constructor.
        /// </summary>
        private ObservableCollection<String> _propertyNameValueListControl = new ObservableCollection<string>();
        List<string> _propertyNames = new List<string>();
        List<string> _propertyValues = new List<string>();

        /// <summary>
        /// With the names empty, UpdateCommandLineParamenterHelperList returns at once, so no
        /// suggestions appear until another .msi is loaded.
        /// </summary>
        public void ClearMsiPropertiesList()
        {
            _propertyNames.Clear();
        }
        void CommandLineParameterHelperList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("CommandLineParameterHelperList");
           
        }

        public Visibility IsMsiPropertyNameValueList
        {
            get
            {
                return _isPropertyNameValueListVisible;
            }
            set
            {
                _isPropertyNameValueListVisible = value;
                OnPropertyChanged("IsMsiPropertyNameValueList");
            }
        }
        private Visibility _isPropertyNameValueListVisible = Visibility.Hidden;

        /// <summary>
        /// Every assignment, including the one made by CompleteCommandText, recomputes the
        /// suggestions for the new text.
        /// </summary>
        public string CommandLineParameters
        {
            get
            {
                return _commandLineParameters;
            }
            set
            {
                _commandLineParameters = value;
                OnPropertyChanged("CommandLineParameters");
                UpdateCommandLineParamenterHelperList();
            }
        }
        private string _commandLineParameters = string.Empty;
        #endregion

        /// <summary>
        /// Matches "ARP" case-insensitively, so "ARPNOREPAIR" is excluded. The list lookup is
        /// exact.
        /// </summary>
        bool IsBlackListedProperty(string propertyName)
        {
            if (propertyName.StartsWith("ARP", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (_blackListPropertyNames.Contains(propertyName))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs only for paths ending in ".msi", in any case. A different path returns before the
        /// clear, so names from an earlier .msi remain. The database is opened read-only.
        /// </summary>
        private void UpdatePropertyNameValueList()
        {
            if (!AddedPackagePath.EndsWith(".msi", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            _propertyNames.Clear();
            try
            {
                // The database is disposed even when a query throws; the error is only written
                // to the log.
                using (Microsoft.Deployment.WindowsInstaller.Database database = new Microsoft.Deployment.WindowsInstaller.Database(AddedPackagePath, DatabaseOpenMode.ReadOnly))
                {
                    System.Collections.IList result;
                    foreach (string msiTable in msiTablesToPopulateProperties)
                    {
                        // With one selected column, each list entry is one row's key, e.g.
                        // "INSTALLFOLDER".
                        result = database.ExecuteQuery("SELECT " + msiTable + " FROM " + msiTable, new object[0]);
                        for (int i = 0; i < result.Count; i++)
                        {
                            string propertyName = result[i].ToString();
                            // Keeps only all-uppercase names, which Windows Installer treats as
                            // public properties that can be set on the command line. "TARGETDIR"
                            // is kept and "ProgramFilesFolder" is dropped. A name present in both
                            // tables is added twice.
                            if (propertyName == propertyName.ToUpper() && !IsBlackListedProperty(propertyName))
                            {
                                _propertyNames.Add(propertyName);
                            }
                        }
                        result = null;
                    }
                }
            }
            catch (Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, ex.Message);
            }
        }

        /// <summary>
        /// Keeps the text before the token being edited and appends the choice. With
        /// "INSTALLDIR=[Pro" the start is 11, which gives "INSTALLDIR=[ProgramFilesFolder]". The
        /// setter then refreshes the suggestions.
        /// </summary>
        public void CompleteCommandText(string inText)
        {
            CommandLineParameters = CommandLineParameters.Substring(0, _startOfLastEditingTextItem) + inText;
        }

        /// <summary>
        /// Index where the current name or value token begins. It is recomputed on each parse and
        /// read by CompleteCommandText.
        /// </summary>
        int _startOfLastEditingTextItem = 0;
        private void UpdateCommandLineParamenterHelperList()
        {
            // Without loaded names, both the list and its visibility keep their earlier state.
            if (_propertyNames.Count == 0)
            {
                return;
            }
            try
            {
                CommandLineParameterHelperList.Clear();
                //Find if we are editing the name side or value side.
                string lastText = CommandLineParameters;
                string matchText = string.Empty;
                List<string> matchItems = null;

                bool isInDoubleQoute = false;
                bool isPropertyNameSide = true;
                bool isPropertyValueSide = false;

                string propertyName = string.Empty;
                string propertyValue = string.Empty;
                _startOfLastEditingTextItem = 0;
                int position = 0;
    
                // Scans the whole text as a small state machine. An unquoted space starts a new
                // name, and "=" switches to the value side. Quote characters toggle quoting and
                // are left out of the token, so spaces inside quotes stay in the value.
                foreach (char c in lastText.ToCharArray())
                {
                    position++;
                    if (c == '"')
                    {
                        //Beginning or end of double quoted string
                        isInDoubleQoute = !isInDoubleQoute;
                        continue;
                    }

                    if (isPropertyValueSide)
                    {
                        propertyName = string.Empty;
                        propertyValue = string.Concat(propertyValue, c) ;
                        // Trace of "A=1 INS": the space at position 4 sets the start to 4, and
                        // each later name character keeps it at position minus name length, which
                        // is 4.
                        _startOfLastEditingTextItem = position - propertyValue.Length;
                    }
                    if (isPropertyNameSide)
                    {
                        propertyName = string.Concat(propertyName,c);
                        propertyValue = string.Empty;
                        _startOfLastEditingTextItem = position - propertyName.Length;
                    }

                    if (c == '=')
                    {
                        isPropertyValueSide = true;
                        isPropertyNameSide = false;
                        _startOfLastEditingTextItem = position;
                    }
                    else if (c == ' ' && !isInDoubleQoute)
                    {
                        isPropertyNameSide = true;
                        isPropertyValueSide = false;
                        propertyName = string.Empty;
                        propertyValue = string.Empty;
                        _startOfLastEditingTextItem = position;
                    }
                }

                // The token after the last unquoted space or "=" decides the source list. An empty
                // token matches every item, so right after a space all names are offered.
                if (isPropertyNameSide)   //Partial Property Name
                {
                    matchItems = _propertyNames;
                    matchText = propertyName;
                }

                if (isPropertyValueSide)  //Partial Property Value
                {
                    matchItems = _propertyValues;
                    matchText = propertyValue;
                }

                if (matchItems != null)
                {
                    foreach (string item in matchItems)
                    {
                        // A case-insensitive substring match: "pro" matches
                        // "[ProgramFilesFolder]".
                        if (item.ToLower().Contains(matchText.ToLower()))
                        {
                            CommandLineParameterHelperList.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, ex.Message);          
            }
            // Runs even after a logged failure, so the visibility follows whatever the list holds.
            IsMsiPropertyNameValueList = CommandLineParameterHelperList.Count > 0 ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// An empty path does nothing. In edit mode the currently selected feature is removed
        /// first, and the package is then added with a new feature using CommandLineParameters.
        /// </summary>
        public void SavePackageDetails()
        {
            if (String.IsNullOrEmpty(AddedPackagePath))
            {
                return;
            }

            if (IsAddedPackageControlInEditMode)
            {
                WixInstallBA.WixInstallBA.SetupModel.AddPackageRemoveFeature(WixInstallBA.WixInstallBA.SetupViewModel.SelectedFeatureViewModel);
            }
            WixInstallBA.WixInstallBA.SetupModel.AddPackageAndCreateFeature(AddedPackagePath, CommandLineParameters);
        }

        /// <summary>
        /// Removes whichever feature the setup view model currently has selected.
        /// </summary>
        public void RemovePackageDetails()
        {
            WixInstallBA.WixInstallBA.SetupModel.AddPackageRemoveFeature(WixInstallBA.WixInstallBA.SetupViewModel.SelectedFeatureViewModel);
        }

        #region IsValidPackagePath
        public bool IsValidPackagePath
        {
            get
            {
                return _isValidPackagePath;
            }
            set
            {
                _isValidPackagePath = value;
                OnPropertyChanged("IsValidPackagePath");
            }
        }
        private bool _isValidPackagePath;        
        #endregion

    }
}
