/*
 * Holds the list of running applications that block setup and lets one thread wait until the user
 * resolves them. ReScan refills the list through a caller-supplied action and restores the
 * previous list if that action throws. Complete and Cancel record the outcome and signal an event;
 * Wait blocks on that event and returns the outcome.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;


namespace SetupPagesLib
{
    public class RunningAppsViewModel
    {
        public RunningAppsViewModel(Action rescanAction)
        {
            sResetEvent = new ManualResetEvent(false);
            m_rescanAction = rescanAction;
        }

        public ObservableCollection<RunningApp> Applications
        {
            get
            {
                if (m_runningApps == null)
                {
                    m_runningApps = new ObservableCollection<RunningApp>();
                }
                return m_runningApps;
            }
        }

        public void ReScan()
        {
            // The snapshot is taken before the list is cleared, so the catch below can restore it.
            RunningApp[] previousApps = new RunningApp[Applications.Count];
            Applications.CopyTo(previousApps, 0);
            try
            {
                // Clears the list first, so the rescan action is expected to refill Applications.
                // If the action throws, the list goes back to the apps found before.
                Applications.Clear();
                m_rescanAction();
            }
            catch(Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, string.Format("Failed rescan with error {0}", ex));
                Applications.Clear();
                foreach (RunningApp app in previousApps)
                {
                    Applications.Add(app);
                }
            }
        }

        public void Complete()
        {
            m_result = RunningAppResult.COMPLETED;
            // A manual-reset event stays signalled, so any later Wait returns at once with the
            // last recorded result.
            sResetEvent.Set();
        }

        public void Cancel()
        {
            m_result = RunningAppResult.CANCELLED;
            sResetEvent.Set();
        }

        /// <summary>
        /// Blocks the calling thread until Complete or Cancel runs on this instance.
        /// </summary>
        public RunningAppResult Wait()
        {
            sResetEvent.WaitOne();
            return m_result;
        }

        /// <summary>
        /// Each instance has its own event, so a Wait is released only by its own instance.
        /// </summary>
        private ManualResetEvent sResetEvent;
        private Action m_rescanAction;
        private RunningAppResult m_result;
        private ObservableCollection<RunningApp> m_runningApps;
    }

    public class RunningApp
    {
        public RunningApp()
        {
        }

        public string Name
        {
            get;
            set;
        }

        public int ProcessId
        {
            get;
            set;
        }
    }
}
