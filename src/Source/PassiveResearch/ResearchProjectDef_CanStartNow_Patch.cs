using HarmonyLib;
using RimWorld;
using Verse;

namespace PassiveResearch
{
    /// <summary>
    /// Implement new restrictions to enable passive research
    /// </summary>
    [HarmonyPatch(typeof(ResearchProjectDef))]
    [HarmonyPatch("CanStartNow", MethodType.Getter)]
    public static class ResearchProjectDef_CanStartNow_Patch
    {
        /// <summary>
        /// Acts only when vanilla returned false, so it never removes availability that vanilla
        /// already granted.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(ResearchProjectDef __instance, ref bool __result)
        {
            // Check if the current result is false, and the researchBuilding is of type HiTechResearchBench
            if (!__result && !__instance.IsFinished && __instance.PrerequisitesCompleted && __instance.requiredResearchBuilding?.defName == "HiTechResearchBench")
            {
                // Check if the required research facilities includes MultiAnalyzer
                if (RequiresMultiAnalyzer(__instance))
                {
                    // If MultiAnalyzer is required, the additional conditions must be met
                    __result = PassiveResearchBuildingDead.AnyConnectedPassiveResearchEnhancer() &&
                               PassiveResearchBuildingDead.AnyConnectedMultiAnalyzer();
                }
                else
                {
                    // If MultiAnalyzer is not required, only check the PassiveResearchEnhancer condition
                    __result = PassiveResearchBuildingDead.AnyConnectedPassiveResearchEnhancer();
                }
            }
        }

        /// <summary>
        /// True only when MultiAnalyzer is listed among the required facilities. A null list means
        /// it is not required.
        /// </summary>
        private static bool RequiresMultiAnalyzer(ResearchProjectDef researchProjectDef)
        {
            // Check if the research facilities list includes MultiAnalyzer
            if (researchProjectDef.requiredResearchFacilities != null)
            {
                foreach (var researchFacilityDef in researchProjectDef.requiredResearchFacilities)
                {
                    if (researchFacilityDef.defName == "MultiAnalyzer")
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
