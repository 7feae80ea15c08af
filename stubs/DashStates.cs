// Replacement for CommunalHelper's dash states: keeps whether its dream dash is enabled where a run can read it.
using System.Collections.Generic;

namespace Celeste.Mod.CommunalHelper.DashStates;

public enum DashStates { Dream }

public static class DashStatesExt
{
    public static HashSet<DashStates> Enabled = new();

    public static void SetEnabled(this DashStates state, bool enabled)
    {
        if (enabled)
            Enabled.Add(state);
        else
            Enabled.Remove(state);
    }
}
