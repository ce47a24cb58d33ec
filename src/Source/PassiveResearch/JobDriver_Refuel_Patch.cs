using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace PassiveResearch
{
    /// <summary>
    /// Abort the refuel job of a passive researcher when the corpse
    /// that should be used has no head anymore
    /// </summary>
    [HarmonyPatch(typeof(JobDriver_Refuel))]
    [HarmonyPatch("MakeNewToils")]
    public class JobDriver_Refuel_Patch
    {
        /// <summary>
        /// Replaces the vanilla toil sequence with one that begins with an extra check toil.
        /// </summary>
        private static void Postfix(JobDriver_Refuel __instance, ref IEnumerable<Toil> __result)
        {
            List<Toil> newToils = new List<Toil>();

            // Runs once when the job starts. If the target is a PassiveResearchBuildingDead and
            // the corpse in B has lost its head, the job ends as Incompletable, so a corpse that
            // was already used is not loaded again.
            Toil checkMissingHead = new Toil
            {
                initAction = () =>
                {
                    CompRefuelable compRefuelable = __instance.job.GetTarget(TargetIndex.A).Thing.TryGetComp<CompRefuelable>();
                    if (compRefuelable?.parent is PassiveResearchBuildingDead)
                    {
                        if (__instance.job.GetTarget(TargetIndex.B).Thing is Corpse corpse && !HasHead(corpse.InnerPawn))
                        {
                            __instance.EndJobWith(JobCondition.Incompletable);
                        }
                    }
                }
            };

            newToils.Add(checkMissingHead);
            // The original toils follow unchanged, so the head check always runs before them.
            newToils.AddRange(__result);

            __result = newToils;
        }

        /// <summary>
        /// Some helper method to check if this corpse has a head
        /// </summary>
        /// <param name="pawn"></param>
        /// <returns></returns>
        public static bool HasHead(Pawn pawn)
        {
            // The head is found through the def named "Head". A body whose head part uses another
            // def always counts as headless.
            BodyPartDef headDef = DefDatabase<BodyPartDef>.GetNamed("Head");
            BodyPartRecord head =
                pawn.health.hediffSet.GetNotMissingParts().FirstOrDefault(p => p.def == headDef);
          
            return head != null;
        }

        /// <summary>
        /// Search the closest corpse
        /// </summary>
        /// <param name="pawn"></param>
        /// <param name="compRefuelable"></param>
        /// <param name="useColonistsAsFuel"></param>
        /// <param name="minIntelligenceLevel"></param>
        /// <returns></returns>
        private static Corpse FindValidCorpse(Pawn pawn, CompRefuelable compRefuelable, bool useColonistsAsFuel, int minIntelligenceLevel)
        {
            // A corpse qualifies only if it is not forbidden, can be reserved, is humanlike with a
            // head, is not in the Rotting stage, and has at least minIntelligenceLevel in
            // Intellectual. Colonist corpses pass only when useColonistsAsFuel is set. For
            // example, a minimum of 10 rejects a corpse at level 9.
            Predicate<Thing> validator = x =>
                !x.IsForbidden(pawn) &&
                pawn.CanReserve(x) &&
                x is Corpse corpse &&
                (useColonistsAsFuel || !corpse.InnerPawn.IsColonist) &&
                (corpse.InnerPawn.RaceProps.Humanlike && HasHead(corpse.InnerPawn)) &&
                corpse.GetRotStage() != RotStage.Rotting &&
                !(corpse.InnerPawn.skills.GetSkill(SkillDefOf.Intellectual).Level < minIntelligenceLevel);

            ThingRequest thingRequest = ThingRequest.ForGroup(ThingRequestGroup.Corpse);

            // The 9999 distance limit lets the search reach across the map. The nearest reachable
            // corpse by touch is chosen.
            Thing closestCorpse = GenClosest.ClosestThingReachable(
                pawn.Position,
                pawn.Map,
                thingRequest,
                PathEndMode.Touch,
                TraverseParms.For(pawn),
                9999.0f,
                validator);

            return closestCorpse as Corpse;
        }

        /// <summary>
        /// Apply some settings which should only be used when the fuel in a passive researcher is missing
        /// The refuel job gets all 'human corpses' and adds filters to use colonist corpses or only use corpses with
        /// a certain intelligence level. For example: You can set the intelligence level to 10 and only corpses
        /// with an intelligence level of at least 10 will be used.
        /// </summary>
        [HarmonyPatch(typeof(WorkGiver_Refuel), "JobOnThing")]
        public static class WorkGiver_Refuel_JobOnThing_Patch
        {
            /// <summary>
            /// For the passive research building this always returns false, which replaces the
            /// vanilla job creation. Every other building goes through the original method.
            /// </summary>
            public static bool Prefix(ref Job __result, WorkGiver_Refuel __instance, Pawn pawn, Thing t, bool forced = false)
            {
                CompRefuelable compRefuelable = t.TryGetComp<CompRefuelable>();
                if (compRefuelable?.parent is PassiveResearchBuildingDead building)
                {
                    Corpse corpse = JobDriver_Refuel_Patch.FindValidCorpse(pawn,
                        compRefuelable,
                        building.UseColonistsAsFuel,
                        building.MinIntelligenceLevel);

                    if (corpse != null)
                    {
                        Job job = JobMaker.MakeJob(JobDefOf.Refuel, t, corpse);
                        // The count is capped by both the corpse stack and the fuel still needed.
                        // A stack of 1 with 3 fuel missing gives 1.
                        job.count = Mathf.Min(corpse.stackCount, compRefuelable.GetFuelCountToFullyRefuel());
                        __result = job;
                        return false;
                    }
                    else
                    {
                        // The message is shown only for player-forced jobs, so automatic work
                        // scans stay silent.
                        if (forced)
                        {
                            Messages.Message("No suitable corpses found.", MessageTypeDefOf.RejectInput, historical: false);
                        }
                        __result = null;
                        return false;
                    }
                }

                return true; // Continue with the original method if the condition is not met
            }
        }
    }
}
