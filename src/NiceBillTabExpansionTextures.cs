/*
 * Loads the two button textures once, at startup; passing true makes ContentFinder report an error
 * when a texture path is missing.
 */
using UnityEngine;
using Verse;

namespace NiceBillTabExpansion
{
    [StaticConstructorOnStartup]
    internal static class NiceBillTabExpansionTextures
    {
        public static readonly Texture2D HideRecipe = ContentFinder<Texture2D>.Get("NiceBillTabExpansion/HideRecipe", true);
        public static readonly Texture2D UnhideRecipes = ContentFinder<Texture2D>.Get("NiceBillTabExpansion/UnhideRecipes", true);
    }
}
