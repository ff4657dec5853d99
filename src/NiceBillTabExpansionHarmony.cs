/*
 * Applies every Harmony patch class in this assembly once, at game startup, under a fixed Harmony
 * id.
 */
using HarmonyLib;
using Verse;

namespace NiceBillTabExpansion
{
    [StaticConstructorOnStartup]
    internal static class NiceBillTabExpansionHarmony
    {
        private const string HarmonyId = "Telletix.NiceBillTabExpansion";

        static NiceBillTabExpansionHarmony()
        {
            new Harmony(HarmonyId).PatchAll();
        }
    }
}
