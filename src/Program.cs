/*
 * Runs an XSLT stylesheet over an XML model and writes the result to a target file from the
 * command line. Main checks the arguments and exits with code 1 on bad usage or 2 on any failure.
 * ExecuteTransform turns trailing name/value pairs into stylesheet parameters, exposes the shared
 * extension object under a namespace, and buffers output before writing. XmlNodeConfigSection
 * returns the raw configuration node.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Configuration;

namespace WelmeTra.CodeGen
{
	public class XmlNodeConfigSection : IConfigurationSectionHandler
	{
		public object Create(object parent, object configContext, XmlNode section)
		{
			return section;
		}
	}

	class Program
	{
		static private XsltExtension _extension = null;

		static void Main(string[] args)
		{
			_extension = new XsltExtension();

			// Needs model, transform and target plus whole pairs: five arguments pass, four fail.
			if (args.Length < 3 || (args.Length - 3) % 2 != 0)
			{
				Console.WriteLine("CodeGen model transform target [name value]*");
				Environment.Exit(1);
			}

			string source = args[0];
			string transform = args[1];
			string target = args[2];

			string[] arguments = new string[args.Length - 3];
			for (int index = 3; index < args.Length; index++) arguments[index-3] = args[index];

			try
			{
				ExecuteTransform(source, transform, target, arguments);
			}
			catch (Exception exception)
			{
				Console.WriteLine("xslt failed");
				Console.WriteLine(exception.Message);
				Console.WriteLine(exception.StackTrace);
				Environment.Exit(2);
			}
		}

		static private void ExecuteTransform(string source, string transform, string target, params string[] arguments)
		{
			XslCompiledTransform xpathTransform = new XslCompiledTransform();
			xpathTransform.Load(transform);

			MemoryStream xpathStream = new MemoryStream();

			string key = null;

			XsltArgumentList list = new XsltArgumentList();

			if (arguments.Length > 0)
			{
				foreach ( string value in arguments )
				{
					if ( key == null )
					{
						key = value;
					}
					else
					{
						list.AddParam(key, "", value);
						key = null;
					}
				}
				// A name left without a value is passed as an empty string.
				if ( key != null ) list.AddParam(key, "", "");
			}

			list.AddExtensionObject("urn:WelmeTra", _extension);

			// Output goes to memory first, so a failed transform leaves any existing target
			// unchanged.
			xpathTransform.Transform(source, list, xpathStream);

			xpathStream.Position = 0;

			if (File.Exists(target))
			{
				// Clears attributes such as read-only so the truncating open can succeed.
				File.SetAttributes(target, FileAttributes.Normal);
				FileStream xpathFileStream = new FileStream(target, FileMode.Truncate);
				xpathStream.WriteTo(xpathFileStream);
				xpathFileStream.Flush();
				xpathFileStream.Close();
			}
			else
			{
				FileStream xpathFileStream = new FileStream(target, FileMode.Create);
				xpathStream.WriteTo(xpathFileStream);
				xpathFileStream.Flush();
				xpathFileStream.Close();
			}
		}
	}
}
