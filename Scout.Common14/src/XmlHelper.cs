/*
 * Extension helpers that check text for well-formed XML, deserialize it into an object, and write
 * a document back out indented; failures end in false or default(T) rather than an exception.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using System.IO;

namespace Scout.Common14 {
	public static class XmlHelper {

		public static Boolean IsXml(this String xml) {
			// Text that fails IsRelevant is rejected without parsing; a parse failure is traced
			// and reported as false.
			if (xml.IsRelevant()) {

				try {
					XDocument.Parse(xml);
					return true;
				} catch (Exception exc) {
                    exc.Trace();
					return false;
				}

			} else {
				return false;
			}
		}

		/// <summary>
		/// rootElementName replaces the root element name the serializer expects for T; a document
		/// whose root doesn't match, or any other failure, yields default(T), which is null for
		/// reference types.
		/// </summary>
		public static T ToObject<T>(String xml, String rootElementName) {
			var ret = default(T);

			try {
				using (var stream = new StringReader(xml)) {
					using (var reader = new XmlTextReader(stream)) {
						try {
							var xmlRoot = new System.Xml.Serialization.XmlRootAttribute();
							xmlRoot.ElementName = rootElementName;
							var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T), xmlRoot);
							ret = (T)serializer.Deserialize(reader);
						} catch (InvalidOperationException) {
							return ret;
						}
					}
				}
			} catch (Exception) {
			}

			return ret;
		}

		public static String Beautify(this XmlDocument doc) {
			StringBuilder sb = new StringBuilder();

			// Two-space indent, CRLF line breaks and each attribute on a line of its own.
			XmlWriterSettings settings = new XmlWriterSettings() {
				OmitXmlDeclaration = false,
				Encoding = Encoding.UTF8,
				Indent = true,
				IndentChars = "  ",
				NewLineChars = "\r\n",
				NewLineOnAttributes = true,
				NewLineHandling = NewLineHandling.Replace
			};

			using (XmlWriter writer = XmlWriter.Create(sb, settings)) {
				doc.Save(writer);
			}

			return sb.ToString();
		}

	}

}
