/*
 * Drives the bumper through the example Run with key=value arguments, then checks the printed
 * frame lines or the state of the player, level and mods. Start only builds the level, so a test
 * can change the player before calling Play; Play builds the level and plays it. Modules, gravity,
 * the dream dash, recorded sounds and SaveData are static and carry over from test to test. For
 * that reason parallel runs are off, and the last test clears the imports and the dream dash
 * first.
 */
using System;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod.CommunalHelper.DashStates;
using Celeste.Mod.GravityHelper;
using MelsaRo.Entities;
using MelsaRo.Example;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using Xunit;

// the stand-ins keep static state, as the game does
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelsaRo.Tests;

public class BumperTests
{
    private static Run Start(params string[] args) => new(args, new StringWriter());

    private static Run Play(params string[] args)
    {
        Run run = Start(args);
        run.Play();
        return run;
    }

    private static string Log(Run run) => run.Out.ToString();

    [Fact]
    public void LoadingRegistersTheModuleImportsGravityHelperAndLoadsTheSprites()
    {
        Start();
        Assert.True(MelsaRoModule.Instance.GravityHelperInstalled);
        Assert.True(MelsaRoModule.Instance.communalHelperInstalled);
        // Called through the imported delegate, the change shows in GravityHelperExports, so Load
        // bound the import to GravityHelper's export.
        GravityHelperImports.SetPlayerGravity(1, 1);
        Assert.Equal(1, GravityHelperExports.GetPlayerGravity());
        Assert.Equal(1, GravityHelperImports.GetPlayerGravity());
        // Play throws for an id the sprite doesn't define, so each colour must define both on and
        // hit.
        foreach (string color in new[] { "custom", "blue", "orange", "green", "pink", "white", "evil" })
        {
            Sprite sprite = MelsaRoModule.MelsaRoSprites.Create("bumper_melrolia_" + color);
            sprite.Play("on");
            sprite.Play("hit");
        }
    }

    [Fact]
    public void PlacingTakesSpritesFromTheirBanksAndParticleColoursFromHex()
    {
        // #FF0000 parses to (255,0,0), which is Color.Red; 00ff00 parses without '#' to (0,255,0);
        // red is not six hex digits and gives white.
        Run run = Start("x=8", "y=16", "sprite=bumper_melrolia_blue", "spriteEvil=bumper_melrolia_evil", "LaunchColor=#FF0000", "LaunchColor2=00ff00", "AmbienceColor=red");
        MelroliaCustomBumper bumper = Assert.IsType<MelroliaCustomBumper>(run.Bumper);
        Assert.Equal(new Vector2(8, 16), bumper.Position);
        DynData<MelroliaCustomBumper> data = new(bumper);
        Assert.Equal(Color.Red, ((ParticleType)data.Get("launchParticle")).Color);
        Assert.Equal(new Color(0, 255, 0), ((ParticleType)data.Get("launchParticle")).Color2);
        Assert.Equal(Color.White, ((ParticleType)data.Get("ambienceParticle")).Color);
        Assert.IsType<MelroliaCustomBumper>(Start("sprite=bumper").Bumper);
    }

    [Fact]
    public void TouchLaunchesWithTheBumpersOptions()
    {
        Run run = Play("touch=1", "frames=1", "dashRefill=2", "dashCooldown=0.5", "freezeFrames=0.05", "strengthMultiplier=1.5", "hitSound=event:/hit");
        // -420 is the plain launch of -280 times strengthMultiplier 1.5; state 7 is
        // Player.StLaunch, and stamina 110 matches RefillStamina.
        Assert.Equal("frame 1: speed {X:0 Y:-420} dashes 2 stamina 110 state 7 autojump True cooldown 0.5 freeze 0.05 dead False gravity 0 dream False sounds [event:/hit] flags []", Log(run).Trim());
    }

    [Fact]
    public void NearSidewaysSnapsAndHoldingTheLaunchDirectionBoosts()
    {
        // From 14,-5 the launch snaps sideways: holding toward it gives 336, which is 280 times
        // 1.2; holding away keeps 280 and stores 336 as the boost speed.
        Assert.Equal(new Vector2(336, -150), Play("touch=1", "frames=1", "from=14,-5", "hold=1").Player.Speed);
        Player away = Play("touch=1", "frames=1", "from=14,-5", "hold=-1").Player;
        Assert.Equal(new Vector2(280, -150), away.Speed);
        Assert.Equal(336f, new DynData<Player>(away).Get("explodeLaunchBoostSpeed"));
        // From 14,-11 the launch does not snap and follows the offset, so Y/X equals -11/14 to
        // three places.
        Vector2 diagonal = Play("touch=1", "frames=1", "from=14,-11").Player.Speed;
        Assert.Equal(-11f / 14f, diagonal.Y / diagonal.X, 3);
    }

