using System;
using System.Collections;
using System.Reflection;
using MelbeFen.Graphics.Particle;
using MelbeFen;
using UnityEngine;

// Builds the scene as the start program does (a GameObject with Root), from the repo's data.
static class GameScene
{
    public static PlayerBase Start()
    {
        StandIn.Reset();
        // The game fills the particle pool once per run (ParticleMgr.Initialize fills it up to its
        // capacity), so a fresh scene in the same process starts from an empty pool.
        var pool = typeof(ParticleMgr).GetField("mParticle", BindingFlags.NonPublic | BindingFlags.Static);
        ((IList)pool.GetValue(null)).Clear();
        // A camera shake that the last test's hits started ends here too.
        CameraSetting.setQuake(0, 0);
        Environment.CurrentDirectory = Repo.Root;
        new GameObject("Root").AddComponent<Root>();
        StandIn.Step(10);
        return (PlayerBase)Framework.MainPlayer;
    }

    // The same scene with the enemies removed, for the player's own moves.
    public static PlayerBase StartAlone()
    {
        var player = Start();
        foreach (var doll in MelbeFen.Doll.DollObject.DollList)
        {
            if (doll != player)
            {
                UnityEngine.Object.Destroy(doll.gameObject);
            }
        }
        StandIn.Step();
        return player;
    }

    // The scene with only the named enemies left.
    public static PlayerBase StartWith(params string[] enemies)
    {
        var player = Start();
        foreach (var doll in MelbeFen.Doll.DollObject.DollList)
        {
            if (doll != player && Array.IndexOf(enemies, doll.GetType().Name) < 0)
            {
                UnityEngine.Object.Destroy(doll.gameObject);
            }
        }
        StandIn.Step();
        return player;
    }

    public static EnemyBase Enemy(string typeName)
    {
        foreach (var doll in MelbeFen.Doll.DollObject.DollList)
        {
            if (doll.GetType().Name == typeName)
            {
                return (EnemyBase)doll;
            }
        }
        return null;
    }

    // Keeps a standing Hopper just in front of her until it has leapt onto her head.
    public static EnemyBase HopperOnHerHead(PlayerBase player)
    {
        var hopper = Enemy("Hopper");
        for (int i = 0; i < 600 && !player.IsBinded; i++)
        {
            if (hopper.CurrentMotionName == "Stand0" || hopper.CurrentMotionName == "Walk")
            {
                Place(hopper, player.Position().x - 80);
            }
            StandIn.Step();
        }
        return hopper;
    }

    public static void Place(MelbeFen.Doll.DollObject doll, float x, float y = 1)
    {
        doll.MainCharaPoint.forceSetPos(new Vector3(x, y, 0));
    }

    // Steps until done, at most the given frames; says whether it got done.
    public static bool StepUntil(Func<bool> done, int frames)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            StandIn.Step();
        }
        return done();
    }

    public static void Hold(int frames, params KeyCode[] keys)
    {
        foreach (var key in keys)
        {
            StandIn.SetKey(key, true);
        }
        StandIn.Step(frames);
        foreach (var key in keys)
        {
            StandIn.SetKey(key, false);
        }
    }

    public static Vector3 Position(this MelbeFen.Doll.DollObject player)
    {
        return player.MainCharaPoint.Position;
    }
}
