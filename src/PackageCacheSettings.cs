/*
 * Validates a package cache folder the user chooses and exposes it, with its error text, warnings
 * and help link, as bindable properties for the package cache page. Setting PackageCacheDirectory
 * does one of two things: it adopts a location already fixed by registry policy, which the
 * redefine page signals through the static fields, or it runs DetectIfPathIsValid. The outcome
 * goes to InvalidInstallDirProgramFilesDirectoryText for the view and to s_Error, which the
 * redefine page checks before it starts its elevated helper. The static flag must be set before
 * the setter runs for the policy location to win.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using WixInstallBA;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupPagesLib
{
    public class PackageCacheSettings : SetupNotifyPropertyChanged
    {
        #region variables

        private RelayCommand _launchReadMePackageCachePageCommand;
        private string _invalidInstallDirProgramFilesDirectoryText;

        /// <summary>
        /// Static state shared by every instance and set by the redefine page when it becomes
        /// visible. The flag is consumed by the next PackageCacheDirectory set, which clears it.
        /// </summary>
        public static bool s_packageCacheLocationAlreadyDefined = false;
        public static string s_packageCacheLocation = string.Empty;
        /// <summary>
        /// Holds the last validation or policy error; the redefine page's save handler refuses to
        /// continue while this is non-empty.
        /// </summary>
        public static string s_Error = string.Empty;

        #endregion variables

        #region Constructor

        /// <summary>
        /// Constructor of PackageCache.
        /// </summary>
        public PackageCacheSettings()
        {
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the PackageCache help page that will be launched when clicked on ReadMe link in PackageCache advance page.
        /// </summary>
        public RelayCommand LaunchReadMePackageCachePageCommand
        {
            get
            {
                // Built lazily on first read, so every binding shares one command instance; the
                // command parameter is ignored.
                if (_launchReadMePackageCachePageCommand == null)
                {
                    _launchReadMePackageCachePageCommand = new RelayCommand(
                        param =>
                        {
                            BAHelpDocument.LaunchPackageCacheHelpPageChild();
                        }
                    );
                }
                return _launchReadMePackageCachePageCommand;
            }
        }

        /// <summary>
        /// Gets the flag: if PackageCache help document is available or not
        /// </summary>
        public bool IsPackageCacheHelpDocumentAvailable
        {
            get
            {
                // True only when a help document exists and the bundle defines the
                // PackageCacheHtmlHelpPageGuid variable.
                if (BAHelpDocument.IsHelpDocument() && WixInstallBA.WixInstallBA.SetupModel.IsWixVariableExists("PackageCacheHtmlHelpPageGuid"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public string InvalidInstallDirProgramFilesDirectoryText
        {
            get
            {
                return _invalidInstallDirProgramFilesDirectoryText;
            }
            set
            {
                _invalidInstallDirProgramFilesDirectoryText = value;
                // Raises the change notification on every set, including when the value is
                // unchanged.
                OnPropertyChanged("InvalidInstallDirProgramFilesDirectoryText");
            }
        }

        public string PackageCacheWarningTexts
        {
            get
            {
                string strings = SetupPagesLib.Properties.Resources.PackageCache_Warnings;
                // Each ';'-separated resource entry becomes a paragraph; for example "A;B" is
                // returned as "A", a blank line, then "B". Empty entries are kept as empty
                // paragraphs.
                string[] allWarningText = strings.Split(';');

                List<string> allWarnings = new List<string>();
                foreach(string s in allWarningText)
                {
                    allWarnings.Add(s);
                }

                return string.Join("\n\n", allWarnings.ToArray());
            }
        }

        /// <summary>
        /// Detects if the given path is valid or not.
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="err">error: out param</param>
        /// <returns>true: if the path is valid</returns>
        public bool DetectIfPathIsValid(string path, ref string err)
        {
            try
            {
                // A path containing '%' is refused before any other check.
                if (path.Contains('%'))
                {
                    return false;
                }

                Uri uri;
                try
                {
                    // An absolute path such as "C:\Cache" parses to a file Uri that is not UNC;
                    // strings that Uri cannot parse throw and are ignored by the empty catch, so
                    // checking continues.
                    uri = new Uri(path);
                    if (uri.IsUnc)
                    {
                        err = SetupPagesLib.Properties.Resources.Error_PackageCache_ExternalHardDiskErr;
                        return false;
                    }
                }
                catch { }

                List<string> diskpaths = new List<string>() { @"\" };
                foreach(string diskPath in diskpaths)
                {
                    // Refuses any path that starts with a backslash, such as "\Cache" or
                    // "\\server\share", because it names no drive letter.
                    if (path.StartsWith(diskPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        err = SetupPagesLib.Properties.Resources.Error_PackageCache_ExternalHardDiskErr;
                        return false;
                    }
                }

                if (!Path.IsPathRooted(path))
                {
                    err = SetupPagesLib.Properties.Resources.ErrorText_InvalidPackageCache;
                    return false;
                }

                var root = Path.GetPathRoot(path);
                if (string.IsNullOrEmpty(root))
                {
                    err = SetupPagesLib.Properties.Resources.ErrorText_InvalidPackageCache;
                    return false;
                }

                List<string> InvalidSymbols = new List<string>() { "<", ">", ":", "\"", "/", "|", "?", "*", "\\\\" };

                // Only the part after the root is scanned, so the drive's own ":" and "\" are
                // allowed. For "C:\a\\b" the root is "C:\", the remainder is "a\\b", and the
                // doubled separator matches the last entry.
                var path2 = path.ToLower().Substring(root.Length);

                if (root.Length < 1)
                {
                    err = SetupPagesLib.Properties.Resources.ErrorText_InvalidSymbols;
                    return false;
                }

                foreach (string InvalidSymbol in InvalidSymbols)
                {
                    if (path2.Contains(InvalidSymbol))
                    {
                        err = SetupPagesLib.Properties.Resources.ErrorText_InvalidSymbols;
                        return false;
                    }
                }

                // The root, such as "D:\", is passed on; a drive that WMI reports as external
                // refuses the path even when its syntax is valid.
                if (IsProjectOnExternalDisk(root))
                {
                    err = SetupPagesLib.Properties.Resources.Error_PackageCache_ExternalHardDiskErr;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the checks is logged through the engine and treated as an
                // invalid path.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Detects if the drive path passed from the argument is external disk
        /// </summary>
        /// <param name="driveLetter">Disk drive path</param>
        /// <returns>true: if drive is external one.</returns>
        public bool IsProjectOnExternalDisk(string driveLetter)
        {
            bool isExternalDisk = false;
            try
            {
                // Dropping the trailing backslash turns "D:\" into "D:", the form in which
                // Win32_LogicalDisk reports DeviceID.
                driveLetter = driveLetter.TrimEnd(new char[] { '\\' });
                // Walks WMI from each physical disk to its partitions, then to their logical
                // disks, to find the physical disk behind the given drive letter.
                foreach (ManagementObject currentObject in new ManagementObjectSearcher("select DeviceID, MediaType,InterfaceType from Win32_DiskDrive").Get())
                {
                    ManagementObjectCollection partitionCollection = new ManagementObjectSearcher(String.Format(
                        "associators of {{Win32_DiskDrive.DeviceID='{0}'}} where AssocClass = Win32_DiskDriveToDiskPartition",
                        (currentObject["DeviceID"]))).Get();

                    foreach (ManagementObject partition in partitionCollection)
                    {
                        if (partition != null)
                        {
                            ManagementObjectCollection logicalDriveCollection = new ManagementObjectSearcher(String.Format(
                                "associators of {{Win32_DiskPartition.DeviceID='{0}'}} where AssocClass= Win32_LogicalDiskToPartition",
                                (partition["DeviceID"]))).Get();

                            foreach (ManagementObject logicalDrive in logicalDriveCollection)
                            {
                                if (logicalDrive != null)
                                {
                                    ManagementObject hardDisk = new ManagementObjectSearcher(String.Format(
                                        "select DeviceID from Win32_LogicalDisk where Name='{0}'",
                                        (logicalDrive["Name"]))).Get().Cast<ManagementObject>().First();

                                    // Drive letters are compared case-insensitively, so "d:"
                                    // matches "D:".
                                    if (driveLetter.ToLowerInvariant().Equals(hardDisk["DeviceID"].ToString().ToLowerInvariant()))
                                    {
                                        var mediaType = currentObject["MediaType"].ToString();
                                        var interfaceType = currentObject["InterfaceType"].ToString();

                                        // A disk counts as external when its MediaType mentions
                                        // "external" or its InterfaceType mentions "usb".
                                        if (mediaType.ToLowerInvariant().Contains("external") ||
                                            interfaceType.ToLowerInvariant().Contains("usb"))
                                        {
                                            isExternalDisk = true;
                                            // Leaves only the innermost loop; the outer loops keep
                                            // running, but the flag stays true.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a WMI failure the error is logged and the flag keeps whatever value it had
                // reached, which is false unless a match was already found.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, ex.Message);
            }

            return isExternalDisk;
        }

        private string _packageCacheDirectory = string.Empty;
        public string PackageCacheDirectory
        {
            get { return _packageCacheDirectory; }
            set
            {
                // When policy already fixes the location, the incoming value is ignored and the
                // policy location is used instead. Clearing the flag means only this one set takes
                // this path.
                if (s_packageCacheLocationAlreadyDefined)
                {
                    if (!string.IsNullOrEmpty(s_packageCacheLocation))
                    {
                        // The error names the policy location, and s_Error makes the redefine page
                        // refuse to save over it.
                        string errorText = string.Format(SetupPagesLib.Properties.Resources.ErrorPackageCacheAlreadyDefined, s_packageCacheLocation);
                        InvalidInstallDirProgramFilesDirectoryText = errorText;
                        //If package cache for the app is already defined by admin during Install. So set error and show to user about the App Per Machine Experience
                        s_Error = errorText;
                    }

                    _packageCacheDirectory = s_packageCacheLocation;
                    s_packageCacheLocationAlreadyDefined = false;
                    OnPropertyChanged("PackageCacheDirectory");
                }
                else
                {
                    string err = string.Empty;
                    bool isPackageCacheValid = this.DetectIfPathIsValid(value, ref err);
                    // A valid path clears both error texts and notifies the view.
                    if (isPackageCacheValid)
                    {
                        _packageCacheDirectory = value;
                        InvalidInstallDirProgramFilesDirectoryText = string.Empty;
                        s_Error = string.Empty;
                        OnPropertyChanged("PackageCacheDirectory");
                    }
                    else
                    {
                        //Set Invalid red visual cue to PackageCache text box property.
                        InvalidInstallDirProgramFilesDirectoryText = err;
                        // The stored directory is emptied without a PackageCacheDirectory
                        // notification, so the view keeps showing what the user typed next to the
                        // error.
                        _packageCacheDirectory = string.Empty;
                        s_Error = err;
                    }
                }
            }
        }

        #endregion Properties
    }
}
