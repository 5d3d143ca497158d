/*
 * Holds the list of scan strategies read from or written to an XML file, and picks the strategy to
 * use for a scan type and articulation option. The lookup tries an exact match first, then the
 * same type with an undefined option, then a fixed chain of substitute types, and finally a
 * StandardScan entry. Load returns null when there is no file to read, and Save reports any
 * failure as false.
 */
using DentalConfig;
using dorlaNia.Model;
using welnodor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
namespace dorlaNia.Configuration.Model
{
	[GenerateXmlSerializerInclude]
	public class ScannerConfiguration
	{
		/// <summary>
		/// When this is null, the lookup returns null and the configuration counts as invalid.
		/// </summary>
		public List<ScanStrategy> ScanStrategies { get; set; }
		public const ScanType SCAN_TYPE_TO_USE_AS_FALLBACK = ScanType.StandardScan;
		[Obsolete]
		public ScanStrategy GetStrategyForScanTypeOrStandard(ScanType scanType)
		{
			// Passing Undefined makes the first lookup match only entries whose option is
			// Undefined, and skips the second lookup.
			return GetStrategyForScanTypeOrStandard(scanType, ArticulationOption.Undefined);
		}
		public ScanStrategy GetStrategyForScanTypeOrStandard(ScanType scanType, ArticulationOption option)
		{
			if (ScanStrategies == null)
			{
				return null;
			}
			// If several entries share a type and option, the first in list order wins.
			ScanStrategy scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == scanType && a.ArticulationOption == option);
			if (scanStrategy == null && option != ArticulationOption.Undefined)
			{
				scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == scanType && a.ArticulationOption == ArticulationOption.Undefined);
			}
			// Substitute lookups ignore the option. For example,
			// DesktopDigitalImpressionBiteRegistrationScan tries ExtraBiteRegistrationScan, then
			// Impression, then StandardScan.
			if (scanStrategy == null && scanType == ScanType.DesktopDigitalImpressionBiteRegistrationScan)
			{
				scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == ScanType.ExtraBiteRegistrationScan);
			}
			if (scanStrategy == null && (scanType == ScanType.ExtraBiteRegistrationScan || scanType == ScanType.DesktopDigitalImpressionBiteRegistrationScan))
			{
				scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == ScanType.Impression);
			}
			if (scanStrategy == null && scanType == ScanType.SubstructureScan)
			{
				scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == ScanType.Pontic);
			}
			if (scanStrategy == null && scanType == ScanType.EdentulousJawScan)
			{
				scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == ScanType.Pontic);
			}
			if (scanStrategy == null && scanType == ScanType.AestheticPlateScan)
			{
				// AestheticPlateScan borrows a VestibularRegistrationScan entry, again trying the
				// requested option before Undefined.
				scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == ScanType.VestibularRegistrationScan && a.ArticulationOption == option);
				if (scanStrategy == null && option != ArticulationOption.Undefined)
				{
					scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == ScanType.VestibularRegistrationScan && a.ArticulationOption == ArticulationOption.Undefined);
				}
			}
			if (scanStrategy == null && scanType != ScanType.StandardScan)
			{
				// MultidieScan is resolved as PreparationScan with the same option, so it runs
				// through PreparationScan's whole chain, including the StandardScan fallback.
				if (scanType == ScanType.MultidieScan)
				{
					return GetStrategyForScanTypeOrStandard(ScanType.PreparationScan, option);
				}
				scanStrategy = ScanStrategies.FirstOrDefault((ScanStrategy a) => a.ScanType == ScanType.StandardScan);
			}
			return scanStrategy;
		}
		public bool IsValidConfiguration
		{
			get
			{
				// A StandardScan entry with any option is enough to make the configuration valid.
				if (ScanStrategies == null || ScanStrategies.Count == 0)
				{
					return false;
				}
				return (from a in ScanStrategies
				where a.ScanType == ScanType.StandardScan
				select a).FirstOrDefault() != null;
			}
		}
		public static ScannerConfiguration Load(string fileName)
		{
			ScannerConfiguration result = null;
			try
			{
				// A null, empty or missing path gives null instead of an exception. Errors while
				// reading or deserializing still reach the caller.
				if (fileName == null || fileName == "" || !File.Exists(fileName))
				{
					return result;
				}
				XmlSerializer xmlSerializer = ConfigBase.GetXmlSerializer(typeof(ScannerConfiguration));
				// FileShare.ReadWrite lets the file be read while another handle has it open for
				// writing.
				using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					try
					{
						result = (ScannerConfiguration)xmlSerializer.Deserialize(stream);
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}
			}
			catch (Exception ex2)
			{
				throw ex2;
			}
			return result;
		}
		public bool Save(string fileName)
		{
			XmlSerializer xmlSerializer = ConfigBase.GetXmlSerializer(typeof(ScannerConfiguration));
			try
			{
				// FileMode.Create replaces an existing file. Any failure while opening or
				// serializing returns false.
				using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
				{
					xmlSerializer.Serialize(stream, this);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
	}
}
