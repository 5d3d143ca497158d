namespace DentalConfig.GenericLibrary
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;

    using DentalConfig.TypeExtensions;

    /// <summary>
    /// Abstract class for property signature of generic type <see cref="GenericLibraryEntry{T}"/>
    /// </summary>
    /// <typeparam name="T">The type of the containing generic library entry. An instance of this class can be considered a signature for an entry of type T.</typeparam>
    public abstract class GenericInfoSignatureBase<T> : IInfoSignature, IComparable where T : class
    {
        #region instance variables

        protected GenericLibraryEntry<T> _library;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericInfoSignatureBase{T}"/> class.
        /// </summary>
        public GenericInfoSignatureBase(GenericLibraryEntry<T> library)
        {
            _library = library != null ? library.Root : null;
        }

        #endregion


        #region Methods

        public virtual byte[] CreateHash()
        {
            byte[] result = null;

            using (MemoryStream stream = new MemoryStream())
            {
                using (SHA512 mySHA512 = SHA512.Create())
                {
                    Encoding encoder = new ASCIIEncoding();
                    foreach (object obj in GetMemberValuesToIncludeInSignature())
                    {
                        byte[] bytes = encoder.GetBytes(ObjectToString(obj));
                        stream.Write(bytes, 0, bytes.Length);
                    }

                    stream.Seek(0, SeekOrigin.Begin);
                    result = mySHA512.ComputeHash(stream);
                }
            }

            return result;
        }

        /// <summary>
        /// Create a new signature.
        /// </summary>
        /// <returns>The calculated signature.</returns>
        public virtual string CreateSignature()
        {
            try
            {
                CspParameters cspParams = new CspParameters();
                cspParams.Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey | CspProviderFlags.NoPrompt;

                using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(4096, cspParams))
                {
                    rsaProvider.FromXmlString(this.PrivateKey);

                    RSAPKCS1SignatureFormatter rsaFormatter = new RSAPKCS1SignatureFormatter(rsaProvider);
                    rsaFormatter.SetHashAlgorithm("SHA512");

                    // Create a signature for HashValue and return it.
                    byte[] signedHashValue = rsaFormatter.CreateSignature(CreateHash());
                    return Convert.ToBase64String(signedHashValue, 0, signedHashValue.Length);
                }
            }
            catch (Exception)
            {
#if DEBUG
                throw;
#else
                return null;
#endif
            }
        }

        /// <summary>
        /// Verifies the signature.
        /// </summary>
        /// <returns>True if the signature could be verified, false otherwise.</returns>
        public virtual bool VerifySignature()
        {
            try
            {
                string signature = this.Signature;
                if (signature == null)
                {
                    return false;
                }

                CspParameters cspParams = new CspParameters();
                cspParams.Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey | CspProviderFlags.NoPrompt;

                using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(4096, cspParams))
                {
                    rsaProvider.FromXmlString(this.PublicKey);

                    RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsaProvider);
                    rsaDeformatter.SetHashAlgorithm("SHA512");

                    try
                    {
                        byte[] signedHashValue = Convert.FromBase64String(signature); // signedHashValue  =  signature the library was signed with
                        return rsaDeformatter.VerifySignature(CreateHash(), signedHashValue);
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
#if DEBUG
                throw;
#else
                return false;
#endif
            }
        }

        /// <summary>
        /// Sign the referenced library. Set Signature property. Call this only for definitive release version of a library which is ready to be merged to SVN trunk.
        /// </summary>
        public void Sign()
        {
            try
            {
                this.Signature = CreateSignature();
            }
            catch (Exception)
            {
#if DEBUG
                throw;
#else
                this.Signature = null;
#endif
            }
        }

        #endregion


        #region properties

        /// <summary>
        /// Gets the internal private key to create a signature, null for public users.
        /// </summary>
        protected string PrivateKey
        {
            get
            {
                if (ApplicationSettingsProviderBase.IsInternalBuild)
                {
                    var t = this.GetType();
                    string foundKey = null;
                    if (_privatekeystore.TryGetValue(t, out foundKey) == false)
                    {
                        foundKey = this.FindStringResourceInAnyAppDomainAssemblyManifestByName(this.PrivateResourceName);
                        _privatekeystore.TryAdd(t, foundKey);
                    }

                    return foundKey;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the public key.
        /// </summary>
        protected string PublicKey
        {
            get
            {
                var t = this.GetType();
                string foundKey = null;
                if (_publickeystore.TryGetValue(t, out foundKey) == false)
                {
                    foundKey = this.FindStringResourceInAnyAppDomainAssemblyManifestByName(this.PublicResourceName);
                    _publickeystore.TryAdd(t, foundKey);
                }

                return foundKey;
            }
        }

        /// <summary>
        /// Gets the name prefix of the private and public key resource file. The actual name is ResourceNamePrefix + extension, i.e. "_private.key".
        /// This is also the signature file extension.
        /// </summary>
        protected abstract string PublicResourceName { get; }

        /// <summary>
        /// Gets the name prefix of the private and public key resource file. The actual name is ResourceNamePrefix + extension, i.e. "_private.key".
        /// This is also the signature file extension.
        /// </summary>
        protected abstract string PrivateResourceName { get; }

        /// <summary>
        /// Tries to find a string resource in the manifest all loaded assemblies who are from welnodor.<br></br>
        /// The assemblies must not be excluded from obfuscation for this!
        /// </summary>
        /// <param name="resourceFileName">The resource file name with extension, i.e. key.xml</param>
        /// <returns>The string of the resource, null if not found.</returns>
        private string FindStringResourceInAnyAppDomainAssemblyManifestByName(string resourceFileName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    object[] t = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                    if (t.Length == 0 || !((AssemblyCompanyAttribute)t[0]).Company.ToLowerInvariant().Contains("welnodor"))
                    {
                        continue;
                    }

                    var resources = assembly.GetManifestResourceNames();
                    var found = resources.Where(o => o == string.Format("{0}.{1}", assembly.GetName().Name, resourceFileName)).ToList();
                    if (found.Any())
                    {
                        // in an internal build the key name must be unique
                        if (ApplicationSettingsProviderBase.IsInternalBuild && found.Count() > 1)
                        {
                            throw new Exception("Name for key not unique for " + GetType().Name);
                        }

                        // success: we found a string resource which has been build into the manifest
                        using (Stream stream = assembly.GetManifestResourceStream(found.First()))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
                catch (Exception)
                {
#if DEBUG
                    throw;
#endif
                    // if any of the reflection calls fail we may have found the assembly without the key. no problem, just continue
                }
            }

            // if we do not find the key in any assembly, this is a fail case. Stop!
            if (ApplicationSettingsProviderBase.IsInternalBuild)
            {
                throw new Exception("Could not find key for " + GetType().Name + ". Make sure it is correctly embedded.");
            }
            else
            {
                return null;
            }
        }
        
        #endregion


        #region methods

        /// <summary>
        /// Gets the member values associated with the exposed properties etc. from the library root signature up to the current signature.
        /// </summary>
        /// <returns>The member values to include in signature.</returns>
        protected List<object> GetMemberValuesToIncludeInSignature()
        {
            return this.GetMemberValuesToIncludeInSignature(_library);
        }

        /// <summary>
        /// Gets the member values associated with exposed properties etc from the specified library entry to the current signature.
        /// </summary>
        /// <param name="entry">The library entry to consider from. This does not have to be the library root.</param>
        /// <param name="includeMembersOfOlderSignatures">if set to <c>true</c> [all signature values of the target data structure from the given library root up to and including this signature are included]</param>
        /// <param name="ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature">if set to <c>true</c> [specifically excl. values for which should be ignored with respect to required signature which is determined by existence of member values]</param>
        /// <returns>The member values to include in signature.</returns>
        protected List<object> GetMemberValuesToIncludeInSignature(GenericLibraryEntry<T> entry, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            List<object> result = new List<object>();

            // should not happen, but better be safe
            if (entry == null)
            {
                return result;
            }

            // this can also actually never happen
            ILibraryEntryWithSignature member = entry.TargetDataStructure as ILibraryEntryWithSignature;
            if (member == null)
            {
                return result;
            }

            foreach (Type type in member.GenericLibraryEntryTypes)
            {
                if (type == typeof(T)) // if T is a generic library entry type which required signaure, then get use this signature to get infos about it
                {
                    // piggy backing
                    result.AddRange(this.GetMemberValuesToIncludeInSignature2(entry, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature));
                }
                else
                {
                    // load the entry as the inner type and piggyback on the signature of the same version
                    Type genericEntryType = typeof(GenericLibraryEntry<>).MakeGenericType(type);
                    object tmpEntry = Activator.CreateInstance(genericEntryType, entry.Root.LibraryTypeString);
                    bool wasLoaded = (bool)_ReflectionCache.GetMethod(genericEntryType, "LoadFromMemory", BindingFlags.Public | BindingFlags.Instance).Invoke(tmpEntry, new object[] { entry.LoadedFromFileInfo });
                    if (wasLoaded == true)
                    {
                        var obj = _ReflectionCache.GetMethod(genericEntryType, "InfoSignatureByVersion", BindingFlags.Public | BindingFlags.Instance).Invoke(tmpEntry, new object[] { this.Version });
                        Type t = obj.GetType();
                        var method = _ReflectionCache.GetMethod(t, "GetMemberValuesToIncludeInSignature2", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { genericEntryType, typeof(bool), typeof(bool) }, null);
                        object o = method.Invoke(obj, new object[] { tmpEntry, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature });
                        result.AddRange(o as List<object>);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the member values associated with exposed properties etc from the specified library entry to the current signature.<br></br>
        /// Please only call this method on the InfoSignature who is the current one regarding the state of the entry.
        /// </summary>
        /// <param name="entry">The library entry to consider from. This does not have to be the library root.</param>
        /// <param name="includeMembersOfOlderSignatures">if set to <c>true</c> [all signature values of the target data structure from the given library root up to and including this signature are included]</param>
        /// <param name="ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature">if set to <c>true</c> [specifically excl. values for which should be ignored with respect to required signature which is determined by existence of member values]</param>
        /// <returns>The member values to include in signature.</returns>
        protected List<object> GetMemberValuesToIncludeInSignature2(GenericLibraryEntry<T> entry, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            List<object> result = new List<object>();

            // should not happen, but better be safe
            if (entry == null)
            {
                return result;
            }

            List<MemberToInclude> memberstoInclude = this.GetMembersToIncludeInSignatureRecursive(entry, entry, string.Format("{0}<{1}>", entry.GetType().Name, entry.GetType().GetGenericArguments()[0].Name), includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature);
            foreach (MemberToInclude memberToInclude in memberstoInclude)
            {
                var memberValue = EvaluateMemberValue(memberToInclude);
                result.Add(memberValue);
            }

            return result;
        }

        /// <summary>
        /// Gets the members to include in signature recursivly.
        /// </summary>
        /// <param name="obj">The object of which we need the value from/set members.</param>
        /// <param name="containerEntry">The entry which contains the object.</param>
        /// <param name="path">The nesting path leading to the current objects. This is just for debugging.</param>
        /// <param name="includeMembersOfOlderSignatures">if set to <c>true</c> [all signature values used to build the original target data structure from the given library root up to and including this signature are included]</param>
        /// <param name="ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature">if set to <c>true</c> [specifically excl. values for which should be ignored with respect to required signature] which is determined by existence of member values]</param>
        /// <returns></returns>
        public List<MemberToInclude> GetMembersToIncludeInSignatureRecursive(object obj, GenericLibraryEntry<T> containerEntry, string path, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            List<MemberToInclude> result = new List<MemberToInclude>();

            // should not happen, but better be safe
            if (obj == null || containerEntry == null)
            {
                return result;
            }

            Type type = obj.GetType();

            var members = new List<MemberInfo>();
            members.AddRange(_ReflectionCache.GetFields(type, BindingFlags.Public | BindingFlags.Instance));
            members.AddRange(_ReflectionCache.GetProperties(type, BindingFlags.Public | BindingFlags.Instance));
            members = members.OrderBy(o => o.Name).ToList();

            foreach (var member in members)
            {
                var memberPath = string.Format("{0}.{1}", path, member.Name);
                var attribute = this.IsMemberIncludedInSignature(member, obj, containerEntry, memberPath, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature);

                // attribute != null == can we include this member.
                if (attribute != null)
                {
                    // preprocessing
                    var memberValue = this.EvaluateMemberValue(member, obj, null, containerEntry);

                    // to include
                    if (memberValue != null && typeof(IObjectToStringForSignature).IsAssignableFrom(memberValue.GetType()))
                    {
                        result.Add(new MemberToInclude(member, attribute, containerEntry, obj, null, memberPath));
                    }

                    // recurse if this is a complex class which ovverrides these methods in child classes
                    if (memberValue != null && typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(memberValue.GetType()))
                    {
                        result.AddRange(this.GetMembersToIncludeInSignatureRecursive(memberValue, containerEntry, memberPath, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature));
                    }

                    // recurse if this is an IEnumerable
                    else if (memberValue != null && typeof(IList).IsAssignableFrom(memberValue.GetType()))
                    {
                        IList list = memberValue as IList;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (typeof(IObjectToStringForSignature).IsAssignableFrom(list[i].GetType()))
                            {
                                result.Add(new MemberToInclude(member, attribute, containerEntry, obj, i, memberPath + string.Format("[{0}]", i)));
                            }
                            else if (typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(list[i].GetType()))
                            {
                                result.AddRange(this.GetMembersToIncludeInSignatureRecursive(list[i], containerEntry, memberPath + string.Format("[{0}]", i), includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature));
                            }
                        }
                    }

                    // otherwise include it right away
                    else
                    {
                        result.Add(new MemberToInclude(member, attribute, containerEntry, obj, null, memberPath));
                    }
                }
                else
                {
                    var memberIsIncludableInSignature = member.GetCustomAttributes(typeof(IncludeInGenericSignatureAttribute), true).Any();
                    if (memberIsIncludableInSignature == true)
                    {
                        Type fieldType = null;
                        if (member is FieldInfo)
                        {
                            fieldType = (member as FieldInfo).FieldType;
                        }
                        else if (member is PropertyInfo)
                        {
                            fieldType = (member as PropertyInfo).PropertyType;
                        }

                        // we do not care about members which are a IEvaluateClassMembersByGenericInfoSignature if they are not included in signature because their members are also not included. The class itself is NOT relevant.
                        // we DO CARE about members which are a IList if they are not included in signature because if one of their members is included in signature, the IList is still relevant for signature (even if its members are NOT included in signature)
                        if (!typeof(IObjectToStringForSignature).IsAssignableFrom(fieldType))
                        {
                            if (typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(fieldType) || typeof(IList).IsAssignableFrom(fieldType))
                            {
                                var memberValue = this.EvaluateMemberValue(member, obj, null, containerEntry);

                                // recurse if this is a complex class which ovverrides these methods in child classes
                                if (memberValue != null && typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(memberValue.GetType()))
                                {
                                    result.AddRange(this.GetMembersToIncludeInSignatureRecursive(memberValue, containerEntry, memberPath, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature));
                                }

                                // recurse if this is an IEnumerable
                                else if (memberValue != null && typeof(IList).IsAssignableFrom(memberValue.GetType()))
                                {
                                    IList list = memberValue as IList;
                                    for (int i = 0; i < list.Count; i++)
                                    {
                                        if (!typeof(IObjectToStringForSignature).IsAssignableFrom(list[i].GetType()) && typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(list[i].GetType()))
                                        {
                                            result.AddRange(this.GetMembersToIncludeInSignatureRecursive(list[i], containerEntry, memberPath + string.Format("[{0}]", i), includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        protected IncludeInGenericSignatureAttribute IsMemberIncludedInSignature(MemberInfo memberInfo, object obj, GenericLibraryEntry<T> entry, string path, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            var attributes = memberInfo.GetCustomAttributes(typeof(IncludeInGenericSignatureAttribute), true);
            var list = attributes.Where(o => this.EvaluateMemberInclusion(memberInfo, o as IncludeInGenericSignatureAttribute, obj, entry, path, includeMembersOfOlderSignatures, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature)).ToList();
            if (list.Any())
            {
                return list.First() as IncludeInGenericSignatureAttribute;
            }

            return null;
        }

        protected bool EvaluateMemberInclusion(MemberInfo member, IncludeInGenericSignatureAttribute attribute, object obj, GenericLibraryEntry<T> entry, string path, bool includeMembersOfOlderSignatures = true, bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature = false)
        {
            var libraryEntryType = entry.TargetDataStructure.GetType();
            var libraryEntryMemberType = obj.GetType();

            // if attribute.SignatureVersion != Version: if(Version == 1) return false; if(!includeMembersOfOlderSignatures) return false; if(Version < attribute.SignatureVersion) return false;
            if (attribute.SignatureVersion != this.Version)
            {
                if (this.Version == 1)
                {
                    return false;
                }
                else if (!includeMembersOfOlderSignatures || this.Version < attribute.SignatureVersion)
                {
                    return false;
                }
            }

            // if specified is false => return false
            var specifiedField = _ReflectionCache.GetProperty(libraryEntryMemberType, member.Name + "Specified", BindingFlags.Public | BindingFlags.Instance) as PropertyInfo;
            bool? isSpecified = specifiedField != null ? (bool?)specifiedField.GetValue(obj, null) : null;
            if (attribute.Flags.HasFlag(IncludeInGenericSignatureAttribute.ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse))
            {
                if (isSpecified.HasValue && isSpecified == false)
                {
                    return false;
                }
            }            

            Type memberType = null;
            if (member is FieldInfo)
            {
                memberType = (member as FieldInfo).FieldType;
            }
            else if (member is PropertyInfo)
            {
                memberType = (member as PropertyInfo).PropertyType;
            }

            if (attribute.Flags.HasFlag(IncludeInGenericSignatureAttribute.ConditionFlags.IgnoreIfIsStringNullOrEmpty))
            {
                if (member is FieldInfo)
                {
                    if (typeof(string).IsAssignableFrom(memberType))
                    {
                        var val = (member as FieldInfo).GetValue(obj);
                        if (string.IsNullOrEmpty(val as string) == true)
                        {
                            return false;
                        }
                    }
                }
                else if (member is PropertyInfo)
                {
                    if (typeof(string).IsAssignableFrom(memberType))
                    {
                        var val = (member as PropertyInfo).GetValue(obj, null);
                        if (string.IsNullOrEmpty(val as string) == true)
                        {
                            return false;
                        }
                    }
                }
            }

            if (attribute.Flags.HasFlag(IncludeInGenericSignatureAttribute.ConditionFlags.IgnoreIfNullableTypeIsNull))
            {
                if (memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    if (member is FieldInfo)
                    {
                        var val = (member as FieldInfo).GetValue(obj);
                        if (val == null)
                        {
                            return false;
                        }
                    }
                    else if (member is PropertyInfo)
                    {
                        var val = (member as PropertyInfo).GetValue(obj, null);
                        if (val == null)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        protected object EvaluateMemberValue(MemberInfo member, object obj, int? IListIndex, GenericLibraryEntry<T> entry)
        {
            if (member is FieldInfo)
            {
                return (member as FieldInfo).GetValue(obj);
            }
            else if (member is PropertyInfo)
            {
                var memberValue = (member as PropertyInfo).GetValue(obj, null);
                if (IListIndex.HasValue == true && memberValue != null && typeof(IList).IsAssignableFrom(memberValue.GetType()))
                {
                    return (memberValue as IList)[IListIndex.Value];
                }
                else
                {
                    return memberValue;
                }
            }
            else
            {
                return null;
            }
        }

        protected object EvaluateMemberValue(MemberToInclude memberToInclude)
        {
            if (memberToInclude.attribute.Mode != IncludeInGenericSignatureAttribute.EvaluationMode.Default)
            {
                throw new System.NotImplementedException("EvaluationMode not yet implemented");
            }

            return this.EvaluateMemberValue(memberToInclude.memberInfo, memberToInclude.memberInfoObject, memberToInclude.memberInfoIListIndex, memberToInclude.memberEntry);
        }

        protected string ObjectToString(object obj)
        {
            if (obj == null)
            {
                return "null";
            }

            if (obj is string)
            {
                return obj as string;
            }

            if (obj is float)
            {
                return ((float)obj).ToString(NumberFormatInfo.InvariantInfo);
            }

            if (obj is double)
            {
                return ((double)obj).ToString(NumberFormatInfo.InvariantInfo);
            }

            if (obj is bool)
            {
                return ((bool)obj).ToString(NumberFormatInfo.InvariantInfo);
            }

            if (obj is IList)
            {
                string enumeratedList = "";
                foreach (object enumeratedObject in obj as IList)
                {
                    enumeratedList += this.ObjectToString(enumeratedObject);
                }

                return enumeratedList;
            }

            if (obj is IObjectToStringForSignature)
            {
                return (obj as IObjectToStringForSignature).ObjectToStringForSignature();
            }

            return obj.ToString();
        }

        /// <summary>
        /// Determines whether this signature satisfies the library state for values which should be signed.
        /// </summary>
        /// <returns>
        /// True if library has member values tagged as being included in information signature other than signature itself at all, false otherwise.
        /// </returns>
        private bool LibraryHasMemberWhichAffactsThisSignatureVersionButNoOlder(bool ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature)
        {
            return this.GetMemberValuesToIncludeInSignature(_library, false, ignoreMembersWhichShouldBeIgnoredByRequiredInfoSignature).Any(o => o != null);
        }

        /// <summary>
        /// Gets the all available types from the designated assembly which we can load. Types which fail to load are left out.
        /// </summary>
        /// <returns>All types which we can load</returns>
        private static Type[] GetLoadableTypes(Assembly ofThisAssembly)
        {
            try
            {
                return ofThisAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                Trace.WriteLine(string.Join("\n", e.LoaderExceptions.Select(o=> o.ToString()))); // log these any way, they can have DLLPath information when debugging
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        #endregion


        #region Static members

        /// <summary>
        /// Gets all signature versions (as <see cref="Type"/>) ordered descending.
        /// </summary>
        /// <value>
        /// All signature versions of the same type of T ordered descending.
        /// </value>
        public static List<Type> AllSignatureVersionsOrderedDescending
        {
                get
                {
                    return _allSignatureVersionsOrderedDescending;
                }
        }

        /// <summary>
        /// Gets all signature version numbers ordered descending.
        /// </summary>
        /// <value>
        /// All signature version numbers of the same type of T ordered descending.
        /// </value>
        public static List<uint> AllSignatureVersionNumbersOrderedDescending
        {
            get
            {
                return _allSignatureVersionsInstanceCache.Select(s=>s.Version).ToList();
            }
        }

        /// <summary>
        /// Gets the signature by version. Can return null if version is not available.
        /// </summary>
        /// <param name="version">The version to use for the signature..</param>
        /// <returns>
        /// A new signature of the specified version, or null.
        /// </returns>
        public static GenericInfoSignatureBase<T> GetSignatureByVersion(uint version, GenericLibraryEntry<T> library)
        {
            var foundType = _allSignatureVersionsInstanceCache.Where(t => t.Version == version).FirstOrDefault();
            if (foundType == null)
            {
                return null;
            }

            return GetSignatureByType(foundType.GetType(), library);
        }

        /// <summary>
        /// Gets the signature by type.
        /// </summary>
        /// <param name="genericInfoSignatureType">Type of the generic information signature.</param>
        /// <returns>new <see cref="GenericInfoSignatureBase{T}"/> with type genericInfoSignatureType</returns>
        public static GenericInfoSignatureBase<T> GetSignatureByType(Type genericInfoSignatureType, GenericLibraryEntry<T> library)
        {
            return (GenericInfoSignatureBase<T>)Activator.CreateInstance(genericInfoSignatureType, library);
        }

        public static GenericInfoSignatureBase<T> RequiredInfoSignatureVersion(GenericLibraryEntry<T> library)
        {
            if (library == null || library.TargetDataStructure is ILibraryEntryWithSignature == false)
            {
                return null;
            }

            var root = library.Root;
            if (root == null || root.TargetDataStructure is ILibraryEntryWithSignature == false)
            {
                return null;
            }

            var minimumRequired = MinimumRequiredInfoSignatureVersion(root);
            var highestSpecified = HighestSpecifiedInfoSignatureVersion(root);

            if (highestSpecified == null || minimumRequired.Version > highestSpecified.Version)
            {
                return minimumRequired;
            }

            return highestSpecified;
        }

        public static GenericInfoSignatureBase<T> MinimumRequiredInfoSignatureVersion(GenericLibraryEntry<T> library)
        {
            if (library == null || library.TargetDataStructure is ILibraryEntryWithSignature == false)
            {
                return null;
            }

            var root = library.Root;

            var foundSignatureVersion = AllSignatureVersionsOrderedDescending.Select(o => GetSignatureByType(o, root)).Where(o => o.LibraryHasMemberWhichAffactsThisSignatureVersionButNoOlder(true)).FirstOrDefault();
            if (foundSignatureVersion == null)
            {
                var lowestVersion = AllSignatureVersionsOrderedDescending.Last(); // this type definitely exists since we inherit from it!
                var lowestSignature = GetSignatureByType(lowestVersion, root);
                foundSignatureVersion = lowestSignature;
            }

            return foundSignatureVersion;
        }

        public static GenericInfoSignatureBase<T> HighestSpecifiedInfoSignatureVersion(GenericLibraryEntry<T> library)
        {
            if (library == null || library.TargetDataStructure is ILibraryEntryWithSignature == false)
            {
                return null;
            }

            var root = library.Root;

            var foundSpecifiedSignature = AllSignatureVersionsOrderedDescending.Select(o => GetSignatureByType(o, root)).Where(s => string.IsNullOrEmpty(s.Signature) == false).FirstOrDefault(); // returns null when none found => unspecified.
            return foundSpecifiedSignature;
        }
        
        #endregion


        #region IInfoSignature Members

        /// <summary>
        /// Gets the version identifier.
        /// </summary>
        public abstract uint Version { get; }


        /// <summary>
        /// Gets or sets the current information signature in Base64 format.
        /// </summary>
        public abstract string Signature { get; set; }

        #endregion


        #region IComparable Members

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="obj"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="obj"/>. Greater than zero This instance follows <paramref name="obj"/> in the sort order.
        /// </returns>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            var info = (GenericInfoSignatureBase<T>)obj;
            if (info == null)
            {
                return 1;
            }

            return this.Version.CompareTo(((GenericInfoSignatureBase<T>) obj).Version);
        }


        #endregion

        public struct MemberToInclude
        {
            public MemberInfo memberInfo;
            public IncludeInGenericSignatureAttribute attribute;
            public GenericLibraryEntry<T> memberEntry;
            public object memberInfoObject;
            public int? memberInfoIListIndex;
            public string path;

            public MemberToInclude(MemberInfo memberInfo, IncludeInGenericSignatureAttribute attribute, GenericLibraryEntry<T> memberEntry, object memberInfoObject, int? memberInfoIListIndex, string path)
            {
                this.memberInfo = memberInfo;
                this.attribute = attribute;
                this.memberEntry = memberEntry;
                this.memberInfoObject = memberInfoObject;
                this.memberInfoIListIndex = memberInfoIListIndex;
                this.path = path;
            }
        }
        protected static ReflectionCache _ReflectionCache = new ReflectionCache();

        private static ConcurrentDictionary<Type, string> _publickeystore = new ConcurrentDictionary<Type, string>();
        private static ConcurrentDictionary<Type, string> _privatekeystore = new ConcurrentDictionary<Type, string>();

        /// <summary>
        /// Static of all versions maintained afor this class.<br></br>
        /// The sorting is first current type GenericInfoSignatureBase, then the sub version v1, v2...
        /// </summary>
        private static List<Type> _allSignatureVersionsOrderedDescending = GetLoadableTypes(typeof(GenericInfoSignatureBase<>).Assembly)                         
            .Where(t => t.IsAbstract == false)
            .Where(t =>
            {
                for (Type baseType = t; baseType != null && baseType != typeof(object); baseType = baseType.BaseType)
                {
                    Type curentType = baseType.IsGenericType ? baseType.GetGenericTypeDefinition() : baseType;

                    if (typeof(GenericInfoSignatureBase<>) == curentType)
                    {
                        return true;
                    }
                }

                return false;
            })
            .Select(o => GetSignatureByType(o.MakeGenericType(typeof(T)), null))
            .OrderByDescending(s => s)
            .Select(s => s.GetType()).ToList();

        /// <summary>
        /// An cached instance of all versions maintained for signature tools.<br></br>
        /// The sorting is first current type GenericInfoSignatureBase, then the sub version v1, v2...
        /// </summary>
        private static List<GenericInfoSignatureBase<T>> _allSignatureVersionsInstanceCache = _allSignatureVersionsOrderedDescending
            .Select(t => GetSignatureByType(t, null))
            .ToList();
    }
}
