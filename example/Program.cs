// The host's part: loads Passive Research through the stand-in for RimWorld as the game would and plays the game's side.
// Arguments: corpses to lay out, each Name:intellect, with :colonist for a colonist's corpse.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PassiveResearch;
using RimWorld;
using Verse;
using Verse.AI;

// Plays the game's side against the mod on one shared map: it spawns the brain jar at (5, 5) with
// an enhancer east of it, lays out corpses and has a colonist run the forced refuel job on the
// jar. Later steps reuse that same jar and game. They tick the jar with a current project, draw
// its two inspector tabs, check CanStartNow as power and a multi-analyzer change, save and reload
// the world components and click Empty Brain, each printing its result.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
PlayDataLoader.LoadAllPlayData();
Game game = Game.StartNewGame();
Map map = game.Maps[0];
var jar = (PassiveResearchBuildingDead)Spawn("PassiveResearchBuildingDead", 5, 5);
var enhancer = (Building)Spawn("PassiveResearchEnhancer", 6, 5);
Console.WriteLine($"Brain jar:{jar.GetInspectString()}\n");

// A colonist's forced refuel work
string[] corpses = args.Length > 0 ? args : new[] { "Ann:12", "Bob:3:colonist" };
for (int i = 0; i < corpses.Length; i++)
{
    string[] parts = corpses[i].Split(':');
    // Only an exact third part colonist makes a colonist, so "Bob:3:colonist" is a colonist with
    // intellect 3, while "Bob:3:x" is not; a missing or non-numeric level throws.
    Pawn dead = PawnGenerator.GeneratePawn(parts[0], int.Parse(parts[1]), parts.Length > 2 && parts[2] == "colonist");
    // Corpses lie in a row at z = 10 from x = 1, so the defaults sit at (1, 0, 10) and (2, 0, 10),
    // next to the colonist placed at x = 0.
    GenSpawn.Spawn(dead.MakeCorpse(), new IntVec3(1 + i, 0, 10), map);
}

Pawn colonist = PawnGenerator.GeneratePawn("Cara", 8, true);
GenSpawn.Spawn(colonist, new IntVec3(0, 0, 10), map);
Job job = new WorkGiver_Refuel().JobOnThing(colonist, jar, true);
if (job != null)
{
    Console.WriteLine($"Refuel job: {job.MakeDriver(colonist).Run()}");
    Pawn brain = CompRefuelable_Refuel_Patch.GetLastRefueled();
    Corpse headless = map.things.OfType<Corpse>().First(c => c.InnerPawn == brain);
    Console.WriteLine($"{brain.Name}'s brain is in the jar; the headless corpse lies at {headless.Position}, beside the jar's interaction cell {jar.InteractionCell}");
    foreach (Pawn p in map.mapPawns.FreeColonists)
        Console.WriteLine($"{p.Name}'s memories: {string.Join(", ", p.needs.mood.thoughts.memories.Memories.Select(m => m.label).DefaultIfEmpty("none"))}");
}

// Passive research
Find.ResearchManager.currentProj = Project("Electricity");
for (int tick = 0; tick < 2500; tick++)
    jar.Tick();
Console.WriteLine($"\nElectricity researched after 2500 ticks: {Find.ResearchManager.GetProgress(Project("Electricity"))}");
Console.WriteLine($"Brain jar:{jar.GetInspectString()}");

// The jar's tabs
Console.WriteLine($"\n{Tab(0)}\n\n{Tab(1)}\n");
Listing_Standard.clicks.Add("Can Use Colonists");
Listing_Standard.nextSlider = 10;
// This draw consumes the queued click and slider value, which the stub's Listing_Standard clears
// once used, so the next draw shows the resulting state.
Tab(1);
Console.WriteLine($"Ticked \"Can Use Colonists\" and moved the slider to 10:\n{Tab(1)}\n");

// Hi-tech research without a hi-tech bench
ResearchProjectDef hiTech = Project("MicroelectronicsBasics"), withAnalyzer = Project("Fabrication");
enhancer.GetComp<CompPowerTrader>().PowerOn = false;
PrintCanStart("enhancer unpowered");
enhancer.GetComp<CompPowerTrader>().PowerOn = true;
PrintCanStart("enhancer powered");
Spawn("MultiAnalyzer", 4, 5);
PrintCanStart("a multi-analyzer beside the jar");

// Save and load
string save = Path.Combine(Path.GetTempPath(), "PassiveResearchExample.xml");
game.Save(save);
// Clearing the remembered brain between save and load lets the next two lines show that it comes
// back from the file alone.
WorldComponent_Saving.theInnerPawn = null;
Console.WriteLine($"\nSaved to {save}; brain forgotten: {CompRefuelable_Refuel_Patch.GetLastRefueled()?.Name ?? "none"}");
game.Load(save);
Console.WriteLine($"Loaded; the brain in the jar: {CompRefuelable_Refuel_Patch.GetLastRefueled()?.Name}");

// Empty Brain
jar.GetGizmos().OfType<Command_Action>().First(c => c.defaultLabel == "Empty Brain").action();
Console.WriteLine($"\nClicked Empty Brain. Brain jar:{jar.GetInspectString()}");

// Gives every spawned thing the player's faction, which AllBuildingsColonistOfDef and so
// CanStartNow require, and switches on any CompPowerTrader so buildings start powered.
Thing Spawn(string defName, int x, int z)
{
    Thing thing = ThingMaker.MakeThing(ThingDef.Named(defName));
    thing.Faction = Faction.OfPlayer;
    GenSpawn.Spawn(thing, new IntVec3(x, 0, z), map);
    thing.TryGetComp<CompPowerTrader>()?.PowerOn = true;
    return thing;
}

ResearchProjectDef Project(string defName) => DefDatabase<ResearchProjectDef>.GetNamed(defName);

// Builds a fresh tab of the jar def's inspectorTabs type at index on each call and returns its
// drawn lines joined by newlines.
string Tab(int index) => string.Join("\n", ((ITab)Activator.CreateInstance(jar.def.inspectorTabs[index])).Draw(jar));

void PrintCanStart(string state) =>
    Console.WriteLine($"With {state}, can start: {hiTech.defName} {hiTech.CanStartNow}, {withAnalyzer.defName} {withAnalyzer.CanStartNow}");
