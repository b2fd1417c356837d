using System;

namespace MainData.Classes
{
    /// <summary>A product's id, user CLSID and GUID as resolved from the supported-product tables; id 0 means not supported.</summary>
    public class ServerProductSend
    {
        public int Id { get; set; }
        public Guid CLSID { get; set; }
        public Guid GUID { get; set; }

        public ServerProductSend(int id, Guid clsid, Guid? guid)
        {
            Id = id;
            CLSID = clsid;
            GUID = guid ?? Guid.Empty;
        }
    }
}
