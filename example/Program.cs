// The start: does the host's part (Everest and Celeste) and no more. It registers the mods, builds a level with a
// player, places the bumper from map data given as key=value arguments, plays frames and prints what happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CommunalHelper;
using Celeste.Mod.CommunalHelper.DashStates;
using Celeste.Mod.Entities;
using Celeste.Mod.GravityHelper;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace MelsaRo.Example;

/// <summary>
/// Each new Run resets shared statics (Everest.Modules, SaveData.Instance, Engine.Scene), so a
/// later Run replaces an earlier one's modules and scene; its Level and Player are its own.
/// </summary>
public class Run
{
    // the example's own keys; every other key is an attribute of the bumper
    private static readonly string[] Own = { "mods", "frames", "touch", "speed", "hold", "from", "core", "setflag", "invincible", "every", "x", "y", "nodes" };
    private Dictionary<string, string> Args;
    private string[] Mods;
    public Level Level = new();
    public Player Player = new(Vector2.Zero);
    public Entity Bumper;
    public TextWriter Out;

    public static void Main(string[] args)
    {
        new Run(args, Console.Out).Play();
    }

    public Run(string[] args, TextWriter output)
    {
        // Each argument is split at its first '=' only, so a value may contain '='; an argument
        // with no '=', or a repeated key, throws here.
        Args = args.Select(arg => arg.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
        Out = output;
        // Makes floats and vectors interpolated into the log print with '.' on any machine, which
        // the expected strings in the tests rely on.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Cleared first because DependencyLoaded searches this list by name, and an earlier Run's
        // modules would otherwise count as installed.
        Everest.Modules.Clear();
        SaveData.Instance = new SaveData { Assists = { Invincible = Arg("invincible", "false") == "true" } };
        // An empty mods= value registers no optional mod, since empty entries are dropped.
        Mods = Arg("mods", "GravityHelper,CommunalHelper").Split(',', StringSplitOptions.RemoveEmptyEntries);
        foreach (string mod in Mods)
            Register(mod switch { "GravityHelper" => new GravityHelperModule(), "CommunalHelper" => new CommunalHelperModule(), _ => throw new ArgumentException("unknown mod " + mod) }, mod);
        // Registered after the optional mods because Register runs Load at once, and MelsaRo's
        // Load imports GravityHelper's exports and checks which mods are loaded.
        Register(new MelsaRoModule(), "MelsaRo");
        foreach (EverestModule module in Everest.Modules)
            module.LoadContent(true);

        Engine.Scene = Level;
        Level.Add(Player);
        // Frame-0 changes run before the bumper exists, so a core mode set here reaches none of
        // the bumper's listeners.
        Schedule(0);
        EntityData data = new()
        {
            Name = "MelsaRo/MelroliaCustomBumper",
            Position = new Vector2(Number(Arg("x", "0")), Number(Arg("y", "0"))),
            Nodes = Arg("nodes", "").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(Vector).ToArray(),
            Values = Args.Where(pair => !Own.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => (object)pair.Value)
        };
        // The type is found by its CustomEntity id, not its name; First throws if no type carries
        // the id.
        Type type = typeof(MelsaRoModule).Assembly.GetTypes().First(t => t.GetCustomAttribute<CustomEntityAttribute>()?.IDs.Contains(data.Name) == true);
        // Uses the (EntityData, Vector2 offset) constructor with a zero offset, so the bumper sits
        // at x,y.
        Bumper = (Entity)Activator.CreateInstance(type, data, Vector2.Zero);
        Level.Add(Bumper);
    }

    public void Play()
    {
        HashSet<int> touches = Arg("touch", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToHashSet();
        Vector2 speed = Vector(Arg("speed", "0,0"));
        // Offset of the player's centre from the bumper on touch frames; the default 0,-14 puts
        // the player straight above it.
        Vector2 from = Vector(Arg("from", "0,-14"));
        Input.MoveX.Value = int.Parse(Arg("hold", "0"));
        int every = int.Parse(Arg("every", "10"));
        int frames = int.Parse(Arg("frames", "120"));
        for (int frame = 1; frame <= frames; frame++)
        {
            // Changes due at this frame run before its update, so the bumper sees them in the same
            // frame.
            Schedule(frame);
            bool touch = touches.Contains(frame);
            if (touch)
            {
                // The player is reset on every touch frame, so the printed values show only what
                // this frame's hit set; dashes and stamina start at 0.
                Player.Speed = speed;
                Player.Dashes = 0;
                Player.Stamina = 0;
                Player.Dead = false;
                Player.Center = Bumper.Position + from;
                Engine.FreezeTimer = 0;
            }
            else
                Player.Position = Bumper.Position + new Vector2(0, 10000);
            // Away from touch frames the player sits 10000 below the bumper and cannot collide;
            // Update advances TimeActive, then updates each entity.
            Level.Update();
            string flags = string.Join(" ", Level.Session.Flags);
            if (touch)
            {
                // dashCooldownTimer is private on Player, so it is read by name.
                string line = $"frame {frame}: speed {Player.Speed} dashes {Player.Dashes} stamina {Player.Stamina} state {Player.StateMachine.State} autojump {Player.AutoJump} cooldown {new DynData<Player>(Player).Get("dashCooldownTimer")} freeze {Engine.FreezeTimer} dead {Player.Dead}";
                if (Mods.Contains("GravityHelper"))
                    line += $" gravity {GravityHelperExports.GetPlayerGravity()}";
                if (Mods.Contains("CommunalHelper"))
                    line += $" dream {DashStatesExt.Enabled.Contains(DashStates.Dream)}";
                Out.WriteLine($"{line} sounds [{string.Join(" ", Audio.Played)}] flags [{flags}]");
                // Sounds are cleared only after a touch line, so a sound from a frame between
                // touches, such as a respawn, appears in the next touch line.
                Audio.Played.Clear();
            }
            if (frame % every == 0)
                Out.WriteLine($"frame {frame}: bumper {Bumper.X},{Bumper.Y} flags [{flags}]");
        }
    }

    // core=F:MODE,... and setflag=F:NAME,... at frame F; frame 0 is before the bumper is added
    private void Schedule(int frame)
    {
        foreach (string mode in At("core", frame))
            Level.CoreMode = Enum.Parse<Session.CoreModes>(mode);
        foreach (string flag in At("setflag", frame))
            Level.Session.SetFlag(flag);
    }

    private IEnumerable<string> At(string key, int frame)
    {
        // Entries are F:VALUE; for core=0:Hot,20:Cold, frame 0 yields Hot and frame 20 yields
        // Cold.
        return Arg(key, "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(change => change.Split(':')).Where(change => int.Parse(change[0]) == frame).Select(change => change[1]);
    }

    private static void Register(EverestModule module, string name)
    {
        module.Metadata = new EverestModuleMetadata { Name = name };
        Everest.Register(module);
    }

    private string Arg(string key, string defaultValue) => Args.TryGetValue(key, out string value) ? value : defaultValue;

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static Vector2 Vector(string text)
    {
        string[] xy = text.Split(',');
        return new Vector2(Number(xy[0]), Number(xy[1]));
    }
}
