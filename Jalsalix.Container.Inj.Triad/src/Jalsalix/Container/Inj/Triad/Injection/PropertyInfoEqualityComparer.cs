/*
 * Treats two PropertyInfo objects as equal when their names match by ordinal, case-sensitive
 * comparison, whatever their types or indexers.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    internal class PropertyInfoEqualityComparer : IEqualityComparer<
      PropertyInfo>
    {
        public bool Equals(PropertyInfo prop1, PropertyInfo prop2)
        {
            return prop1.Name.Equals(prop2.Name);
        }

        public int GetHashCode(PropertyInfo prop)
        {
            return prop.Name.GetHashCode();
        }
    }
}
