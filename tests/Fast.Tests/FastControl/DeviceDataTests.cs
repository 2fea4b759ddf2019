using System;
using System.Collections.Generic;
using FastControl;
using Xunit;

namespace Fast.Tests.FastControl
{
    public class DeviceDataTests
    {
        [Fact]
        public void LogLineHasNameValueAndZeroHour()
        {
            DeviceInputValue v = new DeviceInputValue { usagePage = 9, usage = 3, value = 1, eventTime = new DateTime(2026, 1, 1, 0, 3, 4, 5) };
            Assert.StartsWith("Button", v.StrName);
            Assert.Equal(v.StrName + ",1,0:03:04.005", v.ToString());
        }
    }
}
