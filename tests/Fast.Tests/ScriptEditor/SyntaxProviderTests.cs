using System.Collections.Generic;
using ScriptEditor;
using Xunit;

namespace Fast.Tests.ScriptEditor
{
    public class SyntaxProviderTests
    {
        [Fact]
        public void ListsAreThoseOfTheLastCompile()
        {
            // After a compile the editor hands over the service's names; the next compile's
            // lists replace them, and the keywords stay.
            SyntaxProvider.SetFunctions(new List<string> { "EventHandle", "main" });
            SyntaxProvider.SetFunctions(new List<string> { "main" });
            SyntaxProvider.SetVariables(new List<string> { "x" });
            SyntaxProvider.SetDefines(new List<string> { "KB_ENG" });

            Assert.Equal(new[] { "main" }, SyntaxProvider.Functions);
            Assert.Equal(new[] { "x" }, SyntaxProvider.Variables);
            Assert.Equal(new[] { "KB_ENG" }, SyntaxProvider.Defines);
            Assert.Contains("include", SyntaxProvider.GetKeyWords);
        }
    }
}
