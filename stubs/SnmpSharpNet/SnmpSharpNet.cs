// Stand-in for the SnmpSharpNet library (not served by any registry here): only the members
// ZALVOTRA calls. TrapAgent.SendV1Trap BER-encodes a real SNMPv1 Trap-PDU and sends it over UDP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SnmpSharpNet
{
    public abstract class AsnType
    {
        internal abstract byte[] Encode();

        internal static byte[] Tlv(byte tag, byte[] value)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(tag);
            int len = value.Length;
            if (len < 0x80) ms.WriteByte((byte)len);
            else if (len < 0x100) { ms.WriteByte(0x81); ms.WriteByte((byte)len); }
            else { ms.WriteByte(0x82); ms.WriteByte((byte)(len >> 8)); ms.WriteByte((byte)len); }
            ms.Write(value, 0, len);
            return ms.ToArray();
        }

        internal static byte[] Integer(byte tag, long v)
        {
            List<byte> b = new List<byte>();
            do { b.Insert(0, (byte)v); v >>= 8; } while (v != 0 && v != -1);
            if (v == 0 && (b[0] & 0x80) != 0) b.Insert(0, 0);
            if (v == -1 && (b[0] & 0x80) == 0) b.Insert(0, 0xFF);
            return Tlv(tag, b.ToArray());
        }

        internal static byte[] Concat(params byte[][] parts)
        {
            MemoryStream ms = new MemoryStream();
            foreach (byte[] p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }
    }

    public class Oid : AsnType
    {
        private readonly uint[] arcs;

        public Oid(string value)
        {
            arcs = Array.ConvertAll(value.Trim('.').Split('.'), uint.Parse);
            if (arcs.Length < 2) throw new ArgumentException("Oid needs at least two arcs: " + value);
        }

        internal override byte[] Encode()
        {
            List<byte> b = new List<byte> { (byte)(arcs[0] * 40 + arcs[1]) };
            for (int i = 2; i < arcs.Length; i++)
            {
                uint v = arcs[i];
                List<byte> sub = new List<byte> { (byte)(v & 0x7F) };
                for (v >>= 7; v != 0; v >>= 7) sub.Insert(0, (byte)(0x80 | (v & 0x7F)));
                b.AddRange(sub);
            }
            return Tlv(0x06, b.ToArray());
        }
    }

    public class OctetString : AsnType
    {
        private readonly byte[] data;

        public OctetString(string value) { data = Encoding.UTF8.GetBytes(value); }

        internal override byte[] Encode() { return Tlv(0x04, data); }
    }

    public class IpAddress : AsnType
    {
        private readonly System.Net.IPAddress address;

        public IpAddress() : this("0.0.0.0") { }

        public IpAddress(string value) { address = System.Net.IPAddress.Parse(value); }

        internal System.Net.IPAddress ToIPAddress() { return address; }

        internal override byte[] Encode() { return Tlv(0x40, address.GetAddressBytes()); }
    }

    public class VbCollection
    {
        private readonly List<byte[]> varbinds = new List<byte[]>();

        public void Add(Oid oid, AsnType value)
        {
            varbinds.Add(AsnType.Tlv(0x30, AsnType.Concat(oid.Encode(), value.Encode())));
        }

        internal byte[] Encode() { return AsnType.Tlv(0x30, AsnType.Concat(varbinds.ToArray())); }
    }

    public class TrapAgent
    {
        /// <summary>Sends an SNMPv1 trap (version 0, Trap-PDU tag 0xA4) to receiver:port over UDP.</summary>
        public void SendV1Trap(IpAddress receiver, int receiverPort, string community, Oid senderSysObjectID,
            IpAddress senderIpAdress, int genericTrap, int specificTrap, uint senderUpTime, VbCollection varList)
        {
            byte[] pdu = AsnType.Tlv(0xA4, AsnType.Concat(senderSysObjectID.Encode(), senderIpAdress.Encode(),
                AsnType.Integer(0x02, genericTrap), AsnType.Integer(0x02, specificTrap),
                AsnType.Integer(0x43, senderUpTime), varList.Encode()));
            byte[] message = AsnType.Tlv(0x30, AsnType.Concat(AsnType.Integer(0x02, 0),
                AsnType.Tlv(0x04, Encoding.ASCII.GetBytes(community)), pdu));
            using (UdpClient udp = new UdpClient())
            {
                udp.Send(message, message.Length, new System.Net.IPEndPoint(receiver.ToIPAddress(), receiverPort));
            }
        }
    }
}
