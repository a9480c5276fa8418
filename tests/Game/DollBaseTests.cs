/*
 * Checks DollBase and DollObject rules. HPMax takes the HP a doll has when Start runs. A doll
 * loaded from the per-file data (chrbase.dat, chrpart.dat, image.dat, motion.dat), without
 * chara.dat, gets a part that can't be found by name. A child with IsApplyParentScale follows its
 * parent's scaled corners on the side where it sits.
 */
using System;
using System.IO;
using MelbeFen.Doll;
using UnityEngine;
using Xunit;

public class DollBaseTests
{
    class SmallDoll : DollBase
    {
        /// <summary>
        /// HP is set before base.Start, which fixes HPMax at 30; later HP changes leave HPMax
        /// alone.
        /// </summary>
        protected override void Start()
        {
            HP = 30;
            base.Start();
        }

        /// <summary>
        /// Loads its parts and motions from the Ryoko data folder.
        /// </summary>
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

    [Fact]
    public void ADollFromThePerFileFormatFindsNoPartByNameWithoutThrowing()
    {
        GameScene.Start();
        // A unique temp root for each run; the working directory is pointed at it so loadDoll
        // reads data/Doll/Old under it.
        var root = Path.Combine(Path.GetTempPath(), "DollBaseTests-" + Guid.NewGuid().ToString("N"));
        var dir = Path.Combine(root, "data", "Doll", "Old");
        Directory.CreateDirectory(dir);
        // No chara.dat: chrbase.dat makes one part (size, parts number 1, end), chrpart.dat sets nothing.
        System.IO.File.WriteAllBytes(Path.Combine(dir, "chrbase.dat"), new byte[] { 0, 3, 0, 1, 255 });
        System.IO.File.WriteAllBytes(Path.Combine(dir, "chrpart.dat"), new byte[] { 0, 1, 255 });
        System.IO.File.WriteAllText(Path.Combine(dir, "image.dat"), "");
        System.IO.File.WriteAllText(Path.Combine(dir, "motion.dat"), "");
        var doll = new GameObject("Old").AddComponent<DollObject>();
        try
        {
            Environment.CurrentDirectory = root;
            doll.loadDoll("Old");
        }
        finally
        {
            // Restored in finally so later tests find the repo's data even if loadDoll throws.
            Environment.CurrentDirectory = Repo.Root;
            Directory.Delete(root, true);
        }
        Assert.Equal(1, doll.getPartsNum());
        // tryGetPart returns null, without throwing, when the doll has no part of that name.
        Assert.Null(doll.tryGetPart("Head"));
    }

    [Fact]
    public void AChildBesideItsParentIsMovedByTheParentsCornersOnItsSide()
    {
        var ryoko = GameScene.StartAlone();
        var motion = ryoko.getMotionData();
        // HandL2 hangs under HandL1, whose right corners are doubled.
        ryoko.getPart(6).IsApplyParentScale = true;
        foreach (var x in new[] { 10, -10 })
        {
            for (int k = 0; k < motion.getKeyLength(); k++)
            {
                // Doubling the right corners moves a child offset 10 to the right out to 20; a
                // child offset -10 on the left sits by the unscaled left corners and stays at -10.
                motion.setScaleRT(new Vector2(2, 2), 5, k);
                motion.setScaleRB(new Vector2(2, 2), 5, k);
                motion.setOffset(new Vector2(x, 0), 6, k);
            }
            // Forty frames let the motion reach the changed keys before the offset is read.
            StandIn.Step(40);
            Assert.Equal(new Vector2(x > 0 ? 20 : -10, 0), ryoko.getPart(6).Offset.ValueView);
        }
    }
}
