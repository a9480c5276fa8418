/*
 * Round-trips RawData through XML files. A hand-written file with a comment and text content loads
 * only its element nodes, with typed Value attributes. A saved node whose string child is null
 * reads back as null beside its other children.
 */
using System.IO;
using MelbeFen.File;
using Xunit;

public class RawDataTests
{
    [Fact]
    public void CommentsAndTextInAFileAreSkippedAndTheNodesLoad()
    {
        var path = Path.GetTempFileName();
        // The comment and the note text inside Name must not become nodes: root holds two nodes
        // and Name has no children.
        File.WriteAllText(path,
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<root>\n  <!-- the doll -->\n" +
            "  <CharaInfo>\n    <Name Value=\"Ryoko\" Type=\"String\">note</Name>\n  </CharaInfo>\n" +
            "  <Count Value=\"3\" Type=\"Int32\" />\n</root>\n");
        var data = new RawData();
        data.load(path);
        File.Delete(path);

        Assert.Equal(2, data.getNode().Count);
        Assert.Equal("Ryoko", data.findNodeByName("CharaInfo").findChildByName("Name").getValue<string>());
        Assert.Empty(data.findNodeByName("CharaInfo").findChildByName("Name").getChild());
        Assert.Equal(3, data.findNodeByName("Count").getValue<int>());
    }

    [Fact]
    public void ANullStringIsSavedWithTheOtherNodesAndLoadsBackAsNull()
    {
        var data = new RawData();
        var area = new RawData.Node("Area");
        // A null string child must not stop the Size child written after it.
        area.addChild<string>("TargetMap", null);
        area.addChild("Size", 40);
        data.addNode(area);
        var path = Path.GetTempFileName();
        data.save(path);

        var read = new RawData();
        read.load(path);
        File.Delete(path);
        Assert.Equal(40, read.findNodeByName("Area").findChildByName("Size").getValue<int>());
        Assert.Null(read.findNodeByName("Area").findChildByName("TargetMap").getValue<string>());
    }
}
