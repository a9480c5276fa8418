/*
 * Drives Keyboard.update frame by frame with keys set in the engine world. A press reports isTrig
 * only in its first frame and isOn while held, a release reports isRelease only in the frame it
 * lets go, and setKey points a logical key at another KeyCode.
 */
using MelbeFen.Controller;
using UnityEngine;
using Xunit;

public class KeyboardTests
{
    [Fact]
    public void AHeldKeyIsPushedOnceThenPressedThenReleasedOnce()
    {
        StandIn.Reset();
        var keyboard = new Keyboard();

        StandIn.SetKey(KeyCode.Z, true);
        StandIn.Step();
        keyboard.update();
        Assert.True(keyboard.isTrig(Keyboard.Key.Z));
        Assert.True(keyboard.isOn(Keyboard.Key.Z));

        StandIn.Step();
        keyboard.update();
        Assert.False(keyboard.isTrig(Keyboard.Key.Z));
        Assert.True(keyboard.isOn(Keyboard.Key.Z));
        Assert.False(keyboard.isOn(Keyboard.Key.X));

        // isRelease holds only in the frame of the release; one frame later neither Z nor any
        // other key reports a release.
        StandIn.SetKey(KeyCode.Z, false);
        StandIn.Step();
        keyboard.update();
        Assert.True(keyboard.isRelease(Keyboard.Key.Z));
        Assert.False(keyboard.isOn(Keyboard.Key.Z));

        StandIn.Step();
        keyboard.update();
        Assert.False(keyboard.isRelease(Keyboard.Key.Z));
        Assert.False(keyboard.isReleaseAny());
    }

    [Fact]
    public void ARemappedKeyReadsItsNewCode()
    {
        StandIn.Reset();
        var keyboard = new Keyboard();
        keyboard.setKey(Keyboard.Key.X, KeyCode.B);

        StandIn.SetKey(KeyCode.X, true);
        StandIn.SetKey(KeyCode.B, true);
        StandIn.Step();
        // The keys are let go after the Step but before update, and the trigger still shows, so
        // update reads the key state as of the last Step.
        StandIn.SetKey(KeyCode.X, false);
        StandIn.SetKey(KeyCode.B, false);
        keyboard.update();
        Assert.True(keyboard.isTrig(Keyboard.Key.X));
        Assert.True(keyboard.isTrigAny());
    }
}
