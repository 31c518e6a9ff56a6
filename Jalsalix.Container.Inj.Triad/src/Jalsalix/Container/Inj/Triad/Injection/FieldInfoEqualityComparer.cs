/*
 * Treats two FieldInfo objects as equal when their names match by ordinal, case-sensitive
 * comparison, whatever their declaring or field types.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    internal class FieldInfoEqualityComparer : IEqualityComparer<
      FieldInfo>
    {
        public bool Equals(FieldInfo field1, FieldInfo field2)
        {
            return field1.Name.Equals(field2.Name);
        }

        public int GetHashCode(FieldInfo field)
        {
            return field.Name.GetHashCode();
        }
    }
}
