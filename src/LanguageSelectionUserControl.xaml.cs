using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WixInstallBA;
using System.Diagnostics;
using LogLevel = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel;

namespace SetupPagesLib
    {
    /// <summary>
    ///     View model of language selection page
    /// </summary>
    internal class LanguageSelectionViewModel : WixInstallBA.SetupNotifyPropertyChanged
        {
        const string SELECTED_LANGUAGE = "BeSelectedLanguage";

        /// <summary>
        /// Returns multilingual setting.
        /// </summary>
        public Visibility IsMultiLingual
            {
            get
                {
                var value = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeMultiLanguages");
                if (string.IsNullOrEmpty(value))
                    return Visibility.Collapsed;

                return Visibility.Visible;
                }
            }

        List<Language> m_languages;
        /// <summary>
        /// The list of languages
        /// </summary>
        public List<Language> Languages
            {
            get
                {
                // Locks so that only one caller builds the list the first time.
                lock (this)
                    {
                    if (m_languages == null)
                        {
                        m_languages = new List<Language>();
                        // BeMultiLanguages is a comma-separated list of culture names, e.g.
                        // "en,de" gives two entries.
                        var languages = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeMultiLanguages").Split(',');
                        foreach (string languageName in languages)
                            {
                            try
                                {
                                // Names that CultureInfo rejects are logged and left out, so the
                                // list can be shorter than the variable's entries.
                                m_languages.Add(new Language(languageName));
                                }
                            catch (Exception e)
                                {
                                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, string.Format("Failed to add language {0} to the list. Error {1}", languageName, e));
                                }
                            }

                        // Sorted by culture display name, which is what the user sees.
                        m_languages.Sort((l1, l2) => String.Compare(l1.Name, l2.Name));
                        }

                    return m_languages;
                    }
                }
            }

        /// <summary>
        ///     Value of the selected language
        /// </summary>
        public Language SelectedLanguage
            {
            get
                {
                // Null when the stored value matches none of the listed languages.
                Language language = Languages.FirstOrDefault(l => string.Equals(l.BentleyName, WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(SELECTED_LANGUAGE), StringComparison.OrdinalIgnoreCase));
                return language;
                }
            set
                {
                // A null value would throw here; relaunch is checked only when the value actually
                // changes.
                if (WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable(SELECTED_LANGUAGE) != value.BentleyName)
                    {
                    WixInstallBA.WixInstallBA.SetupModel.SetStringVariable(SELECTED_LANGUAGE, value.BentleyName);
                    CheckRelaunchCapability();
                    }
                }
            }

        Visibility _IsRelaunchAllowed = Visibility.Hidden;
        /// <summary>
        /// Shows whether relaunch is applicable in current scenario
        /// </summary>
        public Visibility IsRelaunchAllowed
            {
            get
                {
                return _IsRelaunchAllowed;
                }
            private set
                {
                _IsRelaunchAllowed = value;
                OnPropertyChanged("IsRelaunchAllowed");
                }
            }

        /// <summary>
        /// Filled by CheckRelaunchCapability and later used by the relaunch command as the file to
        /// start.
        /// </summary>
        string _exeFilePath = "";
        /// <summary>
        /// Allows the relaunch when the bundle executable path is set and the file exists.
        /// </summary>
        private void CheckRelaunchCapability()
            {
            // If entire file name is nost available then it means that the exe has been launched from media, 
            // Hence we don't want to show the relaunch capability
            _exeFilePath = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleSourceProcessPath");

            if (string.IsNullOrEmpty(_exeFilePath))
                {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("There is no value for WixBundleSourceProcessPath"));
                return;
                }

            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("Value for WixBundleSourceProcessPath is {0}", _exeFilePath));

            // file doesn't actually exit
            if (!File.Exists(_exeFilePath))
                {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("WixBundleSourceProcessPath file do not exist here {0}", _exeFilePath));

                return;
                }

            // Once shown, the relaunch option is never hidden again by this method.
            IsRelaunchAllowed = Visibility.Visible;
            }

        private RelayCommand m_relaunchCommand;

        /// <summary>
        /// Relaunch button command
        /// </summary>
        public RelayCommand RelaunchCommand
            {
            get
                {
                if (m_relaunchCommand == null)
                    {
                    m_relaunchCommand = new RelayCommand(param =>
                        {
                        string commandWithoutLanguage = GetCommandWithoutLanguage();
                        // The old culture argument is stripped and the new one appended, so only
                        // one BeBundleCulture reaches the new process.
                        commandWithoutLanguage = commandWithoutLanguage + " " + string.Format("BeBundleCulture={0}", SelectedLanguage.BentleyName);

                        var logFile = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("WixBundleLog");
                        if (!string.IsNullOrEmpty(logFile))
                            commandWithoutLanguage = commandWithoutLanguage + " " + string.Format("/l \"{0}\"", logFile);

                        var p = new Process();
                        p.StartInfo.FileName = _exeFilePath;
                        p.StartInfo.Arguments = commandWithoutLanguage;
                        p.StartInfo.UseShellExecute = true;

                        WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("Relaunch with {0} {1}", _exeFilePath, commandWithoutLanguage));

                        // The mutex is released before Start so the new instance does not find it
                        // held; the dispatcher shutdown then ends this instance.
                        SessionMutex.GetSessionMutex().ReleaseMutex(); // bundle's global mutex must be released before the new process is launched
                        try
                            {
                            p.Start();
                            }
                        catch
                            {
                            // No new instance started, so this one takes the mutex back.
                            SessionMutex.GetSessionMutex().WaitOne();
                            throw;
                            }

                        WixInstallBA.WixInstallBA.WixInstallBADispatcher.InvokeShutdown();
                        });
                    }
                return m_relaunchCommand;
                }
            }

        private string GetCommandWithoutLanguage()
            {
            var commands = WixInstallBA.WixInstallBA.SetupModel.Command.GetCommandLineArgs();
            if (commands == null || commands.Count() == 0)
                return string.Empty;

            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("GetCommandWithoutLanguage: Previous set of commands {0}", string.Join(" ", commands.ToArray())));

            List<string> refreshedCommands = new List<string>();
            foreach (var command in commands)
                {
                // Case-insensitive, so "bebundleculture=de" is dropped too.
                // An argument with a space, a tab or a quote is quoted again, its quotes and the
                // backslashes before them escaped, so the new process reads it as one argument.
                if (!command.StartsWith("BeBundleCulture=", StringComparison.InvariantCultureIgnoreCase))
                    refreshedCommands.Add(command.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 ? command : "\"" + Regex.Replace(Regex.Replace(command, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"");
                }

            // Arguments are rejoined with single spaces.
            var commandWithoutLanguage = string.Join(" ", refreshedCommands.ToArray());
            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, string.Format("GetCommandWithoutLanguage: New set of commands {0}", commandWithoutLanguage));

            return commandWithoutLanguage;
            }

        public LanguageSelectionViewModel()
            {
            // Selection falls back in order: the current bundle culture, then "en", then the first
            // listed language.
            if (Languages.Count > 0)
                {
                // Each setter call below stores the choice and may enable relaunch.
                if (SelectedLanguage == null)
                    {
                    String currentUILanguage = WixInstallBA.WixInstallBA.SetupModel.SafeStringVariable("BeBundleCulture");
                    if (!string.IsNullOrEmpty(currentUILanguage))
                        {
                        var language = Languages.FirstOrDefault(l =>
                            {
                            return l.BentleyName.ToLower() == currentUILanguage.ToLower();
                            });
                        if (language != null)
                            SelectedLanguage = language;
                        }
                    }

                if (SelectedLanguage == null)
                    {
                    var language = Languages.FirstOrDefault(l =>
                        {
                        return l.BentleyName.ToLower() == "en";
                        });
                    if (language != null)
                        SelectedLanguage = language;
                    }

                if (SelectedLanguage == null)
                    SelectedLanguage = Languages[0];
                }
            }

        }

    /// <summary>
    /// View model of language
    /// </summary>
    class Language
        {
        /// <summary>
        ///     The variable value for the language in Bentley-speak.  This is used when passing the language setting around
        ///     the install process since segments of the install are expected to know how to resolve the languages
        ///     to their specific culture for resource loading.
        /// </summary>
        public string BentleyName { get; private set; }

        /// <summary>
        ///     The Windows CultureInfo that corresponds to the language.  This is shown in the language selection dialog
        ///     since the user is expected to know Windows language names but not Bentley language names.
        /// </summary>
        public System.Globalization.CultureInfo CultureInfo { get; private set; }

        public Language(string languageName)
            {
            BentleyName = languageName;
            // An unknown culture name throws here, which Languages catches and logs.
            CultureInfo = new System.Globalization.CultureInfo(languageName);
            }

        public string Name
            {
            get
                {
                return CultureInfo.DisplayName;
                }
            }
        }
    }
