/*
 * Extension helpers used by CrossDomainObjectLoader to list an assembly's types and to match
 * assembly names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Jalsalix.Container.Inj.Triad.XDomain
{
    public static class AssemblyLoadExtensions
    {
        public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, those that did load are still returned.
                return e.Types.Where(t => t != null);
            }
        }
    }

    public static class AssemblyNameExtensions
    {
        public static int Compare(this AssemblyName name1, AssemblyName name2)
        {
            var parts1 = new List<string>(name1.FullName.Split(','));
            var parts2 = new List<string>(name2.FullName.Split(','));

            var cmp = parts1.Zip(parts2, (p1, p2) =>
            {
                var _p1 = p1; if (p1.EndsWith(".dll")) _p1 = p1.Substring(0, p1.Length - 4);
                var _p2 = p2; if (p2.EndsWith(".dll")) _p2 = p2.Substring(0, p2.Length - 4);

                if (_p1 == _p2)
                {
                    return 1;
                }

                return 0;
            });

            // A mismatched first segment (the simple name) returns 0 regardless of later matches;
            // otherwise the result is the count of equal segments.
            if (cmp.Count() > 0 && cmp.First() == 0)
            {
                return 0;
            }
            
            return cmp.Sum();
        }
    }
}
