/*
 * Checks the HidEvent value type and the HidEventList collection through their public behaviour:
 * default display names, axis script ids and name-to-index look-ups, equality, ordering and the
 * copying done by the list. Each test builds events with the Game helper or the constructor and
 * compares the results with fixed expected strings and numbers.
 */
using FastWizard;
using Xunit;

namespace Fast.Tests.FastWizard
{
    public class HidEventTests
    {
        /// <summary>
        /// Builds a game-device event and sets deviceNumber afterwards, because this constructor
        /// takes no device; unless told otherwise the device is 1 and the event type is Down.
        /// </summary>
        private static HidEvent Game(HidEvent.enControlType control, uint index, int device = 1, HidEvent.enEventType type = HidEvent.enEventType.Down)
        {
            HidEvent ev = new HidEvent(HidEvent.enHidType.Game, control, index, type);
            ev.deviceNumber = device;
            return ev;
        }

        [Fact]
        public void DefaultNamesFollowTypeAndIndex()
        {
            Assert.Equal("DX3", Game(HidEvent.enControlType.Button, 3).ToString());
            // Axis index 3 has the name RX, while index 12 has no name in the table and is shown
            // as its number.
            Assert.Equal("RX", Game(HidEvent.enControlType.Axis, 3).ToString());
            Assert.Equal("12", Game(HidEvent.enControlType.Axis, 12).ToString());
            // Hat positions are 1-based; the middle (0) has no name.
            Assert.Equal("DXHATRIGHT", Game(HidEvent.enControlType.Hat, 3).ToString());
            // Hat position 0 has no name and is shown as POV?.
            Assert.Equal("POV?", Game(HidEvent.enControlType.Hat, 0).ToString());
            Assert.Equal("MOUSE_LEFT", new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 1).ToString());
            // A keyboard button is shown by its code in the form USB[n].
            Assert.Equal("USB[4]", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button, 4).ToString());
            Assert.Equal("Null", HidEvent.NullEventExtended.ToString());
            Assert.Equal("Separator", HidEvent.NullEventSeparator.ToString());

            HidEvent named = Game(HidEvent.enControlType.Button, 3);
            // An explicit name replaces the default one and makes UsesDefaultName false.
            named.Name = "TG1";
            Assert.Equal("TG1", named.ToString());
            Assert.False(named.UsesDefaultName);
        }

        [Fact]
        public void AxisScriptIdsAndIndexLookUps()
        {
            Assert.Equal("DX_THROTTLE_AXIS", Game(HidEvent.enControlType.Axis, 6).GetAxisScriptId());
            Assert.Equal("MOUSE_Y_AXIS", new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Axis, 1).GetAxisScriptId());
            // Axis 8 has no script id and gives an empty string; the null event gives NONE.
            Assert.Equal("", Game(HidEvent.enControlType.Axis, 8).GetAxisScriptId());
            Assert.Equal("NONE", HidEvent.NullEvent.GetAxisScriptId());

            Assert.Equal(5u, HidEvent.GetAxisIndexByName("RZ"));
            // Round-tripping an index that has no table name shows that the number itself parses
            // back.
            Assert.Equal(12u, HidEvent.GetAxisIndexByName(HidEvent.GetAxisNameByIndex(12)));
            // An unknown name returns the table's length, the value that marks not found; the hat
            // look-up below does the same.
            Assert.Equal((uint)HidEvent.GameAxisNames.Length, HidEvent.GetAxisIndexByName("Rudder"));
            Assert.Equal(6u, HidEvent.GetHatIndexByName("DXHATLEFT"));
            Assert.Equal((uint)HidEvent.GameHatNames.Length, HidEvent.GetHatIndexByName("UP"));
        }

        [Fact]
        public void EqualityIgnoresTheNameButNotTheDevice()
        {
            HidEvent a = Game(HidEvent.enControlType.Button, 2);
            // Clone gives a separate event, so renaming b leaves a unchanged; equality and the
            // hash code ignore the name.
            HidEvent b = a.Clone();
            b.Name = "other";
            Assert.True(a == b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());

            b.deviceNumber = 2;
            Assert.True(a != b);
            Assert.False(a.Equals((HidEvent)null));
            // Equals(object) casts its argument, so passing a string throws instead of returning
            // false.
            Assert.Throws<System.InvalidCastException>(() => a.Equals("DX2"));
        }

        [Fact]
        public void OrderingComparesTypeBeforeIndex()
        {
            HidEvent axis = Game(HidEvent.enControlType.Axis, 0);
            HidEvent button = Game(HidEvent.enControlType.Button, 9);
            // Button index 9 sorts before Axis index 0, so the control type is compared before the
            // index.
            Assert.True(button.CompareTo(axis) < 0);

            HidEvent up = Game(HidEvent.enControlType.Button, 9, 1, HidEvent.enEventType.Up);
            // With type and index equal, Down sorts before Up.
            Assert.True(button.CompareTo(up) < 0);
            Assert.Equal(0, button.CompareToNoEventType(up));
            Assert.Equal(0, button.CompareToNoDevice(Game(HidEvent.enControlType.Button, 9, 7)));
            Assert.Equal(0, up.CompareToNoDeviceNoEventType(Game(HidEvent.enControlType.Button, 9, 7)));
        }

        [Fact]
        public void ListStoresCopiesAndFindsLooseMatches()
        {
            HidEvent button = Game(HidEvent.enControlType.Button, 1);
            HidEventList list = new HidEventList();
            list.Add(Game(HidEvent.enControlType.Axis, 0));
            list.Add(button);
            // Changing the caller's event after Add leaves the list's entry at 1, which shows that
            // Add stores a copy.
            button.typeIndex = 5;
            Assert.Equal(1u, list[1].typeIndex);

            HidEvent otherDevice = Game(HidEvent.enControlType.Button, 1, 3);
            Assert.False(list.ContainsEvent(otherDevice));
            Assert.True(list.ContainsEventNoDevice(otherDevice));
            Assert.Equal(1, list.IndexOfNoDevice(otherDevice));
            Assert.Equal(1, list.IndexOfNoEventType(Game(HidEvent.enControlType.Button, 1, 1, HidEvent.enEventType.Up)));
            Assert.Equal(-1, list.IndexOfNoDeviceNoEventType(Game(HidEvent.enControlType.Hat, 1)));
            // The list's ToString joins the events' names with single spaces.
            Assert.Equal("X DX1", list.ToString());

            // CloneListAndEvents copies every event too, so editing the copy leaves the first list
            // unchanged.
            HidEventList copy = list.CloneListAndEvents();
            copy[0].typeIndex = 1;
            Assert.Equal(0u, list[0].typeIndex);
        }
    }
}
