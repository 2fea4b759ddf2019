using FastControl;
using Xunit;

namespace Fast.Tests.DeviceTester
{
    public class DeviceViewTests
    {
        private static DeviceCapability Capability(UsagePage page, ushort usage)
        {
            return new DeviceCapability(new DeviceCapabilityStructure { usagePage = (ushort)page, usage = usage });
        }

        [Fact]
        public void CapabilitiesSplitIntoAxesButtonsAndHats()
        {
            // The device view builds a progress bar per axis, a box per button and a hat display
            // from these three rules; a capability falls in at most one of them.
            DeviceCapability slider = Capability(UsagePage.GENERIC, (ushort)UsageGeneric.SLIDER);
            DeviceCapability throttle = Capability(UsagePage.SIMULATION, (ushort)UsageSimulation.THROTTLE);
            DeviceCapability hat = Capability(UsagePage.GENERIC, (ushort)UsageGeneric.HATSWITCH);
            DeviceCapability button = Capability(UsagePage.BUTTON, 300);
            DeviceCapability gamePov = Capability(UsagePage.GAME, (ushort)UsageGame.POINT_OF_VIEW);
            DeviceCapability gamepad = Capability(UsagePage.GENERIC, (ushort)UsageGeneric.GAMEPAD);

            Assert.True(slider.IsAxis && !slider.IsButton && !slider.IsHat);
            Assert.True(throttle.IsAxis && !throttle.IsHat);
            Assert.True(hat.IsHat && !hat.IsAxis && !hat.IsButton);
            Assert.True(button.IsButton && !button.IsAxis && !button.IsHat);
            Assert.False(gamePov.IsHat || gamePov.IsAxis || gamePov.IsButton);
            Assert.False(gamepad.IsAxis || gamepad.IsHat);
        }
    }
}
