/*
 * Decides whether a configuration option is shown by checking a feature permission string against
 * a caller-supplied delegate that reports whether a named feature is enabled.
 * FeatureDependentOptionValidator holds the delegate and passes the string to
 * FeaturePermissionParser. The parser builds either a single FeaturePermission leaf or an Or root
 * whose children are And nodes of leaves or single leaves. Evaluating the tree calls the delegate
 * once per visited leaf and stops early inside each node. Blank strings and trees without children
 * mean the option is shown, and malformed strings throw FeatureExpressionParseException.
 */
using system = global::System;
using regex = global::System.Text.RegularExpressions;
using linq = global::System.Linq;

namespace DentalConfig
{
    public static class FeatureDependentOptionHelper
    {
        /// <summary>
        /// The validator's constructor is internal, so code in other assemblies obtains one here; a
        /// null delegate throws ArgumentNullException in that constructor.
        /// </summary>
        public static FeatureDependentOptionValidator Create(FeatureEnabledCheckDelegate checkDelegate)
        {
            return new FeatureDependentOptionValidator(checkDelegate);
        }
    }

    public class FeatureDependentOptionValidator
    {
        /// <summary>
        /// Handed unchanged to every leaf the parser builds, so each ShowThisOption call queries
        /// the features anew.
        /// </summary>
        FeatureEnabledCheckDelegate _checkDelegate;

        internal FeatureDependentOptionValidator(FeatureEnabledCheckDelegate checkDelegate)
        {
            if (checkDelegate == null)
            {
                throw new system.ArgumentNullException("checkDelegate cannot be null");
            }

            _checkDelegate = checkDelegate;
        }

        /// <summary>
        /// Returns true for null, empty or whitespace input and when parsing yields no permissions,
        /// otherwise the tree's result; parse errors propagate as FeatureExpressionParseException.
        /// Example: with A enabled and B disabled, "A,!B" gives true and "A,B" gives false.
        /// </summary>
        public bool ShowThisOption(string permissionString)
        {
            if (string.IsNullOrWhiteSpace(permissionString))
            {
                return true;
            }

            var permissions = FeaturePermissionParser.Parse(permissionString, _checkDelegate); //checks each feature if it is enabled
            if (permissions == null)
            {
                return true;
            }
            return permissions.Evaluate(); //combines the featurename-evaluations with their operators (comma, semikolon, !)
        }
    }

    public class FeatureExpressionParseException : system.Exception
    {
        public FeatureExpressionParseException()
        {

        }

        public FeatureExpressionParseException(string ex)
            : base(ex)
        {

        }
    }

    /// <summary>
    /// ';' binds loosest and separates alternatives, ',' joins features inside one alternative, and
    /// a leading '!' negates a single feature name. Example: "A,!B; C" splits into "A,!B" and " C",
    /// giving Or(And(A, not B), C).
    /// </summary>
    internal class FeaturePermissionParser
    {
        //Syntax:
        //-","="and", ";"="or", "!"="not", no brackets
        //ignore leading and trailing whitespaces
        private const string Conjunction_Placeholder = ",";
        private const string Disjunction_Placeholder = ";";

        public static IFeaturePermission Parse(string permissionsString, FeatureEnabledCheckDelegate checkDelegate)
        {
            if (permissionsString == null)
            {
                throw new FeatureExpressionParseException("null");
            }
            if (checkDelegate == null)
            {
                throw new FeatureExpressionParseException("null2");
            }

            // Trimming first lets " A " take the single-feature path below with the name A.
            permissionsString = permissionsString.Trim();

            //OR
            if (permissionsString.Contains(Conjunction_Placeholder) || permissionsString.Contains(Disjunction_Placeholder))
            {
                var oldFormatRoot = new CompositeFeaturePermission(JunctionOperator.Or); //old format root 'or' node
                // RemoveEmptyEntries drops empty alternatives, so "A;;B" parses like "A;B" and
                // "A;" like "A"; input made only of semicolons leaves no parts and throws.
                var parts = permissionsString.Split(new string[] { Disjunction_Placeholder }, system.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    throw new FeatureExpressionParseException("FeaturePermissionEvalutesToEmptyDisjunction:" + permissionsString);
                }

                foreach (var part in parts)
                {
                    if (part.Contains(Conjunction_Placeholder))
                    {
                        //AND
                        var subparts = part.Split(new string[] { Conjunction_Placeholder }, system.StringSplitOptions.RemoveEmptyEntries);
                        // A part made only of commas, as in "A;,", has no subparts and throws;
                        // empty entries such as in "A,,B" are dropped.
                        if (linq.Enumerable.Any(subparts))
                        {
                            var andnode = new CompositeFeaturePermission(JunctionOperator.And);

                            foreach (var subpart in subparts)
                            {
                                andnode.Add(CreateFromPrimitive(subpart, checkDelegate));
                            }

                            if (linq.Enumerable.Any(andnode.Permissions))
                            {
                                oldFormatRoot.Add(andnode);
                            }
                        }
                        else
                        {
                            throw new FeatureExpressionParseException("FeaturePermissionEvalutesToEmptyDisjunction:" + part);
                        }
                    }
                    else
                    {
                        //no operator
                        var val = CreateFromPrimitive(part, checkDelegate);
                        if (val != null)
                        {
                            oldFormatRoot.Add(val);
                        }
                    }
                }

                if (!linq.Enumerable.Any(oldFormatRoot.Permissions))
                {
                    return null;
                }

                return oldFormatRoot;
            }
            else
            {
                // Without ',' or ';' the whole string is one feature name, optionally negated;
                // there is no escaping, so names cannot contain either character.
                return CreateFromPrimitive(permissionsString, checkDelegate);
            }
        }