    [Fact]
    public void RefillsFollowTheInventoryAndRefillStamina()
    {
        Run run = Start("touch=1", "frames=1", "refillStamina=false");
        // Set between Start and Play, so only the touch frame's reset to 0 dashes and 0 stamina
        // remains.
        run.Player.Inventory.NoRefills = true;
        run.Play();
        Assert.Equal(0, run.Player.Dashes);
        Assert.Equal(0, run.Player.Stamina);
    }

    [Theory]
    [InlineData(0, -355.99f)]
    [InlineData(1, -420f)]
    [InlineData(2, -480f)]
    public void ConserveMomentumKeepsSpeedByItsLogic(int logic, float speedY)
    {
        // Entering at -200, the results are -280 plus all of -200 for logic 2, plus -140 for logic
        // 1, and plus about -76 for logic 0.
        Run run = Play("touch=1", "frames=1", "speed=0,-200", "conserveMomentum=true", "ConservationLogic=" + logic);
        Assert.Equal(speedY, run.Player.Speed.Y, 1);
    }

    [Fact]
    public void RespawnIgnoresTouchesThenTurnsOnWithItsSound()
    {
        // respawnTime 0.5 is 30 frames. The touch at 10 finds the bumper off and leaves Play's
        // reset values; the touch at 40 launches again. The respawn sound, recorded since the last
        // touch line, prints before the hit.
        string log = Log(Play("touch=1,10,40", "frames=40", "every=100", "respawnTime=0.5", "respawnSound=event:/back", "hitSound=event:/hit"));
        Assert.Contains("frame 10: speed {X:0 Y:0} dashes 0", log);
        Assert.Contains("sounds [] flags []", log);
        Assert.Contains("frame 40: speed {X:0 Y:-280} dashes 1", log);
        Assert.Contains("sounds [event:/back event:/hit]", log);
    }

    [Fact]
    public void HotCoreModeKillsAndFollowsTheLevelsCoreMode()
    {
        // Hot from frame 0 kills on the first touch with the fire sound; after Cold at frame 20,
        // the touch at 50 launches normally.
        string log = Log(Play("touch=1,50", "frames=50", "every=100", "core=0:Hot,20:Cold", "fireHitSound=event:/fire"));
        Assert.Contains("dead True gravity 0 dream False sounds [event:/fire]", log);
        Assert.Contains("frame 50: speed {X:0 Y:-280}", log);
    }

    [Fact]
    public void InvincibilityAssistSparesThePlayerInHotCoreMode()
    {
        // Under the invincibility assist the hot bumper neither kills, launches nor plays a sound.
        Run run = Play("touch=1", "frames=1", "core=0:Hot", "invincible=true");
        Assert.False(run.Player.Dead);
        Assert.Equal(Vector2.Zero, run.Player.Speed);
        Assert.Contains("sounds []", Log(run));
    }

    [Fact]
    public void FlagIsSetOnHitAndClearedAfterFlagTimeUnlessNegative()
    {
        // The flag set at frame 1 still holds at 20 and is gone by 40, 30 frames being flagTime
        // 0.5; flagTime -1 keeps it after 40 frames.
        string log = Log(Play("touch=1", "frames=40", "every=20", "flag=f", "flagTime=0.5"));
        Assert.Contains("frame 20: bumper 0,0 flags [f]", log);
        Assert.Contains("frame 40: bumper 0,0 flags []", log);
        Assert.True(Play("touch=1", "frames=40", "flag=f", "flagTime=-1").Level.Session.GetFlag("f"));
    }

    [Fact]
    public void LimitedUsesTurnTheBumperEvilAsItRespawnsAfterTheLast()
    {
        // Touches at 1 and 40, 30 frames apart for the respawn, use up both uses; at 80 the bumper
        // kills, and cooldown 0.2 is left from the launch at 40 because Play does not reset it.
        string log = Log(Play("touch=1,40,80", "frames=80", "every=100", "oneTimeUse=true", "uses=2", "respawnTime=0.5"));
        Assert.Contains("frame 40: speed {X:0 Y:-280}", log);
        Assert.Contains("frame 80: speed {X:0 Y:0} dashes 0 stamina 0 state 7 autojump True cooldown 0.2 freeze 0 dead True", log);
        Assert.True(Play("touch=1,10", "frames=10", "oneTimeUse=true").Player.Dead);
    }

