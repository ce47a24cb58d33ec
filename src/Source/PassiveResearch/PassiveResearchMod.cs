using HarmonyLib;
using Verse;

namespace PassiveResearch
{
    /// <summary>
    /// Class which inits the mod itself
    /// </summary>
    public class PassiveResearchMod : Mod
    {
        public PassiveResearchMod(ModContentPack content) : base(content)
        {
            // PatchAll applies every HarmonyPatch class in this assembly once, when the mod is
            // constructed at load.
            var harmony = new Harmony("PassiveResearch.PassiveResearchMod");
            harmony.PatchAll();
        }
    }
}
