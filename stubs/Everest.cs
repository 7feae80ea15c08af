// Stand-in for Everest, the mod loader: it keeps the registered modules and answers which are loaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod;

public abstract class EverestModule
{
    public EverestModuleMetadata Metadata;

    public abstract void Load();
    public abstract void Unload();
    public virtual void LoadContent(bool firstLoad) { }
}

public class EverestModuleMetadata
{
    public string Name;
    public Version Version;
}

public static class Everest
{
    public static List<EverestModule> Modules = new();

    public static void Register(EverestModule module)
    {
        Modules.Add(module);
        module.Load();
    }

    public static class Loader
    {
        /// <summary>
        /// Matches by name only; Everest also checks the requested Version.
        /// </summary>
        public static bool DependencyLoaded(EverestModuleMetadata dependency) => Modules.Any(module => module.Metadata.Name == dependency.Name);
    }
}
