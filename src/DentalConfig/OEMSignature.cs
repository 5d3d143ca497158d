/*
 * Static settings read by XMLSignatures.XMLSignatureCheckWithRef: an RSA public key in .NET XML
 * key format, the file names whose signatures are checked, and a regular expression per file that
 * limits the check to customized files whose name matches it.
 */
using System.Collections.Generic;

namespace DentalConfig
{
    public class OEMSignature
    {
        public static readonly string PublicKey = "<RSAKeyValue><Modulus>rxi1xCYh3vRL9k5pygF0CSXNJtmCqK90uSIfOddGcxLzcnvd8DRuQDn3Wa742eBc6HyJqR3PTlfD0q/PNuxkz4pRRJEE+aseBOjgCb8VNjt3KLdfHMU/Ye5FOhuGBhebI8X7neAkMJ92BZis9+xxvWgsQ38cAu1dlX5keG0KdZ3XsrqpmkqJv0RQT4yB6B+7EnQE6rTfilRiucimJTa0zSAY84OmdXr/qY8myd0fvMYy1ulygOjh2uRw5548X4H4pX97XqM5XXQE5cYM9BjEGhNxOoj0uxsspZNYmHBCY84Ss3rkZ8zg6wudia0Svl3/Dgc+n5cR4vYG7PQXv7O5TQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public static readonly List<string> FileNames = new List<string>() { "WorkParamsDB.xml" };
        public static readonly string RequiredCustomerBranding = null;
        /// <summary>
        /// Keys compare case-insensitively. With the shown pattern, a customized file named exactly
        /// WorkParamsDB.xml is checked, while one named WorkParamsDB-Local.xml is not.
        /// </summary>
        public static readonly Dictionary<string, string> IgnoreSignatureCheckWhenMatchOccures =
            new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase) {
                { "WorkParamsDB.xml", @"(^WorkParamsDB.xml$)|(-Gartedor)" }
            };
    }
}
