// Replacement for the optional mod CommunalHelper: its module; a load starts with its dream dash disabled.
using Celeste.Mod.CommunalHelper.DashStates;

namespace Celeste.Mod.CommunalHelper;

public class CommunalHelperModule : EverestModule
{
    public override void Load()
    {
        DashStatesExt.Enabled.Clear();
    }

    public override void Unload() { }
}
