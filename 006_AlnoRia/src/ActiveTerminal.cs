/*
 * Holds one terminal that ZALVOTRA reports as initialised: its PosID and the port its requests go
 * to.
 */
namespace AlnoRia
{
    internal class ActiveTerminal
    {
        public string PosID
        {
            get;
            set; 
        }

        public int RequestPort
        {
            get;
            set;
        }

        public bool ButtonEnabled
        {
            get;
            set;
        }
        
        public ActiveTerminal(string posID, int reqPort)
        {
            PosID = posID;
            RequestPort = reqPort;
            // Each new terminal starts enabled.
            ButtonEnabled = true;
        }
    }
}
