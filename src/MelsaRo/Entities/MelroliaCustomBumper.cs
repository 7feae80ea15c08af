/*
 * Places a Celeste bumper that launches the player on touch and can travel along a looping path of
 * nodes. The constructor reads its settings from the map entity, picks sprites from a custom or
 * vanilla sprite bank, builds particle types and precomputes the path; Added and a core-mode
 * listener then decide whether it is in its deadly hot form. Each frame Update runs the recharge
 * timer, ambient particles, timed flag reset, wobble and path motion through moveBumper and the
 * sub-pixel MoveTo helpers. On contact OnPlayer either kills the player in hot form, or applies
 * gravity and dream-dash options, calls CustomExplodeLaunch to set speed and launch state, then
 * sets flags, plays effects and counts uses.
 */
using System;
using System.Collections.Generic;
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.CommunalHelper.DashStates;
using MonoMod;
using MonoMod.Utils;
using Celeste.Mod.CommunalHelper;
using System.Runtime.CompilerServices;
using Celeste.Mod.Entities;

namespace MelsaRo.Entities;

/// <summary>
/// Registers the class under this entity ID so maps that place it construct it through the
/// (EntityData, Vector2) constructor.
/// </summary>
[CustomEntity("MelsaRo/MelroliaCustomBumper")]
public class MelroliaCustomBumper : Entity
{   
    public static ParticleType P_Ambience;
    private string hitSound;
    private string respawnSound;
    private string fireHitSound;
    private const float MoveCycleTime = 1.8181819f;
    /// <summary>
    /// Frequency of the wobble sine; Update offsets the bumper by up to 3 pixels horizontally and 2
    /// pixels vertically from anchor.
    /// </summary>
    private const float SineCycleFreq = 0.44f;
    private Sprite sprite;
    private Sprite spriteEvil;
    private VertexLight light;
    private BloomPoint bloom;
    /// <summary>
    /// Rest position that the wobble offset is added to; set once in the constructor.
    /// </summary>
    private Vector2 anchor;
    private SineWave sine;
    /// <summary>
    /// Seconds left before the bumper can launch again; while above zero Update runs the recharge
    /// branch instead of emitting ambience, and OnPlayer ignores touches outside hot form.
    /// </summary>
    private float respawnTimer;
    private bool fireMode;
    private Wiggler hitWiggler;
    private Vector2 hitDir;
    private ParticleType ambienceParticle;
    private ParticleType launchParticle;
    /// <summary>
    /// Set once the remaining uses reach zero; Update then switches the bumper to hot form as its
    /// timer runs low.
    /// </summary>
    private bool used;
    /// <summary>
    /// Countdown for clearing flag; resetFlag says whether a clear is pending.
    /// </summary>
    private float flagTimer;
    private bool resetFlag;
    private bool goBack;
    private string flag;
    private float[] startpoints;
    private float offset;
    private float respawnTime;
    private int moveMode;
    private int moveSpeed;
    private string moveFlag;
    private float moveTime;
    private float stopTime;
    private bool easing;
    /// <summary>
    /// Step added to the node index when a segment ends; it is 1 and nothing here changes it, so
    /// the path runs forward and wraps back to node 0.
    /// </summary>
    private int direction;
    private float flagTime;
    private int dashRefill;
    private float dashCooldown;
    private float strengthMultiplier;
    private float freezeFrames;
    private bool conserveMomentum;
    private bool oneTimeUse;
    private bool dreamRefill;
    /// <summary>
    /// Picks one of three momentum formulas (0, 1, 2) in CustomExplodeLaunch; any other value keeps
    /// the plain launch speed.
    /// </summary>
    private int ConservationLogic;
    /// <summary>
    /// Gravity action on hit when the gravity helper is present: 0 none, 1 and 2 force a fixed
    /// gravity value, 3 toggles between them.
    /// </summary>
    private int gravitySwitch;
    private bool wobble;
    private string stateflag;
    private bool pauseAfterLoop;
    private bool LoopWhenFinished;
    private int LerpType;
    /// <summary>
    /// Path points: nodes[0] is the bumper's start and the placed nodes follow; null when no nodes
    /// were placed.
    /// </summary>
    private Vector2[] nodes;
    private float[] nodeDistance;
    private float[] nodeProgress;
    /// <summary>
    /// Fraction 0..1 along the current segment from nodes[prevNode] to nodes[nextNode].
    /// </summary>
    private float progress;
    /// <summary>
    /// Fractional pixels not yet applied to Position, carried between MoveH and MoveV calls.
    /// </summary>
    private Vector2 movementCounter;
    private bool moving;
    private float totalDistance;
    private float pauseTimer;
    private int prevNode;
    private int nextNode;
    private float addY;
    /// <summary>
    /// Last position written by moveBumper; used to hold the bumper still while moveFlag is off.
    /// </summary>
    private Vector2 previousPosition;
    private int currentNodeIndex;
    private bool pause;
    private float prevProgress;
    private float realSpeed;
    private float moveDistance;
    private float speedProgress;
    private bool refillStamina;
    /// <summary>
    /// Hits left before a oneTimeUse bumper is marked used.
    /// </summary>
    private int bumperUses;
    private int particleColor;
    private string LaunchColor;
    private string LaunchColor2;
    private string AmbienceColor;
    private string AmbienceColor2;