        /// <summary>
        /// Trims the piece, strips one leading '!' and trims again, so " ! A " means not A. A blank
        /// piece (as in "A; ;B") or a bare "!" throws. Only one '!' is consumed, so "!!A" asks the
        /// delegate about a feature named "!A".
        /// </summary>
        private static IFeaturePermission CreateFromPrimitive(string primitive, FeatureEnabledCheckDelegate checkDelegate)
        {
            primitive = primitive.Trim();
            if (string.Empty == primitive)
            {
                throw new FeatureExpressionParseException(string.Format("Featurename is empty:'{0}'", primitive));
            }
            bool negating = primitive.StartsWith("!");
            var name = primitive.Substring(negating ? 1 : 0).Trim();
            if (string.Empty == name)
            {
                throw new FeatureExpressionParseException(string.Format("Featurename is empty:'{0}'", primitive));
            }
            return new FeaturePermission(name, negating, checkDelegate);
        }
    }

    /// <summary>
    /// Inner node of the parse tree; children are kept and evaluated in the order they were added.
    /// </summary>
    internal class CompositeFeaturePermission : IFeaturePermission
    {
        bool _negate;
        JunctionOperator _operator;

        public System.Collections.Generic.IEnumerable<IFeaturePermission> Permissions
        {
            get
            {
                return _permissions;
            }
        }
        System.Collections.Generic.List<IFeaturePermission> _permissions = new System.Collections.Generic.List<IFeaturePermission>();

        public CompositeFeaturePermission(JunctionOperator op)
        {
            _operator = op;
        }

        public void Add(IFeaturePermission perm)
        {
            _permissions.Add(perm);
        }

        /// <summary>
        /// And stops at the first false child and Or at the first true one. If the loop finishes,
        /// And returns true because no child was false and Or returns false because none was true,
        /// so an empty And is true and an empty Or is false. Example: for Or(And(A, not B), C) with
        /// A and B enabled, the And yields false at not B, then C decides.
        /// </summary>
        public bool Evaluate()
        {
            if (Permissions != null)
            {
                foreach (var perm in Permissions)
                {
                    var result = perm.Evaluate();
                    if (this.Operator == JunctionOperator.And && !result) //short circuit eval
                    {
                        return false;
                    }
                    else if (this.Operator == JunctionOperator.Or && result) //short circuit eval
                    {
                        return true;
                    }
                }

                return (this.Operator == JunctionOperator.And);
            }

            return true;
        }

        public bool Negate
        {
            get
            {
                return _negate;
            }
        }

        public JunctionOperator Operator
        {
            get
            {
                return _operator;
            }
        }
    }

    /// <summary>
    /// Leaf node naming one feature and whether its result is inverted.
    /// </summary>
    internal class FeaturePermission : IFeaturePermission
    {
        FeatureEnabledCheckDelegate _checkDelegate;

        public string FeatureName
        {
            get;
            private set;
        }

        public bool Negate
        {
            get;
            private set;
        }

        /// <summary>
        /// Leaves carry no operator; reading this throws NotSupportedException, so tree code must
        /// ask only composite nodes.
        /// </summary>
        public JunctionOperator Operator
        {
            get
            {
                throw new system.NotSupportedException();
            }
        }

        public FeaturePermission(string name, bool negate, FeatureEnabledCheckDelegate checkDelegate)
        {
            this.FeatureName = name;
            this.Negate = negate;

            _checkDelegate = checkDelegate;
        }

        /// <summary>
        /// The delegate reports whether the feature is on and may return a date through its out
        /// parameter. The feature counts only if it is on and the date is absent or still in the
        /// future, and Negate then inverts the result through XOR. Example: on with yesterday's
        /// date gives false, and "!" turns that into true.
        /// </summary>
        public bool Evaluate()
        {
            // Read once before the delegate call, so the date comparison uses the moment
            // evaluation started.
            var now = system.DateTime.Now;
            system.DateTime? dt;
            return ((_checkDelegate(this.FeatureName, out dt) && (!dt.HasValue || dt.Value > now)) ^ this.Negate);
        }
    }
}
