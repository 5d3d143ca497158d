using dorlaNia.Model;
namespace dorlaNia.Configuration.Model
{
	/// <summary>
	/// The scanner's strategy for one scan type and articulation option.
	/// </summary>
	public class ScanStrategy
	{
		public ScanType ScanType { get; set; }
		public ArticulationOption ArticulationOption { get; set; }
	}
}