    /// <summary>
    /// offset is the room's world offset, so data.Position + offset is the world position; every
    /// setting falls back to the default given beside it.
    /// </summary>
    public MelroliaCustomBumper(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        conserveMomentum = data.Bool("conserveMomentum", false);
        
        respawnTime = data.Float("respawnTime", 0f);
        
        this.offset = data.Float("offset", 0f);

        string spriteFolder = data.Attr("sprite", "bumper_melrolia_custom");
        string spriteEvilFolder = data.Attr("spriteEvil", "bumper_evil");

        // PlayerCollider tests the player against this 12-pixel circle centred on Position.
        this.Collider = new Circle(12f);
        this.wobble = data.Bool("wobble", false);
        this.dashRefill = data.Int("dashRefill", 1);
        this.dashCooldown = data.Float("dashCooldown", 0.2f);
        this.particleColor = data.Int("particleColor", 0);
        this.strengthMultiplier = data.Float("strengthMultiplier", 1);
        this.freezeFrames = data.Float("freezeFrames", 0.1f);
        this.oneTimeUse = data.Bool("oneTimeUse", false);
        this.dreamRefill = data.Bool("dreamRefill", false);
        this.gravitySwitch = data.Int("gravitySwitch", 0);
        this.moveTime = data.Float("moveTime", 2);
        this.moveSpeed = data.Int("moveSpeed",100);
        this.stopTime = data.Float("stopTime", 0);
        this.moveMode = data.Int("moveMode", 1);
        this.moveFlag = data.Attr("moveFlag", "");
        this.LoopWhenFinished = data.Bool("LoopWhenFinished", true);
        this.flag = data.Attr("flag", "");
        this.flagTime = data.Float("flagTime", 0);
        this.ConservationLogic = data.Int("ConservationLogic",  0);
        this.refillStamina = data.Bool("refillStamina", true);
        this.bumperUses = data.Int("uses", 1);
        this.LaunchColor = data.Attr("LaunchColor", "");
        this.LaunchColor2 = data.Attr("LaunchColor2", "");
        this.AmbienceColor = data.Attr("AmbienceColor", "");
        this.AmbienceColor2 = data.Attr("AmbienceColor2", "");
        this.hitSound = data.Attr("hitSound", "event:/game/06_reflection/pinballbumper_hit");
        this.fireHitSound = data.Attr("fireHitSound", "event:/game/09_core/hotpinball_activate");
        this.respawnSound = data.Attr("respawnSound", "event:/game/06_reflection/pinballbumper_reset");
        used = false;

        previousPosition = this.Position;
        // OnPlayer runs each frame the player overlaps the collider.
        base.Add(new PlayerCollider(OnPlayer, null));
        // Randomize gives each bumper its own sine phase, so several wobbling bumpers do not move
        // in step.
        base.Add(sine = new SineWave(SineCycleFreq, 0.0f).Randomize());
        // idk if this is the proper way but i needed a custom atlas
        // so checking of its a vanilla sprite or melrolia sprite basically

        if (spriteFolder == "bumper_melrolia_custom" || spriteFolder == "bumper_melrolia_blue" || spriteFolder == "bumper_melrolia_orange" || spriteFolder == "bumper_melrolia_green" || spriteFolder == "bumper_melrolia_pink" || spriteFolder == "bumper_melrolia_white")
        {
            base.Add(sprite = MelsaRoModule.MelsaRoSprites.Create(spriteFolder));
            
        }
        else
        {
            base.Add(sprite = GFX.SpriteBank.Create(spriteFolder));
        }
        
        if (spriteEvilFolder == "bumper_melrolia_evil")
        {
            base.Add(spriteEvil = MelsaRoModule.MelsaRoSprites.Create("bumper_melrolia_evil"));    
        }
        else
        {
            base.Add(spriteEvil = GFX.SpriteBank.Create(spriteEvilFolder));
        }
        // Stays hidden until Added reads the level's core mode.
        spriteEvil.Visible = false;


        base.Add(light = new VertexLight(Color.Teal, 1f, 16, 32));
        base.Add(bloom = new BloomPoint(0.5f, 16f));
        this.direction = 1;

        // Launch burst particles in the map's hex colours; Update swaps in the vanilla fire
        // particle once the bumper is used up.
        launchParticle = new ParticleType
        {
            Source = GFX.Game["particles/rect"],
            Color = Calc.HexToColor(LaunchColor),
            Color2 = Calc.HexToColor(LaunchColor2),
            ColorMode = ParticleType.ColorModes.Blink,
            FadeMode = ParticleType.FadeModes.Late,
            Size = 0.5f,
            SizeRange = 0.2f,
            RotationMode = ParticleType.RotationModes.Random,
            LifeMin = 0.6f,
            LifeMax = 1.2f,
            SpeedMin = 40f,
            SpeedMax = 140f,
            SpeedMultiplier = 0.1f,
            Acceleration = new Vector2(0f, 10f),
            DirectionRange = (float)Math.PI * 2f / 9f
        };

        ambienceParticle = new ParticleType
        {
            Source = GFX.Game["particles/rect"],
            Color = Calc.HexToColor(AmbienceColor),
            Color2 = Calc.HexToColor(AmbienceColor2),
            ColorMode = ParticleType.ColorModes.Blink,
            FadeMode = ParticleType.FadeModes.InAndOut,
            Size = 0.5f,
            SizeRange = 0.2f,
            RotationMode = ParticleType.RotationModes.SameAsDirection,
            LifeMin = 0.2f,
            LifeMax = 0.4f,
            SpeedMin = 10f,
            SpeedMax = 20f,
            DirectionRange = (float)Math.PI / 6f
        };


        // Taken before any path movement, so wobble is measured from the start point.
        this.anchor = this.Position;

        if (data.Nodes.Length > 0)
        {
            // n placed nodes give n+1 points and n+1 segments, the last one closing the loop back
            // to the start.
            nodes = new Vector2[data.Nodes.Length + 1];
            nodes[0] = data.Position + offset;
            for (int i = 0; i < nodes.Length - 1; i++)
            {
                nodes[i + 1] = data.Nodes[i] + offset;
            }
            nodeDistance = new float[nodes.Length];
            nodeProgress = new float[nodes.Length];

            currentNodeIndex = 1;
            nextNode = 1;

            totalDistance = 0;
            float dist = 0;
            // nodeDistance[i] becomes the cumulative length up to the end of segment i; e.g. a
            // start at (0,0) and one node at (30,40) give 50 for the outward leg, the closing leg
            // adds 50, so nodeDistance is {50, 100} and totalDistance is 100.
            for (int i = 0; i < (nodes.Length-1); i++)
            {
                dist = Vector2.Distance(nodes[i], nodes[i+1]);
                nodeDistance[i] = dist + totalDistance;
                
                totalDistance += dist;
            }
            dist = Vector2.Distance(nodes[nodes.Length-1], nodes[0]);
            nodeDistance[nodes.Length - 1] = dist + totalDistance;
            
            totalDistance += dist;

            

            nodeDistance.CopyTo(nodeProgress, 0);

            // Dividing by the loop length turns those into fractions of the whole path, {0.5, 1.0}
            // in the example above.
            for (int i = 0; i< nodeProgress.Length; i++)
            {
                nodeProgress[i] /= totalDistance;
            }
            


            moving = true;
            progress = 0;
            pause = false;
            pauseTimer = 0;

            // Puts the bumper on its path at once; in mode 0 progress 0 places it exactly on node
            // 0, while mode 1 already takes its first step.
            moveBumper();
        }
        else
        {
            moving = false;
        }

        if (wobble)
        {
            // Applies the wobble once so the first frame already matches what Update draws.
            this.Position = this.anchor + new Vector2(sine.Value * 3f, sine.ValueOverTwo * 2f);
        }

        // On a hot-form hit the wiggler shakes the evil sprite along hitDir by up to 8 pixels,
        // fading out over 1.2 seconds.
        base.Add(hitWiggler = Wiggler.Create(1.2f, 2f, delegate (float f)
        {
            this.spriteEvil.Position = hitDir * this.hitWiggler.Value * 8f;
        }, false, false));
        // OnChangeMode keeps the sprites and deadly behaviour in step with the level's core mode.
        base.Add(new CoreModeListener(OnChangeMode));
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // Core mode is known only once the entity is in a level, so hot rooms get the evil sprite
        // here rather than in the constructor.
        fireMode = base.SceneAs<Level>().CoreMode == Session.CoreModes.Hot;
        this.spriteEvil.Visible = this.fireMode;
        this.sprite.Visible = !this.fireMode;
    }

