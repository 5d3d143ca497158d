/*
 * Declares four marker attributes. GetXmlSerializer's diagnostic branch warns when a type has none
 * of the two serializer attributes, XmlType or XmlRoot; the include attribute can also carry a
 * KnownAliases list.
 */
using System;

namespace welnodor
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public class GenerateXmlSerializerIgnoreAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public class GenerateXmlSerializerIncludeAttribute : Attribute
	{
		string[] _knownAliases;
		public string[] KnownAliases { get { return _knownAliases; } set { _knownAliases = value; } }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ExpandPathVariablesToFullPathAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ExpandPathVariablesAttribute : Attribute
	{
	}
}
