using System;

namespace PointTerminal
{
    /// <summary>
    /// Result and error of an administration function as the driver returned them.
    /// </summary>
    public class FlexAdminData : EventArgs
    {
        public uint Result { get; set; }
        public uint Error { get; set; }
    }
}
