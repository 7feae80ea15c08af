// Replacement for the optional mod GravityHelper: its module, and the player's gravity behind its two exports.
using System.Linq;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.GravityHelper;

public class GravityHelperModule : EverestModule
{
    public override void Load()
    {
        GravityHelperExports.Gravity = 0;
        typeof(GravityHelperExports).ModInterop();
    }

    public override void Unload() { }
}

[ModExportName("GravityHelper")]
public static class GravityHelperExports
{
    // 0 normal, 1 inverted
    internal static int Gravity;

    public static int GetPlayerGravity() => Gravity;

    // type 0 normal, 1 inverted, 2 toggle; a change multiplies the player's vertical speed by momentumMultiplier
    public static void SetPlayerGravity(int type, float momentumMultiplier)
    {
        int gravity = type == 2 ? 1 - Gravity : type;
        if (gravity == Gravity)
            return;
        Gravity = gravity;
        foreach (Player player in Engine.Scene.Entities.OfType<Player>())
            player.Speed.Y *= momentumMultiplier;
    }
}
