using System;
using System.IO;
using FastWizard;
using Xunit;

namespace Fast.Tests.FastWizard
{
    public class DeviceFilesTests
    {
        [Fact]
        public void ShippedDeviceFilesReadAsTheWizardReadsThem()
        {
            // The build copies DevCfg\*.dev next to the program, and so next to these tests.
            string[] files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DevCfg"), "*.dev");
            Assert.Equal(2, files.Length);
            foreach (string file in files)
            {
                ProjectFileMgmt dev = new ProjectFileMgmt("DevicesConfiguration");
                Assert.True(dev.LoadFile(file), file);

                // HidUsbParameters parses every token of every button group with uint.Parse;
                // generic.dev has none, as nothing of it but its serial is used.
                int groups = dev.GetChildrenNumber("ButtonGroups");
                Assert.True(groups > 0 || file.EndsWith("generic.dev"), file);
                for (int i = 1; i <= groups; i++)
                    foreach (string token in dev.ReadFileString("ButtonGroups", "Group" + i, "").Split(' '))
                        uint.Parse(token);

                // A print layout looks its i-th button up through PrintOrder[i].
                int buttons = dev.ReadFileInt("", "ButtonsNumber", 0);
                Assert.All(dev.ReadFileIntList("", "PrintOrder", -1), n => Assert.InRange(n, 0, buttons - 1));

                // A device's file is found by its hardware id. generic.dev has the invalid serial, so
                // it never lists as a controller of its own.
                string name = Path.GetFileNameWithoutExtension(file);
                if (name == "generic")
                    Assert.Equal(-1, dev.ReadFileInt("", "SerialNo", 0));
                else
                    Assert.Equal(name, HidUsbParameters.HardwareIdVidPid(dev.ReadFileString("", "HWID", "")));
            }
        }
    }
}
