using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupPagesLib.Properties;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WixInstallBA;

namespace SetupPagesLib
{
    public partial class RedefineWixPackageCacheUserControl : UserControlBase
    {
        /// <summary>
        /// Only read through the PackageCacheWarningLists property; nothing in this class adds to
        /// it.
        /// </summary>
        private ObservableCollection<PackageCacheSettings> _packageCacheWarningLists = new ObservableCollection<PackageCacheSettings>();

        public RedefineWixPackageCacheUserControl()
        {
            this.InitializeComponent();

            // Show the UAC shield icon.
            ShieldIcon.Visibility = System.Windows.Visibility.Visible;
            System.Windows.Media.Imaging.BitmapImage systemIcon = Util.GetSystemImage(System.Drawing.SystemIcons.Shield);
            if (systemIcon != null)
            {
                ShieldIcon.Source = systemIcon;
            }

            // Get Package Cache Location.
            string wixPackageCacheLocation = string.Empty;
            // Seeds the engine variable before the page is ever shown, so a policy-defined cache
            // location is in effect even if the user never opens this page.
            if (this.CheckIfPackageCacheLocationIsAlreadyDefined(ref wixPackageCacheLocation))
            {
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", wixPackageCacheLocation);
            }

            // Assign the UserControlBase ViewModel's DataContext to DetailControl ViewModel.
            base.DataContext = new PackageCacheSettings();
        }

        /// <summary>
        /// Makes _packageCacheWarningLists
        /// </summary>
        public ObservableCollection<PackageCacheSettings> PackageCacheWarningLists
        {
            get
            {
                return _packageCacheWarningLists;
            }
        }

        /// <summary>
        /// get the PackageCache information from the Policy/Registry
        /// </summary>
        private void IsVisibleChanged_RedefineWixPackageCache(object sender, DependencyPropertyChangedEventArgs e)
        {
            string pkgCachePath = string.Empty;
            // The statics are reset before the lookup. s_packageCacheLocationAlreadyDefined is set
            // to true so that the next write through the bound text box takes the lock-in branch
            // of PackageCacheDirectory rather than the validation branch.
            PackageCacheSettings.s_packageCacheLocation = string.Empty;
            PackageCacheSettings.s_packageCacheLocationAlreadyDefined = true;
            PackageCacheSettings.s_Error = string.Empty;
            // Clearing the text first means a page shown again without a policy value starts
            // empty. It does not keep the previous entry.
            PackageCacheRedefineTextBox.Text = string.Empty;
            if (this.CheckIfPackageCacheLocationIsAlreadyDefined(ref pkgCachePath))
            {
                // Writing the text pushes the value through the binding into
                // PackageCacheDirectory. With the flag set, the setter shows the "already defined"
                // message and stores the policy path.
                PackageCacheRedefineTextBox.Text = pkgCachePath;
                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", pkgCachePath);
            }
            else
            {
                PackageCacheSettings.s_packageCacheLocation = string.Empty;
                PackageCacheSettings.s_packageCacheLocationAlreadyDefined = false;
                PackageCacheSettings.s_Error = string.Empty;
                PackageCacheRedefineTextBox.Text = string.Empty;
            }
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            PackageCacheRedefineTextBox.Text = string.Empty;
            ErrorMsg.Text = string.Empty;
            PackageCacheSettings.s_Error = string.Empty;
            // Closes the modal without running the helper. The engine variable keeps whatever
            // value it had before.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null, RedefineWixPackageCachePage, false);
        }

        /// <summary>
        /// Checks if wixPackageCache is already defined, then make it un-editable.
        /// </summary>
        /// <returns>true: if wixPackageCache is already defined</returns>
        private bool CheckIfPackageCacheLocationIsAlreadyDefined(ref string wixPackageLocation)
        {
            // The Burn policy key is read from the registry view that matches the bundle's
            // bitness. A 32-bit view would not see a value written only to the 64-bit hive.
            RegistryKeyX rootKey = WixInstallBA.WixInstallBA.SetupModel.IsWin64Bundle ? RegistryKeyX.LocalMachine64 : RegistryKeyX.LocalMachine32;
            if (rootKey == null)
            {
                return false;
            }

            RegistryKeyX policyKey = rootKey.OpenSubKey(@"Software\Policies\WiX\Burn", REGOPTIONS.KEY_READ);
            if (policyKey == null)
            {
                return false;
            }

            // A missing value returns false, and so does an empty one (below). Only a non-empty
            // string counts as defined.
            var cacheData = policyKey.GetValue("PackageCache");
            if (cacheData == null)
            {
                return false;
            }

            // Side effect: on success this also sets the static flag and location that the
            // PackageCacheDirectory setter uses to lock the field.
            wixPackageLocation = policyKey.GetValue(@"PackageCache").ToString();
            if (!string.IsNullOrEmpty(wixPackageLocation))
            {
                PackageCacheSettings.s_packageCacheLocationAlreadyDefined = true;
                PackageCacheSettings.s_packageCacheLocation = wixPackageLocation;
                return true;
            }

            return false;
        }

