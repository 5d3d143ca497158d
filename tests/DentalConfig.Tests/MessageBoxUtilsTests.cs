/*
 * Checks how ListToMultilineSeparated frames lines, with 27 dashes as the default separator.
 */
using System;
using Xunit;

namespace DentalConfig.Tests
{
    public class MessageBoxUtilsTests
    {
        private static readonly string Sep = new string('-', 27);

        private static string Lines(params string[] lines)
        {
            return string.Concat(Array.ConvertAll(lines, l => l + Environment.NewLine));
        }

        [Fact]
        public void ListToMultilineSeparated_FramesEachLineAndSkipsEmptyOnes()
        {
            Assert.Equal(Lines(Sep, "a", Sep, "b", Sep), MessageBoxUtils.ListToMultilineSeparated("a", "b"));
            Assert.Equal(Lines(Sep, Sep), MessageBoxUtils.ListToMultilineSeparated());
            // A null item adds no text, only its trailing separator.
            Assert.Equal(Lines(Sep, "a", Sep, Sep, "b", Sep), MessageBoxUtils.ListToMultilineSeparated("a", null, "b"));
            // A list with a custom separator.
            Assert.Equal(Lines("==", "a", "=="), MessageBoxUtils.ListToMultilineSeparated(new System.Collections.Generic.List<string> { "a" }, "=="));
        }
    }
}
