using gencon = global::DentalConfig;
using linq = global::System.Linq;
using net = global::System.Net;
using system = global::System;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Member is included in the generation of a generic library entry hash
    /// </summary>
    [system.AttributeUsage(system.AttributeTargets.Field | system.AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class IncludeInGenericSignatureAttribute : system.Attribute
    {
        /// <summary>
        /// marks this member as included
        /// </summary>
        /// <param name="signatureVersion">included in hash when signature-version is at least as big as this value</param>
        /// <param name="conditions">broadend positive-only whitelist with exceptions as a set of different flags to exclude depending on the state of the marked member</param>
        public IncludeInGenericSignatureAttribute(uint signatureVersion, ConditionFlags conditions = ConditionFlags.Default, EvaluationMode evaluationMode = EvaluationMode.Default)
        {
            this.SignatureVersion = signatureVersion;
            this.Flags = conditions;
            this.Mode = evaluationMode;
        }

        /// <summary>
        /// signature-version -> included in hash when signature-version is at least as big as this value (default = 0)
        /// </summary>
        public uint SignatureVersion;

        /// <summary>
        /// conditions broadend positive-only whitelist with exceptions as a set of different flags to exclude depending on the state of the marked member (default = default)
        /// </summary>
        public ConditionFlags Flags = ConditionFlags.Default;

        /// <summary>
        /// lists are always checked; only done to allow future-eval modes
        /// </summary>
        public EvaluationMode Mode;

        /// <summary>
        /// Bitmask for conditions in which a member is signed
        /// </summary>
        [system.Flags]
        public enum ConditionFlags
        {
            /// <summary>
            /// no flags, never included, does basically nothing on its own
            /// </summary>
            None = 0,
            /// <summary>
            /// get a bool result from a string property and exlude member if the respective string-bool is set to "false"
            /// </summary>
            IgnoreIfSpecifiedExistsAndReturnsFalse = 1 << 0,
            /// <summary>
            /// exclude member if it it null or an empty string
            /// </summary>
            IgnoreIfIsStringNullOrEmpty = 1 << 1,
            /// <summary>
            /// exlude member from signature if nullable type has no value
            /// </summary>
            IgnoreIfNullableTypeIsNull = 1 << 2,
            /// <summary>
            /// default setting if no flags or default was given
            /// </summary>
            Default = IgnoreIfSpecifiedExistsAndReturnsFalse | IgnoreIfIsStringNullOrEmpty | IgnoreIfNullableTypeIsNull,
            /// <summary>
            /// all flags set, do not use this directly, it also sets unimplemented flags
            /// </summary>
            All = ~0
        }

        /// <summary>
        /// evaluation mode for List, Array etc.: default (always), (future: ifListHasMoreThanOneEntry, ifListHasNoEntries, ifCollectionHasElements, ifCollectionHasNoElements etc.)
        /// </summary>
        public enum EvaluationMode
        {
            Default
        }

    }
}
