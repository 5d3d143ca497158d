/*
 * Checks the GUI helpers: strict object-to-bool conversion, nested wait-cursor scopes,
 * mouse-button tests, check-state propagation in a file-filter tree, and parsing of file-dialog
 * filter strings.
 */
using System.Linq;
using System.Windows.Forms;
using DentalGUIHelper;
using Xunit;

namespace DentalConfig.Tests
{
    public class GuiHelperTests
    {
        [Fact]
        public void OnlyRealBooleansConvertToTrue()
        {
            Assert.True(ConverterHelper.Object2Bool(true));
            Assert.False(ConverterHelper.Object2Bool(false));
            Assert.False(ConverterHelper.Object2Bool(null));
            // Only a boxed true counts, not the string "true" or the number 1.
            Assert.False(ConverterHelper.Object2Bool("true"));
            Assert.False(ConverterHelper.Object2Bool(1));
        }

        [Fact]
        public void NestedHourGlassesShowTheWaitCursorUntilTheLastEnds()
        {
            using (new HourGlassHolder())
            {
                Assert.True(HourGlassHolder.IsActive);
                Assert.Equal(HourGlassHolderState.FullHourGlassIsShown, HourGlassHolder.State);
                Assert.Equal(Cursors.WaitCursor, Cursor.Current);
                using (new HourGlassHolder())
                {
                    Assert.Equal(Cursors.WaitCursor, Cursor.Current);
                }
                // Ending the inner scope keeps the wait cursor. Only the end of the outermost
                // scope restores the normal cursor.
                Assert.True(HourGlassHolder.IsActive);
            }
            Assert.False(HourGlassHolder.IsActive);
            Assert.NotEqual(Cursors.WaitCursor, Cursor.Current);
        }

        [Fact]
        public void MouseButtonTests()
        {
            // Right held in addition to Left counts as another button.
            Assert.True(MouseHelper.AnyOtherMouseButtonPressed(MouseButtons.Left, MouseButtons.Left | MouseButtons.Right));
            Assert.True(MouseHelper.IsMouseButtonPressedExclusively(MouseButtons.Left, MouseButtons.Left));
            Assert.False(MouseHelper.IsMouseButtonPressedExclusively(MouseButtons.Left, MouseButtons.Left | MouseButtons.Right));
        }

        [Fact]
        public void FileFilterTreeKeepsChecksConsistent()
        {
            var group = new FileFilterModel();
            // Entries built with true as the third argument behave as mandatory below: checking
            // anything in their group checks them and locks them.
            var scan = new FileEntry(@"C:\p\scan-upperjaw.stl", false, true);
            var first = new FileFilterModel(scan);
            var second = new FileFilterModel(new FileEntry(@"C:\p.stl", false, true));
            group.Add(first);
            group.Add(second);
            // Name is the file name without its folder.
            Assert.Equal("scan-upperjaw.stl", scan.Name);

            group.IsChecked = true;
            Assert.True(first.IsChecked);
            Assert.True(second.IsChecked);
            Assert.False(first.IsEnabled);
            // Checking a model is written through to its FileEntry.
            Assert.True(scan.IsChecked);

            group.IsChecked = false;
            first.IsChecked = true;
            // Children in mixed states put the group in the undecided (null) state.
            Assert.Null(group.IsChecked);

            var optionalGroup = new FileFilterModel();
            var mandatory = new FileFilterModel(new FileEntry(@"C:\p\m.stl", false, true));
            var optional = new FileFilterModel(new FileEntry(@"C:\p\o.stl", false, false));
            optionalGroup.Add(mandatory);
            optionalGroup.Add(optional);
            optional.IsChecked = true;
            // Checking the optional entry forces the mandatory sibling on and locks it, so the
            // group counts as fully checked.
            Assert.True(mandatory.IsChecked);
            Assert.False(mandatory.IsEnabled);
            Assert.True(optionalGroup.IsChecked);
        }

        [Fact]
        public void FilterParserKeepsOnePatternPerPart()
        {
            // Splitting on '|' gives the pairs (Scans, empty) and ( Meshes ,  *.stl; *.ply ), plus
            // a lone Dangling without a pattern, which is dropped.
            var filters = FileDialogFilterParser.Parse("Scans|| Meshes | *.stl; *.ply |Dangling").ToList();
            // Descriptions keep their spaces, while patterns are split on ';' and trimmed.
            Assert.Equal(new[] { "Scans", " Meshes " }, filters.Select(f => f.Description));
            Assert.Equal(new[] { "" }, filters[0].Wildcard);
            Assert.Equal(new[] { "*.stl", "*.ply" }, filters[1].Wildcard);
        }
    }
}
