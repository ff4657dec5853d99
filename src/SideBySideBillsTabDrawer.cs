/*
 * Draws the bills tab with the bench's recipe list on the left and its bills on the right. The
 * recipe column goes through Nice Bill Tab's own list drawer, so the filtering, hide button,
 * quick-add button and compact ingredient icons all apply to it. When recipes are hidden at the
 * bench, an unhide button above the recipe column brings them back.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using NiceBillTab;
using RimWorld;
using UnityEngine;
using Verse;

namespace NiceBillTabExpansion
{
    internal static class SideBySideBillsTabDrawer
    {
        private const float ColumnWidth = 280f;
        private const float ColumnGap = 10f;
        private const float TabWidth = ColumnWidth + ColumnGap + ColumnWidth;
        private const float ContentHeight = 560f;
        private const float LabelStripHeight = 30f;
        private const float UnhideButtonSize = 24f;
        private const float RowHeight = 28f;

        /// <summary>
        /// Null settings count as on, like the other options.
        /// </summary>
        public static bool Enabled => NiceBillTabExpansionMod.Settings?.SideBySideRecipes ?? true;

        public static void SetTabSize(ITab_Bills tab, bool sizeIncludesLabel)
        {
            // The tab's size field is protected in the game, so it is set through Traverse.
            float height = ContentHeight + (sizeIncludesLabel ? LabelStripHeight : 0f);
            Traverse.Create(tab).Field("size").SetValue(new Vector2(TabWidth, height));
        }

        /// <summary>
        /// Declines, so that Nice Bill Tab's layout draws instead, when no bench is selected or the
        /// tab was opened without the side-by-side size.
        /// </summary>
        public static bool TryDraw(ITab_Bills tab)
        {
            Traverse traverse = Traverse.Create(tab);
            Building_WorkTable workbench = traverse.Property("SelTable").GetValue<Building_WorkTable>();
            if (workbench == null || traverse.Field("size").GetValue<Vector2>().x != TabWidth)
            {
                return false;
            }

            TabBillsDrawer.LastSelTable = workbench;
            if (HiddenRecipeStore.AnyHidden(workbench))
            {
                DrawUnhideButton(workbench);
            }

            List<RecipeHolder> recipes = workbench.def.AllRecipes.Select(recipe => new RecipeHolder { recipe = recipe }).ToList();
            TabBillsDrawer.DrawRecipeList(recipes, 0f, UnhideButtonSize + 4f, ColumnWidth);

            List<Bill> bills = workbench.billStack.Bills;
            for (int i = 0; i < bills.Count; i++)
            {
                Widgets.Label(new Rect(ColumnWidth + ColumnGap, UnhideButtonSize + 4f + (i * RowHeight), ColumnWidth, RowHeight), bills[i].LabelCap);
            }

            return true;
        }

        private static void DrawUnhideButton(Building_WorkTable workbench)
        {
            var buttonRect = new Rect(0f, 0f, UnhideButtonSize, UnhideButtonSize);
            TooltipHandler.TipRegion(buttonRect, "NiceBillTabExpansion_UnhideRecipesTip".Translate());
            if (!Widgets.ButtonImage(buttonRect, NiceBillTabExpansionTextures.UnhideRecipes))
            {
                return;
            }

            foreach (RecipeDef recipe in workbench.def.AllRecipes)
            {
                HiddenRecipeStore.SetHidden(workbench, recipe, false);
            }
        }
    }
}
