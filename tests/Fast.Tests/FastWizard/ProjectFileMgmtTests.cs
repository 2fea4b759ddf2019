/*
 * Tests ProjectFileMgmt, an XML store for settings and projects. Values are written and read under
 * slash paths relative to the root node, child nodes are counted, named, moved and cleared, and a
 * saved project file is loaded along with its events. Loading a bad file is shown to empty the
 * document.
 */
using System.Collections.Generic;
using System.IO;
using FastWizard;
using Xunit;

namespace Fast.Tests.FastWizard
{
    public class ProjectFileMgmtTests
    {
        [Fact]
        public void PathsJoinWithSlashes()
        {
            // XMLPath joins its parts with slashes, and an empty part adds no slash.
            Assert.Equal("Root/A/B", ProjectFileMgmt.XMLPath("Root", "A", "B"));
            Assert.Equal("Root", ProjectFileMgmt.XMLPath("Root", ""));
        }

        [Fact]
        public void WrittenValuesReadBackWithDefaultsForTheRest()
        {
            // The argument is the name of the root node, and paths are relative to it.
            ProjectFileMgmt file = new ProjectFileMgmt("TargetSettings");
            // Writing creates the nested nodes ScriptSettings and Deep when they don't exist, and
            // reports true.
            Assert.True(file.WriteFile("ScriptSettings/Deep", "ScriptTimeout", 5000));
            file.WriteFile("ScriptSettings/Deep", "Name", "abc");
            file.WriteFile("Lists", "Ints", "3,x,-1,5");

            Assert.Equal(5000, file.ReadFileInt("ScriptSettings/Deep", "ScriptTimeout", 0));
            // Text that isn't an integer gives the default, here 7.
            Assert.Equal(7, file.ReadFileInt("ScriptSettings/Deep", "Name", 7));
            Assert.Equal("abc", file.ReadFileString("ScriptSettings/Deep", "Name", ""));
            Assert.Equal("none", file.ReadFileString("ScriptSettings", "Missing", "none"));
            // The list comes from comma-separated text; in this case x and -1 are dropped, which
            // leaves 3 and 5.
            Assert.Equal(new List<int> { 3, 5 }, file.ReadFileIntList("Lists", "Ints", ""));
        }

        [Fact]
        public void ChildrenAreCountedNamedMovedAndCleared()
        {
            ProjectFileMgmt file = new ProjectFileMgmt("TargetSettings");
            file.WriteFile("GameConfigAssociations/Game1", "GamePath", "a.exe");
            file.WriteFile("GameConfigAssociations/Game2", "GamePath", "b.exe");

            Assert.Equal(2, file.GetChildrenNumber("GameConfigAssociations"));
            // Unlike the other calls, MoveNodeToFront takes a path that starts at the root node.
            Assert.True(file.MoveNodeToFront("Game2", "TargetSettings/GameConfigAssociations"));
            Assert.Equal(new[] { "Game2", "Game1" }, file.GetChildrenNames("GameConfigAssociations"));

            // ClearNode removes the children, and it returns false for a node that doesn't exist.
            Assert.True(file.ClearNode("GameConfigAssociations"));
            Assert.Equal(0, file.GetChildrenNumber("GameConfigAssociations"));
            Assert.False(file.ClearNode("Missing"));
            Assert.Empty(file.GetChildrenNames("Missing"));
        }

        [Fact]
        public void LoadedFileGivesItsEvents()
        {
            // Saving goes through SaveDocument, whose error path shows a WPF message box, which
            // Mono can't load: the file is written here as a saved project file reads.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fcf");
            // Event 0 reads back as a game button 4, Up, on device 9. Event 1 gives only Type,
            // which yields a keyboard event with device -1.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Project><Map><HidEventList><Count>2</Count>"
                + "<HidEvent0><Type>3</Type><Action>1</Action><Button>4</Button><Specific>2</Specific><DeviceNumber>9</DeviceNumber></HidEvent0>"
                + "<HidEvent1><Type>1</Type></HidEvent1></HidEventList></Map></Project>");
            try
            {
                ProjectFileMgmt file = new ProjectFileMgmt("Project");
                Assert.True(file.LoadFile(path));
                // Map and HidEventList are looked up under the root node Project.
                HidEventList events = file.ReadFileHidEventList("Map", "HidEventList");

                Assert.Equal(2, events.Count);
                HidEvent expected = new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 4, HidEvent.enEventType.Up);
                expected.deviceNumber = 9;
                Assert.Equal(expected, events[0]);
                Assert.Equal(HidEvent.enHidType.Keyboard, events[1].typeHid);
                Assert.Equal(-1, events[1].deviceNumber);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnreadableFileLeavesAnEmptyDocument()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(path, "not xml");
            try
            {
                ProjectFileMgmt file = new ProjectFileMgmt("Project");
                // The value is written before the load so that the failed load can be seen to drop
                // it.
                file.WriteFile("A", "B", 1);
                Assert.False(file.LoadFile(path));
                Assert.NotNull(file.ErrorMessage);
                // The failed load empties the document but keeps the path in FileName and sets an
                // error message.
                Assert.Equal(0, file.GetChildrenNumber("A"));
                Assert.Equal(path, file.FileName);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
