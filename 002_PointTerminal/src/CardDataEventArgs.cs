using System;

namespace PointTerminal
{
    /// <summary>
    /// The card the terminal read, handed to the POS for acceptance. CardType is the FLX_CARDTYPE
    /// name, e.g. "OTHER_CARD".
    /// </summary>
    public class CardDataEventArgs : EventArgs
    {
        public string CardNumber { get; set; }
        public string CardGroup { get; set; }
        public string CardType { get; set; }
        public string Hash1 { get; set; }
        public string Hash2 { get; set; }
        public string Hash3 { get; set; }
        public string Hash4 { get; set; }
        public string Hash5 { get; set; }
        public string Hash6 { get; set; }
        public string Hash7 { get; set; }
        public string Hash8 { get; set; }
        public string Hash9 { get; set; }
        public string Hash10 { get; set; }
    }
}
