/*
 * Wraps objects in SOAP envelopes and unwraps replies. ToXml serializes an object with
 * XmlSerializer, keeps only the inner XML of its root, and nests it in soap:Envelope, soap:Body,
 * the outer element and the inner element. Read expects the same shape and deserializes the inner
 * element as a root with the inner name. Both catch every exception and return null or default
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Newtonsoft.Json;

namespace Scout.Common14.Micros
{
    public static class SoapHelper
    {
        /// <summary>
        /// A serializer built with a root attribute is not cached by the framework, and each one
        /// emits an assembly, so one is kept per type and root name.
        /// </summary>
        private static readonly Dictionary<Tuple<Type, string>, XmlSerializer> Serializers = new Dictionary<Tuple<Type, string>, XmlSerializer>();

        public static T Read<T>(string data, string outerName, string inerName)
        {
            try
            {
                if (data.IsRelevant())
                {
                    XmlDocument xDoc = new XmlDocument();
                    // A null resolver stops the document from loading external DTDs or entities.
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(data);

                    // The lookup uses the literal qualified name, so it only matches a body
                    // element written with the soap prefix.
                    var bodyList = xDoc.GetElementsByTagName("soap:Body");
                    if (bodyList.Count > 0)
                    {
                        System.Xml.XmlNode bodyNode = bodyList[0];
                        // The outer element must hold exactly one child, named as the inner name;
                        // any other shape falls through to default.
                        if (bodyNode.ChildNodes.Count > 0 &&
                            bodyNode.ChildNodes[0].Name == outerName &&
                            bodyNode.ChildNodes[0].ChildNodes.Count == 1 &&
                            bodyNode.ChildNodes[0].ChildNodes[0].Name == inerName)
                        {
                            XmlNode payloadNode = bodyNode.ChildNodes[0].ChildNodes[0];

                            using (var stringReader = new StringReader(payloadNode.OuterXml))
                            {
                                using (XmlTextReader reader = new XmlTextReader(stringReader))
                                {
                                    // With namespace handling off, element names are matched as
                                    // written, so the serializer does not need the reply's
                                    // namespace URIs.
                                    reader.Namespaces = false;
                                    XmlSerializer serializer;
                                    // The cache dictionary is not thread-safe, so lookup and
                                    // insert run under one lock.
                                    lock (Serializers)
                                    {
                                        var key = Tuple.Create(typeof(T), inerName);
                                        if (!Serializers.TryGetValue(key, out serializer))
                                        {
                                            Serializers[key] = serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(inerName));
                                        }
                                    }
                                    return (T)serializer.Deserialize(reader);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { }
            // Reached on empty input, an unexpected shape or any exception, giving null for
            // reference types.
            return default(T);
        }

        public static string ToXml<T>(T data, string outerName, string innerName) where T : new()
        {
            try
            {
                var js = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                string xmlString = "";
                XmlDocument doc = new XmlDocument();

                StringBuilder dataStr = new StringBuilder();
                XmlSerializer ser = new XmlSerializer(typeof(T));
                var settings = new XmlWriterSettings()
                {
                    Indent = true,
                    NewLineOnAttributes = true,
                };
                using (var writer = XmlWriter.Create(dataStr, settings))
                {
                    ser.Serialize(writer, data);
                    xmlString = dataStr.ToString();
                    // The builder is cleared so the final envelope can be written into it.
                    dataStr.Remove(0, dataStr.Length);
                }


                doc.LoadXml(xmlString);
                // ChildNodes[0] is the XML declaration the writer emits, so [1] is the root;
                // InnerXml keeps only its children, for example a root holding CheckNumber 5
                // yields just the CheckNumber element.
                xmlString = doc.ChildNodes[1].InnerXml;



                string finalStr = "";
                finalStr += "<?xml version=\"1.0\" standalone=\"no\"?>";
                finalStr += "<soap:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'>";
                finalStr += "<soap:Body>";
                finalStr += "  <" + outerName + ">";
                finalStr += "    <" + innerName + ">";
                finalStr += "      " + xmlString;
                finalStr += "    </" + innerName + ">";
                finalStr += "  </" + outerName + ">";
                finalStr += "</soap:Body>";
                finalStr += "</soap:Envelope>";

                // Reloading parses the assembled string, and writing it with empty indent and
                // newline strings yields the whole envelope on one line.
                doc.LoadXml(finalStr);
                using (var writer = XmlWriter.Create(dataStr, new XmlWriterSettings()
                {
                    OmitXmlDeclaration = false,
                    Encoding = Encoding.UTF8,
                    Indent = false, // => generate No identeted => No NewLine too
                    IndentChars = string.Empty,
                    NewLineChars = string.Empty,
                    NewLineOnAttributes = true,
                    NewLineHandling = NewLineHandling.Replace,
                }))
                {
                    doc.WriteTo(writer);
                    writer.Flush();
                    return dataStr.ToString();
                }
            }
            catch (Exception ex) { }
            // Returned on any serialization or parse failure; the caller still posts the result.
            return null;
        }
    }
}
