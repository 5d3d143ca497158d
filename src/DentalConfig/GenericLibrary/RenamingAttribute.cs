/*
 * Base for level-restricted attributes that also carry the XML string each subclass renames.
 */
namespace DentalConfig.GenericLibrary
{
    public abstract class RenamingAttribute : OnlyDefineInLevelAttribute
    {
        public RenamingAttribute(int level, string xmlStringToRename)
            : base(level)
        {
            this.XmlStringToRename = xmlStringToRename;
        }

        public string XmlStringToRename { get; private set; }
    }
}
