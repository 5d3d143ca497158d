/*
 * Wraps a path-expansion failure from an application settings property, recording the settings
 * type and the property or member name and keeping the original failure as the inner exception.
 */
using System;
using System.Text;

namespace DentalConfig
{
    public class ApplicationSettingsPropertyExpandException : Exception
    {
        public Type ApplicationSettingsType { get; private set; }
        public string PropertyOrMemberName { get; private set; }
        public ApplicationSettingsPropertyExpandException(Type type, string propertyOrMemberName, EnvironmentVariablePathExpansionException ex)
            : base(GetExpandedMessage(type, propertyOrMemberName), ex)
        {
            ApplicationSettingsType = type;
            PropertyOrMemberName = propertyOrMemberName;
        }

        static string GetExpandedMessage(Type type, string propertyName)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Error expanding property in application settings");
            // A null type is shown as "unknown", while the member name is printed as given.
            builder.AppendFormat("Application setting type: {0}\r\n", type == null ? "unknown" : type.Name);
            builder.AppendFormat("Property or member: {0}\r\n", propertyName);
            return builder.ToString();
        }
    }
}
