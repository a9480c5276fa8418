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
        Environment.CurrentDirectory = Repo.Root;
        new GameObject("Root").AddComponent<Root>();
        StandIn.Step(10);
        return (PlayerBase)Framework.MainPlayer;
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

    public static Vector3 Position(this PlayerBase player)
    {
        return player.MainCharaPoint.Position;
    }
}
