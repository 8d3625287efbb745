// Stand-in for WixInstallBA's SetupModel: the bundle variables, the command and the results of
// the engine, as SetupPagesLib reaches them through WixInstallBA.SetupModel.
using System;
using System.IO;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace WixInstallBA
{
    /// <summary>
    /// Raised with the variable's name and new value when SetStringVariable changes one.
    /// </summary>
    public delegate void BundlePropertyChangedEventHandler(object sender, string propertyName, string propertyValue);

    public class SetupModel
    {
        /// <summary>
        /// Exit code of a setup that the user cancelled (ERROR_INSTALL_USEREXIT).
        /// </summary>
        public const int ERROR_INSTALL_USEREXIT = 1602;

        LaunchAction? m_plannedAction;
        LayoutSettings m_layoutSettings;

        public SetupModel(BootstrapperApplication application)
        {
            BootStrapperApplication = application;
        }

        public event BundlePropertyChangedEventHandler BundlePropertyChanged;

        public BootstrapperApplication BootStrapperApplication { get; private set; }

        public Engine Engine
        {
            get { return BootStrapperApplication.Engine; }
        }

        public Command Command
        {
            get { return BootStrapperApplication.Command; }
        }

        public Display Display
        {
            get { return Command.Display; }
        }

        /// <summary>
        /// Set from the DetectBegin of the engine.
        /// </summary>
        public bool IsBundleInstalled { get; set; }

        /// <summary>
        /// The action that the wizard will plan; the command line's action until it is changed.
        /// </summary>
        public LaunchAction PlannedAction
        {
            get { return m_plannedAction ?? Command.Action; }
            set { m_plannedAction = value; }
        }

        /// <summary>
        /// Kept in the BeLayoutDisplay variable, where the layout page's command stores it too.
        /// </summary>
        public Display LayoutUIMode
        {
            get
            {
                Display layoutUIMode;
                return Enum.TryParse(SafeStringVariable("BeLayoutDisplay"), out layoutUIMode) ? layoutUIMode : Display.Unknown;
            }
            set { SetStringVariable("BeLayoutDisplay", value.ToString()); }
        }

        public string LayoutDirectory
        {
            get { return SafeStringVariable("WixBundleLayoutDirectory"); }
            set { SetStringVariable("WixBundleLayoutDirectory", value); }
        }

        public string LogFilePath
        {
            get { return SafeStringVariable("WixBundleLog"); }
        }

        /// <summary>
        /// The status of the last plan or apply, handed to the engine when the wizard quits.
        /// </summary>
        public int Result { get; set; }

        public string KBRequirementUrl { get; set; }

        public bool IsWin64Bundle
        {
            get { return Environment.Is64BitProcess; }
        }

        /// <summary>
        /// The folder WixInstallBA.dll was loaded from (not its shadow copy).
        /// </summary>
        internal static string AssemblyFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(SetupModel).Assembly.CodeBase).LocalPath); }
        }

        /// <summary>
        /// Read once from Layout.xml beside WixInstallBA.dll.
        /// </summary>
        public LayoutSettings LayoutSettings
        {
            get
            {
                if (m_layoutSettings == null)
                {
                    m_layoutSettings = LayoutSettings.Load(Path.Combine(AssemblyFolder, "Layout.xml"));
                }
                return m_layoutSettings;
            }
        }

        /// <summary>
        /// The variable's value, or "" when the variable does not exist.
        /// </summary>
        public string SafeStringVariable(string name)
        {
            return IsWixVariableExists(name) ? Engine.StringVariables[name] : string.Empty;
        }

        /// <summary>
        /// Raises BundlePropertyChanged when the value changes; the view models that follow the
        /// event write the value back, which then ends there.
        /// </summary>
        public void SetStringVariable(string name, string value)
        {
            bool isChanged = !IsWixVariableExists(name) || Engine.StringVariables[name] != value;
            Engine.StringVariables[name] = value;
            if (isChanged)
            {
                BundlePropertyChanged?.Invoke(this, name, value);
            }
        }

        public string ExpandStringVariables(string text)
        {
            return Engine.FormatString(text);
        }

        public bool IsWixVariableExists(string name)
        {
            return Engine.StringVariables.Contains(name);
        }

        /// <summary>
        /// Adds a feature for the package to the feature list, checked for install.
        /// </summary>
        public void AddPackageAndCreateFeature(string packagePath, string parameters)
        {
            LayoutFeature feature = new LayoutFeature
            {
                Id = Path.GetFileNameWithoutExtension(packagePath),
                Title = Path.GetFileName(packagePath),
                Description = packagePath,
                SourcePath = packagePath,
                Parameters = parameters
            };
            WixInstallBA.SetupViewModel.FlatenedFeatureList.Add(new FeatureViewModel(feature));
        }

        public void AddPackageRemoveFeature(FeatureViewModel feature)
        {
            WixInstallBA.SetupViewModel.FlatenedFeatureList.Remove(feature);
        }
    }
}
