// Stand-in for RimWorld's Verse and Verse.AI namespaces and the Unity types that the mod uses: not the game.
// Only what Passive Research calls, plus the little that the host's part needs to drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;

namespace UnityEngine
{
    public record struct Vector2(float x, float y);

    public record struct Rect(float x, float y, float width, float height);

    public class Texture2D
    { }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));

        public static int Min(int a, int b) => Math.Min(a, b);
    }
}

namespace Verse
{
    public class StaticConstructorOnStartup : Attribute
    { }

    public static class Log
    {
        public static void Warning(string text) => Console.WriteLine("Warning: " + text);
    }

    public static class Messages
    {
        /// <summary>
        /// Prints to the console instead of showing an on-screen message; historical is ignored.
        /// </summary>
        public static void Message(string text, MessageTypeDef def, bool historical = true) => Console.WriteLine($"Message ({def.defName}): {text}");
    }

    public class Def
    {
        public string defName, label;
        internal static readonly List<Def> all = new();

        /// <summary>
        /// A defName not found gives null silently, where the game's DefDatabase.GetNamed also logs
        /// an error.
        /// </summary>
        public static Def Named(Type type, string defName) => all.FirstOrDefault(d => type.IsInstanceOfType(d) && d.defName == defName);
    }

    public static class DefDatabase<T> where T : Def
    {
        public static T GetNamed(string defName) => (T)Def.Named(typeof(T), defName);
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public List<CompProperties> comps = new();
        public List<Type> inspectorTabs = new();
        public RaceProperties race;
        public IntVec3 interactionCellOffset;

        public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
    }

    public class MessageTypeDef : Def
    { }

    public class JobDef : Def
    {
        public Type driverClass;
    }

    public class ResearchProjectDef : Def
    {
        public ThingDef requiredResearchBuilding;
        public List<ThingDef> requiredResearchFacilities;
        public List<ResearchProjectDef> prerequisites;
        public float baseCost = 1000f;

        public bool IsFinished => Find.ResearchManager.GetProgress(this) >= baseCost;

        public bool PrerequisitesCompleted => prerequisites?.All(p => p.IsFinished) ?? true;

        /// No building required, or the player has one
        public bool CanStartNow => requiredResearchBuilding == null ||
            Find.Maps.Any(map => map.listerBuildings.AllBuildingsColonistOfDef(requiredResearchBuilding).Any());
    }

    public class BodyPartDef : Def
    {
        public int hitPoints;
    }

    public class BodyPartRecord
    {
        public BodyPartDef def;
    }

    public class BodyDef : Def
    {
        public List<BodyPartRecord> parts = new();

        public IEnumerable<BodyPartRecord> GetPartsWithDef(BodyPartDef def) => parts.Where(p => p.def == def);
    }

    public class RaceProperties
    {
        public bool Humanlike;
        public BodyDef body;
        public ThingDef corpseDef;
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
    }

    public class Hediff
    {
        public HediffDef def;
        public BodyPartRecord Part;
    }

    public class Hediff_MissingPart : Hediff
    {
        public bool IsFresh;
    }

    public struct DamageInfo
    { }

