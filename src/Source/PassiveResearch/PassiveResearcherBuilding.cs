using Verse;

namespace PassiveResearch
{
    /// <summary>
    /// Deprecated building class, kept so older definitions still load
    /// </summary>
    [StaticConstructorOnStartup]
    public class PassiveResearcherBuilding : PassiveResearchBuildingDead
    {
        static PassiveResearcherBuilding()
        {
            Log.Warning("Deprecated class PassiveResearcherBuilding is being used. Please update your XML (in PassiveResearch mod folder, Defs/PassiveResearchBuildingDead.xml). Change defName at start to PassiveResearchBuildingDead");
        }
    }
}
