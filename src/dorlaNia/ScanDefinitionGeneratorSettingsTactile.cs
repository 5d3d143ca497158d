/*
 * Carries a treatment and three boolean switches as settable properties, with no logic of its own.
 */
using dorlaNia.Model;

namespace dorlaNia
{
	public class ScanDefinitionGeneratorSettingsTactile
	{
		public Treatment Treatment { get; set; }

		public bool ForcePreparationsAsExtraJawScanOnly { get; set; }

		public bool UseScanPerUnit { get; set; }

		public bool UseExtraJawScanMarkerForScanPerUnit { get; set; }
	}
}
