/*
 * Contract for a config store: Init picks the backing file, then values are read and written by
 * element name.
 */
using System.Collections.Generic;
namespace Jalsalix.VersionSwitcher.ConfigOperations
{
	public interface IConfigOperationsWrapper
	{
		void Init(string folder, string configName);
		string GetValue(string name);
		Dictionary<string, string> GetKeyValues(string elementName, string keyName);
		void SetValue(string name, string value);
	}
}
