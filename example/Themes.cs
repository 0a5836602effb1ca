/*
 * Builds the colour themes as ColorsManager.Theme values. All returns "Default" followed by seven
 * named themes, and Zombie returns one more built the same way. Each theme comes from four colour
 * numbers passed through Rgb: background, ambient light, static cubes and coins.
 */
using System.Collections.Generic;
using Colors;
using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The colour themes: "Default", one per theme product, and the zombie's.
    /// </summary>
    static class Themes
    {
        /// <summary>
        /// Tints four materials. Static cubes and coins take their colours as given, and volatile
        /// cubes take the static colour multiplied by 0.8. The background material takes the
        /// background colour multiplied by 0.7, while the theme's own BackgroundColor keeps it
        /// unscaled.
        /// </summary>
        static ColorsManager.Theme Theme(string name, int background, int ambient, int statics, int coins)
        {
            var data = new List<ColorsManager.MaterialData>();
            void Tint(string material, Color color) { data.Add(new ColorsManager.MaterialData { MaterialName = material, MaterialColor = color }); }
            Tint("StaticCube", Rgb(statics));
            Tint("VolatileCube", Rgb(statics) * 0.8f);
            Tint("Coin", Rgb(coins));
            Tint("Background", Rgb(background) * 0.7f);
            return new ColorsManager.Theme { Name = name, BackgroundColor = Rgb(background), AmbientLightColor = Rgb(ambient), MaterialsData = data };
        }

        /// <summary>
        /// Builds new Theme objects and a new list on every call, so a caller that changes the
        /// result leaves other callers' copies alone.
        /// </summary>
        public static List<ColorsManager.Theme> All()
        {
            return new List<ColorsManager.Theme>
            {
                Theme("Default", 0x87CEEB, 0x808080, 0xF0F0F0, 0xFFD700),
                Theme("Orange", 0xFFA040, 0x806040, 0xFFE0C0, 0xFFFF00),
                Theme("Forest", 0x2E8B57, 0x405040, 0x8B5A2B, 0xFFD700),
                Theme("Night", 0x101030, 0x202040, 0x606080, 0xFFFFA0),
                Theme("Ocean", 0x1E90FF, 0x304060, 0xE0F0FF, 0xFFD700),
                Theme("Pink", 0xFFC0CB, 0x806070, 0xFFFFFF, 0xFF69B4),
                Theme("Army", 0x556B2F, 0x404030, 0x8F8F5F, 0xC0C000),
                Theme("Volcano", 0x400000, 0x602010, 0x303030, 0xFF4500),
            };
        }

        public static ColorsManager.Theme Zombie() { return Theme("Zombie", 0x203020, 0x304030, 0x506050, 0x80FF80); }
    }
}
