using System;

namespace PointTerminal
{
    /// <summary>
    /// Result of load, unload, connect, open, close and disconnect; 0 is success.
    /// </summary>
    public class FlexTermResult : EventArgs
    {
        public uint Result { get; set; }
    }
}
