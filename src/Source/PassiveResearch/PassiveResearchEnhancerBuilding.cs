/*
 * Treats an enhancer building as active while its power component reports power on, and offers a
 * radius check for active enhancers near a cell; the passive research building's facility scans
 * call the activity check.
 */
using RimWorld;
using Verse;

namespace PassiveResearch
{
    public class PassiveResearchEnhancerBuilding : Building
    {
        public static int searchRadius = 2;
        private CompPowerTrader powerComp;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            powerComp = GetComp<CompPowerTrader>();
        }

        /// <summary>
        /// Returns false for any building that is not this class, even when its defName matches.
        /// </summary>
        public static bool IsEnhancerActive(Building enhancer)
        {
            PassiveResearchEnhancerBuilding enhancerBuilding =
                enhancer as PassiveResearchEnhancerBuilding;
            if (enhancerBuilding != null)
            {
                // The enhancer is active while it is powered
                return enhancerBuilding.powerComp.PowerOn;
            }

            return false;
        }

        /// <summary>
        /// Scans cells within searchRadius with the centre included, and returns true at the first
        /// cell whose edifice is an active enhancer.
        /// </summary>
        public static bool IsEnhancerNearby(IntVec3 position, Map map)
        {
            foreach (var cell in GenRadial.RadialCellsAround(position, searchRadius, true))
            {
                Building building = cell.GetEdifice(map);
                if (building != null && building.def.defName == "PassiveResearchEnhancer" &&
                    IsEnhancerActive(building))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
