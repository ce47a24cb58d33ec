/*
 * Draws the "Options" tab for the selected building, letting the player allow colonist corpses as
 * fuel and set a minimum Intellectual level; the refuel work giver patch reads both values when it
 * picks a corpse.
 */
using UnityEngine;
using Verse;

namespace PassiveResearch
{
    public class PassiveResearchBuildingInspectorOptions : ITab
    {
        private static readonly Vector2 WinSize = new Vector2(300f, 200f);

        public PassiveResearchBuildingInspectorOptions()
        {
            size = WinSize;
            labelKey = "Options";
        }

        protected override void FillTab()
        {
            Rect rect = new Rect(0f, 0f, size.x, size.y).ContractedBy(10f);
            var listingStandard = new Listing_Standard();
            listingStandard.Begin(rect);

            // The selected thing is cast directly, so this tab is expected only on this building
            // type.
            var selPassiveResearchBuildingDead = (PassiveResearchBuildingDead)base.SelThing;
            var selPassiveResearchBuildingDeadUseColonistsAsFuel = selPassiveResearchBuildingDead.UseColonistsAsFuel;
            var selPassiveResearchBuildingDeadMinIntelligenceLevel = selPassiveResearchBuildingDead.MinIntelligenceLevel;

            listingStandard.GapLine();
            // The widgets work on locals by reference, so each value is written back to the
            // building right after its widget runs, on every redraw.
            listingStandard.CheckboxLabeled("Can Use Colonists", ref selPassiveResearchBuildingDeadUseColonistsAsFuel);
            selPassiveResearchBuildingDead.UseColonistsAsFuel = selPassiveResearchBuildingDeadUseColonistsAsFuel;

            listingStandard.Gap();

            listingStandard.Label("Minimum Intelligence Level: " + selPassiveResearchBuildingDeadMinIntelligenceLevel);
            // The slider spans 0 to 20 and the cast truncates, so dragging to 7.8 stores 7; the
            // label above still shows the value from before this frame's drag.
            selPassiveResearchBuildingDeadMinIntelligenceLevel = (int)listingStandard.Slider(selPassiveResearchBuildingDeadMinIntelligenceLevel, 0, 20);
            selPassiveResearchBuildingDead.MinIntelligenceLevel = selPassiveResearchBuildingDeadMinIntelligenceLevel;

            listingStandard.End();
        }
    }
}
