using System;
using MonoMod.ModInterop;

namespace MelsaRo;

// filled from GravityHelper's exports when MelsaRoModule loads
[ModImportName("GravityHelper")]
public static class GravityHelperImports
{
    /// <summary>
    /// Stays null unless GravityHelper's exports were registered before MelsaRo's Load runs.
    /// </summary>
    public static Func<int> GetPlayerGravity;
    public static Action<int, float> SetPlayerGravity;
}
