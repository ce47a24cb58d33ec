/*
 * Keeps one static pawn reference across saves by storing only the pawn's thing ID. Each read
 * resolves that ID back through the world pawns, and ExposeData saves or restores the ID with the
 * world.
 */
using RimWorld.Planet;
using System.Linq;
using Verse;

namespace PassiveResearch
{
    public class WorldComponent_Saving : WorldComponent
    {
        public WorldComponent_Saving(World world) : base(world)
        { }

        /// <summary>
        /// Static, so all instances of this component share it; null means no pawn is set.
        /// </summary>
        private static int? theInnerPawnID;

        public static Pawn theInnerPawn
        {
            get
            {
                if (theInnerPawnID != null)
                {
                    // Get the pawn with the specified ID using FirstOrDefault
                    return Find.WorldPawns.AllPawnsAliveOrDead.FirstOrDefault(pawn => pawn.thingIDNumber == theInnerPawnID);
                }

                return null;
            }
            set
            {
                // Store only the ID in the variable
                theInnerPawnID = value?.thingIDNumber;
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref theInnerPawnID, "theInnerPawnID");
        }
    }
}
