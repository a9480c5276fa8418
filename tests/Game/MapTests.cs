/*
 * These xUnit facts drive the game one frame at a time through StandIn and check what MapMgr
 * builds from FirstScene: start slots, area triggers, tiles, floors, the camera limit and sounds.
 * Each fact starts a scene with GameScene.StartAlone or StartWith. It then presses keys through
 * WalkUntil or GameScene.Hold and advances frames with StandIn.Step before asserting. Positions
 * are checked against the layout in the class comment. A change to those markers or to her walking
 * speed shifts the frame budgets given to WalkUntil.
 */
using System;
using System.Linq;
using MelbeFen;
using MelbeFen.Map;
using MelbeFen.Sound;
using UnityEngine;
using Xunit;

// FirstScene's areas: the BGM change at x -150, a spawn-on-entry FootBat at x 600 (IsOnce), the map change to
// SecondScene at x 950. Her body reaches an area about 72 units before its marker. LeftArrow walks toward +x.
public class MapTests
{
    /// <summary>
    /// Holds the key and steps until done reports true or frames steps have passed. Done is checked
    /// before each step, so a condition that is already true costs no frames. The result is done()
    /// read again after the key is released.
    /// </summary>
    static bool WalkUntil(KeyCode key, Func<bool> done, int frames)
    {
        StandIn.SetKey(key, true);
        for (int i = 0; i < frames && !done(); i++)
        {
            StandIn.Step();
        }
        // The key is released before returning, so later steps do not keep her walking.
        StandIn.SetKey(key, false);
        return done();
    }

    /// <summary>
    /// Matches the exact runtime type name, so a subclass with another name is not counted.
    /// </summary>
    static int Dolls(string name)
    {
        return MelbeFen.Doll.DollObject.DollList.Count(d => d.GetType().Name == name);
    }

    [Fact]
    public void EachStartAreaFillsItsSlotAndChangeStagePutsHerThere()
    {
        var ryoko = GameScene.StartAlone();
        // Before any stage change, slot 0 holds (0, 1, 0) and is not flipped.
        Assert.Equal(new Vector3(0, 1, 0), MapMgr.instance.StartPos[0]);
        Assert.False(MapMgr.instance.StartFrip[0]);

        // Entering SecondScene through "Entrance" overwrites slot 0 with (100, 1, 0) and places
        // her there facing Frip -1.
        MapMgr.instance.changeStage("Entrance", "SecondScene");
        StandIn.Step(5);
        Assert.Equal(new Vector3(100, 1, 0), MapMgr.instance.StartPos[0]);
        Assert.Equal(-1, ryoko.Frip);
        Assert.Equal(100, ryoko.Position().x, 0);
        Assert.InRange(ryoko.Position().y, 0, 2);
    }

    [Fact]
    public void WalkingIntoTheSpawnAreaCreatesItsDollOnce()
    {
        GameScene.StartAlone();
        // From x 0, her body reaches the spawn area near 600 - 72 = 528, well inside 60 frames.
        Assert.True(WalkUntil(KeyCode.LeftArrow, () => Dolls("FootBat") == 1, 60));
        StandIn.Step();
        var bat = GameScene.Enemy("FootBat");
        Assert.Equal(600, bat.Position().x, 0);

        // Walking back out of the area and in again must not spawn a second bat, because the area
        // is IsOnce.
        GameScene.Hold(30, KeyCode.RightArrow);
        GameScene.Hold(30, KeyCode.LeftArrow);
        Assert.Equal(1, Dolls("FootBat"));
    }

    [Fact]
    public void TheMapChangeAreaLoadsSecondScene()
    {
        var ryoko = GameScene.StartAlone();
        // The map-change area at 950 is reached near x 878, which is farther than the bat, so the
        // budget is 90 frames.
        Assert.True(WalkUntil(KeyCode.LeftArrow, () => MapMgr.instance.CurrentAreaName == "SecondScene", 90));
        StandIn.Step(10);
        // SecondScene has four floors, two of them at x -500, and no tiles.
        Assert.Equal(new[] { -500f, -500f, 300f, 1500f }, MapMgr.instance.FloorMgr.FloorList.Select(f => f.getPosition().x).OrderBy(x => x));
        Assert.Empty(MapMgr.instance.TileMgr.getTileList());
        Assert.InRange(ryoko.Position().x, 100, 160);
        Assert.InRange(ryoko.Position().y, 0, 2);
    }

