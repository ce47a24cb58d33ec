// Stand-in for RimWorld's RimWorld and RimWorld.Planet namespaces: not the game.
// Only what Passive Research calls, plus the little that the host's part needs to drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public class DefOf : Attribute
    { }

    public class SkillDef : Def
    { }

    public class TraitDef : Def
    { }

    public class ThoughtDef : Def
    { }

    [DefOf]
    public static class SkillDefOf
    {
        public static SkillDef Intellectual;
    }

    [DefOf]
    public static class BodyPartDefOf
    {
        public static BodyPartDef Brain;
    }

    [DefOf]
    public static class HediffDefOf
    {
        public static HediffDef MissingBodyPart;
    }

    [DefOf]
    public static class TraitDefOf
    {
        public static TraitDef Psychopath;
    }

    [DefOf]
    public static class JobDefOf
    {
        public static JobDef Refuel;
    }

    [DefOf]
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput;
    }

    public class Faction
    {
        public static readonly Faction OfPlayer = new();
    }

    public class SkillRecord
    {
        public int Level;
    }

    public class Pawn_SkillTracker
    {
        private readonly Dictionary<SkillDef, SkillRecord> records = new();

        public SkillRecord GetSkill(SkillDef def) => records.TryGetValue(def, out SkillRecord record) ? record : records[def] = new SkillRecord();
    }

    public class TraitSet
    {
        public List<TraitDef> allTraits = new();

        public bool HasTrait(TraitDef tDef) => allTraits.Contains(tDef);
    }

    public class Pawn_StoryTracker
    {
        public TraitSet traits = new();
    }

    public class MemoryThoughtHandler
    {
        public List<ThoughtDef> Memories = new();

        public void TryGainMemory(ThoughtDef def) => Memories.Add(def);
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new();
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts = new();
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood = new();
    }

    public static class ForbidUtility
    {
        public static bool IsForbidden(this Thing t, Pawn pawn) => t.forbidden;
    }

    public enum RotStage
    {
        Fresh,
        Rotting,
        Dessicated
    }

    public class CompProperties_Rottable : CompProperties
    {
        public float daysToRotStart = 2f, daysToDessicated = 5f;

        public CompProperties_Rottable() => compClass = typeof(CompRottable);
    }

    public class CompRottable : ThingComp
    {
        public float RotProgress;

        public RotStage Stage
        {
            get
            {
                var rottable = (CompProperties_Rottable)props;
                return RotProgress < rottable.daysToRotStart * 60000f ? RotStage.Fresh :
                    RotProgress < rottable.daysToDessicated * 60000f ? RotStage.Rotting : RotStage.Dessicated;
            }
        }
    }

    public static class RottableUtility
    {
        public static RotStage GetRotStage(this Thing t) => t.TryGetComp<CompRottable>()?.Stage ?? RotStage.Fresh;
    }

    public class CompProperties_Power : CompProperties
    { }

    /// Switched by the host
    public class CompPowerTrader : ThingComp
    {
        public bool PowerOn;
    }

    public class CompProperties_Refuelable : CompProperties
    {
        public float fuelCapacity = 2f;

        public CompProperties_Refuelable() => compClass = typeof(CompRefuelable);
    }

    public class CompRefuelable : ThingComp
    {
        private float fuel;

        public CompProperties_Refuelable Props => (CompProperties_Refuelable)props;

        public float Fuel => fuel;

        public bool HasFuel => fuel > 0f;

        public void Refuel(float amount) => fuel = Math.Min(fuel + amount, Props.fuelCapacity);

        public void Refuel(List<Thing> fuelThings)
        {
            // Burns every fuel thing whole, even past capacity, where the game takes only the
            // count needed to fill up and splits the rest off.
            Refuel(fuelThings.Sum(t => t.stackCount));
            fuelThings.ForEach(t => t.Destroy());
        }

        public void ConsumeFuel(float amount) => fuel = Math.Max(fuel - amount, 0f);

        public int GetFuelCountToFullyRefuel() => Math.Max((int)Math.Ceiling(Props.fuelCapacity - fuel), 1);
    }

    public class CompProperties_AffectedByFacilities : CompProperties
    {
        public List<ThingDef> linkableFacilities = new();

        public CompProperties_AffectedByFacilities() => compClass = typeof(CompAffectedByFacilities);
    }

    public class CompAffectedByFacilities : ThingComp
    {
        /// <summary>
        /// Lists every thing of a linkable def on the map regardless of distance, unlike the game,
        /// which links only facilities placed within reach.
        /// </summary>
        public List<Thing> LinkedFacilitiesListForReading =>
            parent.Map.things.Where(t => ((CompProperties_AffectedByFacilities)props).linkableFacilities.Contains(t.def)).ToList();
    }

    public class ResearchManager
    {
        public ResearchProjectDef currentProj;
        private readonly Dictionary<ResearchProjectDef, float> progress = new();

        /// <summary>
        /// Adds amount unscaled to currentProj, while the game multiplies research by speed factors
        /// before adding it.
        /// </summary>
        public void ResearchPerformed(float amount, Pawn researcher) => progress[currentProj] = GetProgress(currentProj) + amount;

        public float GetProgress(ResearchProjectDef proj) => progress.TryGetValue(proj, out float done) ? done : 0f;
    }

    public class WorkGiver_Refuel
    {
        /// The game's own refuel work for other things is not modelled
        public virtual Job JobOnThing(Pawn pawn, Thing t, bool forced = false) => null;
    }

    public class JobDriver_Refuel : JobDriver
    {
        private CompRefuelable Refuelable => job.GetTarget(TargetIndex.A).Thing.TryGetComp<CompRefuelable>();

        protected override IEnumerable<Toil> MakeNewToils()
        {
            // Refuels in one step with no walking or waiting, unlike the game's driver, which
            // carries the fuel over first.
            yield return new Toil { initAction = () => Refuelable.Refuel(new List<Thing> { job.GetTarget(TargetIndex.B).Thing }) };
        }
    }
}

namespace RimWorld.Planet
{
    public class World
    {
        public List<WorldComponent> components = new();
    }

    public abstract class WorldComponent(World world)
    {
        public World world = world;

        public virtual void ExposeData()
        { }
    }

    public class WorldPawns
    {
        public List<Pawn> AllPawnsAliveOrDead = new();
    }
}
