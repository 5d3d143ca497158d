/*
 * Holds an angle and a swing as doubles, written to XML as attributes "a" and "b", and prints them
 * with those labels.
 */
using dorlaNia.Configuration.Model;
namespace dorlaNia.Configuration.Model
{
	public struct ScanPosition
	{
		[System.Xml.Serialization.XmlAttribute(AttributeName = "a")]
		public double Angle { get; set; }
		[System.Xml.Serialization.XmlAttribute(AttributeName = "b")]
		public double Swing { get; set; }
		/// <summary>
		/// Chaining to this() lets the constructor assign the auto-properties.
		/// </summary>
		public ScanPosition(double angle, double swing) : this()
		{
			Angle = angle;
			Swing = swing;
		}
		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"a:",
				Angle,
				"; b:",
				Swing
			});
		}
	}
}
