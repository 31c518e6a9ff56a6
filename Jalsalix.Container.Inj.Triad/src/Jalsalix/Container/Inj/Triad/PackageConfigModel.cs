/*
 * Holds one package configuration entry that Newtonsoft.Json reads or writes, with each property
 * mapped to a camelCase JSON key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jalsalix.Container.Inj.Triad
{
    public class PackageConfigModel
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "assemblyName")]
        public string AssemblyName { get; set; }

        [JsonProperty(PropertyName = "typeName")]
        public string TypeName { get; set; }

        [JsonProperty(PropertyName = "method")]
        public string Method { get; set; }

        /// <summary>
        /// Maps a JSON object whose values are booleans. The property stays null when the key is
        /// absent.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public Dictionary<string, bool> Params { get; set; }
    }
}
