// Stand-in for Monocle, the engine under Celeste: plain types that let the mod's code run. Nothing is drawn or
// played; only the scene's entities, their components, the player's touch and the sprite banks' XML are kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Engine
{
    public static float DeltaTime = 1f / 60f;
    public static Scene Scene;
    /// <summary>
    /// Nothing here counts FreezeTimer down or skips scene updates while it is above zero, as
    /// Monocle's Engine.Update does; it is a plain value to read or reset.
    /// </summary>
    public static float FreezeTimer;
}

public class Scene
{
    public List<Entity> Entities = new();
    public float TimeActive;

    /// <summary>
    /// Adds the entity and calls Added and Awake at once; Monocle's Scene.Add holds the entity back
    /// until the scene next updates its entity lists.
    /// </summary>
    public void Add(Entity entity)
    {
        Entities.Add(entity);
        entity.Added(this);
        entity.Awake(this);
    }

    public virtual void Update()
    {
        TimeActive += Engine.DeltaTime;
        foreach (Entity entity in Entities.ToArray())
            entity.Update();
    }

    public bool OnInterval(float interval)
    {
        return (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);
    }
}

public class Entity
{
    public Vector2 Position;
    public Scene Scene;
    public List<Component> Components = new();
    private Collider collider;

    public Entity(Vector2 position)
    {
        Position = position;
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }

    public Collider Collider
    {
        get => collider;
        set { collider = value; collider.Entity = this; }
    }

    public Vector2 Center
    {
        get => Position + Collider.Center;
        set => Position = value - Collider.Center;
    }

    public void Add(Component component)
    {
        Components.Add(component);
        component.Added(this);
    }

    public T SceneAs<T>() where T : Scene => (T)Scene;

    public virtual void Added(Scene scene)
    {
        Scene = scene;
    }

    public virtual void Awake(Scene scene) { }

    public virtual void Update()
    {
        foreach (Component component in Components)
            if (component.Active)
                component.Update();
    }
}

public class Component
{
    public Entity Entity;
    public bool Active;
    public bool Visible;

    public Component(bool active, bool visible)
    {
        Active = active;
        Visible = visible;
    }

    public virtual void Added(Entity entity)
    {
        Entity = entity;
    }

    public virtual void Update() { }
}

public abstract class Collider
{
    public Entity Entity;
    public Vector2 Position;
    public abstract Vector2 Center { get; }
    public Vector2 AbsolutePosition => Entity.Position + Position;
}

public class Circle : Collider
{
    public float Radius;

    public Circle(float radius)
    {
        Radius = radius;
    }

    public override Vector2 Center => Position;

    // the box's point nearest to the circle's centre lies within the radius
    public bool Collide(Hitbox box)
    {
        Vector2 nearest = Vector2.Clamp(AbsolutePosition, box.AbsolutePosition, box.AbsolutePosition + new Vector2(box.Width, box.Height));
        return Vector2.DistanceSquared(AbsolutePosition, nearest) <= Radius * Radius;
    }
}

public class Hitbox : Collider
{
    public float Width;
    public float Height;

    public Hitbox(float width, float height, float x, float y)
    {
        Width = width;
        Height = height;
        Position = new Vector2(x, y);
    }

    public override Vector2 Center => Position + new Vector2(Width, Height) / 2f;
}

public class Sprite : Component
{
    public Vector2 Position;
    public string CurrentAnimationID = "";
    private readonly HashSet<string> animations;

    public Sprite(IEnumerable<string> animations) : base(false, true)
    {
        this.animations = new HashSet<string>(animations);
    }

    public void Play(string id, bool restart = false, bool randomizeFrame = false)
    {
        if (!animations.Contains(id))
            throw new Exception("No Animation defined for ID: " + id);
        CurrentAnimationID = id;
    }
}

// Reads a sprite bank's XML from where the build copies it; each sprite knows its animations' ids.
public class SpriteBank
{
    private readonly Dictionary<string, XElement> sprites;

