/*
 * A plain value type holding one Plug and Play device's ID, name, description, service, status,
 * vendor and product IDs, and class GUID.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Common
{
    public struct PnPEntityInfo
    {
        public string PNPDeviceID;
        public string Name;
        public string Description;
        public string Service;
        public string Status;
        public ushort VendorID;
        public ushort ProductID;
        public Guid ClassGuid;
    }
}
