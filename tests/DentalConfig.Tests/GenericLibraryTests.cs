/*
 * Loads a three-level library XML into GenericLibraryEntry trees and checks how values pass down
 * to the leaves, duplicate detection, deep copies of derived values, content hashes and signature
 * info, file-name collection, a filtered view over folder libraries, validation messages and
 * tree-item defaults. Most tests write the shared Library text into a TempDir and load it through
 * Load. Some first apply a string replacement to get a variant.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DentalConfig.GenericLibrary;
using Example;
using Xunit;

namespace DentalConfig.Tests
{
    public class GenericLibraryTests
    {
        /// <summary>
        /// The text holds a root, two LibraryEntry types and one entry of another type. First has
        /// subtypes X and Y, where Y overrides Material with Titanium, and Second has its own mesh
        /// and subtype Z. Mesh b.stl appears twice and a.stl once.
        /// </summary>
        private const string Library = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Library>
  <Keyword>lib</Keyword>
  <DisplayInformation>Library</DisplayInformation>
  <Material>Zirconia</Material>
  <CementGap><Thickness>0.05</Thickness></CementGap>
  <Note>top</Note>
  <TypeConfig>
    <First Type=""LibraryEntry"">
      <Keyword>t1</Keyword>
      <DisplayInformation>Type 1</DisplayInformation>
      <SubtypeConfig>
        <Subtype><Keyword>X</Keyword><DisplayInformation>X</DisplayInformation><MeshFile>b.stl</MeshFile></Subtype>
        <Subtype><Keyword>Y</Keyword><DisplayInformation>Y</DisplayInformation><Material>Titanium</Material><MeshFile>a.stl</MeshFile></Subtype>
      </SubtypeConfig>
    </First>
    <Second Type=""LibraryEntry"">
      <Keyword>t2</Keyword>
      <DisplayInformation>Type 2</DisplayInformation>
      <MeshFile>b.stl</MeshFile>
      <SubtypeConfig>
        <Subtype><Keyword>Z</Keyword><DisplayInformation>Z</DisplayInformation></Subtype>
      </SubtypeConfig>
    </Second>
    <Foreign Type=""Other"">
      <Keyword>o</Keyword>
      <DisplayInformation>Other</DisplayInformation>
    </Foreign>
  </TypeConfig>
</Library>";

        /// <summary>
        /// Builds an empty root for the folder-library type and fills it from the file. A failed
        /// load fails the calling test right here.
        /// </summary>
        private static GenericLibraryEntry<LibraryEntry> Load(string file)
        {
            var root = new GenericLibraryEntry<LibraryEntry>(FolderLibrary.LibraryTypeString);
            Assert.True(root.LoadFromFile(file));
            return root;
        }

        [Fact]
        public void LibraryFileLoadsIntoALevelTree()
        {
            using (var dir = new TempDir())
            {
                string file = dir.File("lib.xml", Library);
                var root = Load(file);
                // Only the two children with Type="LibraryEntry" are kept, and Foreign is skipped.
                Assert.Equal(2, root.Childs.Count);
                Assert.Equal("Library", root.DisplayInformation);
                Assert.Equal(new[] { "Type 1", "Type 2" }, root.Childs.Select(c => c.DisplayInformation));
                Assert.Equal(new[] { "X", "Y" }, root.Childs[0].Childs.Select(c => c.DisplayInformation));
                Assert.Equal("lib", root.TargetDataStructure.Keyword);
                using (var sha = SHA512.Create())
                    Assert.Equal(Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(file))), root.LoadedFromFileInfo.Hash);
            }
        }

        [Fact]
        public void LeavesInheritValuesAndDuplicatesAreReported()
        {
            using (var dir = new TempDir())
            {
                var root = Load(dir.File("lib.xml", Library));
                List<LibraryEntry> dups;
                var leaves = root.BuildLibrary(out dups).ToList();
                Assert.Equal(new[] { "X", "Y", "Z" }, leaves.Select(l => l.SubtypeKeyword));
                // X and Z inherit Zirconia from the root, while Y keeps its own Titanium.
                Assert.Equal(new[] { "Zirconia", "Titanium", "Zirconia" }, leaves.Select(l => l.Material));
                Assert.All(leaves, l => Assert.Equal("lib", l.Keyword));
                // Note ("top") is not passed down to the leaves, unlike Keyword.
                Assert.All(leaves, l => Assert.Null(l.Note));
                Assert.Empty(dups);

                // Renaming Y's keyword to X gives First two X subtypes.
                var withDuplicate = Load(dir.File("dup.xml", Library.Replace("<Keyword>Y</Keyword>", "<Keyword>X</Keyword>")));
                var firstType = withDuplicate.Childs[0];
                firstType.AddSubType(new LibraryEntry { SubtypeKeyword = "W", SubtypeKeywordSpecified = true, SubtypeName = "W", SubtypeNameSpecified = true });
                leaves = withDuplicate.BuildLibrary(out dups).ToList();
                // The second X is left out of the leaves and reported as a duplicate. W, added
                // after loading, follows the first X.
                Assert.Equal(new[] { "X", "W", "Z" }, leaves.Select(l => l.SubtypeKeyword));
                Assert.Equal(new[] { "X" }, dups.Select(d => d.SubtypeKeyword));

                // Seeding the known-keyword set with "lib", the keyword every leaf inherits, turns
                // all three leaves into duplicates and leaves the result empty.
                Assert.Empty(root.BuildLibrary(out dups, null, new HashSet<string> { "lib" }));
                Assert.Equal(3, dups.Count);
            }
        }

        [Fact]
        public void DeepCloneGivesEachLeafItsOwnReferenceValue()
        {
            using (var dir = new TempDir())
            {
                var root = Load(dir.File("lib.xml", Library));
                var leaf = new LibraryEntry();
                bool derived, canBeDefined;
                // Derives CementGap for leaf X from its ancestors into a fresh entry, with the
                // root supplying 0.05.
                Assert.True(root.ApplyDerivedProperty(root.Childs[0].Childs[0], ref leaf, "CementGap", out derived, out canBeDefined, null, true));
                Assert.Equal(0.05, leaf.CementGap.Thickness);
                // The leaf must get its own copy, so that changing it cannot alter the root's
                // value.
                Assert.NotSame(root.TargetDataStructure.CementGap, leaf.CementGap);
            }
        }

        [Fact]
        public void InfoSignatureHashFollowsSignedValuesAndUnsignedFilesDoNotVerify()
        {
            using (var dir = new TempDir())
            {
                var first = Load(dir.File("a.xml", Library));
                var second = Load(dir.File("b.xml", Library));
                var changed = Load(dir.File("c.xml", Library.Replace("Titanium", "Gold")));
                // The signature info uses format version 3.
                Assert.Equal(3u, first.RequiredInfoSignature.Version);
                // The same content in two files gives the same hash, so these file names do not
                // enter it. Changing one leaf's material changes the hash.
                Assert.Equal(first.RequiredInfoSignature.CreateHash(), second.RequiredInfoSignature.CreateHash());
                Assert.NotEqual(first.RequiredInfoSignature.CreateHash(), changed.RequiredInfoSignature.CreateHash());
                // A library without a signature neither verifies nor counts as signed.
                Assert.False(first.RequiredInfoSignature.VerifySignature());
                Assert.False(first.IsSignedConfig);
            }
        }

        [Fact]
        public void FileHashesAndSignedFileNames()
        {
            using (var dir = new TempDir())
            {
                string file = dir.File("a.stl", "solid");
                var loaded = new LibraryFileLoadedFromDisk(file, true);
                Assert.True(loaded.Matches(file));
                Assert.True(new FileSignature(loaded).Matches(file));
                // Same length with one byte different, so only a check of the content can see the
                // change.
                File.WriteAllText(file, "solix");
                Assert.False(loaded.Matches(file));
                // A missing file is marked FailedToLoad instead of throwing.
                Assert.True(new LibraryFileLoadedFromDisk(Path.Combine(dir.Path, "missing.stl"), true).FailedToLoad);

                var root = Load(dir.File("lib.xml", Library));
                // Mesh files b.stl (twice) and a.stl come back once each, ordered by name.
                Assert.Equal(new[] { "a.stl", "b.stl" }, IncludeInGenericFileSignaturesAttribute.FilenamesToIncludeInGenericFileSignaturesRecursive(root));
            }
        }

        [Fact]
        public void ViewerFileNamesFollowTheRedirect()
        {
            using (var dir = new TempDir())
            {
                var root = Load(dir.File("lib.xml", Library));
                // Viewer-object file names give the same distinct, ordered list.
                Assert.Equal(new[] { "a.stl", "b.stl" }, ViewerObjectAttribute.FilenamesForViewerObjectsRecursive(root));
            }
        }

        [Fact]
        public void FilteredLibraryFollowsTheLibraryItFilters()
        {
            using (var dir = new TempDir())
            using (var dir2 = new TempDir())
            {
                dir.File("lib.xml", Library);
                var library = new FolderLibrary();
                library.LoadFolder(dir.Path);
                // The filtered view wraps a FolderLibrary loaded from the first folder.
                var filtered = new FilteredLibrary<LibraryEntry>(library);
                Assert.Equal(new[] { "Library" }, filtered.LibraryNames.Select(n => n.DisplayInformation));
                filtered.SetFilter(e => e.Material == "Zirconia");
                // X and Z are Zirconia, and Y is Titanium.
                Assert.Equal(2, filtered.FilteredEntries.Count());

                var raised = new List<string>();
                filtered.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                // A second library with a new keyword and display name goes into another folder
                // and is loaded into the same FolderLibrary.
                dir2.File("lib2.xml", Library.Replace("<Keyword>lib</Keyword>", "<Keyword>lib2</Keyword>").Replace("<DisplayInformation>Library</DisplayInformation>", "<DisplayInformation>Library 2</DisplayInformation>"));
                library.LoadFolder(dir2.Path);
                // The view follows the new load without another SetFilter call: it gains two more
                // Zirconia leaves and raises a FilteredEntries change notice.
                Assert.Equal(4, filtered.FilteredEntries.Count());
                Assert.Contains("FilteredEntries", raised);

                var other = new FolderLibrary();
                // Switching to an empty library empties the view. Loading into that library later
                // refills it, and the filter still applies.
                filtered.LibraryToFilter = other;
                Assert.Empty(filtered.FilteredEntries);
                other.LoadFolder(dir.Path);
                Assert.Equal(2, filtered.FilteredEntries.Count());
            }
        }

        [Fact]
        public void ValidationDialogTextListsGeneralThenFileIssues()
        {
            var entry = new LibraryEntry { LibraryName = "Crown" };
            var result = new ValidateResult();
            result.Issues.Add(new ValidateResult.Issue(entry, "general"));
            // The second Issue names a file, and only its file name, a.stl, appears in the dialog
            // text.
            result.Issues.Add(new ValidateResult.Issue(entry, @"C:\d\a.stl", "msg"));
            // ValidateResult converts to false while it holds issues.
            Assert.False(result);
            // General issues come first, then the file issues, framed by the preamble and the
            // post-message.
            Assert.Equal("'Crown' general" + result.FileErrorsPreample + "- 'Crown' file 'a.stl' msg" + result.FileErrorsPostMessage, result.ErrorsAndFileErrorsForDialog);
            // With "?" as the file, the extended text leaves the file out.
            Assert.Equal("[Error] entry 'Crown': msg", new ValidateResult.Issue(entry, "?", "msg").ToStringExtended());
        }

        [Fact]
        public void TreeItemsStartExpandedAndReportSelection()
        {
            var item = new GenericTreeviewItem();
            // Tree items start out expanded.
            Assert.True(item.IsExpanded);
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            item.IsSelected = true;
            // Selecting raises exactly one change notice, for IsSelected.
            Assert.Equal(new[] { "IsSelected" }, raised);
        }
    }
}
