/*
 * Draws the "Info" inspector tab, listing the stored brain pawn's name, Intellectual level and
 * brain part hit points, plus notices for connected facilities. The pawn comes from the single
 * value kept by the refuel patch, so every building shows the same pawn. The facility notices
 * reflect any player-owned passive research building on any map, not just the selected one.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace PassiveResearch
{
    public class PassiveResearchBuildingInspectorInfo : ITab
    {
        private static readonly Vector2 WinSize = new Vector2(300f, 200f);

        public PassiveResearchBuildingInspectorInfo()
        {
            size = WinSize;
            labelKey = "Info";
        }

        protected override void FillTab()
        {
            // The 300 by 200 tab size, shrunk by a 10 margin on each side, gives the listing area.
            Rect rect = new Rect(0f, 0f, size.x, size.y).ContractedBy(10f);
            var listingStandard = new Listing_Standard();
            listingStandard.Begin(rect);

            listingStandard.Gap();
            listingStandard.Label("Current Brain Info:");
            listingStandard.GapLine();

            // The facility lines appear only while a pawn is stored; otherwise the tab shows just
            // the empty message.
            if (CompRefuelable_Refuel_Patch.GetLastRefueled() != null)
            {
                listingStandard.Label(string.Format("Name: {0}", CompRefuelable_Refuel_Patch.GetLastRefueled().Name));
                listingStandard.Label(string.Format("Intelligence: {0}", CompRefuelable_Refuel_Patch.GetLastRefueled().skills.GetSkill(SkillDefOf.Intellectual).Level));
                listingStandard.Label(string.Format("Brain health: {0}", CompRefuelable_Refuel_Patch.GetLastRefueled().RaceProps.body.GetPartsWithDef(BodyPartDefOf.Brain).FirstOrDefault().def.hitPoints));

                if (PassiveResearchBuildingDead.AnyConnectedPassiveResearchEnhancer())
                {
                    listingStandard.Label("A nutrient system is connected");
                }

                if (PassiveResearchBuildingDead.AnyConnectedMultiAnalyzer())
                {
                    listingStandard.Label("A multianalyzer is connected");
                }
            }
            else
                listingStandard.Label("No brain inserted!");

            listingStandard.End();
        }
    }
}
