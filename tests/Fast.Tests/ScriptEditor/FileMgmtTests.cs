using System;
using System.IO;
using ScriptEditor;
using Xunit;

namespace Fast.Tests.ScriptEditor
{
    // FileMgmt's save path (SaveDocument) shows a WPF message box on failure, so under Mono it
    // can't run: these tests write and read the document in memory and load saved files.
    public class FileMgmtTests
    {
        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            // As Parameters.Settings stores them: values under nested nodes, lists as children
            // that are erased and rewritten on each save.
            FileMgmt store = new FileMgmt();
            store.WriteFile("Options\\Editor", "TabSize", 8u);
            store.WriteFile("Options\\Editor", "WrapText", true);
            store.WriteFile("Options\\Script", "HotKeyCombination", "Ctrl+Shift+F12");
            store.WriteFile(FileMgmt.HKEY_RECENT_FILES, "File0", @"C:\a.tmc");
            store.WriteFile(FileMgmt.HKEY_RECENT_FILES, "File1", @"C:\b.tmh");
            store.EraseChildNodes(FileMgmt.HKEY_RECENT_FILES);
            store.WriteFile(FileMgmt.HKEY_RECENT_FILES, "File0", @"C:\b.tmh");

            Assert.Equal(8, store.ReadFileInt("Options\\Editor", "TabSize", 4));
            Assert.True(store.ReadFileBool("Options\\Editor", "WrapText", false));
            Assert.Equal("Ctrl+Shift+F12", store.ReadFileString("Options\\Script", "HotKeyCombination", ""));
            Assert.Equal(new[] { "File0" }, store.GetChildrenNames(FileMgmt.HKEY_RECENT_FILES));
            Assert.Equal(@"C:\b.tmh", store.ReadFileString(FileMgmt.HKEY_RECENT_FILES, "File0", ""));
        }

        [Fact]
        public void SavedFileIsReloaded()
        {
            string file = Path.Combine(Path.GetTempPath(), "FileMgmtTests" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><FastEditorData><Sizes><WindowWidth>640</WindowWidth>"
                + "<WindowIsMaximized>1</WindowIsMaximized></Sizes><RecentFiles><File0>C:\\a.tmc</File0></RecentFiles></FastEditorData>");
            try
            {
                FileMgmt store = new FileMgmt();
                Assert.True(store.LoadFile(file));
                Assert.Equal(640, store.ReadFileInt(FileMgmt.HKEY_SIZES, "WindowWidth", 800));
                Assert.True(store.ReadFileBool(FileMgmt.HKEY_SIZES, "WindowIsMaximized", false));
                Assert.Equal(new[] { "File0" }, store.GetChildrenNames(FileMgmt.HKEY_RECENT_FILES));
            }
            finally
            {
                File.Delete(file);
            }

            // A missing file fails to load and leaves an empty store, which gives the defaults.
            FileMgmt missing = new FileMgmt();
            Assert.False(missing.LoadFile(file));
            Assert.Equal(800, missing.ReadFileInt(FileMgmt.HKEY_SIZES, "WindowWidth", 800));
        }

        [Fact]
        public void UnreadableValuesGiveTheDefault()
        {
            // Only integer text reads as a bool; a value that doesn't convert gives the default.
            FileMgmt store = new FileMgmt();
            store.WriteFile("Options", "Flag", "True");
            store.WriteFile("Options", "Size", "big");

            Assert.False(store.ReadFileBool("Options", "Flag", false));
            Assert.Equal(12, store.ReadFileInt("Options", "Size", 12));
            Assert.Empty(store.GetChildrenNames("Options\\Folders"));
        }
    }
}
