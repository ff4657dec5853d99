/*
 * Holds the five user options and saves and loads them through Scribe. Each field initializer
 * matches the default given to Scribe_Values.Look, so a fresh install and a settings file missing
 * a key load the same values.
 */
using Verse;

namespace NiceBillTabExpansion
{
    public class NiceBillTabExpansionSettings : ModSettings
    {
        public HideScope HideScope = HideScope.Everywhere;
        public bool SideBySideRecipes = true;
        public bool ShowQuickAddBillButton;
        public bool ShowHideRecipeButton = true;
        public bool ShowCompactIngredientIcons = true;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref HideScope, "hideScope", HideScope.Everywhere);
            Scribe_Values.Look(ref SideBySideRecipes, "sideBySideRecipes", true);
            // No default is passed, so a missing key loads false, which matches the field's
            // initial value.
            Scribe_Values.Look(ref ShowQuickAddBillButton, "showQuickAddBillButton");
            Scribe_Values.Look(ref ShowHideRecipeButton, "showHideRecipeButton", true);
            Scribe_Values.Look(ref ShowCompactIngredientIcons, "showCompactIngredientIcons", true);
        }
    }
}
