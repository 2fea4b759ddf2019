/*
 * Tests TmAsyncRun's Stop, StopAsync and Wait: with no thread started, with a blocked thread that
 * the stop function releases, and with waits shorter and longer than the run.
 */
using System.Threading;
using TmService;
using Xunit;

namespace Fast.Tests.TmService
{
    public class TmAsyncRunStopTests
    {
        [Fact]
        public void StopWithNoThreadCallsNothing()
        {
            int stops = 0;
            TmAsyncRun run = new TmAsyncRun(() => { }, () => stops++, timedOut => { });
            // With no thread started, both Stop and StopAsync report true and leave the stop
            // function uncalled.
            Assert.True(run.Stop());
            Assert.True(run.StopAsync());
            Assert.Equal(0, stops);
        }

        [Fact]
        public void StopCallsTheStopFunctionAndJoins()
        {
            ManualResetEvent release = new ManualResetEvent(false);
            TmAsyncRun run = new TmAsyncRun(() => release.WaitOne(), () => release.Set(), timedOut => { });
            run.Start();
            Assert.True(run.Stop());
            // After Stop, the run no longer holds its thread.
            Assert.Null(run.GetBaseThread());
        }

        [Fact]
        public void WaitTimesOutWhileTheThreadRuns()
        {
            ManualResetEvent release = new ManualResetEvent(false);
            TmAsyncRun run = new TmAsyncRun(() => release.WaitOne(), () => release.Set(), timedOut => { });
            run.Start();
            // A wait shorter than the run returns false, and a wait after release returns true.
            Assert.False(run.Wait(50));
            release.Set();
            Assert.True(run.Wait(5000));
        }
    }
}
