/*
 * Plain settable record of a class name, namespace and location, with no behaviour.
 */
namespace Jalsalix.Utility
{
    public class FeatureAssembly
    {
        public string ClassName { get; set; }
        public string Namespace { get; set; }
        public string Location { get; set; }
        public FeatureAssembly() { }
    }
}
