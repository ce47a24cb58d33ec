using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;


namespace PassiveResearch
{
    /// <summary>
    /// A research building fuelled by corpses. While powered and fuelled it adds research every 250
    /// ticks. The two filter properties are set from the Options tab and read by the refuel work
    /// giver patch.
    /// </summary>
    public class PassiveResearchBuildingDead : Building
    {
        public bool UseColonistsAsFuel { get; set; } = false;
        public int MinIntelligenceLevel { get; set; } = 0;
        private int tickCounter = 0;

        private CompPowerTrader powerComp;
        private CompRefuelable fuelComp;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            powerComp = GetComp<CompPowerTrader>();
            fuelComp = GetComp<CompRefuelable>();
        }


        /// <summary>
        /// Efficiency is the mean of an intellect factor and a brain factor. The intellect factor
        /// is level / 5, clamped to 0.3–2. Level 5 with a brain factor of 1 gives (1 + 1) / 2 = 1.
        /// Level 15 clamps to 2 and gives 1.5. A null pawn always yields 1.
        /// </summary>
        private float CalculateResearchEfficiency(Pawn pawn)
        {
            if (pawn == null)
                return 1f;

            // Research efficiency based on intelligence
            float intelligenceEfficiency =
                Mathf.Clamp(pawn.skills.GetSkill(SkillDefOf.Intellectual).Level / 5f, 0.3f, 2f);

            // Research efficiency based on brain part health
            // Get the first part in the list with the 'Brain' tag
            BodyPartRecord brainPart =
                pawn.RaceProps.body.GetPartsWithDef(BodyPartDefOf.Brain).FirstOrDefault();

            float brainPartEfficiency = Mathf.Clamp(brainPart.def.hitPoints, 0f, 1f);

            // Calculate the overall research efficiency
            float researchEfficiency = (intelligenceEfficiency + brainPartEfficiency) / 2f;
            return researchEfficiency;
        }

        /// Display info while hovering over the building
        public override string GetInspectString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(base.GetInspectString());
            // The pawn is the shared one from the refuel patch, not one stored per building.
            Pawn pawn = CompRefuelable_Refuel_Patch.GetLastRefueled();
            if (pawn != null)
            {
                float researchEfficiency = this.CalculateResearchEfficiency(pawn);

                stringBuilder.AppendLine();
                stringBuilder.Append($"Efficiency: {(researchEfficiency * 100):N1}%");
            }

            // Without fuel the text is rebuilt from scratch, which drops any efficiency line
            // appended above.
            if (!fuelComp.HasFuel)
            {
                stringBuilder.Clear();

                stringBuilder.Append(base.GetInspectString());
                stringBuilder.AppendLine();
                stringBuilder.Append("Efficiency: No brain loaded");
            }

            return stringBuilder.ToString();
        }


        /// Gizmo to empty the current inserted brain
        public override IEnumerable<Gizmo> GetGizmos()
        {
            // Consuming the full Fuel amount leaves zero fuel. The pawn held in
            // WorldComponent_Saving stays set.
            var emptyBrainCommand = new Command_Action
            {
                icon = ContentFinder<Texture2D>.Get("UI/Buttons/Delete"),
                defaultLabel = "Empty Brain", // Text displayed on the button
                defaultDesc = "Set the current fuel to zero.", // Tooltip description
                action = delegate
                {
                    CompRefuelable compBuilding = GetComp<CompRefuelable>();
                    if (compBuilding != null)
                    {
                        compBuilding.ConsumeFuel(compBuilding.Fuel);
                    }
                }
            };

            // The custom button is yielded before the base gizmos.
            yield return emptyBrainCommand;

            foreach (Gizmo gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }
        }

        /// <summary>
        /// Scans every map, not only this building's map. Returns true if any spawned, player-owned
        /// PassiveResearchBuildingDead has a linked facility whose def is MultiAnalyzer.
        /// </summary>
        public static bool AnyConnectedMultiAnalyzer()
        {
            foreach (Map map in Find.Maps)
            {
                // Iterate through all passive research buildings of the colony
                foreach (Building researchBench in map.listerBuildings.AllBuildingsColonistOfDef(ThingDef.Named("PassiveResearchBuildingDead")))
                {
                    if (researchBench.Spawned && researchBench.Faction == Faction.OfPlayer)
                    {
                        // Get the CompAffectedByFacilities component of the research bench
                        CompAffectedByFacilities compAffected = researchBench.GetComp<CompAffectedByFacilities>();
                        if (compAffected != null)
                        {
                            // Check linked facilities for a MultiAnalyzer
                            foreach (Building linkedFacility in compAffected.LinkedFacilitiesListForReading)
                            {
                                if (linkedFacility.def.defName == "MultiAnalyzer")
                                {
                                    return true; // Found at least one multi analyzer
                                }
                            }
                        }
                    }
                }
            }

            return false; // No multi analyzer found
        }

        /// <summary>
        /// Uses the same scan across all maps, but a linked PassiveResearchEnhancer counts only
        /// while it is powered.
        /// </summary>
        public static bool AnyConnectedPassiveResearchEnhancer()
        {
            foreach (Map map in Find.Maps)
            {
                // Iterate through all passive research buildings of the colony
                foreach (Building researchBench in map.listerBuildings.AllBuildingsColonistOfDef(ThingDef.Named("PassiveResearchBuildingDead")))
                {
                    if (researchBench.Spawned && researchBench.Faction == Faction.OfPlayer)
                    {
                        // Get the CompAffectedByFacilities component of the research bench
                        CompAffectedByFacilities compAffected = researchBench.GetComp<CompAffectedByFacilities>();
                        if (compAffected != null)
                        {
                            // Check linked facilities for an active PassiveResearchEnhancer
                            foreach (Building linkedFacility in compAffected.LinkedFacilitiesListForReading)
                            {
                                if (linkedFacility.def.defName == "PassiveResearchEnhancer" &&
                                    PassiveResearchEnhancerBuilding.IsEnhancerActive(linkedFacility))
                                {
                                    return true; // Found at least one active enhancer
                                }
                            }
                        }
                    }
                }
            }

            return false; // No active enhancer found
        }

        /// Tick method which, gets executed all the time and
        /// check for a brain (fuel) and if it is powered on.
        public override void Tick()
        {
            base.Tick();
            // The counter is per instance and starts at 0, so each building keeps its own 250-tick
            // rhythm.
            tickCounter++;

            // 250 for fast research development (interval for building parts)
            if (tickCounter % 250 == 0)
            {
                // Research is added only when the building has power and fuel and a project is
                // selected.
                if (powerComp.PowerOn && fuelComp.HasFuel)
                {
                    ResearchProjectDef currentResearch = Find.ResearchManager.currentProj;
                    if (currentResearch != null)
                    {
                        Pawn pawn = CompRefuelable_Refuel_Patch.GetLastRefueled();
                        float researchEfficiency = this.CalculateResearchEfficiency(pawn);
                        // Gives 115 points per interval, scaled by efficiency. An efficiency of
                        // 1.5 adds 172.5 points, and a null pawn adds the full 115.
                        float researchPoints = 115f * researchEfficiency;
                        Find.ResearchManager.ResearchPerformed(researchPoints, null);
                    }
                }
            }
        }
    }
}
