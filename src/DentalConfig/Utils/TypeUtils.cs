/*
 * Turns a lambda that reads a member into that member's name.
 */
using System;
using System.Linq.Expressions;

namespace DentalConfig.Utils
{
    public static class TypeUtils
    {
        /// <summary>
        /// The name of the member the lambda reads, e.g. GetPropertyName(() => Entries) gives "Entries".
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body;
            UnaryExpression convert = body as UnaryExpression;
            // When T is object, a value-typed member is wrapped in a Convert node, e.g. () =>
            // Count becomes Convert(Count), so the wrapper is removed first.
            if (convert != null && convert.NodeType == ExpressionType.Convert)
            {
                body = convert.Operand;
            }
            // For a chain such as () => a.B.C only the last member, C, is named; a method call
            // throws.
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression does not read a member.", "property");
            }
            return member.Member.Name;
        }
    }
}
