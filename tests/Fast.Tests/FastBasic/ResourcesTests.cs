/*
 * Scans the source and XAML of the four program folders for every Resources.ids_ name and checks
 * that FastBasic's Resources class has a non-empty string for each one. The names come from the
 * code itself, so no list of names needs keeping up to date.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Fast.Tests.FastBasic
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryStringTheProgramsReadHasAText()
        {
            // The names are read from the sources and XAML of FastBasic and the programs, so a name
            // added or bound there without a resx entry fails here.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Starts at the test output folder and climbs one parent at a time until a folder
            // holding Fast.sln is found.
            while (!File.Exists(Path.Combine(root, "Fast.sln")))
                root = Path.GetDirectoryName(root);

            // Only .cs and .xaml files count, and obj folders are skipped. The regex captures only
            // names after "Resources." that begin with ids_; for example, "Resources.ids_Open"
            // yields ids_Open.
            string[] names = new[] { "001_FastBasic", "002_FASTDeviceTester", "003_FastWizard", "004_ScriptEditor" }
                .SelectMany(d => Directory.GetFiles(Path.Combine(root, d), "*.*", SearchOption.AllDirectories))
                .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"Resources\.(ids_\w+)").Cast<Match>().Select(m => m.Groups[1].Value))
                .Distinct().ToArray();
            // A lower bound on the count, so a wrong root or a missed folder cannot make the check
            // below pass with nothing to check.
            Assert.True(names.Length > 100);

            Type resources = typeof(global::FastBasic.Properties.Resources);
            string[] missing = names.Where(n =>
            {
                // Both public and non-public static properties are searched, so the check holds
                // whatever access the generated accessors have.
                PropertyInfo property = resources.GetProperty(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                // A name counts as missing when there is no property for it or its string is null
                // or empty.
                return property == null || string.IsNullOrEmpty((string)property.GetValue(null));
            }).ToArray();
            Assert.Empty(missing);
        }
    }
}
