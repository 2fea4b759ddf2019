/*
 * Pins down FastControl's capability and input-value records. An input value equals a capability
 * with the same page, usage and ControlNo, and works as the same dictionary key. Capabilities sort
 * by page, then usage, then ControlNo, and values sort by their raw reading. A value also names
 * its control and formats a log line.
 */
using System;
using System.Collections.Generic;
using FastControl;
using Xunit;

namespace Fast.Tests.FastControl
{
    public class DeviceDataTests
    {
        /// <summary>
        /// The raw reading is passed on, but the lookups below show that it plays no part in
        /// matching a capability.
        /// </summary>
        private static DeviceInputValue Value(UsagePage page, ushort usage, int controlNo, int value)
        {
            return new DeviceInputValue { usagePage = (ushort)page, usage = usage, ControlNo = controlNo, value = value };
        }

        private static DeviceCapability Capability(UsagePage page, ushort usage, int controlNo)
        {
            return new DeviceCapability(new DeviceCapabilityStructure { usagePage = (ushort)page, usage = usage, ControlNo = controlNo });
        }

        [Fact]
        public void InputValueFindsTheControlOfItsCapability()
        {
            // The device tester keys its controls by capability and looks them up by input value.
            Dictionary<DeviceHidEntry, string> controls = new Dictionary<DeviceHidEntry, string>();
            // Keys with the same page and usage stay apart when their ControlNo differs.
            controls.Add(Capability(UsagePage.GENERIC, 48, 0), "x");
            controls.Add(Capability(UsagePage.GENERIC, 54, 1), "slider1");
            controls.Add(Capability(UsagePage.BUTTON, 3, 0), "button3");

            Assert.Equal("x", controls[Value(UsagePage.GENERIC, 48, 0, 100)]);
            Assert.Equal("slider1", controls[Value(UsagePage.GENERIC, 54, 1, 5)]);
            Assert.Equal("button3", controls[Value(UsagePage.BUTTON, 3, 0, 1)]);
            // This has the same page, usage and reading as the slider1 lookup, and only ControlNo
            // 2 differs, so the lookup misses.
            Assert.False(controls.ContainsKey(Value(UsagePage.GENERIC, 54, 2, 5)));
        }

        [Fact]
        public void OrderingRules()
        {
            // By page, then usage, then ControlNo; values: by raw value.
            Assert.True(Capability(UsagePage.GENERIC, 48, 5).CompareTo(Capability(UsagePage.GENERIC, 49, 0)) < 0);
            // Page is compared first: BUTTON sorts above GENERIC even though its usage, 1, is
            // below 48.
            Assert.True(Capability(UsagePage.BUTTON, 1, 0).CompareTo(Capability(UsagePage.GENERIC, 48, 1)) > 0);
            Assert.True(Capability(UsagePage.GENERIC, 54, 0).CompareTo(Capability(UsagePage.GENERIC, 54, 1)) < 0);
            // GENERIC sorts below SIMULATION, so the usages 54 and 187 are never compared.
            Assert.True(Capability(UsagePage.GENERIC, 54, 1).CompareTo(Capability(UsagePage.SIMULATION, 187, 0)) < 0);
            Assert.True(Capability(UsagePage.GENERIC, 48, 0).CompareTo(Capability(UsagePage.BUTTON, 1, 0)) < 0);
            // Values compare by reading alone: 2 against 7 gives less, although as capabilities
            // BUTTON would sort after GENERIC.
            Assert.True(Value(UsagePage.BUTTON, 1, 0, 2).CompareTo(Value(UsagePage.GENERIC, 48, 0, 7)) < 0);
        }

        [Fact]
        public void ControlNames()
        {
            Assert.Equal("X", Value(UsagePage.GENERIC, 48, 0, 0).StrName);
            // A slider's name carries its ControlNo, so ControlNo 2 gives Slider2.
            Assert.Equal("Slider2", Value(UsagePage.GENERIC, 54, 2, 0).StrName);
            Assert.Equal("POV/Hat", Value(UsagePage.GENERIC, 57, 0, 0).StrName);
            // A GENERIC usage with no name of its own falls back to "Generic Unknown".
            Assert.Equal("Generic Unknown", Value(UsagePage.GENERIC, 1, 0, 0).StrName);
            Assert.StartsWith("Button", Value(UsagePage.BUTTON, 3, 0, 0).StrName);
        }

        [Fact]
        public void LogLineHasNameValueAndTime()
        {
            // The log line is name, reading and time of day, with the date dropped. A reading of
            // -12 keeps its sign.
            DeviceInputValue v = Value(UsagePage.GENERIC, 48, 0, -12);
            v.eventTime = new DateTime(2026, 1, 1, 0, 3, 4, 5);
            Assert.Equal("X,-12,0:03:04.005", v.ToString());
            // The hour is not padded (9), while minutes and seconds take two digits and
            // milliseconds three (42 gives 042).
            v.eventTime = new DateTime(2026, 1, 1, 9, 5, 7, 42);
            Assert.Equal("X,-12,9:05:07.042", v.ToString());
        }
    }
}
