/*
 * Reads, edits and checks XML for invoice messages. Most lookups parse a string or take an
 * XmlDocument, then pass it to the XmlElement overloads. Those overloads search descendants by tag
 * name and return null when nothing matches, and value lookups throw when a tag occurs more than
 * once unless told to ignore it. Other helpers add or strip the XML declaration, validate against
 * an XSD in ways that differ in how errors come back, and rebuild a tree without namespaces.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

#region [REFERÊNCIAS]

#endregion [REFERÊNCIAS]

namespace DraveMex
{
    public static class XML
    {
        /// <summary>
        /// Removes only these four exact declaration spellings and trims after each one; a
        /// declaration with other spacing or a standalone attribute stays. A null input returns
        /// null through the ?. chain.
        /// </summary>
        public static string RemoveHeaderInvalidXML(this string xmlString)
        {
            return xmlString?.Replace(@"<?xml version=""1.0"" encoding=""utf-8""?>", "").Trim()
                ?.Replace(@"<?xml version=""1.0"" encoding=""UTF-8""?>", "").Trim()
                ?.Replace(@"<?xml version='1.0' encoding='utf-8'?>", "").Trim()
                ?.Replace(@"<?xml version='1.0' encoding='UTF-8'?>", "").Trim();
        }

        /// <summary>
        /// Matches elements anywhere in the document by qualified name, so a prefixed tag such as
        /// ns:x needs the prefix in name.
        /// </summary>
        public static bool HasElements(this XmlDocument xmlDoc, string name)
        {
            var elements = xmlDoc.GetElementsByTagName(name).Cast<XmlElement>().ToArray();
            return elements.Any();
        }

        /// <summary>
        /// Finds the Id="NFe marker, skips its 7 characters and takes the next 44. With no marker,
        /// IndexOf returns -1, so the read starts at index 6; a string that is too short throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetChaveValue(string xmlString)
        {
            return xmlString.Substring(xmlString.IndexOf(@"Id=""NFe") + 7, 44);
        }

        /// <summary>
        /// Turns &amp;lt; and &amp;gt; back into markup, then cuts from the first case-insensitive
        /// "&lt;name" to the end of the first "&lt;/name&gt;" and parses that piece. Example:
        /// "&lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;/a&gt;" with "b" gives ini 3 and fim 7+4=11, so
        /// "&lt;b&gt;1&lt;/b&gt;". The search starts at index 1, so with "a" the root is skipped
        /// and the result is null.
        /// </summary>
        public static XmlDocument GetXmlDocTagName(string xmlString, string name)
        {
            System.Xml.XmlDocument Doc = new System.Xml.XmlDocument();


            var ns = name;
            var sInicio = "<" + ns;
            var sFinal = $"</{ns}>";

            xmlString = xmlString.Replace("&lt;", "<");
            xmlString = xmlString.Replace("&gt;", ">");

            if (xmlString.ToUpper().IndexOf(sInicio.ToUpper(), 1) > 0)
            {
                var ini = xmlString.ToUpper().IndexOf(sInicio.ToUpper(), 1);
                var fim = xmlString.ToUpper().IndexOf(sFinal.ToUpper(), 1) + sFinal.Length;
                var doc = xmlString.Substring(ini, fim - ini);

                Doc.LoadXml(doc);
                return Doc;
            }
            else
                return null;

        }

        /// <summary>
        /// Returns the first match's InnerText. When nothing matches, Item(0) is null and the call
        /// throws NullReferenceException.
        /// </summary>
        public static string GetValueTagName(string xmlString, string name)
        {
            XmlDocument doc = new XmlDocument() { PreserveWhitespace = false };
            doc.LoadXml(xmlString);
            // Obter as <tagName>
            return doc.GetElementsByTagName(name).Item(0).InnerText; // TAGS

        }

        /// <summary>
        /// Unlike GetValueTagName, this returns InnerXml and throws when the tag occurs more than
        /// once.
        /// </summary>
        public static string GetValueByTagName(string xmlString, string name)
        {
            XmlDocument doc = new XmlDocument() { PreserveWhitespace = false };
            doc.LoadXml(xmlString);

            return GetElementValueByTagName(doc, name);

        }

        public static string GetElementValueByTagName(this XmlDocument xmlDoc, string name)
        {
            return GetElementValueByTagName(xmlDoc.DocumentElement, name);
        }

        /// <summary>
        /// The cast throws InvalidCastException for a node that is not an element.
        /// </summary>
        public static string GetElementValueByTagName(this XmlNode xmlNode, string name, bool ignoreMultipleResult = false)
        {
            return GetElementValueByTagName((XmlElement)xmlNode, name, ignoreMultipleResult);
        }

        /// <summary>
        /// Searches descendants of xmlElement but not xmlElement itself. The result is the first
        /// match's InnerXml, so child markup comes back as text; it is null when nothing matches.
        /// </summary>
        public static string GetElementValueByTagName(this XmlElement xmlElement, string name, bool ignoreMultipleResult = false)
        {
            string tagValue = null;

            var elements = xmlElement.GetElementsByTagName(name).Cast<XmlElement>().ToArray();
            if (elements.Any())
            {
                if (elements.Length > 1 && !ignoreMultipleResult)
                    throw new Exception(string.Format("Foi encontrada mais que uma ocorrência para a tag {0}", name));

                tagValue = elements[0].InnerXml;
            }

            return tagValue;
        }

        /// <summary>
        /// Does nothing when no element matches, and throws before changing anything when there is
        /// more than one. InnerText replaces all children and escapes any markup in newValue.
        /// </summary>
        public static void EditElementValueByTagName(this XmlDocument xmlDoc, string name, string newValue)
        {
            var elements = xmlDoc.GetElementsByTagName(name).Cast<XmlElement>().ToArray();
            if (elements.Any())
            {
                if (elements.Length > 1)
                    throw new Exception(string.Format("Foi encontrada mais que uma ocorrência para a tag {0}", name));

                elements[0].InnerText = newValue;
            }
        }

        /// <summary>
        /// A null or empty string returns null without parsing.
        /// </summary>
        public static string GetElementValueByTagName(this string xmlString, string nodeName, string tagName)
        {
            if (string.IsNullOrEmpty(xmlString))
                return null;

            var doc = new XmlDocument();
            doc.LoadXml(xmlString);

            return GetElementValueByTagName(doc.DocumentElement, nodeName, tagName);
        }

        public static string GetElementValueByTagName(this XmlDocument xmlDoc, string nodeName, string tagName)
        {
            return GetElementValueByTagName(xmlDoc.DocumentElement, nodeName, tagName);
        }

        /// <summary>
        /// Only the first nodeName element is searched, and a repeated tagName inside it throws.
        /// </summary>
        public static string GetElementValueByTagName(this XmlElement xmlElement, string nodeName, string tagName)
        {
            string tagValue = null;

            var nodes = xmlElement.GetElementsByTagName(nodeName).Cast<XmlElement>().ToArray();
            if (nodes.Any())
            {
                tagValue = GetElementValueByTagName(nodes[0], tagName);
            }

            return tagValue;
        }

        /// <summary>
        /// Returns null when the attribute is absent.
        /// </summary>
        public static string GetAttributeValueByTagName(this XmlElement xmlElement, string name)
        {
            string attribValue = null;

            var node = xmlElement.Attributes[name];
            if (node != null)
            {
                attribValue = node.Value;
            }

            return attribValue;
        }

        public static string GetAttributeValueByTagName(this XmlDocument xmlDoc, string nodeName, string atributeName)
        {
            return GetAttributeValueByTagName(xmlDoc.DocumentElement, nodeName, atributeName);
        }

        /// <summary>
        /// Reads the attribute from the first nodeName element only, or returns null when there is
        /// none.
        /// </summary>
        public static string GetAttributeValueByTagName(this XmlElement xmlElement, string nodeName, string atributeName)
        {
            string atributeValue = null;

            var nodes = xmlElement.GetElementsByTagName(nodeName).Cast<XmlElement>().ToArray();
            if (nodes.Any())
            {
                atributeValue = GetAttributeValueByTagName(nodes[0], atributeName);
            }

            return atributeValue;
        }

        /// <summary>
        /// The third argument is used as the attribute name.
        /// </summary>
        public static string GetAttributeValueByTagName(this string xmlString, string nodeName, string tagName)
        {
            if (string.IsNullOrEmpty(xmlString))
                return null;

            var doc = new XmlDocument();
            doc.LoadXml(xmlString);

            return GetAttributeValueByTagName(doc.DocumentElement, nodeName, tagName);
        }

        /// <summary>
        /// Checks direct children only, with a case-sensitive match on the qualified name, and
        /// returns null when there is no match.
        /// </summary>
        public static XmlNode GetChildNode(this XmlNode xml, string name)
        {
            return xml.ChildNodes
                      .Cast<XmlNode>()
                      .Where(n => n.Name.Equals(name))
                      .FirstOrDefault();
        }

        /// <summary>
        /// Copies the node through OuterXml into a new document, so the result does not share nodes
        /// with the source.
        /// </summary>
        public static XmlDocument CreateXmlDeclaration(this XmlNode xmlNode, string version = "1.0", string encoding = "utf-8")
        {
            return CreateXmlDeclaration(xmlNode.OuterXml, version, encoding);
        }

        public static XmlDocument CreateXmlDeclaration(string xmlNode, string version = "1.0", string encoding = "utf-8")
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlNode);

            var xmlDeclaration = xmlDoc.CreateXmlDeclaration(version, encoding, null);
            var rootElement = xmlDoc.DocumentElement;

            xmlDoc.InsertBefore(xmlDeclaration, rootElement);

            return xmlDoc;
        }

        /// <summary>
        /// Changes xmlDoc in place and returns the same instance.
        /// </summary>
        public static XmlDocument CreateXmlDeclaration(XmlDocument xmlDoc, string version = "1.0", string encoding = "utf-8")
        {
            var xmlDeclaration = xmlDoc.CreateXmlDeclaration(version, encoding, null);
            var rootElement = xmlDoc.DocumentElement;

            xmlDoc.InsertBefore(xmlDeclaration, rootElement);

            return xmlDoc;
        }

        /// <summary>
        /// With no ValidationEventHandler, the first schema error throws, so the result is "OK" or
        /// the message of the first parse, schema-load or validation failure.
        /// </summary>
        public static string ValidateXML(string pXML, string pXSD)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(null, pXSD);
                settings.ValidationType = ValidationType.Schema;

                XmlReader doc = XmlReader.Create(new StringReader(pXML), settings);

                while (doc.Read()) ;


                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The handler stops validation errors from throwing, and each event overwrites vret, so
        /// only the last message is returned. Malformed XML still throws, and success returns "ok"
        /// in lowercase.
        /// </summary>
        public static string ValidateXMLArq(string xmlPath, string xsdPath)
        {
            var vret = "ok";

            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add("http://www.betha.com.br/e-nota-contribuinte-ws", xsdPath);

            settings.ValidationEventHandler += (s, e) =>
            {
                vret = $"{e.Severity}: {e.Message}";
            };
            using (var reader = XmlReader.Create(new StringReader(Files.ReaderFileTxt(xmlPath)), settings)) { while (reader.Read()) ; }
            return vret;
        }

        /// <summary>
        /// Uses a fixed target namespace. Any validation event throws out of the method through
        /// ValidationEventHandler, so "OK" comes back only when none is raised.
        /// </summary>
        public static string ValidateXMLArq3(string xmlPath, string xsdPath)
        {
            var schemas = new XmlSchemaSet();
            schemas.Add("http://www.betha.com.br/e-nota-contribuinte-ws", xsdPath);

            XDocument.Load(XmlReader.Create(xmlPath)).Validate(schemas, ValidationEventHandler);
            return "OK";
        }

        static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // TryParse of the literal "Error" always succeeds, so type is always Error and every
            // event, warnings included, throws with its message.
            XmlSeverityType type = Enum.TryParse<XmlSeverityType>("Error", out type) ? XmlSeverityType.Error : XmlSeverityType.Warning;

            if (type == XmlSeverityType.Error)
                throw new Exception(e.Message);
        }



        /// <summary>
        /// Loads the file into an XmlDocument first, so a load failure also comes back as the
        /// returned message instead of an exception.
        /// </summary>
        public static string ValidateXMLArq2(string xmlPath, string xsdPath)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(null, xsdPath);
                settings.ValidationType = ValidationType.Schema;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlPath);

                XmlReader doc = XmlReader.Create(new StringReader(xmlDoc.InnerXml), settings);

                while (doc.Read()) ;

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Removes only this exact declaration spelling before parsing, then serializes the rebuilt
        /// tree.
        /// </summary>
        public static string RemoveAllNamespaces(this string xmlDocument)
        {
            xmlDocument = xmlDocument.Replace(@"<?xml version=""1.0"" encoding=""utf-8""?>", "");

            return
                RemoveAllNamespaces(XElement.Parse(xmlDocument))
                    .ToString();
        }
        /// <summary>
        /// Leaf elements keep their value and copy their attributes as they are; elements with
        /// children keep only their local name and rebuilt children, so their attributes and text
        /// are dropped. Example: &lt;p:r xmlns:p="urn:t"&gt;&lt;p:v&gt;5&lt;/p:v&gt;&lt;/p:r&gt;
        /// becomes &lt;r&gt;&lt;v&gt;5&lt;/v&gt;&lt;/r&gt;.
        /// </summary>
        private static XElement RemoveAllNamespaces(XElement xmlDocument)
        {
            if (!xmlDocument.HasElements)
            {
                XElement xElement = new XElement(xmlDocument.Name.LocalName);
                xElement.Value = xmlDocument.Value;

                foreach (XAttribute attribute in xmlDocument.Attributes())
                    xElement.Add(attribute);

                return xElement;
            }
            return new XElement(xmlDocument.Name.LocalName, xmlDocument.Elements().Select(el => RemoveAllNamespaces(el)));
        }

    }
}