    private void OnChangeMode(Session.CoreModes coreMode)
    {
        fireMode = coreMode == Session.CoreModes.Hot;
        this.spriteEvil.Visible = this.fireMode;
        this.sprite.Visible = !this.fireMode;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        if (moving)
        {
            if (!string.IsNullOrEmpty(stateflag) && base.SceneAs<Level>().Session.GetFlag(stateflag))
            {
                float newProgress = startpoints[0];
                while (nodeProgress[currentNodeIndex] < newProgress)
                {
                    currentNodeIndex += 1;
                }
                currentNodeIndex -= 1;
                float distToNext = nodeProgress[currentNodeIndex + 1] - nodeProgress[currentNodeIndex];
                distToNext /= (newProgress - nodeProgress[currentNodeIndex]);
                Vector2 newPosition = Vector2.Lerp(nodes[currentNodeIndex], nodes[currentNodeIndex + 1], distToNext);
                MoveTo(newPosition);
            }

            // Re-places the bumper on its path once the scene is built.
            moveBumper();
        }
    }

    public override void Update()
    {
        base.Update();
        this.SceneAs<Level>().ZoomTo(new Vector2(160,90),2,1);
        // with no respawn time the timer never runs, so a used bumper turns evil here
        if (this.respawnTimer > 0f || this.used && !this.fireMode && this.respawnTime <= 0f)
        {
            // A used-up bumper turns into the hot form as its timer drops to 0.2 seconds; with
            // respawnTime 0.5 that is 0.3 seconds after the last hit, and the vanilla fire
            // particles replace the custom ones.
            if (this.respawnTimer <= 0.2f && this.used)
            {
                this.fireMode = true;
                this.spriteEvil.Visible = this.fireMode;
                this.sprite.Visible = !this.fireMode;
                this.ambienceParticle = Bumper.P_FireAmbience;
                this.launchParticle = Bumper.P_FireHit;
            }
            this.respawnTimer -= Engine.DeltaTime;
            if (this.respawnTimer <= 0f)
            {
                this.light.Visible = true;
                this.bloom.Visible = true;
                // Both sprites replay "on" so whichever one is visible shows the re-arm; the
                // respawn sound is skipped in hot form.
                this.sprite.Play("on", false, false);
                this.spriteEvil.Play("on", false, false);
                if (!this.fireMode)
                {
                    Audio.Play(respawnSound, this.Position);
                }
            }
        }
        else if (base.Scene.OnInterval(0.05f))
        {
            // Every 0.05 seconds one ambience particle spawns on a ring around the centre: radius
            // 8 moving in that random direction normally, radius 12 drifting straight up (-π/2) in
            // hot form.
            float angle = Calc.NextAngle(Calc.Random);
            float dir = fireMode ? -((float)Math.PI)/2 : angle;
            float d = fireMode ? 12 : 8;
            base.SceneAs<Level>().Particles.Emit(this.ambienceParticle, 1, this.Center + Calc.AngleToVector(angle, d), Vector2.One * 2f, dir);
        }

        if (resetFlag)
        {
            // A non-negative flagTime clears the flag after that many seconds; with the default 0
            // it is cleared on the next Update.
            if (flagTimer <= 0f)
            {
                SceneAs<Level>().Session.SetFlag(flag, false);
                resetFlag = false;
            }
            else
            {
                flagTimer -= Engine.DeltaTime;
            }
            
        }
        if (this.wobble)
        {
            this.Position = this.anchor + new Vector2(sine.Value * 3f, sine.ValueOverTwo * 2f);
        }

        if (moving)
        {
            // While moveFlag is set but false the bumper is held at its last path position and
            // progress does not advance.
            if(!string.IsNullOrEmpty(moveFlag) && !SceneAs<Level>().Session.GetFlag(moveFlag)){
                
                MoveTo(previousPosition);
            }
            else
            {
                // A pause starts each time a node is reached and lasts stopTime seconds.
                if (pauseTimer > 0)
                {
                    pauseTimer -= Engine.DeltaTime;
                    // Modes other than 1 re-snap to the node just reached during the pause; mode 1
                    // already rests there.
                    if (moveMode != 1)
                    {
                        MoveTo(nodes[prevNode]);
                    }

                    return;
                }
                else
                {
                    prevProgress = progress;

                    switch (moveMode)
                    {
                        case 0:
                            // Time based: each segment takes moveTime seconds whatever its length;
                            // with moveTime 2 at 60 frames per second progress grows by about
                            // 0.0083 a frame, so 120 frames.
                            progress = Calc.Approach(progress, 1, Engine.DeltaTime / moveTime);
                            break;
                        // Mode 1 advances progress inside moveBumper instead.
                        case 1:
                            break;

                    }
                    moveBumper();
                }
            }
            

        }
    }
    
