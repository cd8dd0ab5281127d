using System.Configuration;
using System.Xml;
using System.Xml.XPath;

namespace WelmeTra.CodeGen
{
	/// <summary>
	/// Extension object of the namespace urn:WelmeTra, handed to every stylesheet.
	/// </summary>
	public class XsltExtension
	{
		/// <summary>
		/// The named section of the program's config file, as a node-set.
		/// </summary>
		public XPathNodeIterator GetSection(string name)
		{
			XmlNode section = (XmlNode)ConfigurationManager.GetSection(name);
			return section.CreateNavigator().Select(".");
		}
	}
}
