/*
 * Exercises file selection by pattern, XML helpers, file and folder utilities, a directory content
 * cache, plugin discovery, registry-backed history and file associations, image rotation, retry
 * logic, command-line parsing, signature checks, an embedded resource and package XML. Each test
 * that touches the disk works inside a TempDir, so the files it creates go away on Dispose. The
 * registry tests append a GUID to the key or group name so that separate runs never read each
 * other's data. The nested Shape, Square and Renamed classes and the IPluginProbe pair at the end
 * serve only as inputs for these tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using DentalConfig.FileFilters;
using DentalConfig.SolverenDentalApplicationRegisterer;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using Microsoft.Win32;
using Xunit;

namespace DentalConfig.Tests
{
    public class ErrorsAndFilesTests
    {
        [Fact]
        public void NewestOnlyKeepsTheNewestFileOfEachJaw()
        {
            // The four names share patient "P1", sort by their date part and carry an upper- or
            // lower-jaw suffix, except one unmarked file dated between them.
            using (var dir = new TempDir())
            {
                dir.File("P1-2024-01-03-upperjaw.stl");
                dir.File("P1-2024-01-02.stl");
                dir.File("P1-2024-01-01-upperjaw.stl");
                dir.File("P1-2024-01-01-lowerjaw.stl");
                var definition = new FilterDefinition { Expression = "*%p*.stl", NewestOnly = true, ConsiderUpperAndLowerBeDifferentData = true, AssumeChronologicalSorting = true };
                // With jaws kept apart the test expects two survivors: the newest upper-jaw file
                // (01-03) and the unmarked 01-02 file, which displaces the older 01-01 lower-jaw
                // file. The names are sorted so the check does not depend on the order GetFiles
                // returns them in.
                Assert.Equal(new[] { "P1-2024-01-02.stl", "P1-2024-01-03-upperjaw.stl" },
                    definition.GetFiles(dir.Path, "P1").Select(Path.GetFileName).OrderBy(f => f));

                // With jaws treated as one data set only the single newest file, 01-03, remains,
                // so this check needs no sort.
                definition.ConsiderUpperAndLowerBeDifferentData = false;
                Assert.Equal(new[] { "P1-2024-01-03-upperjaw.stl" }, definition.GetFiles(dir.Path, "P1").Select(Path.GetFileName));

                // A required definition whose pattern matches none of the files must flag the
                // group as missing required data.
                var group = new FilterGroup { FilterDefinitions = new List<FilterDefinition> { new FilterDefinition { Expression = "*%p*.none", IsRequired = true } } };
                Assert.True(group.GetMatchingFilesWithRequiredInfo(dir.Path, "P1").RequiredMissing);
            }
        }

        /// <summary>
        /// Serialization fixture: a Shape field holding a Square would normally make XmlSerializer
        /// write an xsi:type attribute, and the class's own attribute named "type" has to survive
        /// next to that.
        /// </summary>
        public class Shape
        {
            [XmlAttribute("type")]
            public string Type = "round";
            public Shape Inner;
        }

        public class Square : Shape
        {
        }

        /// <summary>
        /// Fixture whose field must also be filled from an element carrying the older name listed
        /// in its Synonyms attribute.
        /// </summary>
        public class Renamed
        {
            [XmlSynonymSerializer.Synonyms("OldName")]
            public string NewName;
        }

        [Fact]
        public void XmlHelpersKeepRealTypeAttributesAndWriteNoHeader()
        {
            // The writer drops the xsi:type that XmlSerializer adds for the derived Square, while
            // the ordinary "type" attribute on both shapes must stay in the output.
            var sw = new StringWriter();
            using (var w = new NoBeginDocNonXsiTextWriter(sw))
            {
                new XmlSerializer(typeof(Shape), new[] { typeof(Square) }).Serialize(w, new Shape { Inner = new Square() });
            }
            Assert.Contains("type=\"round\"", sw.ToString());
            Assert.DoesNotContain("xsi:type", sw.ToString());

            // The plain string must begin directly with markup.
            Assert.StartsWith("<", XmlHelper.SerializeToPlainXmlStringWithoutAnyHeader(new Shape()));

            using (var dir = new TempDir())
            {
                string file = Path.Combine(dir.Path, "s.xml");
                // Round trip through a real file: SerializeToXml reports success in a result
                // object, and DeserializeFromXml hands the object back in Result.
                Assert.True(XmlHelper.SerializeToXml(file, new Shape { Type = "x" }).Success);
                Assert.Equal("x", XmlHelper.DeserializeFromXml<Shape>(file).Result.Type);
            }

            // The input holds only OldName, so a filled NewName shows that the synonym was
            // matched.
            var renamed = (Renamed)new XmlSynonymSerializer(typeof(Renamed)).Deserialize(new StringReader("<Renamed><OldName>v</OldName></Renamed>"));
            Assert.Equal("v", renamed.NewName);
        }

        [Fact]
        public void FileHelpers()
        {
            using (var dir = new TempDir())
            {
                string a = dir.File("a.txt", "abc");
                string b = dir.File("b.txt", "abc");
                string c = dir.File("c.txt", "abd");
                // Expected hex SHA-256 digest of the three bytes "abc". Lower-casing makes the
                // check independent of the hex case the helper returns.
                Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", FileUtil.GetSHA256Hash(a).ToLowerInvariant());
                // a and b have equal content, and c differs only in its last byte at the same
                // length, so equality has to go by content, not by size or name.
                Assert.True(FileUtil.FileEquals(a, b));
                Assert.False(FileUtil.FileEquals(a, c));
                // The slash, which is not allowed in a file name, becomes an underscore.
                Assert.Equal("a_b", FileUtil.MakeValidFileName("a/b"));
                // Matching ignores case ("STL" against "*.stl") and accepts a semicolon-separated
                // list of patterns.
                Assert.True(FileUtil.IsFilenameMatchesWildcard("x.STL", "*.stl;*.ply"));

                // dir.File creates the intermediate folders, which gives CopyFolder a two-level
                // tree to copy recursively.
                dir.File(Path.Combine("tree", "sub", "d.txt"), "d");
                string target = Path.Combine(dir.Path, "copy");
                FileUtil.CopyFolder(Path.Combine(dir.Path, "tree"), target);
                Assert.Equal("d", File.ReadAllText(Path.Combine(target, "sub", "d.txt")));
            }
            // The path is normalized, with "a\.." collapsing away, and gets the \\?\ long-path
            // prefix. No file has to exist for this.
            Assert.Equal(@"\\?\C:\b", FileUtil.FileIOLongPath.MakeUNC(@"C:\a\..\b"));
        }

        [Fact]
        public void DirectoryCacheSeesChangedFiles()
        {
            using (var dir = new TempDir())
            {
                // The file sits one folder down, so the cache has to walk subdirectories to find
                // it.
                string f = dir.File(Path.Combine("x", "a.stl"), "one");
                var first = new FileContentInSubdirectoriesCacheDirectoryEntry(dir.Path, true, null, 2);
                var second = new FileContentInSubdirectoriesCacheDirectoryEntry(dir.Path, true, null, 2);
                // Two snapshots of an unchanged tree must compare as unchanged, and the second
                // snapshot holds the file's bytes.
                Assert.False(first.DidDirectoryOrFileTimesChange(second));
                Assert.Equal("one", Encoding.ASCII.GetString(second.Directories[0].Files[0].Content));

                File.WriteAllText(f, "changed");
                // The write time is pushed a minute ahead, so the change shows even if the rewrite
                // lands within the timestamp resolution of the first snapshot.
                File.SetLastWriteTimeUtc(f, DateTime.UtcNow.AddMinutes(1));
                var third = new FileContentInSubdirectoriesCacheDirectoryEntry(dir.Path, true, null, 2);
                Assert.True(first.DidDirectoryOrFileTimesChange(third));
            }
        }

        [Fact]
        public void PluginIsFoundBehindOtherPublicClasses()
        {
            // The test assembly itself is scanned. Besides PluginProbe it holds many public test
            // classes, which the search has to pass over.
            string assembly = typeof(ErrorsAndFilesTests).Assembly.Location;
            Assert.True(PluginServices.HasAssemblyClassImplementingOrExtending<IPluginProbe>(assembly, new List<Type>(), true));
            Assert.IsType<PluginProbe>(PluginServices.GetInstanceFromAssembly<IPluginProbe>(assembly));
        }

        [Fact]
        public void HistoryKeepsTheNewestEntriesInTheRegistry()
        {
            // The GUID suffix makes the key unique per run. The finally block removes the key even
            // when an assertion fails, and false keeps that delete quiet if Save never created the
            // key.
            string key = @"Software\DentalConfigTests\History" + Guid.NewGuid().ToString("N");
            try
            {
                // History with room for two entries.
                var history = HistoryManager.Create(key, 2);
                foreach (var e in new[] { "a", "b", "c", "B" })
                    history.Add(e);
                // Newest first and capped at two, so after a, b, c and B only B and c remain.
                Assert.Equal(new[] { "B", "c" }, history.HistoryEntries);
                history.Save();
                using (var k = Registry.CurrentUser.OpenSubKey(key))
                {
                    // Save writes the entries as values HE1, HE2 and so on, in list order.
                    Assert.Equal("B", k.GetValue("HE1"));
                    Assert.Equal("c", k.GetValue("HE2"));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void RotatedImageIsSavedTurned()
        {
            using (var dir = new TempDir())
            using (var bmp = new Bitmap(20, 10))
            using (var png = new MemoryStream())
            {
                // Saving leaves the stream at its end, so Position is reset before the rotate
                // helper reads from it.
                bmp.Save(png, ImageFormat.Png);
                png.Position = 0;
                string target = Path.Combine(dir.Path, "r.png");
                ImageUtils.SaveToFileAsImage(target, ImageUtils.CreateRotateImageMemoryStream(png, 90));
                using (var result = Image.FromFile(target))
                {
                    // Rotating the 20×10 image by 90 degrees swaps its sides, giving height 20 and
                    // width 10, with one pixel of slack allowed in the width.
                    Assert.Equal(20, result.Height);
                    Assert.InRange(result.Width, 10, 11);
                }
            }
        }

        [Fact]
        public void RetryHelperRetriesUntilSuccessOrGivesAllErrors()
        {
            int calls = 0;
            // The action throws on calls 1 and 2 and succeeds on call 3, within the limit of 5
            // tries.
            Assert.True(DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() => { if (++calls < 3) throw new Exception("no"); }, "t", 5, 1).Success);

            var failed = DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() => { throw new Exception("never"); }, "t", 3, 1);
            Assert.False(failed.Success);
            // When all 3 tries fail, Errors holds a single AggregateException wrapping one
            // exception per try.
            Assert.Equal(3, ((AggregateException)failed.Errors.Single()).InnerExceptions.Count);
        }

        [Fact]
        public void FileAssociationIsRegisteredAndRemoved()
        {
            // The unique group keeps this registration apart from real programs and from other
            // runs. The exe path does not need to exist.
            string group = "DentalConfigTest" + Guid.NewGuid().ToString("N");
            string exe = @"C:\Program Files\Test\test.exe";
            Assert.True(AppRegisterer.Register(new List<string> { ".abc" }, exe, group));
            // The lookup with ".ABC" after registering ".abc" shows that extensions are compared
            // without regard to case.
            Assert.True(AppRegisterer.ContainsProgram2FileExtMapping(".ABC", group, exe));
            Assert.True(AppRegisterer.UnregisterSingle(".abc", group));
            Assert.False(AppRegisterer.ContainsProgram2FileExtMapping(".abc", group, exe));
        }

        /// <summary>
        /// Calls a private static parser of CommandLineHelper by reflection, passing the line and
        /// its upper-case copy as the two arguments those methods take. Callers cast the object
        /// result.
        /// </summary>
        private static object Extract(string method, string commandLine)
        {
            return typeof(CommandLineHelper).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { commandLine, commandLine.ToUpperInvariant() });
        }

        [Fact]
        public void RegistererCommandLineSwitchesAreRead()
        {
            // Quoted values include one with a space and one with a semicolon list. The expected
            // results come back without quotes and in their original case.
            string cl = "tool.exe /ExecutionPath=\"C:\\a b\\x.exe\" /Extensions=\".stl;.ply\" /Key=\"k\" ";
            Assert.Equal(@"C:\a b\x.exe", Extract("ExtractExecutionPathFromCommandLine", cl));
            // The extension list is split on the semicolon into an array.
            Assert.Equal(new[] { ".stl", ".ply" }, (string[])Extract("ExtractExtensionsFromCommandLine", cl));
            Assert.Equal("k", Extract("ExtractKeyFromCommandLine", cl));
        }

        [Fact]
        public void SignatureCheckRefusesWhatItCannotRead()
        {
            using (var dir = new TempDir())
            {
                // With no .sig file next to the image, the check returns null instead of a
                // verdict.
                string file = dir.File("splash.png", "image");
                Assert.Null(DigitalSignature.CheckDigitalSignatureOfFile(file, "<RSAKeyValue/>"));
                // With an empty signature file and a string that is no key, the check must give
                // false.
                dir.File("splash.png.sig");
                Assert.False(DigitalSignature.CheckDigitalSignatureOfFile(file, "not a key"));
            }
        }

        [Fact]
        public void StaticBuildInfoIsEmbedded()
        {
            // The resource name must match exactly, including its namespace prefix.
            using (var s = typeof(FileUtil).Assembly.GetManifestResourceStream("DentalConfig.ErrorReportingStaticInfo.txt"))
            {
                Assert.NotNull(s);
                // The resource must be present and hold more than whitespace.
                Assert.NotEqual("", new StreamReader(s).ReadToEnd().Trim());
            }
        }

        [Fact]
        public void PackageSetRoundTrips()
        {
            // Packages and Files are used without being set, so their constructors create the
            // lists. The whole set goes through XmlSerializer and back, and the nested install
            // action, prerequisite and file entry must survive.
            var set = new DynamicFileRetriever.PackageSet();
            var package = new DynamicFileRetriever.Package
            {
                PackageName = "p",
                InstallActions = new DynamicFileRetriever.PackageInstallActions { Run = new List<DynamicFileRetriever.PackageInstallActions.InstallAction> { new DynamicFileRetriever.PackageInstallActions.InstallAction { Executable = "setup.exe" } } },
                Prerequisites = new DynamicFileRetriever.PackagePrerequisites { Need64BitOS = true },
            };
            package.Files.Add(new DynamicFileRetriever.Package.File { Filename = "a.dll" });
            set.Packages.Add(package);
            var serializer = new XmlSerializer(typeof(DynamicFileRetriever.PackageSet));
            var sw = new StringWriter();
            serializer.Serialize(sw, set);
            var back = (DynamicFileRetriever.PackageSet)serializer.Deserialize(new StringReader(sw.ToString()));
            var p = back.Packages.Single();
            Assert.Equal("setup.exe", p.InstallActions.Run.Single().Executable);
            Assert.True(p.Prerequisites.Need64BitOS);
            Assert.Equal("a.dll", p.Files.Single().Filename);
        }
    }

    /// <summary>
    /// Marker interface that the plugin search looks for in this test assembly.
    /// </summary>
    public interface IPluginProbe
    {
    }

    /// <summary>
    /// The only implementation, which GetInstanceFromAssembly has to create.
    /// </summary>
    public class PluginProbe : IPluginProbe
    {
    }
}
