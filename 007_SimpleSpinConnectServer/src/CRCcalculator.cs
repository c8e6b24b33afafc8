using System;
using System.Text;

namespace SimpleSpinConnectServer
{
    /// <summary>
    /// CRC på RS232 meddelelser: CRC-16 (polynomium 0x1021, start 0xFFFF) over alle tegn til og med
    /// sidste ";" i ISO-8859-15, tilføjet som decimal tal efterfulgt af ";".
    /// </summary>
    class CRCcalculator
    {
        public void calcCRC(ref string message)
        {
            byte[] data = Encoding.GetEncoding("ISO-8859-15").GetBytes(message);
            int crc = 0xFFFF;

            foreach (byte b in data)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    { crc = ((crc << 1) ^ 0x1021) & 0xFFFF; }
                    else
                    { crc = (crc << 1) & 0xFFFF; }
                }
            }
            message = message + crc + ";";
        }
    }
}
