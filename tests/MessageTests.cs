/*
 * xUnit checks of the cooker frame builders, and of matching replies against the request a builder
 * produced last.
 */
using Evvalix.Message;
using Xunit;

/// <summary>The cooker protocol's frames: F1 func1 func2 length data checksum, replies F2 by the same rule.</summary>
public class MessageTests
{
    [Fact]
    public void FramesCarryTheirCodesLengthAndChecksum()
    {
        // The checksum is the low byte of the sum from func1 through the data:
        // 0x88+0x01+0x02+0x41+0x42 = 270, and 270 mod 256 = 0x0E.
        Assert.Equal(new byte[] { 0xF1, 0x88, 0x01, 0x02, 0x41, 0x42, 0x0E }, new HostInfo().WriteSN("AB"));
        Assert.Equal(new byte[] { 0xF1, 0x01, 0x01, 0x01, 0x03, 0x06 }, new Motor().CloseLid());
        Assert.Equal(new byte[] { 0xF1, 0x06, 0x00, 0x01, 0x0B, 0x12 }, new Heat().Heating(11));
        Assert.Equal(new byte[] { 0xF1, 0x04, 0x01, 0x01, 0x00, 0x06 }, new Base().ReadSensorData());
    }

    [Fact]
    public void RepliesAreComparedWithTheLastRequest()
    {
        var weigh = new Weigh();
        weigh.ReadWeight();
        // The reply to ReadWeight must start with F2 and carry the same codes and the checksum
        // 0x07+0x03+0x01+0x00 = 0x0B. A wrong checksum, an F1 start or a cut-short frame fails.
        Assert.True(weigh.Compare(new byte[] { 0xF2, 0x07, 0x03, 0x01, 0x00, 0x0B }));
        Assert.False(weigh.Compare(new byte[] { 0xF2, 0x07, 0x03, 0x01, 0x00, 0x0C }));
        Assert.False(weigh.Compare(new byte[] { 0xF1, 0x07, 0x03, 0x01, 0x00, 0x0B }));
        Assert.False(weigh.Compare(new byte[] { 0xF2, 0x07 }));
        Assert.False(weigh.Compare(new byte[] { 0xF2, 0x07, 0x03, 0x01, 0x00 }));
        // With an expected data length of 2, this six-byte reply passes because its codes and
        // length byte match.
        Assert.True(weigh.Compare(new byte[] { 0xF2, 0x07, 0x03, 0x02, 0x13, 0x88 }, 2));
        Assert.False(weigh.Compare(new byte[] { 0xF2, 0x07, 0x04, 0x02 }, 2));
        Assert.False(weigh.Compare(new byte[] { 0xF2, 0x07 }, 2));
        // Only the start byte is checked: F2 passes, while F1 and an empty array fail.
        Assert.True(weigh.CompareFunc1Code(new byte[] { 0xF2 }));
        Assert.False(weigh.CompareFunc1Code(new byte[] { 0xF1 }));
        Assert.False(weigh.CompareFunc1Code(new byte[0]));
    }
}
