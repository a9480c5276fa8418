/*
 * Checks three utilities: Param hands back the value it was built with through the matching typed
 * property, Optional reports IsValid only after Value is set, and Crypt.getHash gives equal hashes
 * for equal paths and unequal ones for different paths.
 */
using MelbeFen.Util;
using UnityEngine;
using Xunit;

public class UtilTests
{
    [Fact]
    public void ParamGivesBackEachKindOfValue()
    {
        Assert.Equal(3, new Param(3).IntValue);
        Assert.Equal(1.5f, new Param(1.5f).FloatValue);
        Assert.True(new Param(true).BoolValue);
        Assert.Equal("Hopper", new Param("Hopper").StringValue);
        Assert.Equal(new Vector2(1, 2), new Param(new Vector2(1, 2)).Vector2Value);
        Assert.Equal(Color.red, new Param(Color.red).ColorValue);
    }

    [Fact]
    public void OptionalIsValidOnlyOnceSet()
    {
        var optional = new Optional<Vector3>();
        Assert.False(optional.IsValid);
        optional.Value = Vector3.one;
        Assert.True(optional.IsValid);
        Assert.Equal(Vector3.one, optional.Value);
    }

    [Fact]
    public void TheSamePathGivesAnEqualHash()
    {
        Assert.True(Crypt.isEquals(Crypt.getHash("data/Map/bg.png"), Crypt.getHash("data/Map/bg.png")));
        Assert.False(Crypt.isEquals(Crypt.getHash("data/Map/bg.png"), Crypt.getHash("data/Map/bg2.png")));
    }
}
