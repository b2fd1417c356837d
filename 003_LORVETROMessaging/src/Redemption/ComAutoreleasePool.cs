using System.Runtime.InteropServices;

namespace LORVETRO.Messaging.Redemption
{
    public static class ComAutoreleasePool
    {
        /// <summary>Releases a COM object at once; null and managed objects are left alone.</summary>
        public static void ReleaseComObject(object obj)
        {
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.ReleaseComObject(obj);
            }
        }
    }
}
