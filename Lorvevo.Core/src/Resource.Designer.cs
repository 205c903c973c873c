#pragma warning disable 1591

namespace Lorvevo.Core {
    
    
    /// <summary>
    ///  Wrapper to work around limitations in the tools for the Resource class.
    ///  This class allows the reference assemblies to successfully reference this class
    ///  as a base class, but allows the actual implementation to be overridden as needed.
    /// </summary>
    public  class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
        public Resource() {
        }
    }
}
#pragma warning restore 1591
