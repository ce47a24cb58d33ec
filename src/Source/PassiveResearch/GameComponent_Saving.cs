/*
 * Makes sure the current world holds a WorldComponent_Saving whenever a game is loaded or newly
 * started. It adds one only when no component of that exact type is already present.
 */
using System.Linq;
using RimWorld.Planet;
using Verse;

namespace PassiveResearch
{
    public class GameComponent_Saving : GameComponent
    {
        public GameComponent_Saving(Game game)
        { }

        public override void LoadedGame()
        {
            base.LoadedGame();
            AddMyWorldComponent();
        }

        public override void StartedNewGame()
        {
            base.StartedNewGame();
            AddMyWorldComponent();
        }

        private void AddMyWorldComponent()
        {
            // The exact type comparison means a subclass of WorldComponent_Saving would not count,
            // so another component would still be added.
            if (!Current.Game.World.components.Any(x => x.GetType() == typeof(WorldComponent_Saving)))
            {
                Current.Game.World.components.Add(new WorldComponent_Saving(Current.Game.World));
            }
        }
    }
}
