/*
 * Checks that CSettings.RemoveBadConfigFileEntries removes the given indices from ConfigFilesList,
 * including later indices that would shift as earlier entries go.
 */
using System.Collections.Generic;
using FastWizard;
using Xunit;

namespace Fast.Tests.FastWizard
{
    public class SettingsTests
    {
        [Fact]
        public void BadConfigFileEntriesAreRemovedWhateverTheirOrder()
        {
            // Built without a settings file, so nothing is read.
            Parameters.CSettings settings = new Parameters.CSettings(null);
            settings.ConfigFilesList.AddRange(new[] { "a.fcf", "b.fcf", "c.fcf", "d.fcf" });

            // If entries were removed one by one from the front, removing index 1 first would move
            // d to index 2; the expected result shows that b and d are the entries removed.
            settings.RemoveBadConfigFileEntries(new List<int> { 1, 3 });

            Assert.Equal(new[] { "a.fcf", "c.fcf" }, settings.ConfigFilesList);
        }
    }
}
