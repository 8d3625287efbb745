// Stand-in for WiX's Burn engine: the IBootstrapperEngine that BootstrapperCore's Engine wraps.
// String variables, formatting, the log and Burn's order of callbacks on an engine thread, with
// stepped progress and the layout copy; the members that no caller reaches stay empty.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    public class BurnEngine : IBootstrapperEngine
    {
        const int E_NOTFOUND = unchecked((int)0x80070490);
        const int E_MOREDATA = unchecked((int)0x800700EA);
        const int ERROR_INSTALL_USEREXIT = 1602;
        const int ProgressStep = 10;
        const int ProgressStepPause = 300;

        static readonly Regex s_variableReference = new Regex(@"\[([^\[\]]+)\]");

        readonly Dictionary<string, string> m_variables = new Dictionary<string, string>();
        readonly ManualResetEvent m_quit = new ManualResetEvent(false);
        readonly BlockingCollection<Action> m_engineWork = new BlockingCollection<Action>();
        LaunchAction m_plannedAction;

        /// <summary>
        /// Detect, Plan and Apply run in turn on one background thread, as Burn's engine thread.
        /// </summary>
        public BurnEngine()
        {
            Thread engineThread = new Thread(() =>
            {
                foreach (Action work in m_engineWork.GetConsumingEnumerable())
                {
                    work();
                }
            });
            engineThread.IsBackground = true;
            engineThread.Start();
        }

        /// <summary>
        /// The bootstrapper application whose callbacks Detect, Plan and Apply drive.
        /// </summary>
        public IBootstrapperApplication Application { get; set; }

        /// <summary>
        /// The code given to Quit.
        /// </summary>
        public int ExitCode { get; private set; }

        public void SetVariable(string name, string value)
        {
            lock (m_variables)
            {
                m_variables[name] = value;
            }
        }

        string GetVariable(string name)
        {
            lock (m_variables)
            {
                string value;
                return m_variables.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Blocks until the application calls Quit.
        /// </summary>
        public void WaitForQuit()
        {
            m_quit.WaitOne();
        }

        /// <summary>
        /// Copies the value and its terminating NUL when pcchValue has room for both; otherwise
        /// sets pcchValue to the room needed and returns E_MOREDATA.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            string value = GetVariable(wzVariable);
            if (value == null)
            {
                return E_NOTFOUND;
            }
            if (pcchValue < value.Length + 1)
            {
                pcchValue = value.Length + 1;
                return E_MOREDATA;
            }
            char[] characters = (value + '\0').ToCharArray();
            Marshal.Copy(characters, 0, wzValue, characters.Length);
            pcchValue = value.Length;
            return 0;
        }

        /// <summary>
        /// A null value removes the variable.
        /// </summary>
        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            lock (m_variables)
            {
                if (wzValue == IntPtr.Zero)
                {
                    m_variables.Remove(wzVariable);
                    return;
                }
                m_variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
            }
        }

        /// <summary>
        /// Replaces each [Name] by the variable's value, and an unknown name by nothing.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            string formatted = s_variableReference.Replace(wzIn ?? string.Empty, match => GetVariable(match.Groups[1].Value) ?? string.Empty);
            if (pcchOut < formatted.Length + 1)
            {
                pcchOut = formatted.Length;
                return E_MOREDATA;
            }
            wzOut.Clear().Append(formatted);
            pcchOut = formatted.Length;
            return 0;
        }

        /// <summary>
        /// Appends to the file that WixBundleLog names, else to standard error.
        /// </summary>
        public void Log(LogLevel level, string wzMessage)
        {
            string line = string.Format("[{0:HH:mm:ss}] {1}: {2}", DateTime.Now, level, wzMessage);
            string logFile = GetVariable("WixBundleLog");
            if (string.IsNullOrEmpty(logFile))
            {
                Console.Error.WriteLine(line);
                return;
            }
            lock (m_quit)
            {
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
        }

        public void Detect(IntPtr hwndParent)
        {
            m_engineWork.Add(() =>
            {
                Application.OnDetectBegin(GetVariable("WixBundleInstalled") == "1", 0);
                Application.OnDetectComplete(0);
            });
        }

        public void Plan(LaunchAction action)
        {
            m_engineWork.Add(() =>
            {
                m_plannedAction = action;
                Application.OnPlanBegin(0);
                Application.OnPlanComplete(0);
            });
        }

        /// <summary>
        /// Progress from 0 to 100 % in steps, stopped with ERROR_INSTALL_USEREXIT when a callback
        /// answers Cancel; then, for a layout, the copy into WixBundleLayoutDirectory.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            m_engineWork.Add(() =>
            {
                Application.OnApplyBegin();
                int status = 0;
                for (int percentage = 0; percentage <= 100; percentage += ProgressStep)
                {
                    if (Application.OnProgress(percentage, percentage) == Result.Cancel
                        || Application.OnExecuteProgress(string.Empty, percentage, percentage) == Result.Cancel)
                    {
                        status = ERROR_INSTALL_USEREXIT;
                        break;
                    }
                    Thread.Sleep(ProgressStepPause);
                }
                if (status == 0 && m_plannedAction == LaunchAction.Layout)
                {
                    status = CopyLayout();
                }
                Application.OnApplyComplete(status, ApplyRestart.None);
            });
        }

        /// <summary>
        /// Copies the files of the launcher's folder into WixBundleLayoutDirectory; the error's
        /// code when that fails.
        /// </summary>
        int CopyLayout()
        {
            try
            {
                string layoutDirectory = GetVariable("WixBundleLayoutDirectory");
                Directory.CreateDirectory(layoutDirectory);
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(GetVariable("WixBundleSourceProcessPath"))))
                {
                    File.Copy(file, Path.Combine(layoutDirectory, Path.GetFileName(file)), true);
                }
                return 0;
            }
            catch (Exception e)
            {
                Log(LogLevel.Error, string.Format("The layout cannot be made: {0}", e.Message));
                return e.HResult;
            }
        }

        public void Quit(int dwExitCode)
        {
            ExitCode = dwExitCode;
            m_quit.Set();
        }

        public void CloseSplashScreen()
        {
        }

        public int Elevate(IntPtr hwndParent)
        {
            return 0;
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            return 0;
        }

        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            pf = false;
        }

        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = 0;
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            pllValue = 0;
            return E_NOTFOUND;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            pqwValue = 0;
            return E_NOTFOUND;
        }

        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {
        }

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult)
        {
            pnResult = 0;
        }

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            pnResult = 0;
        }

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
        {
        }

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {
        }

        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
        {
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
        }
    }
}