    [Fact]
    public void TheBgmAreaPlaysItsTrackAtItsVolumeInALoop()
    {
        GameScene.StartAlone();
        var source = BgmMgr.instance.getAudioSource();
        Assert.False(source.isPlaying);
        // RightArrow walks toward -x, so she reaches the area at -150 near x -78.
        Assert.True(WalkUntil(KeyCode.RightArrow, () => source.isPlaying, 30));
        // StandIn.Sounds entries have the form "name volume", so this is Stage1 played at 0.8.
        Assert.Contains("Stage1 0.8", StandIn.Sounds);
        Assert.Equal("Stage1", source.clip.name);
        Assert.True(source.loop);
        // After 150 more frames the track is still playing, which shows that it loops.
        StandIn.Step(150);
        Assert.True(source.isPlaying);
    }

    [Fact]
    public void SoundsPlayThroughSoundMgrQuieterAsMorePlay()
    {
        GameScene.StartAlone();
        // X swings the knife, and its sound is collected over the following ten frames as well as
        // this one.
        GameScene.Hold(1, KeyCode.X);
        var heard = StandIn.Sounds.ToList();
        for (int i = 0; i < 10; i++)
        {
            StandIn.Step();
            heard.AddRange(StandIn.Sounds);
        }
        Assert.Contains(heard, s => s.StartsWith("Swing_Knife_"));

        StandIn.Step(10);
        // The three sounds are played in the same frame: the first plays at SoundMgr's Volume and
        // each later one plays quieter.
        SoundMgr.instance.playSound("Edge_00");
        SoundMgr.instance.playSound("Edge_01");
        SoundMgr.instance.playSound("Step_Wood");
        // The volume is the second token, parsed with the invariant culture so that "0.8" reads
        // the same in any locale.
        var volumes = StandIn.Sounds.Select(s => float.Parse(s.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture)).ToList();
        Assert.Equal(3, volumes.Count);
        Assert.Equal(SoundMgr.instance.Volume, volumes[0], 3);
        Assert.True(volumes[0] > volumes[1] && volumes[1] > volumes[2]);
    }

    [Fact]
    public void AKeyPlaysAtMostOnceAFrame()
    {
        GameScene.StartAlone();
        SoundMgr.instance.playSound("Edge_00");
        // A second play of the same key in the same frame is dropped.
        SoundMgr.instance.playSound("Edge_00");
        Assert.Single(StandIn.Sounds, s => s.StartsWith("Edge_00"));
        StandIn.Step();
        // After a step, the same key may play again.
        SoundMgr.instance.playSound("Edge_00");
        Assert.Single(StandIn.Sounds, s => s.StartsWith("Edge_00"));
    }

    [Fact]
    public void TilesArePlacedAChildFollowsItsParentAndParallaxScrolls()
    {
        GameScene.StartAlone();
        var tiles = MapMgr.instance.TileMgr.getTileList();
        // FirstScene has four tiles, and tile 1 is a child of tile 0.
        Assert.Equal(4, tiles.Count);
        Assert.All(tiles, t => Assert.Equal("Tile", t.gameObject.name));
        Assert.Equal(new Vector3(4, 2, 1), tiles[0].Scale);
        Assert.Same(tiles[0], tiles[1].Parent);

        // Moving the parent by (50, 20) moves the child by the same amount after one step, from
        // (200, 300) to (250, 320).
        tiles[0].Position += new Vector3(50, 20, 0);
        StandIn.Step();
        Assert.Equal(250, tiles[1].Position.x, 1);
        Assert.Equal(320, tiles[1].Position.y, 1);

        CameraSetting.Target = null;
        CameraSetting.SetPosition(new Vector3(100, 60, 0));
        StandIn.Step();
        // Tile 2 is drawn at its own position plus half the camera offset (100, 60), which is a
        // parallax rate of 0.5.
        Assert.Equal(-300 + 50, tiles[2].transform.position.x, 1);
        Assert.Equal(400 + 30, tiles[2].transform.position.y, 1);
        Assert.Equal(200 + 50, tiles[1].transform.position.x, 1);
    }

    [Fact]
    public void AChildTileSwaysByItsOwnWindOnce()
    {
        GameScene.StartAlone();
        var child = MapMgr.instance.TileMgr.getTileList()[1];
        // With local wind, the drawn angle is the 15-degree Angle plus the wind's Rotate, while
        // Angle stays 15 for all five frames, so the sway never builds up in Angle.
        child.IsApplyLocalWind = true;
        child.WindInfo[0].RotateRate = 1;
        child.WindInfo[0].add(new Vector2(0, 0.01f), new Vector2(1, 0));
        for (int i = 0; i < 5; i++)
        {
            StandIn.Step();
            var drawn = child.transform.rotation * new Vector3(1, 0, 0);
            Assert.Equal(15 + child.WindInfo[0].Rotate, System.Math.Atan2(drawn.y, drawn.x) * 180 / System.Math.PI, 2);
            Assert.Equal(15, child.Angle, 2);
        }
    }

