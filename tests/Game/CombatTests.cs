/*
 * Plays attacks through held keys against a wolf or a hopper in GameScene. It checks the motions
 * the player goes through, the damage of each hit, the weapon effect and particles, and a killed
 * enemy's dead motion and its removal from the world and the doll list. Attack is the shared
 * driver: it presses X every fourth frame and records each new motion name and each HP drop.
 */
using System.Collections.Generic;
using System.Linq;
using MelbeFen.Graphics.Particle;
using UnityEngine;
using Xunit;

// Ryoko faces -x at the start (Frip 1), so an enemy placed at a smaller x is in front of her.
public class CombatTests
{
    /// <summary>
    /// Only active objects holding a ParticleElement are counted.
    /// </summary>
    static int ActiveParticles()
    {
        return StandIn.Objects.Count(o => o.activeSelf && o.GetComponent<ParticleElement>() != null);
    }

    /// <summary>
    /// Set by Attack when any frame showed an object named WeaponEffect, and cleared at the start
    /// of each Attack call.
    /// </summary>
    static bool sSawWeaponEffect;

    // Presses X every few frames and keeps what each frame showed.
    static List<string> Attack(PlayerBase ryoko, EnemyBase enemy, int frames, List<float> hits)
    {
        sSawWeaponEffect = false;
        var motions = new List<string>();
        var hp = enemy.HP;
        for (int i = 0; i < frames; i++)
        {
            // Hold advances the frame itself, so both branches move one frame per turn of the
            // loop.
            if (i % 4 == 0)
            {
                GameScene.Hold(1, KeyCode.X);
            }
            else
            {
                StandIn.Step();
            }
            sSawWeaponEffect |= StandIn.Objects.Any(o => o.name == "WeaponEffect");
            // Only a change of motion is recorded, so a motion held over many frames appears once.
            if (motions.LastOrDefault() != ryoko.CurrentMotionName)
            {
                motions.Add(ryoko.CurrentMotionName);
            }
            // A drop is recorded as its size: 300 falling to 270 adds 30.
            if (enemy.HP != hp)
            {
                hits.Add(hp - enemy.HP);
                hp = enemy.HP;
            }
        }
        return motions;
    }

    [Fact]
    public void XChainsTheGroundComboAndEachHitHurtsTheEnemyInFront()
    {
        var ryoko = GameScene.StartWith("Wolf");
        var wolf = GameScene.Enemy("Wolf");
        wolf.HP = 300;
        GameScene.Place(wolf, -60);
        StandIn.Step();

        var hits = new List<float>();
        var motions = Attack(ryoko, wolf, 50, hits);
        // The first four attack motions must be Attack00 to Attack03 in order, with the first
        // three hitting for 30 and the fourth for 50.
        Assert.Equal(new[] { "Attack00", "Attack01", "Attack02", "Attack03" }, motions.Where(m => m.StartsWith("Attack")).Take(4));
        Assert.Equal(new float[] { 30, 30, 30, 50 }, hits.Take(4));
        Assert.True(sSawWeaponEffect);
        Assert.True(ActiveParticles() > 0);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void XWhileDashingOrInTheAirLungesOrSlashesFor70()
    {
        var ryoko = GameScene.StartWith("Wolf");
        var wolf = GameScene.Enemy("Wolf");
        wolf.HP = 300;
        // A tap of RightArrow, a released frame, then a hold puts her into the dash.
        GameScene.Hold(1, KeyCode.RightArrow);
        StandIn.Step();
        GameScene.Hold(3, KeyCode.RightArrow);
        Assert.True(ryoko.IsDash);
        GameScene.Place(wolf, ryoko.Position().x - 150);
        GameScene.Hold(1, KeyCode.RightArrow, KeyCode.X);
        GameScene.Hold(1, KeyCode.RightArrow);
        StandIn.Step();
        Assert.Equal("DashAttack00", ryoko.CurrentMotionName);
        StandIn.Step(15);
        // The lunge takes 70: 300 to 230.
        Assert.Equal(230, wolf.HP);

        StandIn.Step(20);
        GameScene.Place(ryoko, 200);
        GameScene.Hold(1, KeyCode.Z);
        // Steps for at most 60 frames, until she is falling and below 150, so the slash starts low
        // in the air.
        for (int i = 0; i < 60 && (ryoko.Position().y > 150 || ryoko.MainCharaPoint.PreMoveVector.y >= 0); i++)
        {
            StandIn.Step();
        }
        Assert.InRange(ryoko.Position().y, 20, 150);
        GameScene.Hold(1, KeyCode.X);
        StandIn.Step(2);
        Assert.Equal("JumpAttack00", ryoko.CurrentMotionName);
        // The wolf is kept under her while she slashes.
        for (int i = 0; i < 10; i++)
        {
            GameScene.Place(wolf, ryoko.Position().x - 40);
            StandIn.Step();
        }
        // The aerial slash takes another 70: 230 to 160.
        Assert.Equal(160, wolf.HP);
    }

    [Fact]
    public void AKilledEnemyPlaysDeadBurstsAndIsRemoved()
    {
        var ryoko = GameScene.StartWith("Hopper");
        var hopper = GameScene.Enemy("Hopper");
        GameScene.Place(hopper, -60);
        StandIn.Step();
        var x = hopper.Position().x;

        GameScene.Hold(1, KeyCode.X);
        StandIn.Step(8);
        Assert.True(hopper.IsDead);
        Assert.Equal("Dead", hopper.CurrentMotionName);
        // The dead hopper's position moves away from where it stood when hit.
        Assert.NotEqual(x, hopper.Position().x);

        StandIn.Step(90);
        // After 90 more frames Assert.False on the hopper itself passes, meaning it has been
        // destroyed.
        Assert.False(hopper);
        Assert.DoesNotContain(StandIn.Objects, o => o.name == "Hopper");
        Assert.DoesNotContain(MelbeFen.Doll.DollObject.DollList, d => d.GetType().Name == "Hopper");
    }
}
