/*
 * Holds one level of a tree of library entries, each wrapping a payload of type T, and converts
 * that tree to and from a nested XML file. Reading splits the XML at wrapper elements named in
 * depthChildStrings, recursively turns each wrapped node into a child entry one level deeper, and
 * deserializes what remains of each level into T. Writing serializes each level, renames and
 * prunes its elements according to property attributes, and nests the children's XML back into
 * wrappers. BuildLibrary flattens the tree into one T per leaf, where each writable property takes
 * its value from the nearest level that specifies it, and it reports duplicates along the way. The
 * attribute-tagged property lists are static and are computed once per closed T. The loaded-file
 * info is stored only on the root.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Text.RegularExpressions;
using DentalConfig.TypeExtensions;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// A tree node whose Level is its depth: AddSubType gives each child the parent's Level plus
    /// one, and level-specific attributes on T's properties are matched against that number.
    /// </summary>
    [Serializable]
    public class GenericLibraryEntry<T> : GenericTreeviewItem, IEvaluateClassMembersByGenericInfoSignature,
        ILibraryFileLoadedFromDisk, IConfigWithPartInfo
        where T : class
    {
        /// <summary>
        /// Set only by AddSubType. It stays null for a root, and Root and LoadedFromFileInfo both
        /// walk this link.
        /// </summary>
        private GenericLibraryEntry<T> _parent;

        /// <summary>
        /// The payload deserialized for this level. Null makes IsEmpty true, and Remove also sets
        /// it to null.
        /// </summary>
        [IncludeInGenericFileSignatures]
        [IncludeInGenericSignature((uint)3, IncludeInGenericSignatureAttribute.ConditionFlags.Default, IncludeInGenericSignatureAttribute.EvaluationMode.Default)]
        public T TargetDataStructure { get; set; }

        public GenericLibraryEntry<T> Parent => this._parent;

        /// <summary>
        /// Follows Parent recursively up to the entry that has no parent, so a grandchild returns
        /// its grandparent and a root returns itself.
        /// </summary>
        public GenericLibraryEntry<T> Root
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.Root;
                }
                return this;
            }
        }

        /// <summary>
        /// Read, Remove and AddSubType change this list directly, so PropertyChanged is not raised
        /// for those changes.
        /// </summary>
        public ObservableCollection<GenericLibraryEntry<T>> _childs = new ObservableCollection<GenericLibraryEntry<T>>();
        /// <summary>
        /// These static lists are shared by every instance with the same T and are filled by the
        /// static constructor before first use.
        /// </summary>
        private static List<PropertyInfo> _propertiesWithOnlyDefineInLevelAttribute;
        private static List<PropertyInfo> _propertiesWithDisplayInformationAttribute;
        private static List<PropertyInfo> _propertiesWithRenamingAttribute;
        private static List<PropertyInfo> _propertiesWithIsDesignConstraint;
        /// <summary>
        /// Used only to look up LoadFromMemory and WriteXmlString on entry types built at run time
        /// in WriteXmlStringAllTargetTypes.
        /// </summary>
        private static ReflectionCache _ReflectionCache = new ReflectionCache();

        /// <summary>
        /// Indexed by write depth to name the root element of each level, so writing at depth d
        /// needs at least d+1 names here.
        /// </summary>
        private List<string> depthStrings = new List<string>() { "ImplantLibraryEntry", "ImplantTypeConfig", "ImplantSubtypeConfig" };
        /// <summary>
        /// Indexed by depth to name the element that wraps a level's children. Read stops splitting
        /// once depth reaches this count, so with two names at most three levels are read.
        /// </summary>
        private List<string> depthChildStrings = new List<string> { "TypeConfig", "SubtypeConfig" };

        /// <summary>
        /// Name of the element that WriteXmlString appends at depth 0 to carry LibraryTypeString.
        /// </summary>
        private string _LibraryTypeTag = "LibraryType";

        /// <summary>
        /// Caches the result of signature verification for IsSignedConfig. LoadFromMemory resets it
        /// to null so that a new file is verified again.
        /// </summary>
        [NonSerialized]
        private bool? _IsSignedConfigCache = null;

        /// <summary>
        /// Runs once for each closed T before its first use, so the attribute lists are ready for
        /// every instance method.
        /// </summary>
        static GenericLibraryEntry()
        {
            GenericLibraryEntry<T>.CheckForPropertyAttributes();
        }

        private GenericLibraryEntry() { }

        public GenericLibraryEntry(string libraryTypeString)
        {
            LibraryTypeString = libraryTypeString;
        }

        public GenericLibraryEntry(T targetDataStructure, string libraryTypeString)
        {
            LibraryTypeString = libraryTypeString;
            TargetDataStructure = targetDataStructure;
        }

        [IncludeInGenericFileSignatures]
        [IncludeInGenericSignature((uint)3, IncludeInGenericSignatureAttribute.ConditionFlags.Default, IncludeInGenericSignatureAttribute.EvaluationMode.Default)]
        public ObservableCollection<GenericLibraryEntry<T>> Childs => this._childs;

        #region Custom and Overrideable Part

        /// <summary>
        /// Returns the first property whose DisplayInformationAttribute level equals this entry's
        /// Level, read from the payload. The result is null if no property matches or if the value
        /// is not a string.
        /// </summary>
        public string DisplayInformation
        {
            get
            {
                foreach (var pi in GenericLibraryEntry<T>._propertiesWithDisplayInformationAttribute)
                {
                    var attr = pi.GetCustomAttribute<DisplayInformationAttribute>(false);
                    if (attr.Level == Level)
                    {
                        return pi.GetValue(TargetDataStructure) as string;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// AddSubType does not copy these lists to children, so a child created while reading keeps
        /// the default names.
        /// </summary>
        public List<string> DepthStrings
        {
            get { return depthStrings; }
            set { depthStrings = value; }
        }

        public List<string> DepthChildStrings
        {
            get { return depthChildStrings; }
            set { depthChildStrings = value; }
        }

        public string LibraryTypeTag
        {
            get { return _LibraryTypeTag; }
            set { _LibraryTypeTag = value; }
        }

        /// <summary>
        /// AddSubType copies this flag to each child. When it is set, Read removes a depth-1 entry
        /// that has no Type attribute, and a root that ends up with no children removes itself.
        /// </summary>
        public bool TypeAttributeIsMandatory { get; set; }

        /// <summary>
        /// Written as the text of the LibraryTypeTag element at depth 0. Children created by
        /// AddSubType get an empty string.
        /// </summary>
        [IncludeInGenericSignature((uint)3, IncludeInGenericSignatureAttribute.ConditionFlags.Default, IncludeInGenericSignatureAttribute.EvaluationMode.Default)]
        public string LibraryTypeString { get; set; }



        #endregion

        #region Virtuals

        public bool IsEmpty => TargetDataStructure == null;

        #endregion


        #region File Loading Functions

        /// <summary>
        /// Both get and set go to the root, so only the root's field ever holds the value and only
        /// the root raises PropertyChanged for it.
        /// </summary>
        public LibraryFileLoadedFromDisk LoadedFromFileInfo
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.LoadedFromFileInfo;
                }
                return this._LoadedFromFileInfo;
            }
            protected set
            {
                if (Parent != null)
                {
                    Parent.LoadedFromFileInfo = value;
                    return;
                }
                this._LoadedFromFileInfo = value;
                this.RaisePropertyChanged("LoadedFromFileInfo");
            }
        }

        /// <summary>
        /// Creates a child one level deeper with an empty library type string and attaches it to
        /// this entry's children. Read passes default(T) here and fills the payload afterwards.
        /// </summary>
        public GenericLibraryEntry<T> AddSubType(T targetDataStructure)
        {
            GenericLibraryEntry<T> generictable = new GenericLibraryEntry<T>(targetDataStructure, "")
            {
                _parent = this,
                _Level = Level + 1,
                TypeAttributeIsMandatory = TypeAttributeIsMandatory
            };

            this._childs.Add(generictable);
            return generictable;
        }

        /// <summary>
        /// Clears the payload and detaches this entry from its parent. A root stays in place but
        /// becomes empty, and the removed entry keeps its own children.
        /// </summary>
        public void Remove()
        {
            TargetDataStructure = null;
            if (Parent != null)
            {
                Parent._childs.Remove(this);
            }
        }

        /// <summary>
        /// Starts a flattening pass. The descriptor set is created when null, so a caller can pass
        /// one shared set to detect duplicates across several libraries. Passing null for
        /// topLevelKeywordsForDuplicateDetection turns off the top-level keyword check.
        /// </summary>
        public IEnumerable<T> BuildLibrary(out List<T> duplicateEntries, HashSet<string> camdescriptorsForDuplicateDetection = null,
            HashSet<string> topLevelKeywordsForDuplicateDetection = null,
            ReflectionCache rcache = null)
        {
            if (camdescriptorsForDuplicateDetection == null)
            {
                camdescriptorsForDuplicateDetection = new HashSet<string>();
            }

            duplicateEntries = new List<T>();
            return BuildLibrary(this, ref duplicateEntries, camdescriptorsForDuplicateDetection,
                topLevelKeywordsForDuplicateDetection, rcache);
        }

        /// <summary>
        /// Recursive worker. A node without children produces one T built from this node and its
        /// ancestors, and a node with children concatenates the results of its children in order.
        /// </summary>
        private IEnumerable<T> BuildLibrary(GenericLibraryEntry<T> current, ref List<T> duplicateEntries, HashSet<string> camdescriptorsForDuplicateDetection,
            HashSet<string> topLevelKeywordsForDuplicateDetection, ReflectionCache rcache = null)
        {
            var ValidattableTargetDataStructure = current.TargetDataStructure as IValidatable;
            if (duplicateEntries == null)
            {
                duplicateEntries = new List<T>();
            }
            if (IsEmpty)
            {
                return new List<T>();
            }
            bool duplicateFoundInChilds = false;
            // Flags the whole subtree when the payload's first keyword is in the top-level set.
            // Recursive calls pass null, so the check only applies at the entry the pass starts
            // from.
            if (topLevelKeywordsForDuplicateDetection != null
                && ValidattableTargetDataStructure != null
                && topLevelKeywordsForDuplicateDetection.Contains(ValidattableTargetDataStructure.Keywords[0]))
            {
                duplicateFoundInChilds = true;
            }
            if (current._childs.Count <= 0)
            {
                // T must have a constructor that accepts the loaded-file info and this entry,
                // because both are passed as constructor arguments.
                var result = Activator.CreateInstance(typeof(T), (TargetDataStructure is ILibraryEntryWithSignature)
                    ? new object[] { LoadedFromFileInfo, current } : new object[] { LoadedFromFileInfo, current }) as T;
                var vResult = result as IValidatable;
                if (rcache == null)
                {
                    rcache = new ReflectionCache();
                }
                // Every writable public instance property of the new T is filled from the nearest
                // level, leaf first, that specifies it. A property that no level specifies keeps
                // the value the constructor gave it.
                foreach (PropertyInfo pi in rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance))
                {
                    if (pi.CanWrite)
                    {
                        bool derived, canBeDefinedInThisLevel;
                        ApplyDerivedProperty(current, ref result, pi.Name, out derived, out canBeDefinedInThisLevel, rcache);
                    }
                }
                if (vResult != null)
                {
                    // The duplicate key is the CAM descriptor, or the display descriptor when that
                    // is blank. Example: two leaves with the same key "X": the first adds "X" to
                    // the set and is returned, and the second goes to duplicateEntries and yields
                    // an empty list.
                    string str = vResult.CAMDescriptorForSelected;
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        str = vResult.DisplayInformationDescriptorForSelected;
                    }
                    if (camdescriptorsForDuplicateDetection.Contains(str)
                        || duplicateFoundInChilds)
                    {
                        duplicateEntries.Add(result);
                        return new List<T>();
                    }
                    else
                    {
                        camdescriptorsForDuplicateDetection.Add(str);
                    }
                }
                return new List<T>() { result };
            }
            // Keyword groups are tracked per parent, using each child's keyword at the child's own
            // Level. Example: children whose Keywords[1] are "A", "B" and "A" send the third
            // child's whole subtree to duplicateEntries.
            HashSet<string> foundKeywordGroups = new HashSet<string>();
            List<T> combinedChilds = new List<T>();
            foreach (GenericLibraryEntry<T> genericChild in current._childs)
            {
                var ValidatbleChild = genericChild.TargetDataStructure as IValidatable;
                // Starts from the top-level flag, so when this node was flagged, every one of its
                // children is treated as a duplicate.
                bool duplicateChild = duplicateFoundInChilds;
                if (ValidatbleChild != null)
                {
                    if (foundKeywordGroups.Contains(ValidatbleChild.Keywords[genericChild.Level]))
                    {
                        duplicateChild = true;
                    }
                    foundKeywordGroups.Add(ValidatbleChild.Keywords[genericChild.Level]);
                }
                if (duplicateChild)
                {
                    // Leaves in a duplicate subtree still add their descriptors to the shared set,
                    // so a later leaf elsewhere with the same descriptor is reported as a
                    // duplicate too.
                    duplicateEntries.AddRange(BuildLibrary(genericChild, ref duplicateEntries, camdescriptorsForDuplicateDetection,
                        null, rcache));
                }
                else
                {
                    combinedChilds.AddRange(BuildLibrary(genericChild, ref duplicateEntries, camdescriptorsForDuplicateDetection,
                        null, rcache));
                }
            }
            return combinedChilds;
        }

        /// <summary>
        /// Copies propertyName from the nearest level, starting at current, where it is both
        /// specified and allowed. It returns true once a value is applied and false when the walk
        /// passes a parent-less or empty parent without applying one. The derived and
        /// canBeDefinedInThisLevel outputs describe only current, not the ancestor that supplied
        /// the value. Example: on a leaf at level 2 with XSpecified false and a level-1 parent with
        /// XSpecified true, the parent's X is copied, the method returns true, and derived stays
        /// true.
        /// </summary>
        public bool ApplyDerivedProperty(GenericLibraryEntry<T> current,
            ref T applyToThis,
            string propertyName,
            out bool derived,
            out bool canBeDefinedInThisLevel,
            ReflectionCache rcache = null,
            bool needDeepClone = false)
        {
            if (rcache == null)
            {
                rcache = new ReflectionCache();
            }
            derived = true;

            // A property counts as specified only through a companion bool property named with the
            // suffix "Specified". A property without one is never applied at any level.
            PropertyInfo speifiedTypeVariant = typeof(T).GetProperty(propertyName + "Specified");
            bool specifiedPropertyWasUsed = false;
            if (speifiedTypeVariant != null)
            {
                specifiedPropertyWasUsed = (bool)speifiedTypeVariant.GetValue(current.TargetDataStructure);
            }

            var p = current.TargetDataStructure.GetType().GetProperty(propertyName);
            // Properties marked OnlyDefineInLevel or DisplayInformation are allowed only at the
            // level named in the attribute. All other properties are allowed at every level.
            canBeDefinedInThisLevel = !(p.IsDefined(typeof(OnlyDefineInLevelAttribute), false)
                || p.IsDefined(typeof(DisplayInformationAttribute), false));
            if (!canBeDefinedInThisLevel)
            {
                var odl = (p.GetCustomAttribute(typeof(OnlyDefineInLevelAttribute), false) as OnlyDefineInLevelAttribute)
                        ?? (p.GetCustomAttribute(typeof(DisplayInformationAttribute), false) as OnlyDefineInLevelAttribute);
                canBeDefinedInThisLevel = odl.Level == current.Level;
            }
            if (specifiedPropertyWasUsed)
            {
                if (canBeDefinedInThisLevel)
                {
                    if (p != null)
                    {
                        derived = false;
                        var valueToApply = p.GetValue(current.TargetDataStructure, null);
                        // Deep copies are made in this order: ICloneableDeep first, then lists,
                        // then any other reference type except string by reflection. Value types
                        // and strings are assigned as they are.
                        if (needDeepClone)
                        {
                            var targetAsCloneableDeep = valueToApply as ICloneableDeep;
                            var targetAsList = valueToApply as System.Collections.IList;
                            if (targetAsCloneableDeep != null)
                            {
                                valueToApply = targetAsCloneableDeep.CloneDeep(rcache);
                            }
                            else if (targetAsList != null)
                            {
                                valueToApply = TypeExtensions.TypeExtensions.CloneListDeepByReflection(targetAsList, rcache);
                            }
                            else if (!p.PropertyType.IsPrimitive
                                 && !p.PropertyType.IsValueType
                                 && p.PropertyType != typeof(string))
                            {
                                valueToApply = TypeExtensions.TypeExtensions.CloneDeepByReflection(valueToApply, rcache, null);
                            }
                        }
                        p.SetValue(applyToThis, valueToApply);

                        return true;
                    }
                    else
                    {
                        throw new ArgumentException("Property or Field" + propertyName + "does not exist on obj" + current.TargetDataStructure.ToString());
                    }
                }
            }
            // When this level does not supply the value, the walk moves to the parent, but only if
            // the parent has a payload.
            if (!specifiedPropertyWasUsed || !canBeDefinedInThisLevel)
            {
                if (current._parent != null && !current._parent.IsEmpty)
                {
                    bool dummy1, dummy2;
                    return ApplyDerivedProperty(current._parent, ref applyToThis, propertyName, out dummy1, out dummy2, rcache, needDeepClone);
                }
            }
            return false;
        }

        public bool LoadFromFile(string filename)
        {
            // Wraps the file name in a LibraryFileLoadedFromDisk and delegates to LoadFromMemory,
            // so the same checks and parsing apply.
            return LoadFromMemory(new LibraryFileLoadedFromDisk(filename, true));
        }

        /// <summary>
        /// Returns false when the argument is null, when the file reports FailedToLoad, or when the
        /// XML cannot be parsed. Only XmlException is caught here, so other exceptions from Read
        /// propagate. The file info is stored on the root before parsing, so it stays set even when
        /// parsing fails.
        /// </summary>
        public bool LoadFromMemory(LibraryFileLoadedFromDisk loadedLibraryCopyWithStoredContent)
        {
            _IsSignedConfigCache = null;
            if (loadedLibraryCopyWithStoredContent == null)
            {
                return false;
            }
            this.LoadedFromFileInfo = loadedLibraryCopyWithStoredContent;
            if (this.LoadedFromFileInfo.FailedToLoad)
            {
                System.Diagnostics.Trace.WriteLine("Error: could not load " + this.LoadedFromFileInfo.Filename);
                return false;
            }
            using (MemoryStream te = new MemoryStream(LoadedFromFileInfo.Content))
            {
                try
                {
                    Read(te);
                }
                catch (XmlException ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: could not parse XML of " + this.LoadedFromFileInfo.Filename
                        + "\n" + ex.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses one level. Wrapper children are split off into new child entries read at depth+1
        /// from their own outer XML. The wrappers are then dropped, the root is renamed to T's
        /// name, and the remainder is deserialized into the payload.
        /// </summary>
        private void Read(Stream stream, int depth = 0)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // while loading.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stream);

            // At depth 1, an entry whose Type attribute names a different type removes itself.
            // This lets one file hold entries of several T types, and each GenericLibraryEntry<T>
            // keeps only its own.
            if (depth == 1)
            {
                bool typeStringFound = false;
                foreach (XmlAttribute xmlAttribute in xmlDocument.DocumentElement.Attributes)
                {
                    if (xmlAttribute.Name == "Type")
                    {
                        if (xmlAttribute.Value != typeof(T).Name)
                        {
                            Remove();
                            return;
                        }
                        else
                        {
                            typeStringFound = true;
                        }
                    }
                }
                if (!typeStringFound && TypeAttributeIsMandatory)
                {
                    Remove();
                    return;
                }
            }

            if (depth < depthChildStrings.Count)
            {
                var ChildNodes = xmlDocument.DocumentElement.ChildNodes.Cast<XmlNode>().Where(cn => cn.Name == depthChildStrings[depth]);
                // Existing children are cleared only when at least one wrapper is present, so
                // reading into a filled entry replaces its children.
                if (ChildNodes.Count() > 0)
                {
                    this._childs.Clear();
                    foreach (XmlNode ChildNode in ChildNodes)
                    {
                        // A wrapper's contents become children only when some DisplayInformation
                        // property is declared for the next level. Otherwise the wrapper is
                        // removed and its contents are not read.
                        if (LevelExists(depth + 1))
                        {
                            foreach (XmlNode suberSubNode in ChildNode)
                            {
                                if (!(suberSubNode is XmlComment))
                                {
                                    using (MemoryStream childStream = new MemoryStream())
                                    {
                                        using (StreamWriter childStreamWriter = new StreamWriter(childStream))
                                        {
                                            childStreamWriter.Write(suberSubNode.OuterXml);
                                            childStreamWriter.Flush();
                                            childStream.Seek(0, SeekOrigin.Begin);
                                            // The child is attached before it is read. If its own
                                            // Read removes it, for example because of a Type
                                            // mismatch, it detaches itself again.
                                            var childTable = AddSubType(default(T));
                                            childTable.Read(childStream, depth + 1);
                                        }
                                    }
                                }
                            }
                        }
                        xmlDocument.DocumentElement.RemoveChild(ChildNode);
                    }
                }
            }

            // The serializer for T needs the root named after T. The root's attributes are kept
            // only at depth 0.
            RenameRootElement(ref xmlDocument, typeof(T).Name, depth == 0);
            // true means reading: element names used in the file are turned back into property
            // names.
            RenameElementsWithRenamingAttribute(ref xmlDocument, depth, true);

            using (MemoryStream xmlStream = new MemoryStream())
            {
                xmlDocument.Save(xmlStream);
                xmlStream.Flush();
                xmlStream.Seek(0, SeekOrigin.Begin);

                XmlSerializer parser = new XmlSerializer(typeof(T));
                TargetDataStructure = parser.Deserialize(xmlStream) as T;
                // Gives a signed payload a back-reference to the entry that produced it.
                if (TargetDataStructure is ILibraryEntryWithSignature)
                {
                    ILibraryEntryWithSignature ies = TargetDataStructure as ILibraryEntryWithSignature;

                    ies.GenericLibraryEntrySource = this;
                }
                // With a mandatory Type attribute, a root whose depth-1 entries were all rejected
                // or missing empties itself.
                if (depth == 0 && TypeAttributeIsMandatory && _childs.Count == 0)
                {
                    Remove();
                }
            }
        }

        /// <summary>
        /// True when some property's DisplayInformationAttribute names the given level. Read uses
        /// it to decide whether a nested level can be read at all.
        /// </summary>
        private bool LevelExists(int level)
        {
            foreach (var pi in GenericLibraryEntry<T>._propertiesWithDisplayInformationAttribute)
            {
                var attr = pi.GetCustomAttribute<DisplayInformationAttribute>(false);
                if (attr.Level == level)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes every entry type the payload declares. Any exception, including a failed reload
        /// in WriteXmlStringAllTargetTypes, is traced and turned into false.
        /// </summary>
        public bool SaveToFile(string filename)
        {
            try
            {
                File.WriteAllText(filename, WriteXmlStringAllTargetTypes());
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: could not save. " + ex);
                return false;
            }
        }

        /// <summary>
        /// Appends the given XML inside the root's child wrapper. This overload writes only this
        /// T's entries.
        /// </summary>
        public bool SaveToFile(string filename, string injectChildXml)
        {
            try
            {
                File.WriteAllText(filename, WriteXmlString(0, false, injectChildXml));
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: could not save. " + ex);
                return false;
            }
        }

        /// <summary>
        /// When the payload declares more than one entry type and the file loaded cleanly, each
        /// other type gets a GenericLibraryEntry built by reflection with the root's library type
        /// string. That entry reloads the same file content, and its Read keeps only entries of its
        /// own type, then only its child XML is taken. All of it is injected after this tree's own
        /// children. Example: with types {A, B} and T = A, the B entries are written after the A
        /// entries inside one wrapper.
        /// </summary>
        public string WriteXmlStringAllTargetTypes()
        {
            if (TargetDataStructure != null
                && TargetDataStructure is ILibraryEntryWithSignature
                && (TargetDataStructure as ILibraryEntryWithSignature).GenericLibraryEntryTypes.Count > 1
                && LoadedFromFileInfo != null
                && !LoadedFromFileInfo.FailedToLoad)
            {
                string concatParts = "";
                foreach (var additionalType in (TargetDataStructure as ILibraryEntryWithSignature).GenericLibraryEntryTypes.Where(t => t != typeof(T)))
                {
                    var type = typeof(GenericLibraryEntry<>).MakeGenericType(new Type[] { additionalType });
                    object lib = Activator.CreateInstance(type, new object[] { Root.LibraryTypeString });
                    bool loadComplete =
                        (bool)GenericLibraryEntry<T>._ReflectionCache.GetMethod(type, "LoadFromMemory", BindingFlags.Public | BindingFlags.Instance).Invoke(lib, new object[] { LoadedFromFileInfo });
                    if (!loadComplete)
                    {
                        // Aborts the whole write, so the file is never saved with entries of one
                        // type missing.
                        throw new Exception("LoadFromMemory failed");
                    }
                    concatParts += (string)GenericLibraryEntry<T>._ReflectionCache.GetMethod(type, "WriteXmlString", BindingFlags.Public | BindingFlags.Instance).Invoke(lib,
                        new object[] { (int)0, true, null });
                }
                return WriteXmlString(0, false, concatParts);
            }
            else
            {
                return WriteXmlString();
            }
        }

        /// <summary>
        /// Serializes this level and its children recursively. depth selects both the root name and
        /// the wrapper name. When onlyChilds is set, the method returns just the wrapper's inner
        /// XML, or null when there are no children and nothing to inject.
        /// </summary>
        public string WriteXmlString(int depth = 0, bool onlyChilds = false, string injectChildXml = null)
        {
            // An empty entry, such as a removed one, writes nothing, so its parent's wrapper gains
            // no text from it.
            if (IsEmpty)
            {
                return "";
            }
            bool useSubtype = depth > 0;
            using (MemoryStream ms = new MemoryStream())
            {
                // Nested levels are written as fragments with no XML declaration and no namespace
                // declarations, so they can be appended into the parent's wrapper.
                if (useSubtype)
                {
                    using (
                    XmlWriter xmlwriter = XmlWriter.Create(ms, new XmlWriterSettings
                    {
                        Indent = true,
                        ConformanceLevel = ConformanceLevel.Auto,
                        OmitXmlDeclaration = true
                    })
                    )
                    {
                        XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                        namespaces.Add("", "");
                        XmlSerializer xmlSerializer = new XmlSerializer(TargetDataStructure.GetType(), "");
                        xmlSerializer.Serialize(xmlwriter, TargetDataStructure, namespaces);

                    }
                }
                else
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(TargetDataStructure.GetType());
                    xmlSerializer.Serialize(ms, TargetDataStructure);
                }
                ms.Flush();
                ms.Seek(0, SeekOrigin.Begin);

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(ms);

                // Only the top level keeps the serializer's root attributes, including the xmlns
                // declarations sorted later.
                RenameRootElement(ref xmlDocument, depthStrings[depth], !useSubtype);
                // Must run before the renaming step, because it looks elements up by property
                // name.
                RemoveElementsNotSpecifiableInThisLevel(ref xmlDocument, depth);
                RenameElementsWithRenamingAttribute(ref xmlDocument, depth, false);
                AddIsDesignConstraintAttributesToXml(ref xmlDocument);
                if (depth == 0) //Add LibraryType Tag in first level:
                {
                    XmlElement element2 = xmlDocument.CreateElement(LibraryTypeTag);
                    element2.InnerText = LibraryTypeString;
                    xmlDocument.DocumentElement.AppendChild(element2);
                }
                if (_childs.Count > 0 || !string.IsNullOrWhiteSpace(injectChildXml))
                {
                    // A node that has children indexes depthChildStrings by its own depth, so only
                    // depths below that list's count can carry children.
                    XmlElement subElement = xmlDocument.CreateElement(depthChildStrings[depth]);

                    foreach (GenericLibraryEntry<T> subTargetTable in _childs)
                    {
                        subElement.InnerXml +=
                            subTargetTable.WriteXmlString(depth + 1);
                    }

                    if (!string.IsNullOrWhiteSpace(injectChildXml))
                    {
                        subElement.InnerXml += injectChildXml;
                    }
                    xmlDocument.DocumentElement.AppendChild(subElement);

                    if (onlyChilds)
                    {
                        return subElement.InnerXml;
                    }
                }
                else if (onlyChilds)
                {
                    return null;
                }
                // Final formatting happens only at the top level. Signature elements are moved
                // last, the notice comments are added, xmlns attributes are ordered, and empty
                // wrappers and level elements are removed with regular expressions. The text is
                // then reparsed, indented, and prefixed with the header comment.
                if (depth == 0)
                {
                    MoveSignaturePropertiesToTheEnd(ref xmlDocument);
                    AddFileSignaturesComment(ref xmlDocument);
                    SortXmlNsXsiXsdAttributes(ref xmlDocument);

                    string parsedXmlString = xmlDocument.OuterXml;
                    foreach (string childString in depthChildStrings)
                    {
                        // Removes both the self-closing form and the form with only whitespace
                        // inside, for example "<TypeConfig />" and "<TypeConfig>  </TypeConfig>".
                        parsedXmlString = Regex.Replace(parsedXmlString, "<" + childString + " />", "", RegexOptions.Multiline);
                        parsedXmlString = Regex.Replace(parsedXmlString, "<" + childString + ">\\s*?</" + childString + ">", "", RegexOptions.Multiline);
                    }
                    foreach (string depthString in depthStrings)
                    {
                        parsedXmlString = Regex.Replace(parsedXmlString, "<" + depthString + " />", "", RegexOptions.Multiline);
                        parsedXmlString = Regex.Replace(parsedXmlString, "<" + depthString + ">\\s*?</" + depthString + ">", "", RegexOptions.Multiline);
                    }
                    XmlDocument outputFormatedXmlDocument = new XmlDocument();
                    using (MemoryStream tempMemStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(parsedXmlString)))
                    {
                        outputFormatedXmlDocument.Load(tempMemStream);
                        using (MemoryStream outputStream = new MemoryStream())
                        {
                            using (XmlWriter xw = XmlWriter.Create(outputStream, new XmlWriterSettings { Indent = true }))
                            {
                                outputFormatedXmlDocument.Save(xw);
                                xw.Flush();
                            }
                            parsedXmlString = System.Text.Encoding.UTF8.GetString(outputStream.ToArray());
                        }
                    }
                    string regexCreatedWithXmlFormatHeder = "<!-- Created with " + ConfigBase.ApplicationSettings.VendorProductNameAndEngineBuild + " -->\r\n";
                    // Inserts the header comment before every occurrence of "<" followed by the
                    // first depth name, which includes the root start tag.
                    parsedXmlString = Regex.Replace(parsedXmlString, "<" + this.depthStrings[0], regexCreatedWithXmlFormatHeder + "<" + this.depthStrings[0], RegexOptions.Multiline);

                    return parsedXmlString;
                }
                return xmlDocument.OuterXml;
            }
        }

        /// <summary>
        /// Builds a new root element from the old root's inner XML. An entry at Level 1 also gets a
        /// Type attribute holding the old root name. When attributes are kept, each Append moves
        /// attribute 0 out of the old root, which is what makes the while loop end.
        /// </summary>
        private void RenameRootElement(ref XmlDocument xmlDocument, string newName, bool keepAttributes)
        {
            XmlElement newRoot = xmlDocument.CreateElement(newName);
            newRoot.InnerXml = xmlDocument.DocumentElement.InnerXml;
            if (this.Level == 1)
            {
                XmlAttribute typeAttribute = xmlDocument.CreateAttribute("Type");
                typeAttribute.Value = xmlDocument.DocumentElement.Name;
                newRoot.Attributes.SetNamedItem(typeAttribute);
            }
            if (keepAttributes)
            {
                while (xmlDocument.DocumentElement.HasAttributes)
                {
                    newRoot.Attributes.Append(xmlDocument.DocumentElement.Attributes[0]);
                }
            }
            xmlDocument.RemoveChild(xmlDocument.DocumentElement);
            xmlDocument.AppendChild(newRoot);
        }

        /// <summary>
        /// Scans T's public instance properties once for each of the four marker attributes and
        /// stores each matching set in its static list.
        /// </summary>
        private static void CheckForPropertyAttributes(ReflectionCache rcache = null)
        {
            if (rcache == null)
            {
                rcache = new ReflectionCache();
            }
            GenericLibraryEntry<T>._propertiesWithOnlyDefineInLevelAttribute =
                (from p in rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance)
                 where p.IsDefined(typeof(OnlyDefineInLevelAttribute), false)
                 select p).ToList();

            GenericLibraryEntry<T>._propertiesWithDisplayInformationAttribute =
                (from p in rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance)
                 where p.IsDefined(typeof(DisplayInformationAttribute), false)
                 select p).ToList();

            GenericLibraryEntry<T>._propertiesWithRenamingAttribute =
                (from p in rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance)
                 where p.IsDefined(typeof(RenamingAttribute), false)
                 select p).ToList();

            GenericLibraryEntry<T>._propertiesWithIsDesignConstraint =
                (from p in rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance)
                 where p.IsDefined(typeof(IsGenericLibraryDesignConstraint), false)
                 select p).ToList();
        }

        /// <summary>
        /// Deletes elements for properties restricted to another level. The element list is live,
        /// so removing item 0 shrinks it until it is empty. Only direct children of the root are
        /// removed this way.
        /// </summary>
        private void RemoveElementsNotSpecifiableInThisLevel(ref XmlDocument xmlDocument, int depth)
        {
            foreach (var pi in GenericLibraryEntry<T>._propertiesWithOnlyDefineInLevelAttribute)
            {
                var attr = pi.GetCustomAttribute<OnlyDefineInLevelAttribute>(false);
                if (attr.Level != depth)
                {
                    var nodelist = xmlDocument.GetElementsByTagName(pi.Name);
                    while (nodelist != null && nodelist.Count > 0)
                    {
                        xmlDocument.DocumentElement.RemoveChild(nodelist[0]);
                    }
                }
            }
        }

        /// <summary>
        /// When readOrWrite is true, the file's element name becomes the property name. When it is
        /// false, the mapping runs the other way. Renamed elements are appended at the end of the
        /// root, and their attributes are moved across. The check that the two names differ keeps
        /// the live list from matching the new element and looping forever.
        /// </summary>
        private void RenameElementsWithRenamingAttribute(ref XmlDocument xmlDocument, int depth, bool readOrWrite)
        {
            foreach (var pi in GenericLibraryEntry<T>._propertiesWithRenamingAttribute)
            {
                var attr = pi.GetCustomAttribute<RenamingAttribute>(false);
                if (attr.Level == depth && attr.XmlStringToRename != pi.Name)
                {
                    var nodelist = xmlDocument.GetElementsByTagName(readOrWrite ? attr.XmlStringToRename : pi.Name);
                    while (nodelist != null && nodelist.Count > 0)
                    {
                        var newNode = xmlDocument.CreateElement(readOrWrite ? pi.Name : attr.XmlStringToRename);
                        newNode.InnerXml = nodelist[0].InnerXml;
                        var eltemp = nodelist[0] as XmlElement;
                        while (eltemp != null
                            && eltemp.HasAttributes)
                        {
                            newNode.Attributes.Append(eltemp.Attributes[0]);
                        }
                        xmlDocument.DocumentElement.RemoveChild(nodelist[0]);
                        xmlDocument.DocumentElement.AppendChild(newNode);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every element anywhere in the document that is named after a design-constraint
        /// property with IsDesignConstraint="true".
        /// </summary>
        private void AddIsDesignConstraintAttributesToXml(ref XmlDocument xmlDocument)
        {
            foreach (var pi in GenericLibraryEntry<T>._propertiesWithIsDesignConstraint)
            {
                var attr = pi.GetCustomAttribute<IsGenericLibraryDesignConstraint>(false);

                foreach (object el in xmlDocument.GetElementsByTagName(pi.Name))
                {
                    var element = el as XmlElement;
                    if (element != null)
                    {
                        //add xml attribute

                        var attrIsDesignConstraint = xmlDocument.CreateAttribute("IsDesignConstraint");
                        attrIsDesignConstraint.Value = "true";
                        element.Attributes.Append(attrIsDesignConstraint);

                    }
                }
            }
        }

        /// <summary>
        /// The signature elements are collected first and then removed and re-appended, so they end
        /// up last and keep their relative order.
        /// </summary>
        private void MoveSignaturePropertiesToTheEnd(ref XmlDocument xmlDocument)
        {
            List<XmlElement> signatureElements = new List<XmlElement>();
            var el = xmlDocument.DocumentElement;
            foreach (object child in el.ChildNodes)
            {
                var sechild = child as XmlElement;
                if (sechild != null)
                {
                    if (sechild.LocalName == "FileSignatures" ||
                        sechild.LocalName.StartsWith("InfoSignature"))
                    {
                        signatureElements.Add(sechild);
                    }
                }
            }
            foreach (var c in signatureElements)
            {
                el.RemoveChild(c);
            }
            foreach (var c in signatureElements)
            {
                el.AppendChild(c);
            }
        }

        /// <summary>
        /// The four notice comments are reversed and then each is prepended, so they end up in
        /// their listed order as the first children of the first FileSignatures element. Example:
        /// prepending 4, 3, 2, 1 yields 1, 2, 3, 4.
        /// </summary>
        private void AddFileSignaturesComment(ref XmlDocument xmlDocument)
        {
            XmlElement docEl = xmlDocument.DocumentElement;
            foreach (object child in docEl.ChildNodes)
            {
                {
                    XmlElement sechild = child as XmlElement;
                    if (sechild != null)
                    {
                        if (sechild.LocalName == "FileSignatures")
                        {
                            var comments = new List<XmlComment>() {
                            xmlDocument.CreateComment("  NOTE! Signature is provided ONLY for specific mesh properties "),
                            xmlDocument.CreateComment("  NOT for accuracy or suitability to a particular task.         "),
                            xmlDocument.CreateComment("  A valid signature from the software vendor does NOT imply any "),
                            xmlDocument.CreateComment("  warranties or statements regarding the data's correctness!    ")
                        };
                            comments.Reverse();
                            comments.ToList().ForEach(e => sechild.PrependChild(e));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing and setting the two declarations again places xsi and then xsd as the root's
        /// last attributes. Absent declarations are left out.
        /// </summary>
        private void SortXmlNsXsiXsdAttributes(ref XmlDocument xmlDocument)
        {
            XmlElement docEl = xmlDocument.DocumentElement;
            string xsi = docEl.GetAttribute("xmlns:xsi");
            string xsd = docEl.GetAttribute("xmlns:xsd");
            if (!string.IsNullOrEmpty(xsi))
            {
                docEl.RemoveAttribute("xmlns:xsi");
            }
            if (!string.IsNullOrEmpty(xsd))
            {
                docEl.RemoveAttribute("xmlns:xsd");
            }
            if (!string.IsNullOrEmpty(xsi))
            {
                docEl.SetAttribute("xmlns:xsi", xsi);
            }
            if (!string.IsNullOrEmpty(xsd))
            {
                docEl.SetAttribute("xmlns:xsd", xsd);
            }
        }

        #endregion

        /// <summary>
        /// Backing field for LoadedFromFileInfo. Only the root's copy is read or written, because
        /// the property redirects to the root.
        /// </summary>
        protected LibraryFileLoadedFromDisk _LoadedFromFileInfo;

        #region IEvaluateClassMembersByGenericInfoSignature implementation

        /// <summary>
        /// The signature lookups delegate to GenericInfoSignatureBase&lt;T&gt; with this entry as
        /// the subject.
        /// </summary>
        public IInfoSignature RequiredInfoSignature => GenericInfoSignatureBase<T>.RequiredInfoSignatureVersion(this);
        public IInfoSignature InfoSignatureByVersion(uint version) => GenericInfoSignatureBase<T>.GetSignatureByVersion(version, this);
        public IInfoSignature InfoSignatureByType(Type genericInfoSignatureType) => GenericInfoSignatureBase<T>.GetSignatureByType(genericInfoSignatureType, this);

        #endregion

        #region IConfigWithPartInfo implementation

        /// <summary>
        /// Creates a fresh T through its public parameterless constructor and resolves
        /// PartInfoKeyInfo from this level or its ancestors. Returns null when T does not implement
        /// ILibraryEntryWithPartInfo.
        /// </summary>
        public IPartInfoKeyValue SelectedPartInfoPublicKey
        {
            get
            {
                T tTempInPartInfo = Activator.CreateInstance(typeof(T), false) as T;
                ILibraryEntryWithPartInfo val2 = tTempInPartInfo as ILibraryEntryWithPartInfo;
                if (val2 == null)
                {
                    return null;
                }
                ApplyDerivedProperty(this, ref tTempInPartInfo, "PartInfoKeyInfo", out bool _, out bool _);
                return val2.PartInfoKeyInfo;
            }
        }

        /// <summary>
        /// Only a completed verification is cached. The early false results for an empty or
        /// unloaded entry, or a missing required signature, are computed again on each call. The
        /// recall and software-version checks run on every call and can turn a cached true into
        /// false.
        /// </summary>
        public bool IsSignedConfig
        {
            get
            {
                if (_IsSignedConfigCache == null)
                {
                    if (IsEmpty || LoadedFromFileInfo == null || LoadedFromFileInfo.FailedToLoad)
                    {
                        return false;
                    }
                    IInfoSignature requiredInfoSignature = RequiredInfoSignature;
                    if (requiredInfoSignature == null)
                    {
                        return false;
                    }
                    _IsSignedConfigCache = requiredInfoSignature.VerifySignature();
                }
                if (_IsSignedConfigCache.Value && TargetDataStructure != null
                    && TargetDataStructure is ILibraryEntryWithPartInfo)
                {
                    var tgd = TargetDataStructure as ILibraryEntryWithPartInfo;
                    if (tgd.HasRecalledSignature)
                    {
                        return false;
                    }
                    if (tgd.SoftwareVersionConstraintMismatch)
                    {
                        return false;
                    }
                }
                return _IsSignedConfigCache.Value;
            }
        }

        #endregion

        /// <summary>
        /// True exactly when this entry has no children.
        /// </summary>
        public bool IsValid => Childs == null || !Childs.Any();
    }
}
