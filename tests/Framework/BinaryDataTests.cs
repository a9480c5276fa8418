/*
 * Checks that BinaryData brings signed and unsigned numbers and a string back through a file, that
 * its signed reads decode an offset form rather than two's complement, and that a missing file
 * gives no bytes. Values are written into the buffer, committed, then saved, and the reads must
 * come back in the same order they were written.
 */
using System.IO;
using MelbeFen.File;
using Xunit;

public class BinaryDataTests
{
    [Fact]
    public void SignedNumbersAndStringsComeBackFromAFile()
    {
        var data = new BinaryData();
        data.writeSigned1byte(-127);
        data.writeSigned1byte(128);
        data.writeSigned2byte(-2047);
        data.writeSigned2byte(1500);
        data.writeSigned4byte(-100000);
        data.writeUnSigned4byte(123456789);
        data.writeString("床データ");
        data.commit();
        var path = Path.GetTempFileName();
        data.saveFile(path);

        // The file is deleted right after the constructor, so the constructor must already hold
        // every byte; IsEOF at the end shows nothing is left after the string.
        var read = new BinaryData(path);
        File.Delete(path);
        Assert.Equal(-127, read.readSigned1byte());
        Assert.Equal(128, read.readSigned1byte());
        Assert.Equal(-2047, read.readSigned2byte());
        Assert.Equal(1500, read.readSigned2byte());
        Assert.Equal(-100000, read.readSigned4byte());
        Assert.Equal(123456789, read.readUnSigned4byte());
        Assert.Equal("床データ", read.readString());
        Assert.True(read.IsEOF);
    }

    [Fact]
    public void SignedBytesAreOffsetNotTwosComplement()
    {
        // Bytes 0 and 255 read as -127 and 128, so a one-byte value b reads as b - 127; the pair
        // 0, 0 then reads as -2047, the lowest two-byte value.
        var data = new BinaryData { Data = new byte[] { 0, 255, 0, 0 } };
        Assert.Equal(-127, data.readSigned1byte());
        Assert.Equal(128, data.readSigned1byte());
        Assert.Equal(-2047, data.readSigned2byte());
    }

    [Fact]
    public void AMissingFileLeavesNoData()
    {
        Assert.Equal(0, new BinaryData("/nonexistent/file.floor").ByteSize);
    }
}
