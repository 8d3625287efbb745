// Stand-in for WiX's Burn engine: the IBootstrapperEngine that BootstrapperCore's Engine wraps.
// String variables, formatting, the log and Burn's order of callbacks; the members that no
// caller reaches stay empty.
using System;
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

        static readonly Regex s_variableReference = new Regex(@"\[([^\[\]]+)\]");

        readonly Dictionary<string, string> m_variables = new Dictionary<string, string>();
        readonly ManualResetEvent m_quit = new ManualResetEvent(false);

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
            Application.OnDetectBegin(GetVariable("WixBundleInstalled") == "1", 0);
            Application.OnDetectComplete(0);
        }

        public void Plan(LaunchAction action)
        {
            Application.OnPlanBegin(0);
            Application.OnPlanComplete(0);
        }

        public void Apply(IntPtr hwndParent)
        {
            Application.OnApplyBegin();
            Application.OnApplyComplete(0, ApplyRestart.None);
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
