using Android.Runtime;

namespace MAUI.GoogleChartsView
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
        
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
