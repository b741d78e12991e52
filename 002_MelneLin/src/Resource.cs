namespace MelneLin{ 
    /// <summary>
    /// Empty subclass that exposes the Android resource constants under the MelneLin namespace.
    /// </summary>
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant 
    {
        public Resource()
        {
        }
    }
}
