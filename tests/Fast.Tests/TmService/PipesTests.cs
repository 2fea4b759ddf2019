/*
 * Tests the service side. DispatchCommand is run through reflection on a TmWinService made without
 * its constructor, to check the dead-zone reply and the error given for an unknown command.
 * TmAsyncRun is checked with a run that ends normally and with one that times out.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using TmService;
using Xunit;

namespace Fast.Tests.TmService
{
    public class PipesTests
    {
        /// <summary>
        /// A custom delegate type is needed because pointer types can't be generic arguments, so
        /// Action can't be used here.
        /// </summary>
        private unsafe delegate void DispatchFunc(_stServiceRequest* req);

        // Runs the service's dispatch on a service made without its constructor, which opens native
        // handles. Writing the reply needs the Win32 pipes, absent here; the reply is set before.
        private static unsafe void Dispatch(_stServiceRequest* req)
        {
            object service = FormatterServices.GetUninitializedObject(typeof(TmWinService));
            // Stops any finalizer from running on an object whose constructor never ran.
            GC.SuppressFinalize(service);
            MethodInfo method = typeof(TmWinService).GetMethod("DispatchCommand", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                ((DispatchFunc)Delegate.CreateDelegate(typeof(DispatchFunc), service, method))(req);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        [Fact]
        public unsafe void DeadZonesRequestIsShapedAndReplied()
        {
            // The three float values sit just after the request struct in the same block, and
            // param2 gives their size in bytes.
            IntPtr mem = Marshal.AllocHGlobal(sizeof(_stServiceRequest) + 3 * sizeof(float));
            try
            {
                _stServiceRequest* req = (_stServiceRequest*)mem;
                *req = new _stServiceRequest();
                req->command = enCommandId.CMD_GET_DEADZONES;
                req->param2 = 3 * sizeof(float);
                req->stAxesDeadZones.xcenter = 0.4f;
                req->stAxesDeadZones.nbValues = 3;
                float* values = (float*)(req + 1);
                values[0] = -0.55f;
                values[1] = 0.05f;
                values[2] = 0.55f;

                Dispatch(req);

                // Dead band of +-0.1, linear on each side
                Assert.Equal(-0.5f, values[0], 4);
                Assert.Equal(0f, values[1]);
                Assert.Equal(0.5f, values[2], 4);
                Assert.Equal(enCommandId.CMD_GET_DEADZONES, req->command);
                Assert.Equal(enCommandType.CMDTYPE_SUCCESS, req->type);
                Assert.Equal(0, req->hRes);
                Assert.Equal((uint)(3 * sizeof(float)), req->dataSize);
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
        }

        [Fact]
        public unsafe void CommandWithNoHandlerGetsAnError()
        {
            _stServiceRequest req = new _stServiceRequest();
            // The command is an id that DispatchCommand has no handler for.
            req.command = (enCommandId)999;

            Dispatch(&req);

            Assert.Equal((enCommandId)999, req.command);
            Assert.Equal(enCommandType.CMDTYPE_ERROR, req.type);
            Assert.Equal(1, req.hRes);
        }

        [Fact]
        public void StartRunsAndEndReportsNoTimeOut()
        {
            int ran = 0;
            bool? ended = null;
            ManualResetEvent endCalled = new ManualResetEvent(false);
            // The three delegates are the run body, the stop function and the end callback, which
            // receives whether the run timed out.
            TmAsyncRun run = new TmAsyncRun(() => ran++, () => { }, timedOut => { ended = timedOut; endCalled.Set(); });
            // The timeout is far longer than the run needs, so the run ends first.
            run.SetTimeout(10000);

            run.StartAsync();

            // Waiting with a bound makes a broken run fail the test instead of hanging it.
            Assert.True(endCalled.WaitOne(10000));
            Assert.Equal(1, ran);
            Assert.False(ended);
            Assert.False(run.IsTimeOut());
        }

        [Fact]
        public void TimeOutCallsEndWhileTheThreadRuns()
        {
            ManualResetEvent release = new ManualResetEvent(false);
            ManualResetEvent endCalled = new ManualResetEvent(false);
            bool? ended = null;
            // The body blocks until release is set, and only the stop function sets it, so a 50
            // timeout must pass first.
            TmAsyncRun run = new TmAsyncRun(() => release.WaitOne(), () => release.Set(), timedOut => { ended = timedOut; endCalled.Set(); });
            run.SetTimeout(50);

            run.StartAsync();

            Assert.True(endCalled.WaitOne(10000));
            Assert.True(ended);
            Assert.True(run.IsTimeOut());
            // The end callback runs on time-out even though the worker thread is still alive.
            Assert.True(run.GetBaseThread().IsAlive);
            // The stop function ends the thread
            Assert.True(run.Stop());
        }
    }
}
