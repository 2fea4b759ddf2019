/*
 * Checks with xUnit that cloning a HidCommand carries over its sequence flag and curve settings
 * while giving the clone separate response parameters, and that trigger ranges count as
 * overlapping unless they only share an endpoint.
 */
using FastWizard;
using Xunit;

namespace Fast.Tests.FastWizard
{
    public class HidCommandTests
    {
        [Fact]
        public void CloneKeepsTheSequenceAndItsOwnResponseCurve()
        {
            HidCommand command = new HidCommand();
            command.IsSequence = true;
            command.ResponseParams.CurveType = 2;
            command.ResponseParams.XPos = 30;
            command.ResponseParams.YPos = 70;
            command.ResponseParams.Zoom = 5;

            HidCommand clone = command.Clone();
            // Only the clone is changed here, so the original still holding 30 shows the two do
            // not share ResponseParams.
            clone.ResponseParams.XPos = 10;

            Assert.True(clone.IsSequence);
            Assert.Equal(2, clone.ResponseParams.CurveType);
            Assert.Equal(70, clone.ResponseParams.YPos);
            Assert.Equal(5, clone.ResponseParams.Zoom);
            Assert.Equal(30, command.ResponseParams.XPos);
        }

        [Fact]
        public void TriggerRangesOverlapUnlessTheyOnlyTouch()
        {
            Assert.True(new TriggerRange(10, 50).Overlaps(new TriggerRange(10, 50)));
            Assert.True(new TriggerRange(0, 50).Overlaps(new TriggerRange(20, 80)));
            // These ranges share only the value 50, which must not count as overlap.
            Assert.False(new TriggerRange(0, 50).Overlaps(new TriggerRange(50, 100)));
        }
    }
}