    /// <summary>
    /// Places the bumper on the current segment and, when the segment is done, makes the reached
    /// node the new start, picks the next node with wraparound, resets progress and starts the
    /// stop-time pause; it relies on nodes existing, so it is only called when moving is true.
    /// </summary>
    public void moveBumper()
        {
        Vector2 newPosition;
    
        switch (moveMode)
        {
            case 0:
                
                // Easing only reshapes the position along the segment; progress itself stays
                // linear.
                newPosition =  Vector2.Lerp(nodes[prevNode], nodes[nextNode], applyEase(progress));
                MoveTo(newPosition);
                previousPosition = newPosition;
                // Calc.Approach stops exactly on 1, so this equality test catches the end of the
                // segment.
                if (progress == 1f)
                {
                    prevNode = nextNode;
                    // Past the last node the index wraps to 0, so the closing leg leads back to
                    // the start.
                    nextNode = prevNode + direction;
                    if (nextNode >= nodes.Length)
                    {
                        nextNode = 0;
                    }

                    progress = 0;
                    pauseTimer = stopTime;
                }
                break;
            case 1:
                // Speed based: moveSpeed is pixels per second at 60 frames per second, one step
                // per call.
                realSpeed = moveSpeed / 60f;
                
                // Converts the step into a fraction of this segment; moveSpeed 100 on a 50-pixel
                // segment gives 1.667 / 50 = 0.0333, so about 30 frames.
                moveDistance = realSpeed / Vector2.Distance(nodes[prevNode], nodes[nextNode]);
                // Clamping to 1 lands the bumper exactly on the node instead of overshooting it.
                progress = Math.Min(progress + moveDistance, 1);
                newPosition = Vector2.Lerp(nodes[prevNode], nodes[nextNode], applyEase(progress));
                MoveTo(newPosition);

                previousPosition = newPosition;
                
                if (progress >= 1)
                {
                    prevNode = nextNode;
                    nextNode = prevNode + direction;
                    if (nextNode >= nodes.Length)
                    {
                        nextNode = 0;
                        
                    }

                    progress = 0;
                    pauseTimer = stopTime;
                }
                break;

        }
    }
    /// <summary>
    /// Turns the bumper-to-player direction into a launch: it sets the player's speed, refills,
    /// dash cooldown and launch state, optionally folds in the speed the player already had, and
    /// returns the unit direction used for shake and particles.
    /// </summary>
    public Vector2 CustomExplodeLaunch(Vector2 from, Player player, bool snapUp = false, bool sidesOnly = false)
{
    bool flip = false;

    player.launchApproachX = null;

    if (MelsaRoModule.Instance.GravityHelperInstalled)
    {
        // A gravity value of 1 is treated as flipped: `from` is mirrored vertically about the
        // player's centre so the direction logic below works as under normal gravity, and the
        // result is flipped back at the end.
        if (GravityHelperImports.GetPlayerGravity.Invoke() == 1)
        {
            from = new Vector2(from.X, player.Center.Y + (player.Center.Y - from.Y));
            flip = true;
        }
    }
    // DynData reaches the player's private fields, which are set below by name.
    DynData<Player> playerData = new DynData<Player>(player);

    Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);