    public static class HediffMaker
    {
        /// <summary>
        /// The pawn argument is unused and no pawn is stored on the hediff, unlike the game, which
        /// sets hediff.pawn.
        /// </summary>
        public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.Part = partRecord;
            return hediff;
        }
    }

    public class HediffSet
    {
        public Pawn pawn;
        public List<Hediff> hediffs = new();

        public IEnumerable<BodyPartRecord> GetNotMissingParts() =>
            pawn.RaceProps.body.parts.Where(p => !hediffs.Any(h => h is Hediff_MissingPart && h.Part == p));
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet;

        /// <summary>
        /// Ignores part and dinfo, so the hediff keeps the Part it was made with; the game's
        /// AddHediff sets the part it is given.
        /// </summary>
        public void AddHediff(Hediff hediff, BodyPartRecord part = null, DamageInfo? dinfo = null) => hediffSet.hediffs.Add(hediff);
    }

    public record struct IntVec3(int x, int y, int z)
    {
        public static readonly IntVec3 Invalid = new(-1, -1, -1);

        public bool IsValid => y >= 0;

        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class IntVec3Utility
    {
        public static int DistanceToSquared(this IntVec3 a, IntVec3 b) => (a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z);
    }

    public static class GenAdj
    {
        public static readonly IntVec3[] CardinalDirectionsAndInside = { new(0, 0, 0), new(0, 0, 1), new(1, 0, 0), new(0, 0, -1), new(-1, 0, 0) };
    }

    public static class GenRadial
    {
        /// <summary>
        /// Cells come column by column from the lowest x, not sorted nearest first as in the game,
        /// so a caller taking the first fitting cell may get a different one.
        /// </summary>
        public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
        {
            int r = (int)radius;
            for (int x = -r; x <= r; x++)
                for (int z = -r; z <= r; z++)
                    if (x * x + z * z <= radius * radius && (useCenter || x != 0 || z != 0))
                        yield return center + new IntVec3(x, 0, z);
        }
    }

    public static class GenGrid
    {
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size && c.z < map.Size;

        /// <summary>
        /// Any building on the cell makes it unstandable here, while the game decides by
        /// walkability and the kind of edifice.
        /// </summary>
        public static bool Standable(this IntVec3 c, Map map) => c.InBounds(map) && c.GetEdifice(map) == null;

        public static Building GetEdifice(this IntVec3 c, Map map) => map.things.OfType<Building>().FirstOrDefault(b => b.Position == c);
    }

    public class Map
    {
        public int Size;
        public List<Thing> things = new();
        public MapPawns mapPawns;
        public ListerBuildings listerBuildings;

        public Map(int size)
        {
            Size = size;
            mapPawns = new MapPawns(this);
            listerBuildings = new ListerBuildings(this);
        }
    }

    public class MapPawns(Map map)
    {
        public IEnumerable<Pawn> FreeColonists => map.things.OfType<Pawn>().Where(p => p.IsColonist);
    }

    public class ListerBuildings(Map map)
    {
        public IEnumerable<Building> AllBuildingsColonistOfDef(ThingDef def) =>
            map.things.OfType<Building>().Where(b => b.def == def && b.Faction == Faction.OfPlayer);
    }

    public class Thing
    {
        private static int nextID;
        public ThingDef def;
        public int thingIDNumber = ++nextID;
        public int stackCount = 1;
        public IntVec3 Position;
        public Map Map;
        public Faction Faction;
        public bool forbidden;

        public bool Spawned => Map != null;

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            Map = map;
            map.things.Add(this);
        }

        public void Destroy()
        {
            Map?.things.Remove(this);
            Map = null;
        }

        public virtual void Tick()
        { }

        public virtual string GetInspectString() => "";

        public virtual IEnumerable<Gizmo> GetGizmos() => Enumerable.Empty<Gizmo>();
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new();

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
    }

    public class Building : ThingWithComps
    {
        /// <summary>
        /// The offset is added without turning it by the building's rotation, which the game
        /// applies.
        /// </summary>
        public IntVec3 InteractionCell => Position + def.interactionCellOffset;
    }

    public class Pawn : ThingWithComps
    {
        public string Name;
        public Pawn_StoryTracker story = new();
        public Pawn_NeedsTracker needs = new();
        public Pawn_SkillTracker skills = new();
        public Pawn_HealthTracker health = new();

        public Pawn() => health.hediffSet = new HediffSet { pawn = this };

        public RaceProperties RaceProps => def.race;

        public bool IsColonist => Faction == Faction.OfPlayer;

        public Corpse MakeCorpse()
        {
            var corpse = (Corpse)ThingMaker.MakeThing(RaceProps.corpseDef);
            corpse.InnerPawn = this;
            return corpse;
        }
    }

    public class Corpse : ThingWithComps
    {
        public Pawn InnerPawn;
        public int Age;
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            if (thing is ThingWithComps withComps)
            {
                foreach (CompProperties props in def.comps)
                {
                    var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.comps.Add(comp);
                }
            }

            if (thing is Pawn pawn)
            {
                Find.WorldPawns.AllPawnsAliveOrDead.Add(pawn);
            }

            return thing;
        }
    }

    public static class PawnGenerator
    {
        public static Pawn GeneratePawn(string name, int intellectual, bool colonist)
        {
            var pawn = (Pawn)ThingMaker.MakeThing(ThingDef.Named("Human"));
            pawn.Name = name;
            pawn.skills.GetSkill(SkillDefOf.Intellectual).Level = intellectual;
            pawn.Faction = colonist ? Faction.OfPlayer : null;
            return pawn;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
        {
            newThing.Position = loc;
            newThing.SpawnSetup(map, false);
            return newThing;
        }
    }

    public enum ThingRequestGroup
    {
        Corpse
    }

    public struct ThingRequest
    {
        /// <summary>
        /// The group is ignored; Accepts below takes every corpse and nothing else.
        /// </summary>
        public static ThingRequest ForGroup(ThingRequestGroup group) => new();

        public bool Accepts(Thing t) => t is Corpse;
    }

    public struct TraverseParms
    {
        public static TraverseParms For(Pawn pawn) => new();
    }

    public static class GenClosest
    {
        /// No pathfinding: the closest by distance
        public static Thing ClosestThingReachable(IntVec3 root, Map map, ThingRequest thingReq, Verse.AI.PathEndMode peMode,
            TraverseParms traverseParams, float maxDistance = 9999f, Predicate<Thing> validator = null) =>
            map.things.Where(t => thingReq.Accepts(t) && t.Position.DistanceToSquared(root) <= maxDistance * maxDistance && (validator == null || validator(t)))
                .OrderBy(t => t.Position.DistanceToSquared(root)).FirstOrDefault();
    }

    public struct LocalTargetInfo
    {
        public Thing Thing;

        public static implicit operator LocalTargetInfo(Thing thing) => new() { Thing = thing };
    }

    public abstract class Gizmo
    { }

    public class Command_Action : Gizmo
    {
        public Texture2D icon;
        public string defaultLabel, defaultDesc;
        public Action action;
    }

    /// Every texture is a blank placeholder
    public static class ContentFinder<T> where T : class, new()
    {
        public static T Get(string itemPath) => new();
    }

    public static class GenUI
    {
        /// <summary>
        /// Returns the rect unchanged, where the game shrinks it by margin on every side.
        /// </summary>
        public static Rect ContractedBy(this Rect rect, float margin) => rect;
    }

    public abstract class ITab
    {
        protected Vector2 size;
        protected string labelKey;

        protected Thing SelThing { get; private set; }

        protected abstract void FillTab();

        public List<string> Draw(Thing selected)
        {
            SelThing = selected;
            Listing_Standard.lines.Clear();
            FillTab();
            return Listing_Standard.lines.ToList();
        }
    }

    /// Lines as text; the host ticks the checkboxes labelled in clicks and moves the next slider
    public class Listing_Standard
    {
        public static readonly List<string> lines = new();
        public static readonly HashSet<string> clicks = new();
        public static float? nextSlider;

        /// <summary>
        /// Begin, End and Gap do nothing here; only text lines are kept, not a layout.
        /// </summary>
        public void Begin(Rect rect)
        { }

        public void End()
        { }

        public void Gap()
        { }

        public void GapLine() => lines.Add("----");

        public void Label(string label) => lines.Add(label);

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            // clicks.Remove returns true once, so a queued label flips checkOn on the next draw
            // only, from false to true, say, and later draws leave it as it is.
            checkOn ^= clicks.Remove(label);
            lines.Add($"[{(checkOn ? "x" : " ")}] {label}");
        }

        public float Slider(float val, float min, float max)
        {
            val = Mathf.Clamp(nextSlider ?? val, min, max);
            nextSlider = null;
            lines.Add($"{min} <{val}> {max}");
            return val;
        }
    }

    public static class Find
    {
        public static List<Map> Maps => Current.Game.Maps;

        public static ResearchManager ResearchManager => Current.Game.researchManager;

        public static WorldPawns WorldPawns => Current.Game.worldPawns;
    }

    public static class Current
    {
        public static Game Game;
    }

    public abstract class GameComponent
    {
        public virtual void StartedNewGame()
        { }

        public virtual void LoadedGame()
        { }
    }

    public class ModContentPack
    {
        public string RootDir, Name;
    }

    public abstract class Mod(ModContentPack content)
    {
        public ModContentPack Content => content;
    }
}

