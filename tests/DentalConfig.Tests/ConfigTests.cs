/*
 * Pins the behaviour of DentalConfig's helpers with xUnit facts, each building its own inputs.
 * File tests write into a TempDir inside a using block. Licence tests feed a dictionary through
 * Features, and the shade tests build lookup tables with Entry. One test sets a process
 * environment variable, which stays set for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using DentalConfig.Crypto;
using DentalConfig.Lookup;
using DentalConfig.MathUtils;
using welnodor.Maintenance;
using Xunit;

namespace DentalConfig.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void EnvironmentPlaceholdersAreReplaced()
        {
            Environment.SetEnvironmentVariable("CFG_T", "X1");
            Assert.Equal("X1/data", VariableSubstitutor.Environment.Replace("%{env:CFG_T}/data"));
            // An unknown variable leaves the placeholder text untouched rather than emptying it.
            Assert.Equal("%{env:CFG_UNSET_T}/data", VariableSubstitutor.Environment.Replace("%{env:CFG_UNSET_T}/data"));
        }

        [Fact]
        public void MeshExtensionRegexLeavesOutUnknownAndSaveOnlyExtensions()
        {
            // Set-up call made before the extension lists are queried.
            ExtensionManagerOnce.Ensure();
            Regex r = new Regex(ExtensionManager.GetSupportedMeshFileExtensionsRegExp(false), RegexOptions.IgnoreCase);
            Assert.Matches(r, "a.stl");
            Assert.Matches(r, "a.abcobj");
            // A point cloud extension such as .xyz is left out of the mesh pattern, yet
            // GetExtensionsForAllPointclouds still lists it.
            Assert.DoesNotMatch(r, "a.xyz");
            Assert.DoesNotMatch(r, "a.abcsav");
            Assert.Contains(".xyz", ExtensionManager.GetExtensionsForAllPointclouds());
        }

        private static FeatureDependentOptionValidator Features(Dictionary<string, DateTime?> enabled)
        {
            // A name missing from the dictionary is unlicensed. A present name is licensed, with
            // its value as the expiry and null meaning no expiry.
            return FeatureDependentOptionHelper.Create((string name, out DateTime? expiry) =>
            {
                expiry = null;
                DateTime? e;
                if (!enabled.TryGetValue(name, out e))
                    return false;
                expiry = e;
                return true;
            });
        }

        [Fact]
        public void FeatureOptionIsShownOnlyWhileItsLicenceIsValid()
        {
            // An expiry 30 days ahead shows the option and one 30 days past hides it. No expiry
            // shows it, and no licence hides it.
            Assert.True(Features(new Dictionary<string, DateTime?> { { "A", DateTime.Now.AddDays(30) } }).ShowThisOption("A"));
            Assert.False(Features(new Dictionary<string, DateTime?> { { "A", DateTime.Now.AddDays(-30) } }).ShowThisOption("A"));
            Assert.True(Features(new Dictionary<string, DateTime?> { { "A", null } }).ShowThisOption("A"));
            Assert.False(Features(new Dictionary<string, DateTime?>()).ShowThisOption("A"));
        }

        [Fact]
        public void FeatureExpressionCombinesAndOrNot()
        {
            // With A and B licensed and C not, the expression holds; licensing C instead of B
            // makes it fail.
            Assert.True(Features(new Dictionary<string, DateTime?> { { "A", null }, { "B", null } }).ShowThisOption("A,B;!C"));
            Assert.False(Features(new Dictionary<string, DateTime?> { { "A", null }, { "C", null } }).ShowThisOption("A,B;!C"));
        }

        [Fact]
        public void BuildNoteNamesBranchAndInternalBuild()
        {
            // The note names the branch in "x /trunk@1" as trunk, and the marker
            // InternalNoBuildSystem yields an internal-build note.
            Assert.Contains("(dev-branch: trunk)", AppHelper.BuildInfo_GenerateInternalOrPrototypeVersion(null, "x /trunk@1"));
            Assert.Contains("INTERNAL BUILD", AppHelper.BuildInfo_GenerateInternalOrPrototypeVersion("T", "InternalNoBuildSystem"));
            // 30 allows customizing, 7 does not.
            Assert.True(AppHelper.IsCustomizingAllowed(30));
            Assert.False(AppHelper.IsCustomizingAllowed(7));
        }

        [Fact]
        public void XmlSignatureVerifiesOnlyUnchangedFilesAndVendorFilesNeedTheVendorKey()
        {
            using (var dir = new TempDir())
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                string file = dir.File("data.xml", "<root><value>1</value></root>");
                XMLSignatures.XMLSignFile(file, rsa.ToXmlString(true));
                // Signed with the private key and checked with the public key only.
                Assert.True(XMLSignatures.XMLSignatureCheck(file, rsa.ToXmlString(false)));

                File.WriteAllText(file, File.ReadAllText(file).Replace("<value>1</value>", "<value>2</value>"));
                // Changing one value after signing breaks the signature.
                Assert.False(XMLSignatures.XMLSignatureCheck(file, rsa.ToXmlString(false)));

                string vendorFile = dir.File("WorkParamsDB.xml", "<root><value>1</value></root>");
                // A file named WorkParamsDB.xml fails the reference check both unsigned and when
                // signed with this test key.
                Assert.False(XMLSignatures.XMLSignatureCheckWithRef(vendorFile, vendorFile));
                XMLSignatures.XMLSignFile(vendorFile, rsa.ToXmlString(true));
                Assert.False(XMLSignatures.XMLSignatureCheckWithRef(vendorFile, vendorFile));
            }
        }

        private static ToothColorSchemeLookupTableEntry Entry(string color, params object[] matches)
        {
            var e = new ToothColorSchemeLookupTableEntry { ColorName = color, SchemeName = "S" };
            for (int i = 0; i < matches.Length; i += 2)
                e.MatchList.Add(new ToothColorSchemeLookupTableEntryMatch { ColorName = (string)matches[i], Matching = Convert.ToDouble(matches[i + 1]) });
            return e;
        }

        [Fact]
        public void ShadeMatchingFindsIndirectMatchesAndEndsOnMutualEntries()
        {
            var table = new ToothColorSchemeLookupTable();
            table.Entries.Add(Entry("A", "B", 80));
            table.Entries.Add(Entry("B", "A", 80, "C", 70));
            // A matches B at 80 and B matches C at 70, so A to C through B gives 70. The same name
            // in other case gives double.MaxValue.
            Assert.Equal(70, table.GetMatching("A", "C"));
            Assert.Equal(double.MaxValue, table.GetMatching("A", "a"));

            var noPath = new ToothColorSchemeLookupTable();
            noPath.Entries.Add(Entry("A", "B", 80));
            noPath.Entries.Add(Entry("B", "A", 80));
            // A and B point only at each other, so the search stops and reports NaN instead of
            // looping.
            Assert.True(double.IsNaN(noPath.GetMatching("A", "C")));

            var twoPaths = new ToothColorSchemeLookupTable();
            twoPaths.Entries.Add(Entry("X", "Y", 50, "Z", 90));
            twoPaths.Entries.Add(Entry("Y", "Z", 90));
            twoPaths.Entries.Add(Entry("Z", "W", 90));
            // Of the paths X–Y–Z–W and X–Z–W, the result is 90, the value along X–Z–W.
            Assert.Equal(90, twoPaths.GetMatching("X", "W"));

            var merged = new ToothColorSchemeLookupTable();
            merged.Entries.Add(Entry("A", "B", 80));
            // With false, the existing match keeps its 80; with true, the fetched 60 replaces it.
            merged.FetchEntries(Entry("A", "B", 60), false);
            Assert.Equal(80, merged.Entries[0].MatchList[0].Matching);
            merged.FetchEntries(Entry("A", "B", 60), true);
            Assert.Equal(60, merged.Entries[0].MatchList[0].Matching);
        }

        [Fact]
        public void DongleExpiryIsDaysSince2000()
        {
            // Pins the hyphen-separated text form of SoftwareExpireDate for an MR dongle with this
            // build limit.
            Assert.Equal("2024-08-22-00-00-00", new DongleInfo { IsMR = true, UpdateContractMaxEngineBuild = 9000 }.SoftwareExpireDate);
        }

        private static IniFile LoadIni(TempDir dir, string content)
        {
            var ini = new IniFile(dir.File("t.ini", content));
            Exception error;
            // The parse error, if any, becomes the assertion message.
            Assert.True(ini.Init(out error), error?.ToString());
            return ini;
        }

        [Fact]
        public void IniFileParsesItsDocumentedExample()
        {
            using (var dir = new TempDir())
            {
                // Comments after '#' and lines starting with ';' are dropped, and the backslash
                // path is kept as is. k3, under the indented header, isn't counted in Section1. A
                // header followed by a comment still opens its section.
                var ini = LoadIni(dir, string.Join("\r\n",
                    "[Section1]  # Comment",
                    "Key=value   # Comment",
                    @"Path=C:\test.ext",
                    ";Comments are also allowed begining with semi-colon",
                    "    [BlackListed]",
                    "    k3=v3",
                    "[Note left blank]",
                    "[White Section] #Allowed",
                    "    k7=v7"));
                var s1 = ini.Sections.Single(s => s.Name == "Section1");
                Assert.Equal("value", s1["Key"]);
                Assert.Equal(@"C:\test.ext", s1["Path"]);
                Assert.Equal(2, s1.Count);
                Assert.Equal("v7", ini.Sections.Single(s => s.Name == "White Section")["k7"]);
                Assert.Empty(ini.Sections.Single(s => s.Name == "Note left blank"));
            }
        }

        [Fact]
        public void IniFileTrimsKeysAndKeepsTheHeaderAfterAnEmptySection()
        {
            using (var dir = new TempDir())
            {
                // Spaces around '=' are trimmed from the key, and a section with no keys doesn't
                // swallow the next header.
                var ini = LoadIni(dir, "[S]\r\nKey = v\r\n[Empty]\r\n[T]\r\na=b");
                Assert.Equal("v", ini.Sections.Single(s => s.Name == "S")["Key"]);
                Assert.Equal("b", ini.Sections.Single(s => s.Name == "T")["a"]);
                Assert.Empty(ini.Sections.Single(s => s.Name == "Empty"));
            }
        }

        [Fact]
        public void SmallUtilities()
        {
            // Unparsable text gives the default, and a comma is read as the decimal point.
            Assert.Equal(5.0, UserInputFloat.Parse("abc", 5.0));
            Assert.Equal(1.5, UserInputFloat.Parse("1,5", 0.0));
            // Hashes of "a" are compared with fixed expected values, read through BitConverter in
            // the machine's byte order.
            Assert.Equal(0xe40c292cu, BitConverter.ToUInt32(new Fnv1a32().ComputeHash(Encoding.ASCII.GetBytes("a")), 0));
            Assert.Equal(0xaf63dc4c8601ec8cUL, BitConverter.ToUInt64(new Fnv1a64().ComputeHash(Encoding.ASCII.GetBytes("a")), 0));
            // Duplicates are dropped and first-seen order is kept.
            Assert.Equal(new List<DentalApps> { DentalApps.DB, DentalApps.ChairsideDB }, new DentalAppCollection(DentalApps.DB, DentalApps.DB, DentalApps.ChairsideDB).ToList());
            Assert.Equal("1-2", new List<int> { 1, 2 }.ListAsString("-"));
            // 3 clamped into 0..2 gives 2.
            Assert.Equal(2, 3.Clamp(0, 2));
        }
    }
}
