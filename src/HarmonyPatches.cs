/*
 * Hooks into Nice Bill Tab's own patches and drawer. The side-by-side layout can resize the bills
 * tab and replace Nice Bill Tab's tab drawing, falling back to the normal layout if it declines or
 * throws. Hidden recipes are removed from the list just before it is drawn. Each recipe row draw
 * is wrapped: the prefix handles clicks on the quick-add and hide buttons before the row draws its
 * own controls, and narrows the row for the quick-add button. The postfix then paints the buttons
 * and compact icons over the finished row. The prefix hands the row's full rectangle to the
 * postfix through __state.
 */
using System.Collections.Generic;
using HarmonyLib;
using NiceBillTab;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace NiceBillTabExpansion
{
    /// <summary>
    /// The target is Nice Bill Tab's constructor prefix, not ITab_Bills itself, and the tab is that
    /// prefix's first argument; running as a postfix lets the side-by-side size override the size
    /// that prefix sets.
    /// </summary>
    [HarmonyPatch(typeof(ITab_Bills_Constructor_Patch), "Prefix")]
    internal static class NiceBillTabConstructorPatch
    {
        public static void Postfix([HarmonyArgument(0)] ITab_Bills tab)
        {
            if (SideBySideBillsTabDrawer.Enabled && tab != null)
            {
                SideBySideBillsTabDrawer.SetTabSize(tab, sizeIncludesLabel: false);
            }
        }
    }

    [HarmonyPatch(typeof(ITab_Bills_FillTab_Patch), "Prefix")]
    internal static class NiceBillTabFillTabPatch
    {
        /// <summary>
        /// The target is Nice Bill Tab's FillTab prefix. Returning false skips it, and __result
        /// becomes its return value; false there makes Harmony skip the game's own FillTab as well,
        /// so only the side-by-side drawing appears.
        /// </summary>
        public static bool Prefix([HarmonyArgument(0)] ITab_Bills tab, ref bool __result)
        {
            if (!SideBySideBillsTabDrawer.Enabled)
            {
                return true;
            }

            try
            {
                // When TryDraw declines, Nice Bill Tab's prefix runs unchanged.
                if (!SideBySideBillsTabDrawer.TryDraw(tab))
                {
                    return true;
                }

                __result = false;
                return false;
            }
            catch (System.Exception ex)
            {
                // The fixed key makes the error log only once, rather than on every frame the tab
                // is drawn.
                Log.ErrorOnce(
                    "[Nice Bill Tab - Expansion] Side-by-side Nice Bill Tab layout failed; falling back to Nice Bill Tab's original layout.\n" + ex,
                    92641031);
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(TabBillsDrawer), "DrawRecipeList", new[] { typeof(List<RecipeHolder>), typeof(float), typeof(float), typeof(float) })]
    internal static class RecipeFilteringPatch
    {
        // The ref parameter lets the prefix hand the drawer a filtered copy while leaving the
        // caller's list object unchanged.
        public static void Prefix([HarmonyArgument(0)] ref List<RecipeHolder> recipeList)
        {
            // When nothing is hidden for the selected bench, the per-recipe checks are skipped
            // entirely.
            if (recipeList == null || recipeList.Count == 0 || !HiddenRecipeStore.AnyHidden(TabBillsDrawer.LastSelTable))
            {
                return;
            }

            // The copy is made only when the first hidden recipe is found. For [A, B, C, D] with C
            // hidden, A and B pass while filtered is still null; at C the list is created and A
            // and B are copied; D is then added, giving [A, B, D].
            List<RecipeHolder> filtered = null;
            for (int i = 0; i < recipeList.Count; i++)
            {
                RecipeHolder recipeHolder = recipeList[i];
                if (!HiddenRecipeStore.IsHidden(TabBillsDrawer.LastSelTable, recipeHolder?.recipe))
                {
                    filtered?.Add(recipeHolder);
                    continue;
                }

                if (filtered == null)
                {
                    // At least one entry is being removed, so Count - 1 is always enough capacity.
                    filtered = new List<RecipeHolder>(recipeList.Count - 1);
                    for (int copyIndex = 0; copyIndex < i; copyIndex++)
                    {
                        filtered.Add(recipeList[copyIndex]);
                    }
                }
            }

            if (filtered != null)
            {
                recipeList = filtered;
            }
        }
    }

    /// <summary>
    /// Draws a hide icon at the right end of each recipe row and hides that recipe for the selected
    /// bench when the icon is clicked. HandleClick and Draw apply the same guards and the same
    /// rectangle, so the clickable area matches the painted icon, and a row whose recipe is already
    /// hidden gets neither.
    /// </summary>
    internal static class RecipeRowHideButton
    {
        private const float ButtonSize = 18f;
        private const float ButtonRightMargin = 14f;
        private const float MinRowHeight = 28f;
        private static readonly Color NormalIconColor = new Color32(117, 117, 122, 255);

        /// <summary>
        /// Unlike the stored default, null settings count as on.
        /// </summary>
        public static bool Enabled => NiceBillTabExpansionMod.Settings?.ShowHideRecipeButton ?? true;

        public static void HandleClick(Rect rowRect, RecipeHolder recipeHolder)
        {
            if (!Enabled)
            {
                return;
            }

            Building_WorkTable workbench = TabBillsDrawer.LastSelTable;
            RecipeDef recipeDef = recipeHolder?.recipe;
            if (workbench == null || recipeDef == null || HiddenRecipeStore.IsHidden(workbench, recipeDef))
            {
                return;
            }

            // The false argument turns off the mouse-over sound.
            if (Widgets.ButtonInvisible(GetButtonRect(rowRect), false))
            {
                HiddenRecipeStore.SetHidden(workbench, recipeDef, true);
                TabBillsDrawer.SelectBill(null, false);
                SoundDefOf.Tick_Low.PlayOneShotOnCamera();
            }
        }

        public static void Draw(Rect rowRect, RecipeHolder recipeHolder)
        {
            if (!Enabled)
            {
                return;
            }

            Building_WorkTable workbench = TabBillsDrawer.LastSelTable;
            RecipeDef recipeDef = recipeHolder?.recipe;
            if (workbench == null || recipeDef == null || HiddenRecipeStore.IsHidden(workbench, recipeDef))
            {
                return;
            }

            Rect buttonRect = GetButtonRect(rowRect);
            TooltipHandler.TipRegion(buttonRect, "NiceBillTabExpansion_HideRecipeTip".Translate());

            Color previousColor = GUI.color;
            GUI.color = Mouse.IsOver(buttonRect) ? Color.white : NormalIconColor;
            GUI.DrawTexture(buttonRect, NiceBillTabExpansionTextures.HideRecipe);
            GUI.color = previousColor;
        }

        public static Rect GetButtonRect(Rect rowRect)
        {
            // Short rows are treated as 28 high: a 24-high row at y 100 puts the 18-pixel icon at
            // y 105, with its left edge at xMax minus 32.
            float rowHeight = Mathf.Max(rowRect.height, MinRowHeight);
            return new Rect(
                rowRect.xMax - ButtonRightMargin - ButtonSize,
                rowRect.y + ((rowHeight - ButtonSize) / 2f),
                ButtonSize,
                ButtonSize);
        }
    }

    [HarmonyPatch(typeof(TabBillsDrawer), "DrawRecipePreview", new[] { typeof(Rect), typeof(RecipeHolder), typeof(bool) })]
    internal static class DrawRecipePreviewPatch
    {
        // The quick-add click is tested against the full row, then the row is narrowed, and the
        // hide click uses the narrowed row. The hide button's position depends only on xMax, so
        // narrowing does not move it.
        public static void Prefix(ref Rect recipePreviewRect, RecipeHolder data, out Rect __state)
        {
            __state = recipePreviewRect;
            RecipeRowQuickAddButton.HandleClick(__state, data, isCompactRow: false);
            RecipeRowQuickAddButton.ReserveSpace(ref recipePreviewRect);
            RecipeRowHideButton.HandleClick(recipePreviewRect, data);
        }

        // The postfix gets the narrowed row as changed by the prefix, while __state still holds
        // the full row for the quick-add button.
        public static void Postfix(Rect recipePreviewRect, RecipeHolder data, Rect __state)
        {
            RecipeRowQuickAddButton.Draw(__state, data, isCompactRow: false);
            RecipeRowHideButton.Draw(recipePreviewRect, data);
        }
    }

    [HarmonyPatch(typeof(TabBillsDrawer), "DrawRecipePreviewCompact", new[] { typeof(Rect), typeof(RecipeHolder), typeof(bool) })]
    internal static class DrawRecipePreviewCompactPatch
    {
        public static void Prefix(ref Rect recipePreviewRect, RecipeHolder data, out Rect __state)
        {
            __state = recipePreviewRect;
            RecipeRowQuickAddButton.HandleClick(__state, data, isCompactRow: true);
            RecipeRowQuickAddButton.ReserveSpace(ref recipePreviewRect);
            RecipeRowHideButton.HandleClick(recipePreviewRect, data);
        }

        public static void Postfix(Rect recipePreviewRect, RecipeHolder data, Rect __state)
        {
            RecipeRowQuickAddButton.Draw(__state, data, isCompactRow: true);
            // The icons are drawn before the hide button, so the button is painted on top if they
            // touch; GetRightEdge normally keeps them apart.
            CompactRecipeIngredientIcons.Draw(recipePreviewRect, data);
            RecipeRowHideButton.Draw(recipePreviewRect, data);
        }
    }

    /// <summary>
    /// Draws a small "+" button at the left of a recipe row that queues a bill for that recipe
    /// straight away, without changing what the user has selected. The button appears only when the
    /// row is wide enough; the same check decides whether ReserveSpace shifts the row's contents
    /// right to make room.
    /// </summary>
    internal static class RecipeRowQuickAddButton
    {
        private const float ButtonSize = 18f;
        private const float ButtonLeftMargin = 4f;
        private const float ButtonGap = 4f;
        private const float MinRowHeight = 28f;
        private const float MinRemainingRowWidth = 80f;
        private const float CompactRowVerticalOffset = 4f;
        private static readonly Color ButtonColor = new Color(0.31f, 0.25f, 0.15f, 1f);
        private static readonly Color ButtonHoverColor = new Color(0.45f, 0.35f, 0.19f, 1f);
        private static readonly Color BorderColor = new Color(0.74f, 0.66f, 0.47f, 1f);

        /// <summary>
        /// Null settings count as on, although the stored default is off.
        /// </summary>
        public static bool Enabled => NiceBillTabExpansionMod.Settings?.ShowQuickAddBillButton ?? true;

        /// <summary>
        /// 4 + 18 + 4 = 26 pixels taken from the row's left side.
        /// </summary>
        private static float ReservedWidth => ButtonLeftMargin + ButtonSize + ButtonGap;

        public static void ReserveSpace(ref Rect rowRect)
        {
            if (!Enabled || !CanFit(rowRect))
            {
                return;
            }

            rowRect.xMin += ReservedWidth;
        }

        public static void HandleClick(Rect rowRect, RecipeHolder recipeHolder, bool isCompactRow)
        {
            if (!CanUse(rowRect, recipeHolder))
            {
                return;
            }

            if (Widgets.ButtonInvisible(GetButtonRect(rowRect, isCompactRow), false))
            {
                AddBill(recipeHolder);
            }
        }

        public static void Draw(Rect rowRect, RecipeHolder recipeHolder, bool isCompactRow)
        {
            if (!CanUse(rowRect, recipeHolder))
            {
                return;
            }

            Rect buttonRect = GetButtonRect(rowRect, isCompactRow);
            TooltipHandler.TipRegion(buttonRect, "NiceBillTabExpansion_AddBillTip".Translate());

            Color previousColor = GUI.color;
            TextAnchor previousAnchor = Text.Anchor;
            // Colour, anchor and font are shared drawing state, so all three are saved here and
            // restored after the label.
            GameFont previousFont = Text.Font;

            GUI.color = Mouse.IsOver(buttonRect) ? ButtonHoverColor : ButtonColor;
            Widgets.DrawBoxSolid(buttonRect, GUI.color);
            GUI.color = BorderColor;
            Widgets.DrawBox(buttonRect, 1);
            Text.Anchor = TextAnchor.MiddleCenter;
            Text.Font = GameFont.Small;
            GUI.color = Color.white;
            Widgets.Label(buttonRect, "+");

            Text.Font = previousFont;
            Text.Anchor = previousAnchor;
            GUI.color = previousColor;
        }

        private static bool CanUse(Rect rowRect, RecipeHolder recipeHolder)
        {
            return Enabled &&
                   CanFit(rowRect) &&
                   TabBillsDrawer.LastSelTable != null &&
                   recipeHolder?.recipe != null;
        }

        private static bool CanFit(Rect rowRect)
        {
            // The row must be wider than 106: a 100-wide row gets no button and keeps its full
            // width, while a 200-wide row gives up 26 and keeps 174.
            return rowRect.width > ReservedWidth + MinRemainingRowWidth;
        }

        private static Rect GetButtonRect(Rect rowRect, bool isCompactRow)
        {
            float rowHeight = Mathf.Max(rowRect.height, MinRowHeight);
            // Compact rows place the button 4 lower: a 28-high row gives y + 5 normally and y + 9
            // when compact.
            float verticalOffset = isCompactRow ? CompactRowVerticalOffset : 0f;
            return new Rect(
                rowRect.x + ButtonLeftMargin,
                rowRect.y + ((rowHeight - ButtonSize) / 2f) + verticalOffset,
                ButtonSize,
                ButtonSize);
        }

        private static void AddBill(RecipeHolder recipeHolder)
        {
            // The list is copied because RestoreSelection clears Selections in place; without the
            // copy, clearing it would also empty the snapshot.
            var previousSelections = new List<RecipeSelection>(TabBillsDrawer.Selections);
            RecipeSelection previousLockedSelection = TabBillsDrawer.LockedSelection;

            // SelectRecipe is called without its dialog only to build a selection for the queue;
            // the earlier selection is restored right after.
            RecipeSelection selection = TabBillsDrawer.SelectRecipe(
                recipeHolder.recipe,
                recipeHolder.style,
                openDialog: false);

            bool added = selection != null && TabBillsDrawer.TryAddBillToQueue(selection);
            // The selection is restored whether or not the bill was added; the sound plays only
            // when it was.
            RestoreSelection(previousSelections, previousLockedSelection);

            if (!added)
            {
                return;
            }

            SoundDefOf.Tick_High.PlayOneShotOnCamera();
        }

        private static void RestoreSelection(List<RecipeSelection> previousSelections, RecipeSelection previousLockedSelection)
        {
            TabBillsDrawer.Selections.Clear();
            TabBillsDrawer.Selections.AddRange(previousSelections);
            TabBillsDrawer.LockedSelection = previousLockedSelection;
        }
    }
}