namespace Verse.AI
{
    public enum TargetIndex
    {
        None,
        A,
        B
    }

    public enum JobCondition
    {
        None,
        Succeeded,
        Incompletable
    }

    public enum PathEndMode
    {
        Touch
    }

    public static class ReservationUtility
    {
        /// The host runs one job at a time: nothing else holds a reservation
        public static bool CanReserve(this Pawn p, LocalTargetInfo target) => true;
    }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA, targetB;
        public int count = -1;

        public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : targetB;

        public JobDriver MakeDriver(Pawn driverPawn)
        {
            var driver = (JobDriver)Activator.CreateInstance(def.driverClass);
            driver.pawn = driverPawn;
            driver.job = this;
            return driver;
        }
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB) => new() { def = def, targetA = targetA, targetB = targetB };
    }

    public class Toil
    {
        public Action initAction;
    }

    public abstract class JobDriver
    {
        public Job job;
        public Pawn pawn;
        private JobCondition ended;

        protected abstract IEnumerable<Toil> MakeNewToils();

        public void EndJobWith(JobCondition condition) => ended = condition;

        /// <summary>
        /// Runs each toil's initAction at once in order, stopping after one that ends the job; the
        /// game instead runs toils over ticks.
        /// </summary>
        public JobCondition Run()
        {
            foreach (Toil toil in MakeNewToils())
            {
                toil.initAction?.Invoke();
                if (ended != JobCondition.None)
                    break;
            }

            return ended == JobCondition.None ? JobCondition.Succeeded : ended;
        }
    }
}
