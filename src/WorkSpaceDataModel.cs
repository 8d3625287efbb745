/*
 * Two view models expose installer variables held by the shared setup model to data-bound setup
 * pages. Their properties read and write through WixInstallBA.SetupModel rather than local fields,
 * so the setup model's variable store holds the values. Setters store the value and then raise a
 * change notification so bound controls refresh. The workspace model maps the configuration
 * directories to variables named by its constants. The companion model checks an install path
 * before storing it and publishes an error text for display, and both build a product title with a
 * resource fallback.
 */
#region Usings

using System.Xml.Serialization;
using WixInstallBA;
using System.Windows.Forms;
using Microsoft.Win32;

#endregion

namespace SetupPagesLib
    {
    /// <summary>
    /// Helper viewModel for manual configuration editing
    /// </summary>
    public class WorkSpacesViewModel : SetupNotifyPropertyChanged
        {
        /// <summary>
        /// These constant values serve both as setup variable names and as the property names
        /// passed to OnPropertyChanged, so they must keep matching the property names for bindings
        /// to refresh.
        /// </summary>
        internal const string SHARED_CONFIGURATION_DIRECTORY = "SharedConfigurationDirectory";
        internal const string CONFIGURATION_DIRECTORY = "ConfigurationDirectory";
        internal const string PRODUCT_ROOT_REGISTRY_KEY = "SOFTWARE\\Bentley\\PowerProductShared\\Configuration";
        internal const string CONFIG_DIRECTORY_REGISTRY_VALUE = "Configuration";
        private string _sharedConfigurationDirectory;
        private string _configurationDirectory;

        #region Construction

        public WorkSpacesViewModel ()
            {

            }
        #endregion

        public string SharedConfigurationDirectory
            {
            get
                {
                // The getter reads the setup variable on every access, so it returns what the
                // setup model holds, not the local field.
                return WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable (WorkSpacesViewModel.SHARED_CONFIGURATION_DIRECTORY);
                }
            set
                {
                _sharedConfigurationDirectory = value;
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable (WorkSpacesViewModel.SHARED_CONFIGURATION_DIRECTORY, value);
                this.OnPropertyChanged (SHARED_CONFIGURATION_DIRECTORY);
                }
            }

        public string Product_Title
            {
            get
                {
                // The primary product name is expanded so embedded variable references resolve; if
                // the result is null or empty, the expanded resource title is returned instead,
                // e.g. an unset BePrimaryProductName yields the resource title.
                string title = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables (WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable ("BePrimaryProductName"));
                if (!string.IsNullOrEmpty (title))
                    return title;

                return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables (SetupPagesLib.Properties.Resources.Product_Title);
                }
            }

        public string ConfigurationDirectory
            {
            get
                {
                // Like the shared directory, the value comes from the setup variable on each read.
                return WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable (WorkSpacesViewModel.CONFIGURATION_DIRECTORY);
                }
            set
                {
                _configurationDirectory = value;
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable (WorkSpacesViewModel.CONFIGURATION_DIRECTORY, value);
                this.OnPropertyChanged (CONFIGURATION_DIRECTORY);
                }
            }
        }



    /// <summary>
    /// View Model for setting the intall program files location
    /// </summary>
    public class CompanionProductInstallDirViewModel : SetupNotifyPropertyChanged
        {
        private string _invalidInstallProgramFilesDirectoryText;

        #region Construction

        public CompanionProductInstallDirViewModel ()
            {

            }
        #endregion

        public string InstallProgramFilesDirectory
            {
            get
                {
                // The getter returns the expanded value while the setter stores the raw value it
                // is given, so a path holding variable references reads back differently from what
                // was set.
                return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables (WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable ("InstallDirectory"));
                }
            set
                {
                // An invalid path only sets the error text and returns early, so the stored
                // variable stays unchanged and no notification is raised for this property.
                if (!WixInstallBA.WixInstallBA.CheckIfPathIsValid(value))
                    {
                    this.InvalidInstallProgramFilesDirectoryText = SetupPagesLib.Properties.Resources.ErrorText_InvalidPath;
                    return;
                    }
                // Clearing the error text on a valid path removes any message left by an earlier
                // invalid entry.
                this.InvalidInstallProgramFilesDirectoryText = string.Empty;
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable ("InstallDirectory", value);
                this.OnPropertyChanged ("InstallProgramFilesDirectory");
                }
            }

        public string Product_Title
            {
            get
                {
                string title = WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables (WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable ("BePrimaryProductName"));
                if (!string.IsNullOrEmpty (title))
                    return title;

                return WixInstallBA.WixInstallBA.SetupModel.ExpandStringVariables (SetupPagesLib.Properties.Resources.Product_Title);
                }
            }

        public string InvalidInstallProgramFilesDirectoryText
            {
            get
                {
                return _invalidInstallProgramFilesDirectoryText;
                }
            set
                {
                _invalidInstallProgramFilesDirectoryText = value;
                // The notification lets a bound error label show or clear the message.
                this.OnPropertyChanged ("InvalidInstallProgramFilesDirectoryText");
                }
            }
        }

    }
