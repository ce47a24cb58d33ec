/*
 * Patches a research tree node's availability check in another loaded mod, so projects that need
 * the high-tech bench count as available when passive research facilities stand in for it. Prepare
 * and TargetMethod find the method by reflection. When no matching assembly is loaded, Prepare
 * returns false and Harmony applies no patch. The checks mirror the CanStartNow postfix.
 */
using HarmonyLib;
using System.Linq;
using System.Reflection;
using System;
using Verse;

namespace PassiveResearch
{
    [HarmonyPatch]
    public static class ResearchNode_GetAvailable_Patch
    {
        // Only patch when the research tree mod is loaded
        public static bool Prepare()
        {
            return TargetMethod() != null;
        }

        public static MethodBase TargetMethod()
        {            
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("ResearchPowl"));

            if (assembly != null)
            {
                Type researchNodeType = assembly.GetType("ResearchPowl.ResearchNode");
                // GetMethod searches public members by name only, and a null result makes Prepare
                // skip the patch.
                return researchNodeType.GetMethod("GetAvailable");
            }

            return null;
        }

        /// <summary>
        /// The triple underscore parameter receives the node's private Research field. Returning
        /// false skips the original and keeps the true result. When the facility check fails, the
        /// original runs and sets the result itself. Example: an unfinished project with its
        /// prerequisites met that needs the high-tech bench and a multi-analyzer, with an active
        /// enhancer but no multi-analyzer, gives false and falls through to the original.
        /// </summary>
        [HarmonyPrefix]
        public static bool Prefix(ref bool __result, ResearchProjectDef ___Research)
        {
            if (!___Research.IsFinished && ___Research.PrerequisitesCompleted && ___Research.requiredResearchBuilding?.defName == "HiTechResearchBench")
            {
                if (RequiresMultiAnalyzer(___Research))
                {
                    __result = PassiveResearchBuildingDead.AnyConnectedPassiveResearchEnhancer() &&
                               PassiveResearchBuildingDead.AnyConnectedMultiAnalyzer();
                }
                else
                {
                    __result = PassiveResearchBuildingDead.AnyConnectedPassiveResearchEnhancer();
                }
                
                // Skip the original method when the enhancer stands in for the bench
                return !__result;
            }
            return true;
        }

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
