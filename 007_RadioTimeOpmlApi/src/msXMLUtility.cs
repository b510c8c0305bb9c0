using System;
using System.Xml;
using System.Xml.Schema;

class msXMLUtility
{
	public static NanoXMLDocument xmlToNanoXMLDocument(string strData)
	{
		NanoXMLDocument ret = null;
		// Returns null when validation fails or parsing throws anything, and the caller cannot
		// tell which of the two happened.
		if (IsValidXhtml(strData))
		{
			try
			{
				ret = new NanoXMLDocument(strData);

			}
			catch (XMLParsingException)
			{

			}
			catch (Exception)
			{

			}
		}
		return ret;
	}

	public static bool IsValidXhtml(string text)
	{
		bool errored = false;
		using (XmlValidatingReader reader = new XmlValidatingReader(text, XmlNodeType.Element, new XmlParserContext(null, new XmlNamespaceManager(new NameTable()), null, XmlSpace.None)))
		{
			// Setting the resolver to null stops external DTDs and entities from being fetched.
			reader.XmlResolver = null;
			reader.ValidationEventHandler += delegate(object sender, ValidationEventArgs e)
			{
                errored = e.Severity == XmlSeverityType.Error;
			};


			// Reading to the end is what raises the validation events; text that is not well-formed
			// XML throws instead, and is not valid either.
			try
			{
				while (reader.Read())
				{
				}
			}
			catch (XmlException)
			{
				errored = true;
			}
			reader.Close();
		}
		return !errored;
	}
}
