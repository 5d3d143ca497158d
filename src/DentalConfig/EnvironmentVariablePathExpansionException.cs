/*
 * Builds an exception for a failed environment-variable path expansion, keeping the path before
 * and after expansion and folding both, with the caller's message, into a three-line message.
 */
using System;
using System.Text;

namespace DentalConfig
{
    public class EnvironmentVariablePathExpansionException : Exception
    {
        public string PathBeforeExpansion { get; private set; }
        public string PathAfterExpansion { get; private set; }
        /// <summary>
        /// Chains to the full constructor with no inner exception.
        /// </summary>
        public EnvironmentVariablePathExpansionException(string message, string pathBeforeExpansion, string pathAfterExpansion)
            : this(message, pathBeforeExpansion, pathAfterExpansion, null)
        {
        }


        public EnvironmentVariablePathExpansionException(string message, string pathBeforeExpansion, string pathAfterExpansion, Exception ex)
            : base(GetExpandedMessage(message, pathBeforeExpansion, pathAfterExpansion), ex)
        {
            PathBeforeExpansion = pathBeforeExpansion;
            PathAfterExpansion = pathAfterExpansion;
        }



        /// <summary>
        /// Each line ends in CRLF, and a null argument prints as empty text after its label.
        /// </summary>
        static string GetExpandedMessage(string message, string pathBeforeExpansion, string pathAfterExpansion)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Message: {0}\r\n", message);
            builder.AppendFormat("Path before expansion: {0}\r\n", pathBeforeExpansion);
            builder.AppendFormat("Path after expansion: {0}\r\n", pathAfterExpansion);
            return builder.ToString();
        }
    }
}
