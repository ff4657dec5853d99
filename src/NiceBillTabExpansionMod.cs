/*
 * Registers the mod, loads its saved options into a static field that the drawing and patch code
 * reads, and builds the mod's settings page. The page has four on/off toggles and a three-way
 * radio group that chooses how widely a hidden recipe is hidden. Only a click on a scope option
 * does more than store a value: it also asks HiddenRecipeStore to redraw the bill tab, so the new
 * scope shows at once.
 */
using UnityEngine;
using Verse;

namespace NiceBillTabExpansion
{
    public class NiceBillTabExpansionMod : Mod
    {
        private const string SettingsCategoryLabel = "Nice Bill Tab - Expansion";

        /// <summary>
        /// Assigned in the constructor; the other classes read it through null-conditional access
        /// and fall back to their own defaults while it is still null.
        /// </summary>
        public static NiceBillTabExpansionSettings Settings;

        public NiceBillTabExpansionMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<NiceBillTabExpansionSettings>();
        }

        public override string SettingsCategory()
        {
            return SettingsCategoryLabel;
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listing = new Listing_Standard();
            // Every control between Begin and End is laid out top to bottom inside inRect.
            listing.Begin(inRect);

            listing.CheckboxLabeled("NiceBillTabExpansion_SettingsSideBySideRecipes".Translate(), ref Settings.SideBySideRecipes);
            listing.CheckboxLabeled("NiceBillTabExpansion_SettingsShowQuickAddBillButton".Translate(), ref Settings.ShowQuickAddBillButton);
            listing.CheckboxLabeled("NiceBillTabExpansion_SettingsShowHideRecipeButton".Translate(), ref Settings.ShowHideRecipeButton);
            listing.CheckboxLabeled("NiceBillTabExpansion_SettingsShowCompactIngredientIcons".Translate(), ref Settings.ShowCompactIngredientIcons);

            listing.GapLine();
            listing.Label("NiceBillTabExpansion_SettingsHideScope".Translate());
            DrawScopeOption(listing, HideScope.SpecificWorkbench, "NiceBillTabExpansion_SettingsSpecificWorkbench".Translate());
            DrawScopeOption(listing, HideScope.WorkbenchType, "NiceBillTabExpansion_SettingsWorkbenchType".Translate());
            DrawScopeOption(listing, HideScope.Everywhere, "NiceBillTabExpansion_SettingsEverywhere".Translate());

            listing.End();
        }

        private static void DrawScopeOption(Listing_Standard listing, HideScope scope, string label)
        {
            // RadioButton returns true when the option is clicked, so the store and the refresh
            // run only on a click, and they also run when the clicked option was already selected.
            if (listing.RadioButton(label, Settings.HideScope == scope))
            {
                Settings.HideScope = scope;
                HiddenRecipeStore.RefreshNiceBillTab();
            }
        }
    }
}
