using UnityEngine;
using Xunit;

public class DollBaseTests
{
    class SmallDoll : DollBase
    {
        protected override void Start()
        {
            HP = 30;
            base.Start();
        }

        protected override string GetDataDirName()
        {
            return "Ryoko";
        }
    }

    [Fact]
    public void HPMaxIsTheHPTheDollStartedWith()
    {
        var ryoko = GameScene.Start();
        Assert.Equal(100, ryoko.HPMax);

        var doll = new GameObject("Small").AddComponent<SmallDoll>();
        StandIn.Step();
        Assert.Equal(30, doll.HPMax);
        doll.HP = 10;
        Assert.Equal(30, doll.HPMax);
        Assert.False(doll.IsDead);
        doll.HP = 0;
        Assert.True(doll.IsDead);
        Assert.Empty(StandIn.Errors);
    }
}