        private void ButtonClick_PageChangeSave(object sender, RoutedEventArgs e)
        {
            string packageCacheText = PackageCacheRedefineTextBox.Text;
            if (string.IsNullOrEmpty(packageCacheText))
            {
                ErrorMsg.Text = SetupPagesLib.Properties.Resources.ErrorText_EmptyPackageCacheLocation;
                return;
            }

            // The check of the typed folder (or the location already defined) refuses it.
            if (!string.IsNullOrEmpty(PackageCacheSettings.s_Error))
            {
                ErrorMsg.Text = PackageCacheSettings.s_Error;
                return;
            }

            // Get BA home and start exe.
            var packageCachePath = @Path.Combine(WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixExtractedTempFolder"), "RedefineWixPackageCacheExe.exe");
            if (!File.Exists(packageCachePath))
            {
                // If the helper executable was not extracted, the save silently does nothing and
                // the modal stays open.
                return;
            }

            // Removes a single trailing backslash. Without this, "D:\Cache\" would become
            // D:\Cache\" with the closing quote escaped on the helper's command line. Example:
            // "D:\Cache\" becomes "D:\Cache". A drive's root such as "D:\" keeps it, since "D:"
            // names the drive's current folder; its backslash is doubled on the command line.
            if (packageCacheText.EndsWith("\\") && Path.GetPathRoot(packageCacheText) != packageCacheText)
            {
                packageCacheText = packageCacheText.Substring(0, packageCacheText.Length - 1);
            }

            MessageBoxResult dialogResult = MessageBox.Show(SetupPagesLib.Properties.Resources.Alert_Confirmation_SavePackageCache,
                SetupPagesLib.Properties.Resources.Alert_Confirmation_Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (dialogResult != MessageBoxResult.Yes)
            {
                return;
            }

            ProcessStartInfo processStartInfo = new ProcessStartInfo(packageCachePath);
            processStartInfo.UseShellExecute = true;
            // "runas" with UseShellExecute triggers the UAC prompt. This matches the shield icon
            // on the Save button.
            processStartInfo.Verb = "runas";
            processStartInfo.CreateNoWindow = true;
            // The path is wrapped in quotes so that folders containing spaces arrive as one
            // argument.
            processStartInfo.Arguments = "\"" + packageCacheText + (packageCacheText.EndsWith("\\") ? "\\\"" : "\"");
            try
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "PackageCacheDirectory:: Running the application");
                using (Process securityHealthProcess = Process.Start(processStartInfo))
                {
                    // Blocks the UI thread until the elevated helper exits. The page is
                    // unresponsive during that time.
                    securityHealthProcess.WaitForExit();
                    int errorCode = securityHealthProcess.ExitCode;

                    Error error = (Error)errorCode;

                    // The helper's exit code is cast to Error. A code that sets an error text
                    // returns, so the modal stays open to show it. CANT_CREATE_HKCU and any
                    // unlisted code fall through with no message and no variable update, yet the
                    // modal still closes below.
                    switch (error)
                    {
                        case Error.SUCCESS:
                            PackageCacheSettings.s_Error = string.Empty;
                            WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", packageCacheText);
                            break;
                        case Error.HKLM_FAILED:
                        case Error.HKCU_FAILED:
                            {
                                ErrorMsg.Text = SetupPagesLib.Properties.Resources.ErrorText_FaileToRegister;
                                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, SetupPagesLib.Properties.Resources.ErrorText_FaileToRegister);
                                return;
                            }
                        case Error.DELETED_BOTH_REG:
                            {
                                ErrorMsg.Text = SetupPagesLib.Properties.Resources.ErrorText_FaileToRegister;
                                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "Failed to create registry so deleting the both registeries");
                                return;
                            }
                        // An existing HKLM entry still records the typed path in the engine
                        // variable, while the page shows the "already available" text.
                        case Error.HKLM_ALREADY_AVAILABLE:
                            {
                                ErrorMsg.Text = SetupPagesLib.Properties.Resources.ErrorText_AlreadyAvailable;
                                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", packageCacheText);
                                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "both registeries are already there so not creating new.");
                                return;
                            }
                        case Error.HKCU_ALREADY_AVAILABLE:
                            {
                                ErrorMsg.Text = string.Empty;
                                WixInstallBA.WixInstallBA.SetupModel.SetStringVariable("WixPackageCacheDirectory", packageCacheText);
                                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, "HKCU is already there so not creating it");
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // A declined UAC prompt (ERROR_CANCELLED) or a refused elevation
                // (ERROR_ELEVATION_REQUIRED) surfaces as a Win32Exception from Process.Start, in
                // any language. Any other failure is reported as an invalid location.
                if (ex is System.ComponentModel.Win32Exception win32Error && (win32Error.NativeErrorCode == 1223 || win32Error.NativeErrorCode == 740))
                {
                    ErrorMsg.Text = SetupPagesLib.Properties.Resources.ErrorText_Admin_Elevation_PackageCache;
                }
                else
                {
                    ErrorMsg.Text = SetupPagesLib.Properties.Resources.ErrorText_InvalidPackageCache;
                }
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, string.Format("Exception: PackageCacheDirectory {0}", ex.Message));
                // Returning here keeps the modal open so the error message stays visible.
                return;
            }

            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_ModalBack(this, null, RedefineWixPackageCachePage, false);

        }

        /// <summary>
        /// Returned value of the exe
        /// </summary>
        public enum Error : int
        {
            SUCCESS = 0,                    // Success without any failure
            HKLM_FAILED = 1,                // Failed in HKLM registry
            HKCU_FAILED = 2,                // Failed in HKCU registry
            HKLM_ALREADY_AVAILABLE = 3,     // PackageCache is already available in HKLM
            HKCU_ALREADY_AVAILABLE = 4,     // PackageCache is already available in HKCU
            DELETED_BOTH_REG = 5,           // Both HKLM and HKCU PackageCache are deleted
            CANT_CREATE_HKCU = 6,           // Registry has been created but we can't create HKCU
        }

    }
}
