/*
 * Tests for DnsCheck's Program.CheckOneDNS and for TLVstuff parsing. CheckOneDNS is reached by
 * reflection with console output captured, so each test sees both the returned code and the
 * printed line. The TLV tests build byte buffers and parse the container from offset 4. They then
 * either validate an APACS time response or look tags up starting from BaseElem.
 */
using System;
using System.Reflection;
using DnsCheck;
using Xunit;

namespace DnsCheck.Tests
{
    public class DnsCheckTests
    {
        // CheckOneDNS's result and the line it prints.
        static string CheckOneDNS(string host, string expected, out int result)
        {
            // CheckOneDNS is private static, so it is found by reflection. Console.Out is swapped
            // for a StringWriter and put back in finally, so output stays captured for no later
            // test even if Invoke throws.
            MethodInfo m = typeof(Program).GetMethod("CheckOneDNS", BindingFlags.NonPublic | BindingFlags.Static);
            System.IO.TextWriter stdout = Console.Out;
            System.IO.StringWriter line = new System.IO.StringWriter();
            Console.SetOut(line);
            try { result = (int)m.Invoke(null, new object[] { host, expected }); }
            finally { Console.SetOut(stdout); }
            return line.ToString();
        }

        [Fact]
        public void DnsCheck_TakesExpectedAddressFromSettingElseFromCode()
        {
            int result;
            // App.config: localhost = 203.0.113.99, so the literal passed in is not used.
            Assert.Contains("lookup DNS IP:203.0.113.99,", CheckOneDNS("localhost", "203.0.113.10", out result));
            // Both lookups return 2, so only the printed address tells the setting apart from the
            // literal.
            Assert.Equal(2, result);
            // No setting for this name: the literal passed in stays the expected address.
            Assert.Contains("lookup DNS IP:203.0.113.10,", CheckOneDNS("127.0.0.1", "203.0.113.10", out result));
            Assert.Equal(2, result);
        }

        // The time response as Main parses it: container from offset 4, then the APACS message.
        static int ParseTimeResponse(byte[] buf, ref string text)
        {
            TLVstuff tlv = new TLVstuff();
            TLVstuff.TLV_element baseElement = new TLVstuff.TLV_element();
            tlv.BaseElem = baseElement;
            tlv.TLV_parse_container(buf, 4, ref baseElement);
            tlv.APACS_parse(buf);
            // Validate returns 1 and writes the time text for an accepted reply. It returns 0 for
            // a refused action code or an all-zero buffer, as the test below checks.
            return tlv.APACS_Time_Response_validate(ref text);
        }

        static byte[] TimeResponse(byte actionCode, int size = 2048)
        {
            // The reply is copied to the start of a zero-filled buffer. The default size of 2048
            // leaves trailing zero bytes; 41, the reply's own length, leaves none.
            byte[] buf = new byte[size];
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
            // The reply alone, ending right after the APACS message that C0 counts with its type.
            Assert.Equal(1, ParseTimeResponse(TimeResponse(0x80, 41), ref text));

            text = "";
            Assert.Equal(0, ParseTimeResponse(TimeResponse(0x81), ref text));
            // A buffer of zeros holds no reply at all and also yields 0.
            Assert.Equal(0, ParseTimeResponse(new byte[2048], ref text));
        }

        [Fact]
        public void TlvContainer_MultiByteTagAndLongFormLengthReadWhole()
        {
            // E0 holding DF01 (two-byte tag), C1 with the length as 81 04, and C2.
            byte[] buf = { 0x41, 0x36, 0x30, 0x31, 0xE0, 0x0F, 0xDF, 0x01, 0x01, 0x07,
                0xC1, 0x81, 0x04, 0x30, 0x38, 0x31, 0x34, 0xC2, 0x02, 0x08, 0x52 };
            TLVstuff tlv = new TLVstuff();
            TLVstuff.TLV_element e = new TLVstuff.TLV_element();
            // Find starts its search from BaseElem, so BaseElem must be the element the container
            // parse fills by ref.
            tlv.BaseElem = e;
            tlv.TLV_parse_container(buf, 4, ref e);
            Assert.Equal(new byte[] { 0x07 }, Find(tlv, 0xDF01));
            Assert.Equal(new byte[] { 0x30, 0x38, 0x31, 0x34 }, Find(tlv, 0xC1));
            Assert.Equal(new byte[] { 0x08, 0x52 }, Find(tlv, 0xC2));
        }

        static byte[] Find(TLVstuff tlv, uint tag)
        {
            TLVstuff.TLV_element e = tlv.BaseElem;
            // TLV_find_tag returns 1 when the tag is found and leaves e on the matching element.
            // Any other result gives null, which fails the byte comparison.
            return tlv.TLV_find_tag(tag, ref e) == 1 ? e.Value : null;
        }
    }
}