    [Fact]
    public void MovesAlongNodesByTimeOrSpeedAndBackToTheFirst()
    {
        // With moveTime 0.5 the bumper takes 30 frames to go from 0 to 60, passing 30 at frame 15;
        // stopTime 0.5 holds it there to frame 60, and it is back at the first node by 90.
        string log = Log(Play("nodes=60,0", "moveMode=0", "moveTime=0.5", "stopTime=0.5", "frames=90", "every=15"));
        Assert.Contains("frame 15: bumper 30,0 flags []\nframe 30: bumper 60,0 flags []\nframe 45: bumper 60,0 flags []\nframe 60: bumper 60,0 flags []\nframe 75: bumper 30,0 flags []\nframe 90: bumper 0,0", log);
        log = Log(Play("nodes=60,0", "moveSpeed=60", "frames=90", "every=30"));
        Assert.Contains("frame 30: bumper 32,0 flags []\nframe 60: bumper 59,0 flags []\nframe 90: bumper 29,0", log);
    }

    [Fact]
    public void MoveFlagHoldsTheBumperUntilItIsSet()
    {
        // Held at 2 while go is unset; setflag runs before frame 30's update, and at 60 px/s the
        // bumper then covers 10 px by frame 40.
        string log = Log(Play("nodes=60,0", "moveSpeed=60", "moveFlag=go", "setflag=30:go", "frames=40"));
        Assert.Contains("frame 10: bumper 2,0 flags []\nframe 20: bumper 2,0 flags []\nframe 30: bumper 3,0 flags [go]\nframe 40: bumper 13,0", log);
    }

    [Fact]
    public void WobbleSwaysAroundItsPlace()
    {
        // In every=1 lines of the form frame N: bumper X,Y flags [...], the fourth space-separated
        // token is X,Y; float.Parse relies on Run's invariant culture.
        Vector2[] positions = Log(Play("x=100", "y=50", "wobble=true", "frames=60", "every=1")).Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Split(' ')[3].Split(',')).Select(xy => new Vector2(float.Parse(xy[0]), float.Parse(xy[1]))).ToArray();
        Assert.All(positions, position => Assert.True(Math.Abs(position.X - 100) <= 3 && Math.Abs(position.Y - 50) <= 2));
        Assert.True(positions.Distinct().Count() > 30);
    }

    [Fact]
    public void GravitySwitchSetsOrTogglesGravityAndInvertedGravityMirrorsTheLaunch()
    {
        // gravitySwitch=3 toggles. GravityHelperModule.Load resets gravity to 0, the first touch
        // inverts it and mirrors the launch to +280 without autojump, and the touch at 10 turns it
        // back.
        string log = Log(Play("touch=1,10", "frames=10", "every=100", "gravitySwitch=3"));
        Assert.Contains("frame 1: speed {X:0 Y:280} dashes 1 stamina 110 state 7 autojump False cooldown 0.2 freeze 0.1 dead False gravity 1", log);
        Assert.Contains("frame 10: speed {X:0 Y:-280} dashes 1 stamina 110 state 7 autojump True cooldown 0.2 freeze 0.1 dead False gravity 0", log);
        // With gravitySwitch=2 gravity is still 1 after both touches, so this value sets gravity
        // rather than toggling it.
        Play("touch=1,10", "frames=10", "gravitySwitch=2");
        Assert.Equal(1, GravityHelperExports.GetPlayerGravity());
    }

    [Fact]
    public void DreamRefillEnablesTheDreamDash()
    {
        // CommunalHelperModule.Load clears the enabled dash states on each Start, so the plain run
        // leaves Dream off.
        Play("touch=1", "frames=1");
        Assert.DoesNotContain(DashStates.Dream, DashStatesExt.Enabled);
        Play("touch=1", "frames=1", "dreamRefill=true");
        Assert.Contains(DashStates.Dream, DashStatesExt.Enabled);
    }

    [Fact]
    public void WithoutTheOptionalModsGravityAndDreamDoNothingAndTheBumperStillLaunches()
    {
        GravityHelperImports.GetPlayerGravity = null;
        GravityHelperImports.SetPlayerGravity = null;
        // mods= registers neither optional module, so nothing else would clear a Dream left on by
        // an earlier test.
        DashStates.Dream.SetEnabled(false);
        Run run = Play("mods=", "touch=1", "frames=1", "gravitySwitch=3", "dreamRefill=true");
        Assert.False(MelsaRoModule.Instance.GravityHelperInstalled);
        Assert.False(MelsaRoModule.Instance.communalHelperInstalled);
        // Without the mods the launch stays the plain 280 upward, not mirrored.
        Assert.Equal(new Vector2(0, -280), run.Player.Speed);
        Assert.DoesNotContain(DashStates.Dream, DashStatesExt.Enabled);
    }
}
