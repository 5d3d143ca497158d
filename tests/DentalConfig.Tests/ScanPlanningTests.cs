/*
 * Tests the scan-planning model: ordering of scan jobs by jaw and type, and tooth-number
 * arithmetic. It also covers grouping a treatment's teeth into blocks, XML round trips of
 * treatments, scan records, scanner configurations and implant references, strategy fallback,
 * renaming of scan-record files, and comparison of legacy error codes. Teeth and Job build the
 * inputs from bare tooth numbers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using dorlaNia;
using dorlaNia.Configuration.Model;
using dorlaNia.Model;
using Xunit;

namespace DentalConfig.Tests
{
    public class ScanPlanningTests
    {
        private static List<Tooth> Teeth(params int[] numbers)
        {
            return numbers.Select(n => new Tooth { Number = n }).ToList();
        }

        /// <summary>
        /// The jaw of a job is told by its teeth: in these tests 14 to 16 are upper, 36 is lower,
        /// and 16 with 46 covers both.
        /// </summary>
        private static ExtendedScanDefinition Job(ScanDataType type, params int[] teeth)
        {
            return new ExtendedScanDefinition { ScanDataType = type, Teeth = Teeth(teeth) };
        }

        [Fact]
        public void PlanIsOrderedUpperThenLowerThenBothJawsWithRegistrationLast()
        {
            var lowerPrep = Job(ScanDataType.Preparation, 36);
            var bite = Job(ScanDataType.Registration, 16, 46);
            var upperWaxup = Job(ScanDataType.Waxup, 14);
            var upperPrep = Job(ScanDataType.Preparation, 16);
            var upperGingiva = Job(ScanDataType.Gingiva, 15);
            var list = new List<ExtendedScanDefinition> { upperGingiva, lowerPrep, bite, upperWaxup, upperPrep };
            // Upper jobs come first, ordered by the given type list (Waxup before Preparation),
            // with Gingiva, which is not in the list, after them. Then comes the lower
            // preparation, and the bite over both jaws comes last.
            UpperThenLowerThenBothScanDefinitionComparer.Sort(list, new List<ScanDataType> { ScanDataType.Waxup, ScanDataType.Preparation, ScanDataType.Registration }, false);
            Assert.Equal(new[] { upperWaxup, upperPrep, upperGingiva, lowerPrep, bite }, list);

            var antagonist = Job(ScanDataType.Antagonist, 16);
            var mushBite = new List<ExtendedScanDefinition> { lowerPrep, antagonist };
            // With true as the last argument and Antagonist before Preparation in the list, the
            // upper antagonist comes before the lower preparation.
            UpperThenLowerThenBothScanDefinitionComparer.Sort(mushBite, new List<ScanDataType> { ScanDataType.Situ, ScanDataType.Overview, ScanDataType.Antagonist, ScanDataType.Preparation }, true);
            Assert.Equal(new[] { antagonist, lowerPrep }, mushBite);
        }

        [Fact]
        public void ToothNumbering()
        {
            // Of the candidates 11 to 48, the numbers 19, 20, 29, 30, 39 and 40 are rejected,
            // leaving 32. Each remaining number survives the round trip through the extended
            // number.
            var valid = Enumerable.Range(11, 38).Where(ToothServices.VALID_TOOTH_NUMBER).ToList();
            Assert.Equal(32, valid.Count);
            Assert.All(valid, n => Assert.Equal(n, ToothServices.TOOTH_NUMBER_FROM_EXTENDED(ToothServices.TOOTH_NUMBER_TO_EXTENDED(n))));
            // NEXT walks the upper arch: from 11 across to 21, from 18 inward to 17, and to 0 past
            // the last tooth, 28.
            Assert.Equal(21, ToothServices.TOOTH_NUMBER_NEXT(11));
            Assert.Equal(17, ToothServices.TOOTH_NUMBER_NEXT(18));
            Assert.Equal(0, ToothServices.TOOTH_NUMBER_NEXT(28));
            // 11 and 21 meet at the midline, while 18 and 48 lie in different jaws.
            Assert.True(ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(11, 21));
            Assert.False(ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(18, 48));
            Assert.False(ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(101));
        }

        [Fact]
        public void TreatmentGroupsTeethIntoBlocksAndReadsItsJaws()
        {
            var t = new Treatment { Teeth = Teeth(14, 36, 17, 15) };
            // 15 and 14 are adjacent and form one block. 17 stands alone because 16 is missing,
            // and 36 is in the other jaw.
            Assert.Equal(new[] { new[] { 17 }, new[] { 15, 14 }, new[] { 36 } }, t.GetToothBlocks().Select(b => b.ToothInBlock.Select(x => x.Number).ToArray()));
            // GetToothBlocks also reorders Teeth itself into block order.
            Assert.Equal(new[] { 17, 15, 14, 36 }, t.Teeth.Select(x => x.Number));

            var antagonistOnly = new Treatment { Teeth = new List<Tooth> { new Tooth { Number = 16, PreparationType = PreparationTypes.Antagonist }, new Tooth { Number = 15, PreparationType = PreparationTypes.Healthy }, new Tooth { Number = 36 } } };
            // The treatment counts as upper antagonist while the other upper tooth is healthy, and
            // a crown on 15 ends that.
            Assert.True(antagonistOnly.IsUpperAntagonist);
            antagonistOnly.Teeth[1].PreparationType = PreparationTypes.Crown;
            Assert.False(antagonistOnly.IsUpperAntagonist);

            // A crown on a substructure-scan implant reports itself as a pontic.
            Assert.Equal(PreparationTypes.Pontic, new Tooth { PreparationType = PreparationTypes.Crown, ImplantType = ImplantTypes.SubstructureScan }.PreparationType);
            var clone = (Tooth)new Tooth { Number = 21, ImplantType = ImplantTypes.CustomAbutment, AestheticPlateScan = true }.Clone();
            Assert.Equal(ImplantTypes.CustomAbutment, clone.ImplantType);
            Assert.True(clone.AestheticPlateScan);
        }

        [Fact]
        public void TreatmentXmlKeepsTeethAndReadsOldAntagonistNames()
        {
            var serializer = new XmlSerializer(typeof(Treatment));
            var t = new Treatment { Teeth = new List<Tooth> { new Tooth { Number = 21, PreparationType = PreparationTypes.Inlay, SeparateWaxupScan = true } }, AntagonistType = AntagonistType.RegisteredJaws };
            var sw = new StringWriter();
            serializer.Serialize(sw, t);
            var back = (Treatment)serializer.Deserialize(new StringReader(sw.ToString()));
            Assert.Equal(21, back.Teeth.Single().Number);
            Assert.Equal(PreparationTypes.Inlay, back.Teeth.Single().PreparationType);
            Assert.True(back.Teeth.Single().SeparateWaxupScan);
            Assert.Equal(AntagonistType.RegisteredJaws, back.AntagonistType);

            // The text before '=' names the value. An unknown name, Articulator_X, maps to
            // ArticulatorUndefined, and the text keeps that name without the '=' part until
            // AntagonistType is set.
            Assert.Equal(AntagonistType.RegisteredJaws, new Treatment { AntagonistTypeForXmlDeserialization = "RegisteredJaws=3" }.AntagonistType);
            var old = new Treatment { AntagonistTypeForXmlDeserialization = "Articulator_X=1" };
            Assert.Equal(AntagonistType.ArticulatorUndefined, old.AntagonistType);
            Assert.Equal("Articulator_X", old.AntagonistTypeForXmlDeserialization);
            old.AntagonistType = AntagonistType.MushBite;
            Assert.Equal("MushBite", old.AntagonistTypeForXmlDeserialization);
        }

        [Fact]
        public void ScanRecordRoundTripsMatchesAndRenamesOnce()
        {
            // The teeth are given as 21, 11.
            var job = new ExtendedScanDefinition { ScanDataType = ScanDataType.Preparation, Strategy = ScanType.PreparationScan, Teeth = Teeth(21, 11) };
            var record = new ScanData(job, Origin.Preregistered) { IsDegraded = true };
            var serializer = new XmlSerializer(typeof(ScanData));
            var sw = new StringWriter();
            serializer.Serialize(sw, record);
            var back = (ScanData)serializer.Deserialize(new StringReader(sw.ToString()));
            // The XML teeth string is sorted in ascending order.
            Assert.Equal("11,21", back.XmlTeethString);
            Assert.Equal(Origin.Preregistered, back.Origin);
            Assert.True(back.IsDegraded);
            // IsEqual ignores the order of the teeth.
            Assert.True(back.IsEqual(new ExtendedScanDefinition { ScanDataType = ScanDataType.Preparation, Strategy = ScanType.PreparationScan, Teeth = Teeth(11, 21) }, Origin.Preregistered));

            using (var dir = new TempDir())
            {
                record.TemporaryFilename = "a.stl";
                record.TemporaryFilenameWithDir = dir.File("a.stl", "solid");
                // The first rename moves the file and remembers a.stl. A second rename is refused,
                // and UndoRename moves the file back.
                Assert.True(record.RenameTo("b.stl"));
                Assert.True(File.Exists(Path.Combine(dir.Path, "b.stl")));
                Assert.Equal("a.stl", record.OriginalFilename);
                Assert.False(record.RenameTo("c.stl"));
                Assert.True(record.UndoRename());
                Assert.True(File.Exists(Path.Combine(dir.Path, "a.stl")));
            }
        }

        [Fact]
        public void ScannerConfigurationFallsBackAndKeepsItsXmlShape()
        {
            var standard = new ScanStrategy { ScanType = ScanType.StandardScan };
            var jig = new ScanStrategy { ScanType = ScanType.PreparationScan, ArticulationOption = ArticulationOption.ArticulatorJig };
            var impression = new ScanStrategy { ScanType = ScanType.Impression };
            var config = new ScannerConfiguration { ScanStrategies = new List<ScanStrategy> { standard, jig, impression } };
            // MultidieScan has no strategy of its own. With ArticulatorJig the jig preparation
            // strategy answers, with TransferPlate the standard one does, and
            // ExtraBiteRegistrationScan maps to the impression strategy.
            Assert.Same(jig, config.GetStrategyForScanTypeOrStandard(ScanType.MultidieScan, ArticulationOption.ArticulatorJig));
            Assert.Same(standard, config.GetStrategyForScanTypeOrStandard(ScanType.MultidieScan, ArticulationOption.TransferPlate));
            Assert.Same(impression, config.GetStrategyForScanTypeOrStandard(ScanType.ExtraBiteRegistrationScan, ArticulationOption.Undefined));
            Assert.True(config.IsValidConfiguration);
            // A configuration holding only the jig strategy is not valid, while the one with
            // standard and impression strategies is.
            Assert.False(new ScannerConfiguration { ScanStrategies = new List<ScanStrategy> { jig } }.IsValidConfiguration);

            var serializer = new XmlSerializer(typeof(ScannerConfiguration));
            var sw = new StringWriter();
            serializer.Serialize(sw, config);
            // An unknown Positions element is injected into the second strategy. Deserialization
            // must skip it and still read that strategy's other values.
            string xml = sw.ToString().Replace("<ScanType>PreparationScan</ScanType>", "<ScanType>PreparationScan</ScanType><Positions><P a=\"1\" b=\"2\" /></Positions>");
            var back = (ScannerConfiguration)serializer.Deserialize(new StringReader(xml));
            Assert.Equal(ArticulationOption.ArticulatorJig, back.ScanStrategies[1].ArticulationOption);
            Assert.Equal(ScanType.PreparationScan, back.ScanStrategies[1].ScanType);
        }

        [Fact]
        public void ImplantReferenceLeavesOutUnsetValues()
        {
            var reference = new ImplantReference
            {
                ToothNumber = 36,
                ScanAbutment = new ScanAbutmentMeasurement { TopCenter = new MeasuredPoint(1, 2, 3) },
                IsRegisteredToScanData = true,
            };
            var serializer = new XmlSerializer(typeof(ImplantReference));
            var sw = new StringWriter();
            serializer.Serialize(sw, reference);
            // The unset Height and the IsImplantPosition flag are left out of the XML.
            Assert.DoesNotContain("<Height>", sw.ToString());
            Assert.DoesNotContain("IsImplantPosition", sw.ToString());
            var back = (ImplantReference)serializer.Deserialize(new StringReader(sw.ToString()));
            Assert.Equal(36, back.ToothNumber);
            Assert.Equal(3, back.ScanAbutment.TopCenter.z);
            Assert.True(back.IsRegisteredToScanData);
            // Height reads back as NaN, its unset value.
            Assert.True(double.IsNaN(back.ScanAbutment.Height));
        }

        [Fact]
        public void LegacyErrorCodesCompareByCode()
        {
            // The legacy code None compares equal to Ok.
            Assert.True(new ScanErrorObject(ScanErrors.None).Equals(ScanErrorObject.Ok));
        }
    }
}