    [Fact]
    public void RootEndsOnACycleAboveTheTile()
    {
        GameScene.StartAlone();
        var tiles = MapMgr.instance.TileMgr.getTileList();
        // Tile 1's parent is tile 0; tiles 0 and 2 are made each other's parent.
        tiles[0].Parent = tiles[2];
        tiles[2].Parent = tiles[0];
        // Root runs on another task and must return within 5 seconds, so the walk up the parents
        // has to stop on the cycle.
        var root = System.Threading.Tasks.Task.Run(() => tiles[1].Root);
        Assert.True(root.Wait(5000));
        // Root ends at tile 2 and clears tile 2's Parent, which breaks the cycle above it, while
        // tile 0 still points at tile 2.
        Assert.Same(tiles[2], root.Result);
        Assert.Null(tiles[2].Parent);
        Assert.Same(tiles[2], tiles[0].Parent);
        StandIn.Step();
    }

    [Fact]
    public void TheCameraStaysInsideTheScrollLimit()
    {
        var ryoko = GameScene.StartAlone();
        GameScene.Hold(90, KeyCode.RightArrow);
        Assert.True(ryoko.Position().x < -900);
        // After 90 frames she has passed x -900, but the camera stops at x -360.
        Assert.Equal(-360, Framework.Camera.transform.position.x, 0);
    }

    [Fact]
    public void AWaitAwayAreaFiresOnLeavingAndAnOnceAreaOnlyOnce()
    {
        GameScene.StartAlone();
        var bgm = MapMgr.instance.AreaObjMgr.AreaList.OfType<BgmChangeArea>().Single();
        // With IsWaitAway set, entering the area does nothing and leaving it fires the change.
        bgm.IsWaitAway = true;
        var source = BgmMgr.instance.getAudioSource();
        Assert.True(WalkUntil(KeyCode.RightArrow, () => bgm.IsInside, 30));
        StandIn.Step();
        Assert.False(source.isPlaying);
        Assert.True(WalkUntil(KeyCode.RightArrow, () => source.isPlaying, 30));
        Assert.False(bgm.IsInside);

        bgm.IsOnce = true;
        // The track is stopped so that any second firing would show as playing.
        source.Stop();
        // With IsOnce set, entering and leaving the area again must not restart the track.
        Assert.True(WalkUntil(KeyCode.LeftArrow, () => bgm.IsInside, 30));
        Assert.True(WalkUntil(KeyCode.LeftArrow, () => !bgm.IsInside, 30));
        StandIn.Step();
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void AnotherBodyLeavingTheAreaLeavesHerInside()
    {
        GameScene.StartWith("Hopper");
        var bgm = MapMgr.instance.AreaObjMgr.AreaList.OfType<BgmChangeArea>().Single();
        bgm.IsWaitAway = true;
        var source = BgmMgr.instance.getAudioSource();
        Assert.True(WalkUntil(KeyCode.RightArrow, () => bgm.IsInside, 30));
        var hopper = GameScene.Enemy("Hopper");
        // The Hopper passing into the area and out of it must not clear her inside state.
        GameScene.Place(hopper, -150);
        StandIn.Step(2);
        GameScene.Place(hopper, 900);
        StandIn.Step(2);
        Assert.True(bgm.IsInside);
        // A knife swing does not count as her leaving either.
        GameScene.Hold(1, KeyCode.X);
        StandIn.Step(10);
        Assert.True(bgm.IsInside);
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void TheSameMapAndAreaReloadOnlyOnReset()
    {
        var ryoko = GameScene.StartAlone();
        var floor = MapMgr.instance.FloorMgr.FloorList[0];
        MapMgr.instance.changeStage("Entrance", "FirstScene");
        StandIn.Step();
        // Unity's bool conversion of a destroyed object is false, so True means changeStage to the
        // loaded map and area kept the old floor.
        Assert.True(floor);

        // resetStage rebuilds the map, which destroys the old floor and makes four new ones.
        MapMgr.instance.resetStage();
        StandIn.Step();
        Assert.False(floor);
        Assert.Equal(4, MapMgr.instance.FloorMgr.FloorList.Count);
    }
}
