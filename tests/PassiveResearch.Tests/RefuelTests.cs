/*
 * Tests the refuel work on the jar: which corpse WorkGiver_Refuel picks, and what running the job
 * driver does to the corpse, the jar and colonists' moods. Each test starts a game with a jar at
 * 5,5 and a colonist near x = 0, z = 10, and lays corpses on row 10. It builds the job through
 * Host.RefuelWork and runs the job's driver.
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace PassiveResearch.Tests
{
    public class RefuelTests
    {
        [Fact]
        public void TheRefuelWorkPutsACorpsesBrainIntoTheJarAndLaysItsHeadlessCorpseBeside()
        {
            var jar = Host.NewGameWithJar();
            Pawn cara = Host.Colonist("Cara", 0, 10);
            Corpse ann = Host.Corpse("Ann", 7, 2);
            Pawn brain = ann.InnerPawn;
            // Age and rot are set so the check below can show the headless corpse keeps them.
            ann.Age = 900;
            ann.GetComp<CompRottable>().RotProgress = 5000f;

            Job job = Host.RefuelWork(cara, jar);
            Assert.Same(ann, job.targetB.Thing);
            // A job takes exactly one corpse.
            Assert.Equal(1, job.count);
            Assert.Equal(JobCondition.Succeeded, job.MakeDriver(cara).Run());

            Assert.True(jar.GetComp<CompRefuelable>().HasFuel);
            Assert.Same(brain, CompRefuelable_Refuel_Patch.GetLastRefueled());
            Assert.False(ann.Spawned);
            // The original corpse is despawned, and the only corpse left on the map is the new
            // headless one, holding the same pawn.
            Corpse headless = Host.Map.things.OfType<Corpse>().Single();
            Assert.Same(brain, headless.InnerPawn);
            Assert.False(JobDriver_Refuel_Patch.HasHead(brain));
            Assert.Equal((900, 5000f), (headless.Age, headless.GetComp<CompRottable>().RotProgress));
            // A squared distance of 1 means the headless corpse lies on a cell orthogonally next
            // to the jar's interaction cell.
            Assert.Equal(1, headless.Position.DistanceToSquared(jar.InteractionCell));
            Assert.Empty(Host.Memories(cara));

            Host.Spawn("MultiAnalyzer", 1, 0);
            // Filling a second jar through Refuel alone consumes Bob's corpse without laying a
            // headless one, so the count stays at one.
            Host.Fill(Host.Spawn("PassiveResearchBuildingDead", 0, 1), Host.Corpse("Bob", 7, 3));
            Assert.Single(Host.Map.things.OfType<Corpse>());
        }

        [Fact]
        public void TheWorkTakesTheClosestCorpseWithAHeadNotRottingNotAColonistsAndBrightEnough()
        {
            var jar = Host.NewGameWithJar();
            // With a minimum of 5, Bright at intellect 5 qualifies and Dull at 4 does not.
            jar.MinIntelligenceLevel = 5;
            Pawn cara = Host.Colonist("Cara", 0, 10);
            // Corpses are ordered by distance along row 10. Each nearer one fails exactly one
            // rule, so Bright at x = 5 is the first that passes and Far at x = 6 is never chosen.
            Host.Behead(Host.Corpse("Headless", 9, 1).InnerPawn);
            Host.Corpse("Rotting", 9, 2).GetComp<CompRottable>().RotProgress = 150000f;
            Host.Corpse("Colonist", 9, 3, true);
            Host.Corpse("Dull", 4, 4);
            Corpse bright = Host.Corpse("Bright", 5, 5);
            Host.Corpse("Far", 9, 6);

            Assert.Same(bright, Host.RefuelWork(cara, jar).targetB.Thing);
        }

        [Fact]
        public void WithNoSuitableCorpseThereIsNoJobAndForcedWorkSaysSo()
        {
            var jar = Host.NewGameWithJar();
            Pawn cara = Host.Colonist("Cara", 0, 10);
            Host.Corpse("Bob", 9, 1, true);
            // Console output is captured so the test can check for the forced-work message.
            var console = new StringWriter();
            Console.SetOut(console);

            Assert.Null(Host.RefuelWork(cara, jar));
            // Unforced work finds nothing and prints nothing.
            Assert.Equal("", console.ToString());
            Assert.Null(Host.RefuelWork(cara, jar, true));
            Assert.Contains("No suitable corpses found.", console.ToString());
        }

        [Fact]
        public void TheJobEndsBeforeFuelGoesInWhenTheCorpseHasLostItsHead()
        {
            var jar = Host.NewGameWithJar();
            Pawn cara = Host.Colonist("Cara", 0, 10);
            Corpse ann = Host.Corpse("Ann", 7, 2);
            Job job = Host.RefuelWork(cara, jar);
            // The head is removed after the job has been made, so only the driver's own check can
            // end it.
            Host.Behead(ann.InnerPawn);

            Assert.Equal(JobCondition.Incompletable, job.MakeDriver(cara).Run());
            Assert.False(jar.GetComp<CompRefuelable>().HasFuel);
            Assert.True(ann.Spawned);
        }

        [Fact]
        public void AColonistsCorpseGivesEveryFreeColonistButPsychopathsAMemory()
        {
            var jar = Host.NewGameWithJar();
            // Colonist corpses are skipped unless this option is on.
            jar.UseColonistsAsFuel = true;
            Pawn cara = Host.Colonist("Cara", 0, 10);
            Pawn dan = Host.Colonist("Dan", 0, 12);
            dan.story.traits.allTraits.Add(TraitDefOf.Psychopath);
            // Bob's intellect of 3 is still accepted here, so the default minimum intelligence
            // does not rule him out.
            Host.Corpse("Bob", 3, 1, true);

            Host.RefuelWork(cara, jar).MakeDriver(cara).Run();
            Assert.Equal("ColonistUsedAsFuel", Host.Memories(cara).Single().defName);
            Assert.Empty(Host.Memories(dan));
        }
    }
}
