/*
 * Treats two MethodInfo objects as equal when their names match by ordinal, case-sensitive
 * comparison, so overloads count as one.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.Injection
{
    internal class MethodInfoEqualityComparer : IEqualityComparer<
      MethodInfo>
    {
        public bool Equals(MethodInfo method1, MethodInfo method2)
        {
            return method1.Name.Equals(method2.Name);
        }

        public int GetHashCode(MethodInfo method)
        {
            return method.Name.GetHashCode();
        }
    }
}
