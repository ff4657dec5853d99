/*
 * Stand-in for the NiceBillTab mod, written from the calls that this mod makes into it. It gives
 * the bills tab its own size and layout through two Harmony prefixes on ITab_Bills, draws the
 * recipe list one row each (compact rows in a narrow column), keeps the recipe selection, fills
 * the ingredient cache from each drawn recipe and adds bills to the selected bench.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace NiceBillTab
{
    public class RecipeHolder
    {
        public RecipeDef recipe;
        public object style;
    }

    public class RecipeSelection
    {
        public RecipeDef recipe;
        public object style;
    }

    public class TextureAndColor
    {
        public Texture2D Texture;
        public Color Color;
    }

    public static class TabBillsDrawer
    {
        private const float RowHeight = 28f;
        private const float CompactBelowWidth = 300f;

        public static Building_WorkTable LastSelTable;
        public static readonly Dictionary<RecipeDef, List<(TextureAndColor Icon, int Amount)>> SimpleIngredientCache = new Dictionary<RecipeDef, List<(TextureAndColor Icon, int Amount)>>();
        public static readonly List<RecipeSelection> Selections = new List<RecipeSelection>();
        public static RecipeSelection LockedSelection;
        public static Bill SelectedBill;

        public static void SelectBill(Bill bill, bool openDialog)
        {
            SelectedBill = bill;
            Selections.Clear();
            LockedSelection = null;
        }

        public static RecipeSelection SelectRecipe(RecipeDef recipe, object style, bool openDialog)
        {
            var selection = new RecipeSelection { recipe = recipe, style = style };
            SelectedBill = null;
            Selections.Clear();
            Selections.Add(selection);
            return selection;
        }

        public static bool TryAddBillToQueue(RecipeSelection selection)
        {
            BillStack billStack = LastSelTable?.billStack;
            if (billStack == null || billStack.Count >= BillStack.MaxCount)
            {
                return false;
            }

            billStack.AddBill(new Bill(selection.recipe));
            return true;
        }

        public static void DrawRecipeList(List<RecipeHolder> recipes, float x, float y, float width)
        {
            for (int i = 0; i < recipes.Count; i++)
            {
                RecipeHolder holder = recipes[i];
                if (!SimpleIngredientCache.ContainsKey(holder.recipe))
                {
                    SimpleIngredientCache[holder.recipe] = holder.recipe.ingredients
                        .Select(ingredient => (new TextureAndColor { Texture = ingredient.FixedIngredient.uiIcon, Color = ingredient.FixedIngredient.uiIconColor }, ingredient.count))
                        .ToList();
                }

                var rowRect = new Rect(x, y + (i * RowHeight), width, RowHeight);
                bool selected = Selections.Any(selection => selection.recipe == holder.recipe);
                if (width < CompactBelowWidth)
                {
                    DrawRecipePreviewCompact(rowRect, holder, selected);
                }
                else
                {
                    DrawRecipePreview(rowRect, holder, selected);
                }
            }
        }

        // Both row drawers are kept out of line so that patches on them always run.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawRecipePreview(Rect recipePreviewRect, RecipeHolder data, bool selected) => DrawRow(recipePreviewRect, data, selected);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawRecipePreviewCompact(Rect recipePreviewRect, RecipeHolder data, bool selected) => DrawRow(recipePreviewRect, data, selected);

        /// <summary>
        /// A click on the row selects its recipe; a selected row's label starts with "* ".
        /// </summary>
        private static void DrawRow(Rect rowRect, RecipeHolder data, bool selected)
        {
            if (Widgets.ButtonInvisible(rowRect))
            {
                SelectRecipe(data.recipe, data.style, true);
            }

            Widgets.Label(rowRect, (selected ? "* " : "") + data.recipe.label);
        }
    }

    [HarmonyPatch(typeof(ITab_Bills), MethodType.Constructor)]
    public static class ITab_Bills_Constructor_Patch
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Prefix(ITab_Bills __instance)
        {
            Traverse.Create(__instance).Field("size").SetValue(new Vector2(500f, 560f));
        }
    }

    /// <summary>
    /// Draws the bench's recipes at full width, then its bills below them, and skips the game's
    /// own FillTab.
    /// </summary>
    [HarmonyPatch(typeof(ITab_Bills), "FillTab")]
    public static class ITab_Bills_FillTab_Patch
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Prefix(ITab_Bills __instance)
        {
            Building_WorkTable table = Traverse.Create(__instance).Property("SelTable").GetValue<Building_WorkTable>();
            if (table == null)
            {
                return false;
            }

            TabBillsDrawer.LastSelTable = table;
            List<RecipeHolder> recipes = table.def.AllRecipes.Select(recipe => new RecipeHolder { recipe = recipe }).ToList();
            TabBillsDrawer.DrawRecipeList(recipes, 10f, 10f, __instance.Size.x - 20f);
            float billsY = 20f + (recipes.Count * 28f);
            foreach (Bill bill in table.billStack.Bills)
            {
                Widgets.Label(new Rect(10f, billsY, __instance.Size.x - 20f, 28f), bill.LabelCap);
                billsY += 28f;
            }

            return false;
        }
    }

    [StaticConstructorOnStartup]
    public static class NiceBillTabHarmony
    {
        static NiceBillTabHarmony()
        {
            new Harmony("NiceBillTab").PatchAll();
        }
    }
}
