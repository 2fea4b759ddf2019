using System.Reflection;
using System.Runtime.Serialization;
using TmService;
using Xunit;

namespace Fast.Tests.TmService
{
    public class ServiceHelpersTests
    {
        // The cases of ApplyAxisCurve's comments, with lower = upper = 0 and center = 0.4 unless
        // given: the edges are -1 and 1 and the dead band is [-0.1, 0.1)
        [Theory]
        [InlineData(-0.55f, 0f, 0f, 0f, -0.5f)]      // linear, below the dead band
        [InlineData(0.55f, 0f, 0f, 0f, 0.5f)]        // linear, above it
        [InlineData(0.05f, 0f, 0f, 0f, 0f)]          // inside the dead band
        [InlineData(0f, 0f, 0.3f, 0f, 0.3f)]         // a centered input reads back as the trim
        [InlineData(1f, 0f, 0.2f, 0f, 1f)]           // saturated plus a positive trim stays at 1
        [InlineData(-0.9f, 0.4f, 0f, 0f, -1f)]       // below the low edge -0.8: exactly -1
        [InlineData(-1f, 0f, 0f, 0.5f, -1f)]         // exponential: the low edge still gives -1
        [InlineData(0.1f, 0f, 0f, 0.5f, 0f)]         // exponential: the dead band's edge gives 0
        [InlineData(0.55f, 0f, 0f, 0.0003f, 0.5f)]   // curve * 32 below 0.01 is flat
        public void ApplyAxisCurveShapesTheAxis(float x, float lower, float trim, float curve, float expected)
        {
            Assert.Equal(expected, Module1.ApplyAxisCurve(x, lower, 0.4f, 0f, trim, curve), 4);
        }

        [Theory]
        [InlineData((short)-32768, 0f, (short)-32768)]  // pinned to -1 and back
        [InlineData((short)32767, 0f, (short)32767)]    // exactly 1
        [InlineData((short)0, 0.5f, (short)16383)]      // 0.5 truncates to 16383
        public unsafe void MapAxisValueReadsTrimAndCurveFromTheList(short x, float trim, short expected)
        {
            float* vaList = stackalloc float[2] { trim, 0f };
            Assert.Equal(expected, Module1.MapAxisValue(x, 0f, 0f, 0f, (sbyte*)vaList));
        }

        [Theory]
        [InlineData(0, enCommandType.CMDTYPE_SUCCESS)]
        [InlineData(997, enCommandType.CMDTYPE_ERR_PENDING)]
        [InlineData(87, enCommandType.CMDTYPE_ERROR)]
        [InlineData(-2147024809, enCommandType.CMDTYPE_ERROR)]
        public void CommandTypeFromHresultSortsTheResult(int hRes, enCommandType expected)
        {
            // The constructor opens Windows handles, so the service is made without it
            object service = FormatterServices.GetUninitializedObject(typeof(TmWinService));
            MethodInfo method = typeof(TmWinService).GetMethod("CommandTypeFromHresult", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal(expected, method.Invoke(service, new object[] { hRes }));
        }
    }
}
