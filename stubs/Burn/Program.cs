// Stand-in for the start of WiX's Burn engine: reads a Burn-style command line, creates the
// bootstrapper application through BootstrapperApplicationFactory with the Command that Burn
// hands over, starts it as Burn does and exits with the code given to Quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    static class Program
    {
        /// <summary>
        /// The command as Burn hands it over; BootstrapperCore's Command is marshalled from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct BurnCommand
        {
            public LaunchAction action;
            public Display display;
            public Restart restart;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wzCommandLine;
            public int nCmdShow;
            public ResumeType resume;
            public IntPtr hwndSplashScreen;
            public RelationType relation;
            [MarshalAs(UnmanagedType.Bool)]
            public bool passthrough;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string wzLayoutDirectory;
        }

        static readonly string[] s_switches = { "layout", "passive", "quiet", "uninstall", "repair", "modify", "log", "l" };

        static bool IsSwitch(string argument)
        {
            return (argument.StartsWith("/") || argument.StartsWith("-")) && Array.IndexOf(s_switches, argument.Substring(1).ToLowerInvariant()) >= 0;
        }

        /// <summary>
        /// /layout [dir], /passive, /quiet, /uninstall, /repair, /modify, /log file (or /l file)
        /// and Name=Value; the Name=Value arguments reach the application as its command line.
        /// </summary>
        static int Main(string[] args)
        {
            BurnEngine engine = new BurnEngine();
            string launcherPath = typeof(Program).Assembly.Location;
            engine.SetVariable("WixBundleSourceProcessPath", launcherPath);
            engine.SetVariable("WixBundleLog", Path.Combine(Path.GetTempPath(), string.Format("{0}_{1:yyyyMMddHHmmss}.log", Path.GetFileNameWithoutExtension(launcherPath), DateTime.Now)));
            // nCmdShow is fixed at 1 (SW_SHOWNORMAL) here, whereas Burn passes on the show state
            // its process was started with; resume, relation and the splash-screen handle stay at
            // their zero defaults.
            BurnCommand burnCommand = new BurnCommand { action = LaunchAction.Install, display = Display.Full, restart = Restart.Prompt, nCmdShow = 1 };
            List<string> applicationArguments = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string argument = args[i];
                bool hasNext = i + 1 < args.Length && !IsSwitch(args[i + 1]);
                if (!argument.StartsWith("/") && !argument.StartsWith("-"))
                {
                    int separator = argument.IndexOf('=');
                    if (separator > 0)
                    {
                        engine.SetVariable(argument.Substring(0, separator), argument.Substring(separator + 1));
                    }
                    applicationArguments.Add(argument);
                    continue;
                }
                switch (argument.Substring(1).ToLowerInvariant())
                {
                    case "layout":
                        burnCommand.action = LaunchAction.Layout;
                        if (hasNext)
                        {
                            burnCommand.wzLayoutDirectory = Path.GetFullPath(args[++i]);
                            engine.SetVariable("WixBundleLayoutDirectory", burnCommand.wzLayoutDirectory);
                        }
                        break;
                    case "passive":
                        burnCommand.display = Display.Passive;
                        break;
                    case "quiet":
                        burnCommand.display = Display.None;
                        break;
                    case "uninstall":
                        burnCommand.action = LaunchAction.Uninstall;
                        break;
                    case "repair":
                        burnCommand.action = LaunchAction.Repair;
                        break;
                    case "modify":
                        burnCommand.action = LaunchAction.Modify;
                        break;
                    case "log":
                    case "l":
                        // A /log or /l with no file after it keeps the temp-folder log in this
                        // stub, whereas Burn rejects such a command line.
                        if (hasNext)
                        {
                            engine.SetVariable("WixBundleLog", Path.GetFullPath(args[++i]));
                        }
                        break;
                }
            }
            burnCommand.wzCommandLine = string.Join(" ", applicationArguments.ToArray());

            Command command = ToCommand(burnCommand);
            IBootstrapperApplication application = new BootstrapperApplicationFactory().Create(engine, ref command);
            engine.Application = application;
            application.OnStartup();
            engine.WaitForQuit();
            application.OnShutdown();
            return engine.ExitCode;
        }

        static Command ToCommand(BurnCommand burnCommand)
        {
            IntPtr native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BurnCommand)));
            try
            {
                Marshal.StructureToPtr(burnCommand, native, false);
                return (Command)Marshal.PtrToStructure(native, typeof(Command));
            }
            finally
            {
                Marshal.DestroyStructure(native, typeof(BurnCommand));
                Marshal.FreeHGlobal(native);
            }
        }
    }
}
