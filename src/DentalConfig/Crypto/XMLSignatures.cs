/*
 * Signs XML documents with an RSA key and checks such signatures against an RSA public key given
 * in .NET XML key format. The signature is enveloped, covers the whole document and uses
 * RSA-SHA256 with a SHA-256 digest. Signing paths load or serialize a document, pass it to
 * SignXml, which appends the Signature element to the root, and then save to a file or byte array.
 * Checking paths load a file or stream and pass it to VerifyXml, which needs exactly one Signature
 * element. The JavaCompatible variants only set PreserveWhitespace to true, and a document signed
 * with one setting may fail to check with the other, because whitespace nodes are part of the
 * digested content. XMLSignatureCheckWithRef uses OEMSignature to decide whether a file is checked
 * at all.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace DentalConfig.Crypto
{

    public class XMLSignatures
    {
        /// <summary>
        /// Algorithm identifier URIs for RSA-SHA2 signature methods and SHA2 digest methods;
        /// SignXml sets the SHA-256 pair.
        /// </summary>
        public class SignedXmlBackport {
            public const string XmlDsigRSASHA256Url = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
            public const string XmlDsigRSASHA384Url = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
            public const string XmlDsigRSASHA512Url = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";

            public const string XmlDsigSHA256Url = "http://www.w3.org/2001/04/xmlenc#sha256";
            public const string XmlDsigSHA384Url = "http://www.w3.org/2001/04/xmldsig-more#sha384";
            public const string XmlDsigSHA512Url = "http://www.w3.org/2001/04/xmlenc#sha512";
        }

        /// <summary>
        /// Returns false for a null path or key and for any exception while opening or checking the
        /// file, writing only the message to Trace.
        /// </summary>
        public static bool XMLSignatureCheck(string fileNameXML, string publicKeyAsXML, bool allowBlacklistedHashAlgorithms = true)
        {
            if (fileNameXML == null) return false;
            if (publicKeyAsXML == null) return false;

            try
            {
                // FileShare.None makes the open fail, and so the method return false, while
                // another handle to the file is open.
                using (FileStream fs = new FileStream(fileNameXML, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return XMLSignatureCheck(fs, publicKeyAsXML, allowBlacklistedHashAlgorithms: allowBlacklistedHashAlgorithms);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Holds the OIDs of SHA-1 and MD5, so the algorithm check compares OIDs rather than the
        /// many names CryptoConfig accepts for one algorithm.
        /// </summary>
        static readonly HashSet<string> blacklistedHashAlgorithms = new HashSet<string>()
            { CryptoConfig.MapNameToOID("SHA1"), CryptoConfig.MapNameToOID("MD5") };

        /// <summary>
        /// Loads the document without preserving whitespace, matching SaveToFile, SaveToByteArray
        /// and XMLSignFile.
        /// </summary>
        public static bool XMLSignatureCheck(Stream source, string publicKeyAsXML, bool allowBlacklistedHashAlgorithms = true)
        {
            return XMLSignatureCheck(source, publicKeyAsXML, false, allowBlacklistedHashAlgorithms: allowBlacklistedHashAlgorithms);
        }

        /// <summary>
        /// Loads the document with whitespace preserved, matching the JavaCompatible signing
        /// methods.
        /// </summary>
        public static bool XMLSignatureCheckJavaCompatible(Stream source, string publicKeyAsXML, bool allowBlacklistedHashAlgorithms = true)
        {
            return XMLSignatureCheck(source, publicKeyAsXML, true, allowBlacklistedHashAlgorithms: allowBlacklistedHashAlgorithms);
        }

        /// <summary>
        /// send the xml document and the RSA Pub key from the cert in Base64 format and see if the signature validates or not
        /// if the document has NO signature it will throw an exception NOT return false on the VerifyXml method
        /// </summary>
        /// <param name="source"></param>
        /// <param name="publicKeyAsXML">The public key of the given RSA key.</param>
        /// <returns></returns>
        private static bool XMLSignatureCheck(Stream source, string publicKeyAsXML, bool preserveWhitespaceOption, bool allowBlacklistedHashAlgorithms = true)
        {
            // A key string that FromXmlString cannot parse yields false rather than an exception.
            RSACryptoServiceProvider key = null;
            try
            {
                key = new RSACryptoServiceProvider();
                key.FromXmlString(publicKeyAsXML);
            }
            catch
            {
                return false;
            }

            XmlDocument Doc = new XmlDocument();
            // PreserveWhitespace must be set before Load, since it decides which whitespace nodes
            // are kept while parsing.
            Doc.PreserveWhitespace = preserveWhitespaceOption;

            try
            {
                Doc.Load(source);
            }
            catch
            {
                return false;
            }

            bool result = false;
            // VerifyXml throws when there is no Signature, more than one, or a disallowed hash
            // algorithm; all of these end up as false here.
            try
            {
                result = VerifyXml(Doc, key, allowBlacklistedHashAlgorithms);
            }
            catch
            {
            }
            return result;
        }

        public static bool SaveToFile(object obj2Ser, string fileName, string privateAndpublicKeyAsXML)
        {
            return SaveToFileInternal(obj2Ser, fileName, privateAndpublicKeyAsXML, false);
        }

        public static bool SaveToFileJavaCompatible(object obj2Ser, string fileName, string privateAndpublicKeyAsXML)
        {
            return SaveToFileInternal(obj2Ser, fileName, privateAndpublicKeyAsXML, true);
        }

        /// <summary>
        /// Returns false when SaveToByteArray gives null or no bytes, which happens when no
        /// XmlSerializer can be built for the object's type.
        /// </summary>
        private static bool SaveToFileInternal(object obj2Ser, string fileName, string privateAndpublicKeyAsXML, bool preserveWhitespaceOption)
        {

            byte[] serializedAndSignedObject = SaveToByteArray(obj2Ser, fileName, privateAndpublicKeyAsXML, preserveWhitespaceOption);

            if ((serializedAndSignedObject == null) || (serializedAndSignedObject.Length == 0))
                return false;

            try
            {
                // FileMode.Create truncates an existing file, so the signed output replaces it;
                // write errors are rethrown wrapped as SaveToFileFailed.
                using (FileStream outputFileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    outputFileStream.Write(serializedAndSignedObject, 0, serializedAndSignedObject.Length);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SaveToFileFailed", ex);
            }
            return true;
        }

        public static byte[] SaveToByteArray(object obj2Ser, string fileName, string privateAndpublicKeyAsXML)
        {
            return SaveToByteArray(obj2Ser, fileName, privateAndpublicKeyAsXML, false);
        }

        /// <summary>
        /// Serializes the object to UTF-8 XML in memory, reloads it as an XmlDocument, signs it and
        /// returns the signed bytes; fileName is only null-checked here.
        /// </summary>
        public static byte[] SaveToByteArray(object obj2Ser, string fileName, string privateAndpublicKeyAsXML, bool preserveWhitespaceOption)
        {

            if (obj2Ser == null) throw new ArgumentException("obj2Ser is null");
            if (privateAndpublicKeyAsXML == null) throw new ArgumentException("key is null");
            if (fileName == null) throw new ArgumentException("fileName is null");

            RSACryptoServiceProvider key = null;
            try
            {
                key = new System.Security.Cryptography.RSACryptoServiceProvider();
                key.FromXmlString(privateAndpublicKeyAsXML);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("KeyParseException", ex);
            }

            XmlSerializer xs = null;
            Type t = obj2Ser.GetType();
            try
            {
                // Uses ConfigBase's serializer for the runtime type first; if that throws, a plain
                // XmlSerializer is tried, and if that also fails the method returns null instead
                // of throwing.
                xs = ConfigBase.GetXmlSerializer(t);
            }
            catch
            {
                try
                {
                    xs = new XmlSerializer(t);
                }
                catch
                {
                    return null;
                }
            }

            try
            {
                using (MemoryStream msSerialized = new MemoryStream())
                using (System.IO.StreamWriter swSerialized = new StreamWriter(msSerialized, Encoding.UTF8))
                {
                    xs.Serialize(swSerialized, obj2Ser);
                    // Rewinding is required so Load reads the XML that Serialize just wrote, not
                    // from the end of the stream.
                    msSerialized.Seek(0, SeekOrigin.Begin);

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.PreserveWhitespace = preserveWhitespaceOption;
                    xmlDoc.Load(msSerialized);
                    SignXml(xmlDoc, key);
                    // Rewinding again lets Save write the signed document over the unsigned
                    // serialization in the same stream.
                    msSerialized.Seek(0, SeekOrigin.Begin);
                    xmlDoc.Save(swSerialized);

                    // GetBuffer can be longer than the data written, so only Length bytes are
                    // copied out.
                    byte[] output = new byte[msSerialized.Length];
                    Array.Copy(msSerialized.GetBuffer(), output, msSerialized.Length);
                    return output;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SaveToStreamFailed", ex);
            }
        }

        /// <summary>
        /// Checks a file with itself as the reference, so its own file name decides whether a check
        /// is needed.
        /// </summary>
        public static bool XMLSignatureCheck(string fileNameXML, bool allowBlacklistedHashAlgorithms = true)
        {
            return XMLSignatureCheckWithRef(fileNameXML, fileNameXML, allowBlacklistedHashAlgorithms);
        }

        /// <summary>
        /// Returns true without checking when the customized path is null, the base path has no
        /// parsable file name, that name is not in OEMSignature.FileNames (case-insensitive) or
        /// there is no public key. Otherwise the OEM public key decides. A null base path falls
        /// back to the customized path.
        /// </summary>
        public static bool XMLSignatureCheckWithRef(string fileNameCustomizedXML, string fileNameXMLBase, bool allowBlacklistedHashAlgorithms = true)
        {
            if (fileNameCustomizedXML == null)
                return true;
            if (fileNameXMLBase == null)
                fileNameXMLBase = fileNameCustomizedXML;

            string fileName = null;
            try
            {
                fileName = Path.GetFileName(fileNameXMLBase);
            }
            catch {
                return true;
            }
            if ((OEMSignature.FileNames == null) || (!OEMSignature.FileNames.Contains(fileName, StringComparer.InvariantCultureIgnoreCase)) || (OEMSignature.PublicKey == null))
                return true;

            var badmatches = OEMSignature.IgnoreSignatureCheckWhenMatchOccures;
            string badmatch_regexp = null;
            // An entry is looked up under the full base path. If one exists and the customized
            // file's name does not match its pattern, the check is skipped. With base path
            // "WorkParamsDB.xml" and customized file "WorkParamsDB-Local.xml", the name does not
            // match the shown pattern, so this returns true. A base path with a directory finds no
            // entry, so the signature is always checked.
            if ((badmatches != null) && 
                (badmatches.TryGetValue(fileNameXMLBase, out badmatch_regexp)) && 
                (badmatch_regexp != null) &&
                (!Regex.IsMatch(Path.GetFileName(fileNameCustomizedXML), badmatch_regexp, RegexOptions.IgnoreCase))) {
                return true;
            }

            return XMLSignatureCheck(fileNameCustomizedXML, OEMSignature.PublicKey, allowBlacklistedHashAlgorithms: allowBlacklistedHashAlgorithms);
        }

        public static void XMLSignFile(string fileNameXML, string privateAndpublicKeyAsXML)
        {
            XMLSignFile(fileNameXML, privateAndpublicKeyAsXML, false);
        }

        public static void XMLSignFileJavaCompatible(string fileNameXML, string privateAndpublicKeyAsXML)
        {
            XMLSignFile(fileNameXML, privateAndpublicKeyAsXML, true);
        }

        /// <summary>
        /// Loads the file, parses the private key, signs and saves back to the same path, so the
        /// file is only overwritten after signing succeeded. Each stage wraps its failure in an
        /// exception whose message names the stage.
        /// </summary>
        public static void XMLSignFile(string fileNameXML, string privateAndpublicKeyAsXML, bool preserveWhitespaceOption)
        {
            if (String.IsNullOrEmpty(fileNameXML)) throw new ArgumentException("EmptyFileName");
            if (String.IsNullOrEmpty(privateAndpublicKeyAsXML)) throw new ArgumentException("privateAndpublicKeyAsXML");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = preserveWhitespaceOption;
            try
            {
                xmlDoc.Load(fileNameXML);
            }
            catch (Exception ex)
            {
                throw new Exception("XmlFileLoadException", ex);
            }

            RSACryptoServiceProvider asymKey = new RSACryptoServiceProvider();
            try
            {
                asymKey.FromXmlString(privateAndpublicKeyAsXML);
            }
            catch (Exception ex)
            {
                throw new Exception("AsymmKeyXmlParseException", ex);
            }

            try
            {
                SignXml(xmlDoc, asymKey);
            }
            catch (Exception ex)
            {
                throw new Exception("XmlSigningException", ex);
            }

            try
            {
                xmlDoc.Save(fileNameXML);
            }
            catch (Exception ex)
            {
                throw new Exception("SignedXmlStorageException", ex);
            }
        }


        /// <summary>
        /// Signs without embedding the public key in KeyInfo.
        /// </summary>
        private static void SignXml(XmlDocument xmlDoc, RSA Key)
        {
            SignXml(xmlDoc, Key, false);
        }

        /// <summary>
        /// Builds an enveloped signature over the whole document and appends it as the last child
        /// of the root element. Key must contain the private key for ComputeSignature to succeed.
        /// With addPublicKey the RSA public key is written into KeyInfo, but VerifyXml ignores it
        /// and checks against the key it is given.
        /// </summary>
        public static void SignXml(XmlDocument xmlDoc, RSA Key, bool addPublicKey)
        {
            if (xmlDoc == null)
                throw new ArgumentException("xmlDoc");
            if (Key == null)
                throw new ArgumentException("Key");


            SignedXml signedXml = new SignedXml(xmlDoc);
            signedXml.SigningKey = Key;

            if (addPublicKey)
            {
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new RSAKeyValue(Key));
                signedXml.KeyInfo = keyInfo;
            }

            Reference reference = GetSignatureReference();

            // Setting SHA-256 explicitly for both the signature and the digest keeps new
            // signatures clear of the SHA-1/MD5 test in SignedXmlUsesBlacklistedHashAlgorithm.
            signedXml.SignedInfo.SignatureMethod = SignedXmlBackport.XmlDsigRSASHA256Url;
            reference.DigestMethod = SignedXmlBackport.XmlDsigSHA256Url;

            signedXml.AddReference(reference);

            signedXml.ComputeSignature();

            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // An element can only be appended to the document that owns it, so the signature
            // element is imported into xmlDoc first.
            XmlNode S = xmlDoc.ImportNode(xmlDigitalSignature, true);
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(S, true));
        }

        /// <summary>
        /// Requires exactly one Signature element and checks it with the given key, not with any
        /// key embedded in the document. If allowBlacklistedHashAlgorithms is false, a valid
        /// signature still throws when the algorithm check answers true or null, so an undecidable
        /// case counts as blacklisted. An invalid signature returns false without that check.
        /// </summary>
        public static bool VerifyXml(XmlDocument Doc, RSA Key, bool allowBlacklistedHashAlgorithms = true)
        {
            if (Doc == null)
                throw new ArgumentException("Doc");
            if (Key == null)
                throw new ArgumentException("Key");

            SignedXml signedXml = new SignedXml(Doc);

            // This first matches any element whose qualified name is exactly "Signature", wherever
            // it is. The fallback matches elements with that local name in the XML-DSig namespace,
            // such as a prefixed ds:Signature.
            XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");
            if (nodeList.Count <= 0)
            {
                nodeList = Doc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#");
            }

            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }

            if (nodeList.Count >= 2)
            {
                throw new CryptographicException("Verification failed: More that one signature was found for the document.");
            }

            signedXml.LoadXml((XmlElement)nodeList[0]);

            bool coreSignatureCheckResult;

            coreSignatureCheckResult = signedXml.CheckSignature(Key);

            if (coreSignatureCheckResult && !allowBlacklistedHashAlgorithms) {
                if (SignedXmlUsesBlacklistedHashAlgorithm(signedXml) ?? true)
                    throw new CryptographicException("Verification failed: Blacklisted algorithm used.");
            }

            return coreSignatureCheckResult;
        }

        /// <summary>
        /// An empty Uri makes the reference cover the whole document containing the signature
        /// rather than one element by Id.
        /// </summary>
        private static Reference GetSignatureReference()
        {
            Reference reference = null;

            reference = new Reference();
            reference.Uri = "";

            //add a mini transform chain to cull out the Signature element for signing on this first/main signature
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);

            return reference;
        }

        /// <summary>
        /// Detect whether blacklisted hash algorithm like SHA-1 is used in a given signed XML.
        /// </summary>
        /// <remarks>
        /// This method checks the signature digest method and hash methods in all XML references
        /// for blacklisted hash algorithms because .NET cryptography typically allows them even if the OS
        /// doesn't (see for example https://www.zdnet.com/article/microsoft-puts-last-nail-in-sha-1s-coffin/ ).
        /// </remarks>
        /// <returns>
        /// True: Blacklisted hash algorithm detected.
        /// False: No blacklisted hash algorithm.
        /// null: Constellation too unknown to decide.
        /// </returns>
        public static bool? SignedXmlUsesBlacklistedHashAlgorithm(SignedXml signedXml)
        {
            if (signedXml == null || signedXml.SignedInfo == null || signedXml.SignedInfo.References == null)
                return null;

            // Maps the signature method URI to a SignatureDescription and its digest algorithm.
            // The digest object's ToString, its type name, is then mapped to an OID. Any step that
            // cannot be resolved returns null.
            SignatureDescription sigDescr = (SignatureDescription)CryptoConfig.CreateFromName(signedXml.SignatureMethod);
            if (sigDescr == null) return null;

            HashAlgorithm hashAlgo = sigDescr.CreateDigest();
            if (hashAlgo == null) return null;

            string oid = CryptoConfig.MapNameToOID(hashAlgo.ToString());
            if (oid == null) return null;

            if (blacklistedHashAlgorithms.Contains(oid))
                return true;

            // Each reference digest is resolved the same way, in order. The first unresolvable one
            // returns null even if a later one is blacklisted, and the first blacklisted one
            // returns true.
            foreach (var reference in signedXml.SignedInfo.References.Cast<Reference>())
            {
                HashAlgorithm reference_hashAlgo = (HashAlgorithm)CryptoConfig.CreateFromName(reference.DigestMethod);
                if (reference_hashAlgo == null) return null;

                string reference_oid = CryptoConfig.MapNameToOID(reference_hashAlgo.ToString());
                if (reference_oid == null) return null;

                if (blacklistedHashAlgorithms.Contains(reference_oid))
                    return true;
            }

            return false;
        }
    }
}
