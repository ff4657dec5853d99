/*
 * Draws a right-aligned strip of ingredient icons inside a compact recipe row, taking them from
 * Nice Bill Tab's per-recipe ingredient cache. The strip ends just left of the hide button when
 * that button is on, otherwise near the row's right edge. Icons fill from right to left, and any
 * icon that would cross the row's left edge is dropped along with all those after it.
 */
using System.Collections.Generic;
using NiceBillTab;
using UnityEngine;
using Verse;

namespace NiceBillTabExpansion
{
    internal static class CompactRecipeIngredientIcons
    {
        private const float IconSize = 20f;
        private const float IconGap = 2f;
        private const float RightMargin = 8f;
        private const float GapBeforeHideButton = 4f;
        private const float MinRowHeight = 28f;

        public static void Draw(Rect rowRect, RecipeHolder recipeHolder)
        {
            // Comparing with false means null settings still lead to drawing, the same as the
            // option being on.
            if (NiceBillTabExpansionMod.Settings?.ShowCompactIngredientIcons == false)
            {
                return;
            }

            if (recipeHolder?.recipe == null ||
                TabBillsDrawer.SimpleIngredientCache == null ||
                !TabBillsDrawer.SimpleIngredientCache.TryGetValue(recipeHolder.recipe, out List<(TextureAndColor Icon, int Amount)> ingredientIcons) ||
                ingredientIcons == null ||
                ingredientIcons.Count == 0)
            {
                return;
            }

            DrawRightAlignedIcons(rowRect, ingredientIcons);
        }

        private static void DrawRightAlignedIcons(Rect rowRect, List<(TextureAndColor Icon, int Amount)> ingredientIcons)
        {
            float rightEdge = GetRightEdge(rowRect);
            // Clamping to the same 28 minimum as the hide button keeps both vertically centred on
            // the same line in short rows.
            float rowHeight = Mathf.Max(rowRect.height, MinRowHeight);
            float y = rowRect.y + ((rowHeight - IconSize) / 2f);
            Color previousColor = GUI.color;

            for (int index = 0; index < ingredientIcons.Count; index++)
            {
                // Icons are placed right to left, 22 apart: with rightEdge 300 the first icon
                // starts at 280, the second at 258, the third at 236.
                float x = rightEdge - IconSize - (index * (IconSize + IconGap));
                // Once one icon would start left of the row, every later one would too, so the
                // loop stops here.
                if (x < rowRect.x)
                {
                    break;
                }

                var icon = ingredientIcons[index].Icon;
                GUI.color = icon.Color;
                GUI.DrawTexture(new Rect(x, y, IconSize, IconSize), icon.Texture);
            }

            // GUI.color is shared drawing state, so it is put back for whatever the row draws
            // next.
            GUI.color = previousColor;
        }

        private static float GetRightEdge(Rect rowRect)
        {
            // With the hide button on, its left edge is xMax minus 32, so the strip ends at xMax
            // minus 36; otherwise it ends at xMax minus 8.
            return RecipeRowHideButton.Enabled
                ? RecipeRowHideButton.GetButtonRect(rowRect).xMin - GapBeforeHideButton
                : rowRect.xMax - RightMargin;
        }
    }
}
