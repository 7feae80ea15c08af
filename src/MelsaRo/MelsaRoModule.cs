/*
 * Publishes the module as Instance when constructed. Load pulls GravityHelper's exports into
 * GravityHelperImports and records, by name, whether GravityHelper and CommunalHelper are
 * registered. LoadContent builds the sprite bank from Graphics/MelsaRoSprites.xml. Load only finds
 * modules registered before it, so the optional mods must be registered first, as Run does.
 */
using System;
using Celeste;
using Celeste.Mod;
using Monocle;
using MonoMod.ModInterop;

namespace MelsaRo;

public class MelsaRoModule : EverestModule
{
    public static MelsaRoModule Instance;
    public static SpriteBank MelsaRoSprites;
    public bool GravityHelperInstalled;
    public bool communalHelperInstalled;

    public MelsaRoModule()
    {
        Instance = this;
    }

    public override void Load()
    {
        typeof(GravityHelperImports).ModInterop();
        GravityHelperInstalled = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "GravityHelper", Version = new Version(1, 0, 0) });
        communalHelperInstalled = Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "CommunalHelper", Version = new Version(1, 0, 0) });
    }

    public override void LoadContent(bool firstLoad)
    {
        MelsaRoSprites = new SpriteBank(GFX.Game, "Graphics/MelsaRoSprites.xml");
    }

    public override void Unload() { }
}
