/*
 * Keeps config values as child elements of one root element in an XML file named after the config.
 * Init only sets the path, and it creates a file with an empty root element when none exists.
 * Every read or write then reloads the whole file through GetRootElement, and SetValue saves at
 * once, so Init must run before any other call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Jalsalix.VersionSwitcher.ConfigOperations
{
	public class XConfigOperationsWrapper : IConfigOperationsWrapper
	{
		private string rootElementName;
		private XDocument document;
		private string path;

		public void Init(string folder, string configName)
		{
			path = Path.Combine(folder, configName + ".xml");
			rootElementName = configName;

			if (!File.Exists(path))
			{
				Directory.CreateDirectory(folder);
				document = new XDocument(new XElement(rootElementName));
				Save();
			}
		}

		public string GetValue(string name)
		{
			var element = GetRootElement().Elements(name).FirstOrDefault();
			if (element == null)
			{
				return null;
			}

			return element.Value;
		}

		public Dictionary<string, string> GetKeyValues(string elementName, string keyName)
		{

			var rootElement = GetRootElement();

			// Elements without the key attribute are skipped, and two elements with the same key
			// value make ToDictionary throw.
			return rootElement.Elements(elementName).Where(x => x.Attributes(keyName).Any())
				.ToDictionary(x => x.Attributes(keyName).First().Value, x => x.Value);
		}

		public void SetValue(string name, string value)
		{
			var rootElement = GetRootElement();
			var element = rootElement.Elements(name).FirstOrDefault();
			if(element == null)
			{
				element = new XElement(name);
				rootElement.Add(element);
			}

			element.Value = value;
			Save();
		}

		private void Save()
		{
			document.Save(path);
		}

		private XElement GetRootElement()
		{
			// The file is reloaded on every call, so outside edits are picked up and document
			// holds what Save writes back.
			document = XDocument.Load(path);
			if (document.Root == null || document.Root.Name != rootElementName)
			{
				throw new Exception(string.Format("Config is corrupted. Root node <{0}> not found.", rootElementName));
			}

			return document.Root;
		}
	}
}
