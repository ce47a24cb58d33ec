/*
 * Tests how the mod hooks into the game and ResearchPowl. Each test starts a fresh game through
 * Host and spawns buildings at fixed cells. It then reads Harmony patch info, defs, CanStartNow,
 * ResearchPowl node availability or research progress. The save tests write one shared temp file
 * and load it back into the same game, so they depend on tests not running in parallel, as Host
 * sets.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using ResearchPowl;
using Verse;
using Xunit;

namespace PassiveResearch.Tests
{
    public class GameTests
    {
        /// <summary>
        /// One fixed file in the temp folder; each save test overwrites it, so it only ever holds
        /// the last save.
        /// </summary>
        private static readonly string SavePath = Path.Combine(Path.GetTempPath(), "PassiveResearchTests.xml");

        [Fact]
        public void LoadingPatchesEachGameMethodOnceAndTheNamedDefsAreFound()
        {
            Host.NewGame();
            // The List<Thing> argument picks that overload of Refuel, and CanStartNow is a
            // property, so its getter is the method looked up.
            MethodBase[] patched =
            {
                AccessTools.Method(typeof(CompRefuelable), "Refuel", new[] { typeof(List<Thing>) }),
                AccessTools.Method(typeof(WorkGiver_Refuel), "JobOnThing"),
                AccessTools.Method(typeof(JobDriver_Refuel), "MakeNewToils"),
                AccessTools.PropertyGetter(typeof(ResearchProjectDef), "CanStartNow"),
                AccessTools.Method(typeof(ResearchNode), "GetAvailable")
            };
            foreach (MethodBase method in patched)
            {
                Patches patches = Harmony.GetPatchInfo(method);
                // Only patches owned by the mod's Harmony id are counted, so patches from other
                // owners on the same method don't affect the result; Single fails if that id added
                // none, or both a prefix and a postfix.
                Assert.Single(patches.Prefixes.Concat(patches.Postfixes), p => p.owner == "PassiveResearch.PassiveResearchMod");
            }

            // These are the mod's building defs plus the ones it links to, and the thought and
            // body part are looked up by name as well; all must exist once play data has loaded.
            Assert.All(new[] { "PassiveResearchBuildingDead", "PassiveResearchEnhancer", "HiTechResearchBench", "MultiAnalyzer" },
                defName => Assert.NotNull(ThingDef.Named(defName)));
            Assert.NotNull(DefDatabase<ThoughtDef>.GetNamed("ColonistUsedAsFuel"));
            Assert.NotNull(DefDatabase<BodyPartDef>.GetNamed("Head"));
        }

        [Fact]
        public void AHiTechProjectCanStartThroughALinkedPoweredEnhancerAndAMultiAnalyzerWhereListed()
        {
            Host.NewGame();
            ResearchProjectDef hiTech = Host.Project("MicroelectronicsBasics"), withAnalyzer = Host.Project("Fabrication");
            // The enhancer at 6,5 stands beside the jar spawned later at 5,5; without the jar it
            // does not make the hi-tech project startable.
            Building enhancer = Host.Spawn("PassiveResearchEnhancer", 6, 5);
            Assert.False(hiTech.CanStartNow);

            Host.Spawn("PassiveResearchBuildingDead", 5, 5);
            // Once the jar is linked, the hi-tech project can start, but Fabrication still needs
            // its multianalyzer.
            Assert.Equal((true, false), (hiTech.CanStartNow, withAnalyzer.CanStartNow));
            Host.Spawn("MultiAnalyzer", 4, 5);
            Assert.True(withAnalyzer.CanStartNow);
            Find.ResearchManager.currentProj = hiTech;
            // Performing the full base cost completes the project, and a completed project can no
            // longer be started.
            Find.ResearchManager.ResearchPerformed(hiTech.baseCost, null);
            Assert.False(hiTech.CanStartNow);

            // With the enhancer unpowered both projects are blocked again, so the link counts only
            // while it has power.
            enhancer.GetComp<CompPowerTrader>().PowerOn = false;
            Assert.Equal((false, false), (hiTech.CanStartNow, withAnalyzer.CanStartNow));
        }

        [Fact]
        public void AResearchPowlNodeOfAHiTechProjectFollowsTheEnhancerOrTheBench()
        {
            Host.NewGame();
            var node = new ResearchNode(Host.Project("MicroelectronicsBasics"));
            // A made-up project needing the same building, with the hi-tech project as its
            // prerequisite, so it stays locked while that project is unfinished.
            var locked = new ResearchNode(new ResearchProjectDef { requiredResearchBuilding = node.Research.requiredResearchBuilding, prerequisites = new() { node.Research } });
            Assert.False(node.GetAvailable());
            // Electricity needs no research building, so its node is available in a bare game.
            Assert.True(new ResearchNode(Host.Project("Electricity")).GetAvailable());

            Host.Spawn("PassiveResearchBuildingDead", 5, 5);
            Building enhancer = Host.Spawn("PassiveResearchEnhancer", 6, 5);
            Assert.Equal((true, false), (node.GetAvailable(), locked.GetAvailable()));
            enhancer.GetComp<CompPowerTrader>().PowerOn = false;
            // With the enhancer switched off, the hi-tech bench at 8,8 alone keeps the node
            // available.
            Host.Spawn("HiTechResearchBench", 8, 8);
            Assert.True(node.GetAvailable());
        }

        [Fact]
        public void SavingAndLoadingTheGameKeepsTheBrain()
        {
            var jar = Host.NewGameWithJar();
            Corpse ann = Host.Corpse("Ann", 7, 1);
            Pawn brain = ann.InnerPawn;
            Host.Fill(jar, ann);
            Current.Game.Save(SavePath);
            // Clearing the static field means the value checked after loading can only have come
            // from the save file.
            WorldComponent_Saving.theInnerPawn = null;

            Current.Game.Load(SavePath);
            // Same checks reference identity, so the loaded last-refueled pawn must resolve to the
            // very brain object filled in before saving.
            Assert.Same(brain, CompRefuelable_Refuel_Patch.GetLastRefueled());
        }

        [Fact]
        public void ANewAndALoadedGameHoldOneSavingComponentEach()
        {
            Game game = Host.NewGame();
            Assert.Single(game.World.components.OfType<WorldComponent_Saving>());
            game.Save(SavePath);
            game.Load(SavePath);
            Assert.Single(game.World.components.OfType<WorldComponent_Saving>());

            // Even after the component is removed from the world, loading ends with exactly one,
            // so a missing saving component is added back on load.
            game.World.components.Clear();
            game.Save(SavePath);
            game.Load(SavePath);
            Assert.Single(game.World.components.OfType<WorldComponent_Saving>());
        }

        [Fact]
        public void ADefNamingTheDeprecatedClassMakesAJarThatResearches()
        {
            Host.NewGame();
            // The old def borrows the current jar def's comps list, so only the thing class
            // differs.
            var oldDef = new ThingDef { defName = "PassiveResearcherBuilding", thingClass = typeof(PassiveResearcherBuilding), comps = ThingDef.Named("PassiveResearchBuildingDead").comps };
            var jar = Host.Spawn(oldDef, 5, 5);
            Host.Fill(jar, Host.Corpse("Ann", 5, 1));
            Find.ResearchManager.currentProj = Host.Project("Electricity");

            Host.Tick(jar, 250);
            // At intellect 5 the factor (5/5 + 1) / 2 is 1, so one 250-tick step adds exactly the
            // 115 of the base step.
            Assert.Equal(115f, Find.ResearchManager.GetProgress(Host.Project("Electricity")));
        }
    }
}
