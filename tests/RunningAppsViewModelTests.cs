/*
 * Checks the RunningAppsViewModel handshake, in which one thread blocks in Wait until another
 * thread calls Complete or Cancel. It also checks how ReScan treats the application list around
 * the rescan action given to the constructor. The fixture is injected only to read the engine log,
 * where a failing rescan action is recorded instead of being thrown.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SetupPagesLib.Tests
{
    [Collection("Bundle")]
    public class RunningAppsViewModelTests
    {
        readonly BundleFixture m_bundle;

        public RunningAppsViewModelTests(BundleFixture bundle)
        {
            m_bundle = bundle;
        }

        [Fact]
        public async Task WaitReturnsWhatAnotherThreadDecided()
        {
            RunningAppsViewModel completed = new RunningAppsViewModel(() => { });
            // Wait runs on a pool thread because it blocks until Complete is called from the
            // separate task below.
            Task<RunningAppResult> completedWait = Task.Run(() => completed.Wait());
            await Task.Run(() => completed.Complete());
            RunningAppResult completedResult = await completedWait;

            RunningAppsViewModel cancelled = new RunningAppsViewModel(() => { });
            Task<RunningAppResult> cancelledWait = Task.Run(() => cancelled.Wait());
            await Task.Run(() => cancelled.Cancel());

            Assert.Equal(RunningAppResult.COMPLETED, completedResult);
            Assert.Equal(RunningAppResult.CANCELLED, await cancelledWait);
        }

        [Fact]
        public async Task AWaitIsReleasedByItsOwnViewModelAfterAnotherIsMade()
        {
            RunningAppsViewModel first = new RunningAppsViewModel(() => { });
            Thread waiter = null;
            Task<RunningAppResult> firstWait = Task.Run(() => { waiter = Thread.CurrentThread; return first.Wait(); });
            // The spin ends once the waiter thread is actually blocked, so the second view model
            // is made while the first Wait is pending, and it gives up after ten seconds.
            SpinWait.SpinUntil(() => waiter != null && (waiter.ThreadState & ThreadState.WaitSleepJoin) != 0, 10000);

            // Creating another view model must not take over the first one's pending wait, so only
            // first.Cancel releases it.
            new RunningAppsViewModel(() => { });
            first.Cancel();

            Assert.Same(firstWait, await Task.WhenAny(firstWait, Task.Delay(10000)));
            Assert.Equal(RunningAppResult.CANCELLED, await firstWait);
        }

        [Fact]
        public void ReScanEmptiesTheListBeforeTheRescanAction()
        {
            RunningAppsViewModel viewModel = null;
            // The rescan action refers to viewModel itself, which is why the variable is declared
            // null first, and it adds the one entry expected after ReScan.
            viewModel = new RunningAppsViewModel(() => viewModel.Applications.Add(new RunningApp { Name = "editor", ProcessId = 42 }));
            viewModel.Applications.Add(new RunningApp { Name = "closed", ProcessId = 7 });

            viewModel.ReScan();

            RunningApp application = Assert.Single(viewModel.Applications);
            Assert.Equal("editor", application.Name);
        }

        [Fact]
        public void ReScanLogsAFailingRescanAction()
        {
            RunningAppsViewModel viewModel = new RunningAppsViewModel(() => { throw new InvalidOperationException("scan failed"); });
            viewModel.Applications.Add(new RunningApp { Name = "closed", ProcessId = 7 });

            // ReScan catches the thrown exception, so the test goes on to expect the original
            // entry still listed and the exception text in the log file.
            viewModel.ReScan();

            RunningApp application = Assert.Single(viewModel.Applications);
            Assert.Equal("closed", application.Name);
            Assert.Contains("Failed rescan with error System.InvalidOperationException: scan failed", File.ReadAllText(m_bundle.LogFile));
        }
    }
}
