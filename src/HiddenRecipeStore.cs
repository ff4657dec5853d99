/*
 * Remembers which recipe was hidden at which bench, in memory for the running game. The scope
 * chosen in the settings is applied when reading, not when hiding, so changing it changes at once
 * where each hidden recipe is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using NiceBillTab;
using RimWorld;
using Verse;

namespace NiceBillTabExpansion
{
    internal static class HiddenRecipeStore
    {
        private static readonly HashSet<(Building_WorkTable Workbench, RecipeDef Recipe)> HiddenAt = new HashSet<(Building_WorkTable Workbench, RecipeDef Recipe)>();

        public static void SetHidden(Building_WorkTable workbench, RecipeDef recipeDef, bool hidden)
        {
            if (hidden)
            {
                HiddenAt.Add((workbench, recipeDef));
                return;
            }

            // Unhiding drops every record that hides the recipe at this bench under the current
            // scope; with Everywhere that includes records made at other benches.
            HiddenAt.RemoveWhere(entry => entry.Recipe == recipeDef && Covers(entry.Workbench, workbench));
        }

        public static bool IsHidden(Building_WorkTable workbench, RecipeDef recipeDef)
        {
            return workbench != null && recipeDef != null && HiddenAt.Any(entry => entry.Recipe == recipeDef && Covers(entry.Workbench, workbench));
        }

        /// <summary>
        /// Counts only recipes that the bench offers, so a recipe hidden elsewhere that this bench
        /// never lists does not bring up the unhide button here.
        /// </summary>
        public static bool AnyHidden(Building_WorkTable workbench)
        {
            return workbench != null && HiddenAt.Any(entry => workbench.def.AllRecipes.Contains(entry.Recipe) && Covers(entry.Workbench, workbench));
        }

        /// <summary>
        /// Drops Nice Bill Tab's selection the way the hide button does, so an open bills tab is
        /// drawn afresh under the new scope.
        /// </summary>
        public static void RefreshNiceBillTab()
        {
            TabBillsDrawer.SelectBill(null, false);
        }

        private static bool Covers(Building_WorkTable hiddenAt, Building_WorkTable workbench)
        {
            switch (NiceBillTabExpansionMod.Settings?.HideScope ?? HideScope.Everywhere)
            {
                case HideScope.SpecificWorkbench:
                    return hiddenAt == workbench;
                case HideScope.WorkbenchType:
                    return hiddenAt.def == workbench.def;
                default:
                    return true;
            }
        }
    }
}
