using Xunit;
using ZALVOTRA;
using static ZALVOTRA.FOS5.Enums;

public class UtilsTests
{
    [Fact]
    public void ConversionsFollowTheEncoding()
    {
        Assert.Equal(new byte[] { 0x41, 0xA4, 0xE6 }, Utils.Str2Bytes("A€æ", E_Encoding.ISO_8859_15));
        Assert.Equal(new byte[] { 0xC3, 0xA6 }, Utils.Str2Bytes("æ", E_Encoding.UTF_8));
        Assert.Equal(new byte[] { 0x3F }, Utils.Str2Bytes("æ", E_Encoding.ISO_R646));
        Assert.Equal("€æ", Utils.Bytes2Str(new byte[] { 0x30, 0xA4, 0xE6, 0x31 }, 1, 2, E_Encoding.ISO_8859_15));
        Assert.Equal("0C0AFF", Utils.hex2str(new byte[] { 0x0C, 0x0A, 0xFF }, true));
    }
}
