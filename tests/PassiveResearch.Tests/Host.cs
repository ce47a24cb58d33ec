/*
 * Shared test harness. The static constructor loads play data once, and the helpers start games,
 * spawn player-owned things, make pawns and corpses, and drive refueling, ticks and inspector tabs
 * on the current map. Parallel test runs are turned off for the assembly because the helpers work
 * on the single current game through Find.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PassiveResearch.Tests
{
    /// The host's part: the mod is loaded once, after ResearchPowl; each test starts its own game
    public static class Host
    {
        static Host()
        {
            // Touching a ResearchPowl type loads its assembly before the play data is loaded.
            _ = typeof(ResearchPowl.ResearchNode).Assembly;
            // Invariant culture makes formatted numbers, such as the inspect string's 120.0%, use
            // a dot.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            PlayDataLoader.LoadAllPlayData();
        }

        /// <summary>
        /// Every helper places things on the first map of the current game.
        /// </summary>
        public static Map Map => Find.Maps[0];

        public static Game NewGame() => Game.StartNewGame();

        public static PassiveResearchBuildingDead NewGameWithJar()
        {
            NewGame();
            return (PassiveResearchBuildingDead)Spawn("PassiveResearchBuildingDead", 5, 5);
        }

        /// Powered, the player's
        public static Building Spawn(ThingDef def, int x, int z)
        {
            Thing thing = ThingMaker.MakeThing(def);
            thing.Faction = Faction.OfPlayer;
            GenSpawn.Spawn(thing, new IntVec3(x, 0, z), Map);
            // Power is switched on after spawning; things without a CompPowerTrader are left as
            // they are.
            thing.TryGetComp<CompPowerTrader>()?.PowerOn = true;
            // The cast throws for a def whose thing is not a Building.
            return (Building)thing;
        }

        public static Building Spawn(string defName, int x, int z) => Spawn(ThingDef.Named(defName), x, z);

        public static Pawn Colonist(string name, int x, int z) => (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(name, 8, true), new IntVec3(x, 0, z), Map);

        /// <summary>
        /// Every corpse lies on row z = 10, so x alone sets their order along that row.
        /// </summary>
        public static Corpse Corpse(string name, int intellect, int x, bool colonist = false) =>
            (Corpse)GenSpawn.Spawn(PawnGenerator.GeneratePawn(name, intellect, colonist).MakeCorpse(), new IntVec3(x, 0, 10), Map);

        /// <summary>
        /// Adds a missing-part hediff to the first body part whose def is Head.
        /// </summary>
        public static void Behead(Pawn pawn) =>
            pawn.health.AddHediff(HediffMaker.MakeHediff(HediffDefOf.MissingBodyPart, pawn, pawn.RaceProps.body.parts.First(p => p.def.defName == "Head")));

        /// <summary>
        /// Calls the List&lt;Thing&gt; overload of Refuel directly, with no pawn carrying the
        /// corpse.
        /// </summary>
        public static void Fill(Building jar, Corpse corpse) => jar.GetComp<CompRefuelable>().Refuel(new List<Thing> { corpse });

        public static Verse.AI.Job RefuelWork(Pawn pawn, Thing jar, bool forced = false) => new WorkGiver_Refuel().JobOnThing(pawn, jar, forced);

        public static void Tick(Thing jar, int ticks)
        {
            // Tick is called directly, so the jar sees exactly this many ticks.
            for (int i = 0; i < ticks; i++)
                jar.Tick();
        }

        public static List<ThoughtDef> Memories(Pawn pawn) => pawn.needs.mood.thoughts.memories.Memories;

        public static ResearchProjectDef Project(string defName) => DefDatabase<ResearchProjectDef>.GetNamed(defName);

        /// <summary>
        /// index picks one of the def's inspector tabs; each call builds a new tab, and its Draw
        /// returns the drawn lines.
        /// </summary>
        public static List<string> Tab(Thing jar, int index) => ((ITab)Activator.CreateInstance(jar.def.inspectorTabs[index])).Draw(jar);
    }
}
