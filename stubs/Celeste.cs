// Stand-in for the game Celeste: plain types that let the mod's code run. Nothing is drawn, played or simulated;
// what the bumper does to the player, the session and the sounds it asks for are kept for a run to read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public class Celeste
{
    public static void Freeze(float time)
    {
        Engine.FreezeTimer = time;
    }
}

public class Level : Scene
{
    public Session Session = new();
    public ParticleSystem Particles = new();
    public DisplacementRenderer Displacement = new();
    private Session.CoreModes coreMode;

    public Session.CoreModes CoreMode
    {
        get => coreMode;
        set
        {
            coreMode = value;
            foreach (Entity entity in Entities)
                foreach (Component component in entity.Components)
                    if (component is CoreModeListener listener)
                        listener.OnChange(value);
        }
    }

    public void DirectionalShake(Vector2 direction, float time) { }

    public IEnumerator ZoomTo(Vector2 screenSpaceFocusPoint, float zoom, float duration)
    {
        yield break;
    }
}

public class DisplacementRenderer
{
    public void AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha, Ease.Easer alphaEaser, Ease.Easer radiusEaser) { }
}

public class Session
{
    public enum CoreModes { None, Hot, Cold }

    public HashSet<string> Flags = new();

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true)
    {
        if (setTo)
            Flags.Add(flag);
        else
            Flags.Remove(flag);
    }
}

public class Player : Entity
{
    public const int StLaunch = 7;
    public Vector2 Speed;
    public bool AutoJump;
    public int Dashes;
    public float Stamina;
    public bool Dead;
    public float? launchApproachX;
    public PlayerInventory Inventory;
    public StateMachine StateMachine = new();
    // private as in the game; the bumper reaches them by name
    private float explodeLaunchBoostTimer;
    private float explodeLaunchBoostSpeed;
    private float dashCooldownTimer;
    private float wallSpeedRetentionTimer;
    private float wallSpeedRetained;

    public Player(Vector2 position) : base(position)
    {
        Collider = new Hitbox(8f, 11f, -4f, -11f);
    }

    public void RefillStamina()
    {
        Stamina = 110f;
    }

    public void Die(Vector2 direction, bool evenIfInvincible, bool registerDeathInStats)
    {
        // Sets Dead whatever the arguments or the invincibility assist; Celeste's Die returns
        // without killing under that assist unless evenIfInvincible is true.
        Dead = true;
    }

    /// <summary>
    /// Only fires PlayerCollider callbacks; Speed is never applied to Position, unlike Celeste's
    /// player, which moves by it on each update.
    /// </summary>
    public override void Update()
    {
        base.Update();
        foreach (Entity entity in Scene.Entities)
            foreach (Component component in entity.Components)
                if (component is PlayerCollider collider && ((Circle)entity.Collider).Collide((Hitbox)Collider))
                    collider.OnCollide(this);
    }
}

public struct PlayerInventory
{
    public bool NoRefills;
}

public class StateMachine
{
    public int State;
}

public class PlayerCollider : Component
{
    public Action<Player> OnCollide;

    /// <summary>
    /// The collider argument is dropped and the owning entity's Collider is tested; Celeste's
    /// PlayerCollider checks the collider it is given.
    /// </summary>
    public PlayerCollider(Action<Player> onCollide, Collider collider) : base(false, false)
    {
        OnCollide = onCollide;
    }
}

public class CoreModeListener : Component
{
    public Action<Session.CoreModes> OnChange;

    public CoreModeListener(Action<Session.CoreModes> onChange) : base(false, false)
    {
        OnChange = onChange;
    }
}

public class Bumper
{
    public static ParticleType P_FireAmbience = new();
    public static ParticleType P_FireHit = new();
}

public static class GFX
{
    public static Atlas Game = new();
    public static SpriteBank SpriteBank = new(Game, "Graphics/Sprites.xml");
}

public static class Audio
{
    public static List<string> Played = new();

    /// <summary>
    /// Records the path instead of playing it and returns nothing, where Celeste returns the event
    /// instance.
    /// </summary>
    public static void Play(string path, Vector2 position)
    {
        Played.Add(path);
    }
}

public enum RumbleStrength { Strong }
public enum RumbleLength { Medium }

public static class Input
{
    public static VirtualIntegerAxis MoveX = new();

    public static void Rumble(RumbleStrength strength, RumbleLength length) { }
}

public class SaveData
{
    public static SaveData Instance;
    public Assists Assists;
}

public struct Assists
{
    public bool Invincible;
}

public static class SlashFx
{
    public static void Burst(Vector2 position, float direction) { }
}

// An entity as a map gives it: attribute values as strings, read with the bumper's defaults.
public class EntityData
{
    public string Name;
    public Vector2 Position;
    public Vector2[] Nodes;
    public Dictionary<string, object> Values;

    public bool Bool(string key, bool defaultValue) => Values.TryGetValue(key, out object value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
    public int Int(string key, int defaultValue) => Values.TryGetValue(key, out object value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
    public float Float(string key, float defaultValue) => Values.TryGetValue(key, out object value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
    public string Attr(string key, string defaultValue) => Values.TryGetValue(key, out object value) ? value.ToString() : defaultValue;
}
