/*
 * Three facts each start the scene with one enemy type beside Ryoko and move it frame by frame
 * through StandIn, checking the enemy's motion names, its position and her HP. GameScene.StartWith
 * destroys every other doll, so only that enemy's AI acts. Waits go through GameScene.StepUntil,
 * so behaviour that comes late fails only once its frame limit runs out, and each fact ends by
 * requiring StandIn.Errors to be empty.
 */
using System;
using UnityEngine;
using Xunit;

// Each enemy alone with Ryoko, driven by its own AI.
public class EnemyTests
{
    [Fact]
    public void AHopperLeapsOntoHerHeadAndBites()
    {
        var ryoko = GameScene.StartWith("Hopper");
        var hopper = GameScene.HopperOnHerHead(ryoko);
        Assert.True(ryoko.IsBinded);
        Assert.True(GameScene.StepUntil(() => hopper.CurrentMotionName == "BindHead", 30));
        Assert.StartsWith("Hopper_BindedHead", ryoko.CurrentMotionName);
        Assert.True(GameScene.StepUntil(() => ryoko.HP < 100, 120));
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AFootBatHoversFollowsAndDivesFor15()
    {
        var ryoko = GameScene.StartWith("FootBat");
        var bat = GameScene.Enemy("FootBat");
        GameScene.Place(ryoko, -500);
        StandIn.Step(20);
        Assert.InRange(bat.Position().y, 100, 400);
        var x = bat.Position().x;
        Assert.True(GameScene.StepUntil(() => ryoko.HP < 100, 300));
        // This is checked at the first frame her HP falls below 100, so the dive must take exactly
        // 15 from a full 100 in one hit.
        Assert.Equal(85, ryoko.HP);
        Assert.NotEqual(x, bat.Position().x);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AWolfRunsUpLungesAndPinsAndBites()
    {
        var ryoko = GameScene.StartWith("Wolf");
        var wolf = GameScene.Enemy("Wolf");
        var x = wolf.Position().x;
        Assert.True(GameScene.StepUntil(() => wolf.CurrentMotionName == "Attack", 200));
        Assert.True(wolf.Position().x < x);
        Assert.True(GameScene.StepUntil(() => wolf.CurrentMotionName == "Bite", 200));
        Assert.True(ryoko.IsBinded);
        var hp = ryoko.HP;
        Assert.True(GameScene.StepUntil(() => ryoko.HP < hp, 60));
        // The bite loops from a random key, and she is put on the same key each time.
        int apart = 0;
        for (int i = 0; i < 80 && apart < 2 && wolf.CurrentMotionName == "Bite"; i++)
        {
            StandIn.Step();
            // The counter resets on any frame where the keys match and grows on each mismatch, so
            // one frame out of step is allowed and the loop stops at two.
            apart = wolf.KeyFrameIndex == ryoko.KeyFrameIndex ? 0 : apart + 1;
        }
        Assert.True(apart < 2);
        Assert.Empty(StandIn.Errors);
    }
}
