/*
 * Replaces %{prefix:name} and %{name} placeholders in text with values from lookups registered
 * under a lowercase prefix, and leaves any placeholder it cannot resolve unchanged. Replace runs
 * the shared regex over the input, and ReplaceCore resolves each match against the prefix map that
 * Add fills. Environment lazily builds one shared instance whose only resolver is an
 * EnvironmentLookup under "env".
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DentalConfig.Lookup
{
    public class VariableSubstitutor
    {
        /// <summary>
        /// For "%{env:HOME}" the prefix is "env" and varName is "HOME". For "%{a:b:c}" the prefix
        /// is "a" and varName is "b:c". With no colon the prefix group fails and the empty prefix
        /// is used.
        /// </summary>
        private static readonly Regex _varMatcher = new Regex(@"(?<placeholder>%{((?<prefix>[^:{]+):)?(?<varName>[^{}]*)})");

        private static VariableSubstitutor _environment;
        private static readonly object _envLock = new object();

        public static VariableSubstitutor Environment
        {
            get
            {
                // The unlocked read serves the common case, and the recheck inside the lock stops
                // two threads from each creating an instance.
                if (_environment != null) return _environment;
                lock (_envLock)
                {
                    if (_environment == null)
                        _environment = new VariableSubstitutor(new EnvironmentLookup(), "env");
                }

                return _environment;
            }
        }

        public VariableSubstitutor(AbstractLookup variableResolver)
            : this(variableResolver, null)
        {
        }

        private Dictionary<string, AbstractLookup> _variableResolverMap = new Dictionary<string, AbstractLookup>();

        public VariableSubstitutor(AbstractLookup variableResolver, string prefix)
        {
            Add(variableResolver, prefix);
        }

        protected bool Add(AbstractLookup variableResolver, string prefix)
        {
            if (variableResolver == null)
                throw new System.ArgumentNullException("variableResolver");

            if (prefix == null)
                prefix = "";

            prefix = prefix.ToLowerInvariant();

            // The first resolver under a prefix wins and later ones are refused with false;
            // prefixes that differ only in case count as duplicates.
            if (this._variableResolverMap.ContainsKey(prefix))
            {
                return false;
            }

            this._variableResolverMap.Add(prefix, variableResolver);
            return true;
        }

        public string Replace(string source)
        {
            if (source == null)
                return null;

            MatchEvaluator matcher = new MatchEvaluator(ReplaceCore);
            return _varMatcher.Replace(source, matcher);
        }

        private string ReplaceCore(Match m)
        {
            Group prefixGroup = m.Groups["prefix"];
            Group varNameGroup = m.Groups["varName"];

            string prefix = prefixGroup.Success ? prefixGroup.Value.ToLowerInvariant() : "";
            string varName = varNameGroup.Success ? varNameGroup.Value : "";

            string origText = m.Groups["placeholder"].Value;

            string replacement = null;
            AbstractLookup variableResolver = null;

            if (this._variableResolverMap.TryGetValue(prefix, out variableResolver))
            {
                replacement = variableResolver.Lookup(varName);
            }

            // A null from the lookup, or an unregistered prefix, keeps the whole placeholder text;
            // for example "%{foo:x}" stays as it is when no "foo" resolver exists.
            return replacement == null ? origText : replacement;
        }
    }
}