    /// <summary>
    /// Ignores the atlas and reads the XML from the program's own directory, keeping only each
    /// sprite's animation ids and its start attribute, so Create gives sprites with no frames.
    /// </summary>
    public SpriteBank(Atlas atlas, string xmlPath)
    {
        sprites = XDocument.Load(Path.Combine(AppContext.BaseDirectory, xmlPath)).Root.Elements().ToDictionary(e => e.Name.LocalName);
    }

    public Sprite Create(string id)
    {
        if (!sprites.TryGetValue(id, out XElement xml))
            throw new Exception("Missing animation name in SpriteData: '" + id + "'!");
        Sprite sprite = new(xml.Elements().Select(anim => (string)anim.Attribute("id")));
        if (xml.Attribute("start") is XAttribute start)
            sprite.Play(start.Value);
        return sprite;
    }
}

public class Atlas
{
    public MTexture this[string id] => new MTexture();
}

public class MTexture { }

public class ParticleType
{
    public enum ColorModes { Blink }
    public enum FadeModes { Late, InAndOut }
    public enum RotationModes { Random, SameAsDirection }

    public MTexture Source;
    public Color Color;
    public Color Color2;
    public ColorModes ColorMode;
    public FadeModes FadeMode;
    public RotationModes RotationMode;
    public float Size;
    public float SizeRange;
    public float LifeMin;
    public float LifeMax;
    public float SpeedMin;
    public float SpeedMax;
    public float SpeedMultiplier;
    public Vector2 Acceleration;
    public float DirectionRange;
}

public class ParticleSystem
{
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction) { }
}

public class SineWave : Component
{
    public float Frequency;
    public float Counter;

    public SineWave(float frequency, float offset) : base(true, false)
    {
        Frequency = frequency;
        Counter = offset;
    }

    public float Value => (float)Math.Sin(Counter);
    public float ValueOverTwo => (float)Math.Sin(Counter / 2f);

    public SineWave Randomize()
    {
        Counter = Calc.NextAngle(Calc.Random) * 2f;
        return this;
    }

    public override void Update()
    {
        Counter += MathHelper.TwoPi * Frequency * Engine.DeltaTime;
    }
}

public class Wiggler : Component
{
    public float Value;

    private Wiggler() : base(false, false) { }

    /// <summary>
    /// Ignores every argument; Start does nothing and Value stays 0, whereas Monocle's wiggler
    /// oscillates and calls onChange.
    /// </summary>
    public static Wiggler Create(float duration, float frequency, Action<float> onChange, bool start, bool removeSelfOnFinish)
    {
        return new Wiggler();
    }

    public void Start() { }
}

public class VertexLight : Component
{
    public VertexLight(Color color, float alpha, int startFade, int endFade) : base(false, true) { }
}

public class BloomPoint : Component
{
    public BloomPoint(float alpha, float radius) : base(false, true) { }
}

public class VirtualIntegerAxis
{
    public int Value;
}

public static class Ease
{
    public delegate float Easer(float t);

    public static readonly Easer SineInOut = t => (float)(0.5 - Math.Cos(Math.PI * t) / 2);
}

public static class Calc
{
    public static Random Random = new();

    public static float NextAngle(this Random random) => (float)(random.NextDouble() * MathHelper.TwoPi);

    public static Vector2 AngleToVector(float angleRadians, float length)
    {
        return new Vector2((float)Math.Cos(angleRadians), (float)Math.Sin(angleRadians)) * length;
    }

    public static float Angle(this Vector2 vector) => (float)Math.Atan2(vector.Y, vector.X);

    public static Vector2 SafeNormalize(this Vector2 vector) => SafeNormalize(vector, Vector2.Zero);

    public static Vector2 SafeNormalize(this Vector2 vector, Vector2 ifZero)
    {
        return vector == Vector2.Zero ? ifZero : Vector2.Normalize(vector);
    }

    public static float Approach(float value, float target, float maxMove)
    {
        return value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);
    }

    // RRGGBB, with or without '#'; anything else is white
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        return hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, null, out int rgb)
            ? new Color((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255)
            : Color.White;
    }
}
