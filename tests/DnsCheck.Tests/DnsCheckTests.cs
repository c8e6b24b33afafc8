using System;
using System.Reflection;
using DnsCheck;
using Xunit;

namespace DnsCheck.Tests
{
    public class DnsCheckTests
    {
        static int CheckOneDNS(string host, string expected)
        {
            MethodInfo m = typeof(Program).GetMethod("CheckOneDNS", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)m.Invoke(null, new object[] { host, expected });
        }

        [Fact]
        public void DnsCheck_TakesExpectedAddressFromSettingElseFromCode()
        {
            // App.config: localhost = 127.0.0.1, so the literal passed in is not used.
            Assert.Equal(0, CheckOneDNS("localhost", "203.0.113.10"));
            // No setting for this name: the literal passed in stays the expected address.
            Assert.Equal(0, CheckOneDNS("127.0.0.1", "127.0.0.1"));
            Assert.Equal(2, CheckOneDNS("127.0.0.1", "203.0.113.10"));
        }

        // The time response as Main parses it: container from offset 4, then the APACS message.
        static int ParseTimeResponse(byte[] buf, ref string text)
        {
            TLVstuff tlv = new TLVstuff();
            TLVstuff.TLV_element baseElement = new TLVstuff.TLV_element();
            tlv.BaseElem = baseElement;
            tlv.TLV_parse_container(buf, 4, ref baseElement);
            tlv.APACS_parse(buf);
            return tlv.APACS_Time_Response_validate(ref text);
        }

        static byte[] TimeResponse(byte actionCode)
        {
            byte[] buf = new byte[2048];
            byte[] reply = { 0x41, 0x36, 0x30, 0x31, 0xE0, 0x0E, 0xC0, 0x02, 0x00, 0x15, 0xC1, 0x04, 0x30, 0x38, 0x31, 0x34,
                0xC2, 0x02, 0x08, 0x52, 0x30, 0x38, 0x31, 0x34, 0x00, 0x1A, 0x00, 0x00, 0x02, 0x00, 0x00, 0x00,
                0x10, 0x42, 0x05, 0x12, 0x18, 0x04, 0x08, actionCode, 0x00 };
            reply.CopyTo(buf, 0);
            return buf;
        }

        [Fact]
        public void ApacsTimeResponse_GoodAcceptedRefusedOrEmptyRejected()
        {
            string text = "";
            Assert.Equal(1, ParseTimeResponse(TimeResponse(0x80), ref text));
            Assert.Equal("12/18 10:42:05 GMT 0408 Summer", text);

            text = "";
            Assert.Equal(0, ParseTimeResponse(TimeResponse(0x81), ref text));
            Assert.Equal(0, ParseTimeResponse(new byte[2048], ref text));
        }
    }
}
