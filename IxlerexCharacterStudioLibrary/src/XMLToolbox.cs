using System;
using System.IO;
using System.Xml.Serialization;

namespace IxlerexCharacterStudioLibrary
{
	/// <summary>
	/// Reads objects of one root type from XML files.
	/// </summary>
	public class XMLToolbox
	{
		public delegate void XmlLoadError(Exception e, string stPath);
		public delegate void XmlSaveError(Exception e, string stPath);
		public event XmlLoadError OnXmlLoadError;
		public event XmlSaveError OnXmlSaveError;

		private XmlSerializer serializer;

		public XMLToolbox(Type rootType) : this(rootType, new Type[0])
		{
		}

		/// <summary>
		/// The extra types are the ones the serializer must know besides the root type's own.
		/// </summary>
		public XMLToolbox(Type rootType, Type[] extraTypes)
		{
			serializer = new XmlSerializer(rootType, extraTypes);
		}

		/// <summary>
		/// Returns the object read from the file, or raises OnXmlLoadError and returns null when
		/// the file can't be read.
		/// </summary>
		public object LoadXML(string stPath)
		{
			try
			{
				using (FileStream stream = File.OpenRead(stPath))
				{
					return serializer.Deserialize(stream);
				}
			}
			catch (Exception e)
			{
				if (OnXmlLoadError != null)
				{
					OnXmlLoadError(e, stPath);
				}
				return null;
			}
		}
	}
}
