using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace C1.Util.Xml.Serialization
{
	/// <summary>
	/// Writes objects as XML and reads them back, through System.Xml.Serialization.
	/// </summary>
	internal class Serializer
	{
		/// <summary>
		/// Writes obj to the stream; namespaces may be null or an XmlSerializerNamespaces.
		/// </summary>
		public void Serialize(Stream stream, object obj, object namespaces)
		{
			XmlTextWriter writer = null;
			Serialize(stream, obj, namespaces, ref writer);
			writer.Flush();
		}

		/// <summary>
		/// Writes obj through writer, creating it on the stream when it is null; the caller closes
		/// it.
		/// </summary>
		public void Serialize(Stream stream, object obj, object namespaces, ref XmlTextWriter writer)
		{
			if (writer == null)
				writer = new XmlTextWriter(stream, new UTF8Encoding(false));
			new XmlSerializer(obj.GetType()).Serialize(writer, obj, namespaces as XmlSerializerNamespaces);
			writer.Flush();
		}

		/// <summary>
		/// Reads an object of the type from the stream; zero bytes after the XML are ignored.
		/// </summary>
		public object Deserialize(Stream stream, Type type)
		{
			string text = new StreamReader(stream, Encoding.UTF8).ReadToEnd().TrimEnd('\0');
			return new XmlSerializer(type).Deserialize(new StringReader(text));
		}
	}
}
