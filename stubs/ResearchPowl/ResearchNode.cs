// Stand-in for the ResearchPowl mod's research tree node: not the mod, only what Passive Research patches.
using Verse;

namespace ResearchPowl
{
    public class ResearchNode
    {
        public ResearchProjectDef Research;

        public ResearchNode(ResearchProjectDef research) => Research = research;

        /// A node is available when its project can start now
        public bool GetAvailable() => Research.CanStartNow;
    }
}
