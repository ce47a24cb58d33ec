/*
 * Tests the jar's research, its display and its options. A fuelled, powered jar adds progress to
 * the current project in steps every 250 ticks, scaled by its brain's intellect. The inspect
 * string, the Empty Brain gizmo and the two inspector tabs read or change that state. Progress is
 * read for Electricity in every test.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace PassiveResearch.Tests
{
    public class ResearchTests
    {
        /// <summary>
        /// Electricity's progress in the research manager; every test here researches it.
        /// </summary>
        private static float Progress => Find.ResearchManager.GetProgress(Host.Project("Electricity"));

        [Fact]
        public void AFuelledPoweredJarResearchesByItsBrainsIntellect()
        {
            var jar = Host.NewGameWithJar();
            Host.Fill(jar, Host.Corpse("Ann", 7, 1));
            Find.ResearchManager.currentProj = Host.Project("Electricity");

            Host.Tick(jar, 2500);
            // 2500 ticks are 10 steps of 250, each adding 115 × (intellect/5 + 1)/2; for intellect
            // 7 that is 10 × 115 × 1.2 = 1380.
            Assert.Equal(10 * 115f * (7 / 5f + 1f) / 2f, Progress, 3);
        }

        [Fact]
        public void NoResearchWithoutAProjectBetweenThe250thTicksUnpoweredOrEmpty()
        {
            var jar = Host.NewGameWithJar();
            var fuel = jar.GetComp<CompRefuelable>();
            Host.Fill(jar, Host.Corpse("Ann", 5, 1));
            // No project is set yet, so this first step adds nothing.
            Host.Tick(jar, 250);
            Find.ResearchManager.currentProj = Host.Project("Electricity");
            // The step on the next tick falls while the jar is unpowered, so it adds nothing.
            Host.Tick(jar, 249);
            jar.GetComp<CompPowerTrader>().PowerOn = false;
            Host.Tick(jar, 1);
            jar.GetComp<CompPowerTrader>().PowerOn = true;
            // Burning all fuel empties the jar, so the following step adds nothing.
            fuel.ConsumeFuel(fuel.Fuel);
            Host.Tick(jar, 250);
            Assert.Equal(0f, Progress);

            // One unit of fuel is enough to research again; at intellect 5 a step adds exactly
            // 115.
            fuel.Refuel(1f);
            Host.Tick(jar, 250);
            Assert.Equal(115f, Progress);
        }

        [Fact]
        public void EmptyBrainEmptiesTheJarAndTheInspectStringSaysSo()
        {
            var jar = Host.NewGameWithJar();
            Host.Fill(jar, Host.Corpse("Ann", 7, 1));
            // Ann's intellect of 7 gives 120.0%, the same (7/5 + 1)/2 factor that scales progress.
            Assert.EndsWith("\nEfficiency: 120.0%", jar.GetInspectString());

            // The Empty Brain command is the first gizmo the jar yields.
            var emptyBrain = (Command_Action)jar.GetGizmos().First();
            Assert.Equal("Empty Brain", emptyBrain.defaultLabel);
            emptyBrain.action();
            Assert.False(jar.GetComp<CompRefuelable>().HasFuel);
            Assert.EndsWith("\nEfficiency: No brain loaded", jar.GetInspectString());
        }

        [Fact]
        public void AnEnhancerIsActiveOnlyWhilePoweredAndNearbyOnlyInRange()
        {
            Host.NewGame();
            var enhancer = Host.Spawn("PassiveResearchEnhancer", 5, 5);
            // Seen from the enhancer at 5,5, a cell two away counts as nearby and a cell three
            // away does not.
            Assert.True(PassiveResearchEnhancerBuilding.IsEnhancerNearby(new IntVec3(5, 0, 3), Host.Map));
            Assert.False(PassiveResearchEnhancerBuilding.IsEnhancerNearby(new IntVec3(5, 0, 2), Host.Map));

            enhancer.GetComp<CompPowerTrader>().PowerOn = false;
            Assert.False(PassiveResearchEnhancerBuilding.IsEnhancerNearby(new IntVec3(5, 0, 3), Host.Map));
        }

        [Fact]
        public void TheInfoTabShowsTheBrainAndTheLinkedFacilities()
        {
            var jar = Host.NewGameWithJar();
            Assert.Contains("No brain inserted!", Host.Tab(jar, 0));

            Host.Fill(jar, Host.Corpse("Ann", 7, 1));
            Host.Spawn("PassiveResearchEnhancer", 6, 5);
            Host.Spawn("MultiAnalyzer", 4, 5);
            // With a brain loaded and both facilities linked, the tab lists exactly these lines,
            // in this order.
            Assert.Equal(new[] { "Current Brain Info:", "----", "Name: Ann", "Intelligence: 7", "Brain health: 10",
                "A nutrient system is connected", "A multianalyzer is connected" }, Host.Tab(jar, 0));
        }

        [Fact]
        public void TheOptionsTabSetsWhichCorpsesTheRefuelWorkTakes()
        {
            var jar = Host.NewGameWithJar();
            Pawn cara = Host.Colonist("Cara", 0, 10);
            Host.Corpse("Dull", 5, 1, true);
            Corpse bob = Host.Corpse("Bob", 12, 2, true);
            // Both corpses are colonists', so with the default options no job is made.
            Assert.Null(Host.RefuelWork(cara, jar));

            // Queues a click on the Can Use Colonists checkbox and a slider value of 10 for the
            // next Draw of the options tab.
            Listing_Standard.clicks.Add("Can Use Colonists");
            Listing_Standard.nextSlider = 10;
            Host.Tab(jar, 1);
            Assert.Equal((true, 10), (jar.UseColonistsAsFuel, jar.MinIntelligenceLevel));
            // Bob at 12 passes the new minimum of 10 and Dull at 5 does not, even though Dull lies
            // closer.
            Assert.Same(bob, Host.RefuelWork(cara, jar).targetB.Thing);
        }
    }
}
