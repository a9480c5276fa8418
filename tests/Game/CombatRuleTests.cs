/*
 * Checks the damage and bind rules on dolls started through GameScene. An attack collider hurts
 * only a doll of another team that is not invincible, and a collider shaped twice still takes the
 * later size. HP stops at 0 on a killing hit, and a bound doll is freed once its BindCount reaches
 * the binder's release count.
 */
using MelbeFen.Collision;
using UnityEngine;
using Xunit;

public class CombatRuleTests
{
    // An attack box as the dolls make them, over the target's hit circle.
    static void Strike(DollBase target, DollBase.TeamId team, float damage)
    {
        var obj = new GameObject("Attack");
        obj.transform.position = target.MainCollision.transform.position;
        var col = obj.AddComponent<GameAttackCollision>();
        // Team is the int of the attacker's TeamId, so an Enemy-team box over the wolf does no
        // damage.
        col.Team = (int)team;
        col.Shape = ShapeId.Rect;
        col.Size = new Vector2(32, 32);
        col.Damage = damage;
        col.Life = 1;
        StandIn.Step(2);
    }

    [Fact]
    public void OnlyAnotherTeamsAttackHurtsAndNoneWhileInvincible()
    {
        GameScene.StartWith("Wolf");
        var wolf = GameScene.Enemy("Wolf");
        Strike(wolf, DollBase.TeamId.Enemy, 10);
        Assert.Equal(100, wolf.HP);

        wolf.Invincible = true;
        Strike(wolf, DollBase.TeamId.Player, 10);
        Assert.Equal(100, wolf.HP);

        wolf.Invincible = false;
        Strike(wolf, DollBase.TeamId.Player, 10);
        Assert.Equal(90, wolf.HP);
    }

    // A box given its shape again keeps the size given after it once the old collider is gone: brought 48 beside the
    // wolf's hit circle, 64 wide, it reaches it.
    [Fact]
    public void AnAttackBoxShapedAgainKeepsTheSizeGivenAfter()
    {
        GameScene.StartWith("Wolf");
        var wolf = GameScene.Enemy("Wolf");
        var obj = new GameObject("Attack");
        // Started 300 away, the box is built out of reach, so no hit lands before it is moved.
        obj.transform.position = wolf.MainCollision.transform.position + new Vector3(300, 0);
        var col = obj.AddComponent<GameAttackCollision>();
        col.Team = (int)DollBase.TeamId.Player;
        col.Shape = ShapeId.Rect;
        col.Shape = ShapeId.Rect;
        col.Size = new Vector2(64, 64);
        col.Damage = 10;
        StandIn.Step(2);

        obj.transform.position = wolf.MainCollision.transform.position + new Vector3(48, 0);
        StandIn.Step(2);
        Assert.Equal(90, wolf.HP);
    }

    [Fact]
    public void AKillingHitStopsHPAtZero()
    {
        GameScene.StartWith("Hopper");
        var hopper = GameScene.Enemy("Hopper");
        // 50 damage on 30 HP: HP is clamped at 0, HPMax stays 30, and IsDead follows.
        Strike(hopper, DollBase.TeamId.Player, 50);
        Assert.Equal(0, hopper.HP);
        Assert.Equal(30, hopper.HPMax);
        Assert.True(hopper.IsDead);
    }

    [Fact]
    public void TheBoundDollIsFreedExactlyWhenBindCountReachesTheBindersReleaseCount()
    {
        var ryoko = GameScene.StartWith("Hopper");
        var hopper = GameScene.HopperOnHerHead(ryoko);
        Assert.True(ryoko.IsBinded);

        // One below the binder's release count keeps her bound; at the count she is freed and
        // BindCount goes back to 0.
        ryoko.BindCount = hopper.BindReleaseCount - 1;
        StandIn.Step();
        Assert.True(ryoko.IsBinded);

        ryoko.BindCount = hopper.BindReleaseCount;
        StandIn.Step(2);
        Assert.False(ryoko.IsBinded);
        Assert.Equal(0, ryoko.BindCount);
    }
}
