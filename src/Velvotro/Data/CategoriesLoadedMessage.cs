/*
 * Carries one category load result: a list of distinct category names plus each platform's own
 * category array, both stored as passed in.
 */
using System.Collections.Generic;

namespace Velvotro.Data
{
    public sealed class CategoriesLoadedMessage
    {
        public readonly string[] AllCategories;

        public readonly Dictionary<PlatformType, string[]> CategoriesByPlatform;

        public CategoriesLoadedMessage(string[] allCategories, Dictionary<PlatformType, string[]> categoriesByPlatform)
        {
            AllCategories = allCategories;
            CategoriesByPlatform = categoriesByPlatform;
        }
    }
}
