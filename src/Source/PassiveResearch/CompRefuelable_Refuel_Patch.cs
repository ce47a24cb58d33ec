using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace PassiveResearch
{
    /// <summary>
    /// Targets the Refuel overload that takes a list of things, so the prefix sees the fuel items
    /// before the vanilla method consumes them.
    /// </summary>
    [HarmonyPatch(typeof(CompRefuelable), "Refuel", new[] { typeof(List<Thing>) })]
    public static class CompRefuelable_Refuel_Patch
    {
        // Reads the pawn held in the world component, so all buildings of this kind share a single
        // last-inserted pawn.
        private static Pawn theInnerPawn => WorldComponent_Saving.theInnerPawn;

        // Prefix method which gets executed before the vanilla Refuel() method
        public static void Prefix(CompRefuelable __instance, List<Thing> fuelThings)
        {
            // A null or empty list does nothing, and only the first item is inspected, so a corpse
            // further down the list is not handled here.
            if (fuelThings != null && fuelThings.Count > 0)
            {
                // Fetch the last eaten object
                if (fuelThings[0] is Corpse theCorpse)
                {
                    // Save the InnerPawn in the World, so we can't lose it
                    WorldComponent_Saving.theInnerPawn = theCorpse.InnerPawn;

                    // And spawn a new corpse which has no head
                    Corpse newCorpse = CreateCorpseWithoutHead(theCorpse);

                    // Find the building that now has a corpse as fuel
                    Building building = __instance.parent as Building;
                    Map map = building.Map;

                    // Find an empty cell around it
                    IntVec3 center = building.InteractionCell;
                    // Candidates are the interaction cell and its four cardinal neighbours, with
                    // the centre excluded. The nearest standable cell wins, and ties keep list
                    // order. With no standable neighbour the result is IntVec3.Invalid.
                    IntVec3 emptyCell =
                        (from cell in GenAdj.CardinalDirectionsAndInside.Select(dir => center + dir)
                            where cell.Standable(map) && cell != center
                            orderby IntVec3Utility.DistanceToSquared(cell, center)
                            select cell).DefaultIfEmpty(IntVec3.Invalid).First();
                    
                    // Without a free cell the headless corpse is never spawned and no mood penalty
                    // is applied.
                    if (emptyCell.IsValid)
                    {
                        // And spawn the corpse in an empty cell
                        GenSpawn.Spawn(newCorpse, emptyCell, map);
                        
                        // theInnerPawn was set from this corpse above, so this checks whether the
                        // inserted pawn was a colonist.
                        if(theInnerPawn.IsColonist)
                        {
                            ApplyColonistUsedAsFuelDebuff(map);
                        }
                    }
                }
            }
        }

        // Gives the ColonistUsedAsFuel memory to every free colonist on this map, except colonists
        // with the Psychopath trait.
        private static void ApplyColonistUsedAsFuelDebuff(Map map)
        {
            // Define the negative thought
            ThoughtDef badThought = DefDatabase<ThoughtDef>.GetNamed("ColonistUsedAsFuel");

            // Apply mood debuff to all colonists in the player's faction
            var colonists = map.mapPawns.FreeColonists.ToList();

            foreach (var colonist in colonists)
            {
                if (colonist.story.traits.HasTrait(TraitDefOf.Psychopath))
                {
                    continue;
                }
                colonist.needs.mood.thoughts.memories.TryGainMemory(badThought);
            }
        }

        /// <summary>
        /// Get the last inserted brain
        /// </summary>
        /// <returns></returns>
        public static Pawn GetLastRefueled()
        {
            return theInnerPawn;
        }

        /// <summary>
        /// Create a new corpse for the stored pawn, taking over the details of the
        /// original corpse, and remove its head.
        /// </summary>
        /// <param name="originalCorpse"></param>
        /// <returns></returns>
        private static Corpse CreateCorpseWithoutHead(Corpse originalCorpse)
        {
            // Store the pawn
            Pawn pawn = theInnerPawn;

            // Create a new PawnCorpse and mirror all details from the last source
            Corpse newCorpse = (Corpse)ThingMaker.MakeThing(originalCorpse.def);
            // The pawn is detached from the original corpse before it is attached to the new one,
            // so it never sits in two corpses at once.
            originalCorpse.InnerPawn = null;
            newCorpse.InnerPawn = pawn;
            newCorpse.Age = originalCorpse.Age;
            // Copying age and rot progress keeps the new corpse exactly as decayed as the one that
            // was consumed.
            newCorpse.GetComp<CompRottable>().RotProgress = originalCorpse.GetComp<CompRottable>().RotProgress;

            // Remove the head from the corpse
            BodyPartDef headDef = DefDatabase<BodyPartDef>.GetNamed("Head");
            BodyPartRecord head =
                pawn.health.hediffSet.GetNotMissingParts().FirstOrDefault(p => p.def == headDef);
            // A pawn whose head is already missing gets no second missing-part hediff.
            if (head != null)
            {
                Hediff_MissingPart headRemoval =
                    (Hediff_MissingPart)HediffMaker.MakeHediff(HediffDefOf.MissingBodyPart, pawn, head);
                headRemoval.IsFresh = true;
                pawn.health.AddHediff(headRemoval, null, null);
            }

            return newCorpse;
        }
    }
}
