#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Seldalia.Utilities
{
    public static class EnumUtils
    {
        /// <summary>
        /// Shortcut compared to writing <code>( x == y || x == z )</code> for enums.
        /// More ergonomic than <see cref="List{T}.Contains(T)"/> and <see cref="Enumerable.Contains{TSource}(IEnumerable{TSource}, TSource)"/>
        /// </summary>
        public static bool IsOneOf<T>(this T needle, params T[] haystack) where T : Enum
        {
            // Uses default equality. An empty haystack gives false, so IsNotOneOf with no
            // arguments gives true.
            return haystack.Contains(needle);
        }

        /// <summary>
        /// Shortcut compared to writing <code>! ( x == y || x == z )</code> for enums.
        /// </summary>
        public static bool IsNotOneOf<T>(this T needle, params T[] haystack) where T : Enum
        {
            return !needle.IsOneOf(haystack);
        }

        /// <summary>
        /// Get the value of the <see cref="DisplayAttribute"/> for this enum.
        /// Throws an <see cref="System.Exception"/> if there is no Display attribute.
        /// 
        /// E.g.
        /// <code>
        /// public enum Penguin
        /// {
        ///   [Display(Name = "King Penguin")]
        ///   King,
        ///   [Display(Name = "Chinstrap Penguin")]
        ///   Chinstrap,
        ///   [Display(Name = "Rockhopper Penguin")]
        ///   Rockhopper
        /// }
        /// 
        /// var str = Penguin.King.GetDisplayName();
        /// 
        /// // returns a string of "King Penguin"
        /// </code>
        /// </summary>
        public static string GetDisplayName<T>(this T enumVal)
            where T : Enum
        {
            // enumVal must be a single defined member. For an undefined value or a flags
            // combination GetMember finds nothing and First throws InvalidOperationException.
            var displayAttribute = enumVal.GetType()
                .GetMember(enumVal.ToString())
                .First()
                .GetCustomAttribute<DisplayAttribute>();

            if (displayAttribute == null)
            {
                throw new Exception($"No display attribute for {enumVal}");
            }

            // A Display attribute with only Description set still throws here.
            if (displayAttribute.Name.IsNullOrWhitespace())
            {
                throw new Exception($"No display name for {enumVal}");
            }

            return displayAttribute.Name;
        }

        public static string? GetDisplayNameOrDefault<T>(this T? enumVal, string fallback)
            where T : struct, Enum
        {
            // The fallback is used only for null. A value without a Display name throws as in
            // GetDisplayName.
            if (!enumVal.HasValue)
            {
                return fallback;
            }

            // A boxed Nullable with a value is the enum itself, so GetType returns the enum type
            // here.
            var displayAttribute = enumVal.GetType()
                .GetMember(enumVal.ToString()!)
                .First()
                .GetCustomAttribute<DisplayAttribute>();

            if (displayAttribute == null)
            {
                throw new Exception($"No display attribute for {enumVal}");
            }

            if (displayAttribute.Name.IsNullOrWhitespace())
            {
                throw new Exception($"No display name for {enumVal}");
            }

            return displayAttribute.Name;
        }
    }
}