    // The player's incoming speed is read before it is overwritten; the momentum formulas add it
    // back.
    float length = player.Speed.Length();
    
    Celeste.Celeste.Freeze(freezeFrames);
    // Points from the bumper to the player and falls back to straight up when both centres
    // coincide.
    Vector2 vector = Calc.SafeNormalize(player.Center - from, -Vector2.UnitY);
    // d is the vertical part of the direction; e.g. (0.9, 0.44) has d 0.44, inside -0.55..0.65, so
    // it becomes the pure sideways (1, 0), while (0.8, -0.6) falls outside the range and keeps its
    // diagonal.
    float d = Vector2.Dot(vector, Vector2.UnitY);
    if (snapUp && d <= -0.7f)
    {
        vector.X = 0f;
        vector.Y = -1f;
    }
    else if (d <= 0.65 && d >= -0.55)
    {
        vector.Y = 0f;
        vector.X = Math.Sign(vector.X);
    }
    if (sidesOnly && vector.X != 0f)
    {
        vector.Y = 0f;
        vector.X = Math.Sign(vector.X);
    }

    player.Speed = 280f * vector;
    // Any launch that is not firmly downward gets at least 150 upward speed; a sideways launch
    // becomes (280, -150) with AutoJump set.
    if (player.Speed.Y <= 50f)
    {
        player.Speed.Y = Math.Min(-150f, player.Speed.Y);
        player.AutoJump = true;
    }
    if (player.Speed.X != 0f)
        {
            // Holding toward the launch applies the 1.2x horizontal boost at once; otherwise it is
            // stored in the player's boost timer and speed fields.
            if (Input.MoveX.Value == Math.Sign(player.Speed.X))
            {
                playerData.Set("explodeLaunchBoostTimer", 0f);
                player.Speed.X *= 1.2f;
            }
            else
            {
                playerData.Set("explodeLaunchBoostTimer", 0.01f);
                playerData.Set("explodeLaunchBoostSpeed", player.Speed.X * 1.2f);
            }
        }
    SlashFx.Burst(Center, player.Speed.Angle());
    // Dashes are only raised up to dashRefill, never lowered, and not at all when the inventory
    // forbids refills.
    if (!player.Inventory.NoRefills && player.Dashes < dashRefill)
    {
        player.Dashes = dashRefill;
    }
    if (refillStamina)
    {
        player.RefillStamina();
    }
    playerData.Set("dashCooldownTimer", dashCooldown);
    
    player.StateMachine.State = Player.StLaunch;
    
    // Each formula below starts from the launch speed just set; `direction` is its unit vector.
    if (conserveMomentum)
    {
        switch (ConservationLogic)
        {
            case 0:
            {
                    // Case 0 adds a damped incoming speed: length times tanh(length / 500); e.g. a
                    // straight-up launch of 280 with an incoming 200 adds 200 × tanh(0.4) ≈ 76,
                    // giving about 356, while wall-retained speed replaces X in the base
                    // magnitude.
                    Vector2 speedBeforeCorrection = player.Speed;
                    if ((float)playerData.Get("wallSpeedRetentionTimer") > 0.0)
                    {
                        speedBeforeCorrection.X = (float)playerData.Get("wallSpeedRetained");
                    }

                    Vector2 direction = Calc.SafeNormalize(player.Speed);
                    float speedBeforeCorrectionScalar = speedBeforeCorrection.Length();
                    Vector2 speedAfterCorrection = new Vector2(player.Speed.X * 1.2f, player.Speed.Y);
                    length *= (float)Math.Tanh(length / 500);
                    player.Speed = Vector2.Multiply(direction, speedBeforeCorrectionScalar + length);
                    // A pending boost is recomputed with the added speed so the delayed 1.2x boost
                    // keeps the extra momentum.
                    if ((float)playerData.Get("explodeLaunchBoostTimer") > 0.0)
                    {
                        Vector2 speedAfterCorrectionFinal = Vector2.Multiply(direction, speedAfterCorrection.Length() + length);
                        playerData.Set("explodeLaunchBoostSpeed", speedAfterCorrectionFinal.X);
                    }
                    break;
                }
            case 1:
            {
                    Vector2 speedBeforeCorrection = player.Speed;
                    // Case 1 ignores the incoming speed and scales the launch by 1 + clamp(70 /
                    // |speed|, 0.5, 1); at 280, 70 / 280 = 0.25 clamps to 0.5, so the launch
                    // becomes 420.
                    float speedBeforeCorrectionScalar = (float)Math.Sqrt(Math.Pow(player.Speed.X, 2) + Math.Pow(player.Speed.Y, 2));
                    Vector2 direction = Calc.SafeNormalize(player.Speed);
                    player.Speed = Vector2.Multiply(direction, speedBeforeCorrectionScalar) + Vector2.Multiply(speedBeforeCorrection, Math.Min(Math.Max(0.5f, 70f / speedBeforeCorrectionScalar), 1f));
                    break;
            }
            case 2:
            {
                    // Case 2 matches case 0 but adds the full incoming speed; the same 280 launch
                    // with 200 incoming becomes 480.
                    Vector2 speedBeforeCorrection = player.Speed;
                    if ((float)playerData.Get("wallSpeedRetentionTimer") > 0.0)
                    {
                        speedBeforeCorrection.X = (float)playerData.Get("wallSpeedRetained");
                    }

                    Vector2 direction = Calc.SafeNormalize(player.Speed);
                    float speedBeforeCorrectionScalar = speedBeforeCorrection.Length();
                    Vector2 speedAfterCorrection = new Vector2(player.Speed.X * 1.2f, player.Speed.Y);
                    player.Speed = Vector2.Multiply(direction, speedBeforeCorrectionScalar + length);
                    if ((float)playerData.Get("explodeLaunchBoostTimer") > 0.0)
                    {
                        Vector2 speedAfterCorrectionFinal = Vector2.Multiply(direction, speedAfterCorrection.Length() + length);
                        playerData.Set("explodeLaunchBoostSpeed", speedAfterCorrectionFinal.X);
                    }

                    break;
            }

                
        }

    }
    // Undoes the earlier mirroring so callers get the direction in world terms.
    if (flip) return new Vector2(vector.X, -vector.Y);
    return vector;
}

    /// <summary>
    /// Handles a touch: in hot form it kills the player, otherwise it launches them if the bumper
    /// is not recharging.
    /// </summary>
    private void OnPlayer(Player player)
{
    if (fireMode)
    {
        // The invincibility assist makes hot bumpers harmless, with no effects at all.
        if (!SaveData.Instance.Assists.Invincible)
        {
            Vector2 vector = Calc.SafeNormalize(player.Center - base.Center);
            this.hitDir = -vector;
            this.hitWiggler.Start();
            Audio.Play(fireHitSound, this.Position);
            // The 0.6-second timer runs Update's recharge branch, pausing ambience after the kill.
            this.respawnTimer = 0.6f;
            player.Die(vector, false, true);
            base.SceneAs<Level>().Particles.Emit(Bumper.P_FireHit, 12, base.Center + vector * 12f, Vector2.One * 3f, vector.Angle());
        }
    }
    else if (this.respawnTimer <= 0f)
    {
        Audio.Play(hitSound, this.Position);
        // A respawnTime of 0 leaves no cooldown, so the bumper can launch again on the next
        // overlapping frame.
        this.respawnTimer = respawnTime;

        // multiply player speed by whatever to make go wheee!

        if (conserveMomentum)
        {
            // With momentum conservation the multiplier scales the incoming speed before the
            // launch reads it, so it feeds the added momentum rather than the fixed launch.
            player.Speed *= strengthMultiplier;
        }

        // flip gravity check for gravity helper
        if (MelsaRoModule.Instance.GravityHelperInstalled)
        {
            switch (gravitySwitch)
            {
                case 0:
                    break;
                case 1:
                    GravityHelperImports.SetPlayerGravity.Invoke(0, -1);
                    break;
                case 2:
                    GravityHelperImports.SetPlayerGravity.Invoke(1, 1);
                    break;
                case 3:
                    // Toggles: a flipped player (value 1) is set to value 0, any other value to 1.
                    if (GravityHelperImports.GetPlayerGravity.Invoke() == 1)
                    {
                        GravityHelperImports.SetPlayerGravity.Invoke(0, -1);
                    }
                    else
                    {
                        GravityHelperImports.SetPlayerGravity.Invoke(1, 1);
                    }
                    break;
            }
        }

        // The dream dash state comes from CommunalHelper, so it is only touched when that mod is
        // loaded.
        if (MelsaRoModule.Instance.communalHelperInstalled && dreamRefill)
        {
            callDreamRefill();
            
        }


        // Position is the circle's centre, so the launch points straight away from the bumper's
        // middle.
        Vector2 vector = CustomExplodeLaunch(this.Position, player);

        if (!conserveMomentum)
        {
            // Without momentum conservation the multiplier scales the finished launch; strength
            // 1.5 turns a 280 upward launch into 420.
            player.Speed *= strengthMultiplier;
        }

        // set flag
        if (!string.IsNullOrEmpty(flag))
        {
            SceneAs<Level>().Session.SetFlag(flag);

            // A negative flagTime leaves the flag set for good.
            if (flagTime >= 0)
            {
                flagTimer = flagTime;
                resetFlag = true;
            }

        }

        // shake and particles

        Level level = base.SceneAs<Level>();
        this.sprite.Play("hit", true, false);
        this.spriteEvil.Play("hit", true, false);
        // Light and bloom stay off until the recharge timer runs out in Update.
        this.light.Visible = false;
        this.bloom.Visible = false;
        level.DirectionalShake(vector, 0.15f);
        level.Displacement.AddBurst(base.Center, 0.3f, 8f, 32f, 0.8f, null, null);
        level.Particles.Emit(this.launchParticle, 12, base.Center + vector * 12f, Vector2.One * 3f, vector.Angle());

        // mark as used once the uses run out
        if (oneTimeUse)
        {
            // With uses 3 the third hit brings the count to 0 and marks the bumper used.
            bumperUses--;
            if (bumperUses == 0)
            {
                this.used = true;
            }
        }
    }
}

    /// <summary>
    /// Turns on CommunalHelper's dream dash state for the player.
    /// </summary>
    public void callDreamRefill()
    {
        DashStatesExt.SetEnabled(DashStates.Dream, true);
    }

    /// <summary>
    /// Adds to the sub-pixel counter and moves only by the whole pixels it rounds to, keeping the
    /// remainder.
    /// </summary>
    public void MoveH(float moveH)
    {
        movementCounter.X += moveH;
        int move = (int)Math.Round(movementCounter.X);
        if (move != 0)
        {
            movementCounter.X -= move;
            MoveHExact(move);
        }
    }
    public void MoveV(float moveV)
    {
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y);
        if (move != 0)
        {
            movementCounter.Y -= move;
            MoveVExact(move);
        }
    }

    /// <summary>
    /// Aims at the target through the counter; from X 10 with counter 0, MoveToX(10.6) rounds 0.6
    /// to 1, moves to 11 and keeps -0.4.
    /// </summary>
    public void MoveToX(float x)
    {
        MoveH(x - Position.X - movementCounter.X);
    }
    public void MoveToY(float y)
    {
        MoveV(y - Position.Y - movementCounter.Y);
    }

    public void MoveTo(Vector2 position)
    {
        MoveToX(position.X);
        MoveToY(position.Y);
    }
    /// <summary>
    /// Moves without collision checks; the bumper simply shifts by whole pixels.
    /// </summary>
    public void MoveHExact(int move)
    {
        X += move;
    }
    public void MoveVExact(int move)
    {
        Y += move;
    }

    /// <summary>
    /// SineInOut starts and ends each segment slowly when easing is on; otherwise the position
    /// follows progress linearly.
    /// </summary>
    private float applyEase(float rawValue)
    {
        
        if (easing)
        {
            return Ease.SineInOut.Invoke(rawValue);
        }
        else
        {
            return rawValue;

        }
    }


}
