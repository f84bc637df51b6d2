/*
 * Reads DescriptionAttribute text from enum members, falling back to the member name, and lists
 * every member of an enum as name and description pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zalmeto.UI.ViewModels
{
    public static class EnumHelper
    {
        public static string Description(this Enum eValue)
        {
            // DescriptionAttribute here resolves to this namespace's own class, not the one in
            // System.ComponentModel, which is not imported.
            var descriptionAttributes = eValue.GetType().
            GetField(eValue.ToString()).
            GetCustomAttributes(typeof(DescriptionAttribute),
            false);

            // Without an attribute the member name is returned, so an undecorated member Red
            // yields "Red".
            return descriptionAttributes.Any() ? ((DescriptionAttribute) descriptionAttributes.First()).Description : eValue.ToString();
        }

        public static IEnumerable<KeyValuePair<string, string>> GetAllValuesAndDescriptions<TEnum>()
            where TEnum : struct
        {
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("TEnum must be an Enumeration type");
            }

            return GetValues<TEnum>().Cast<Enum>().Select(e => new KeyValuePair<string, string>(e.ToString(), e.Description()));
        }
        private static IEnumerable<T> GetValues<T>()
        {
            if (!typeof(T).IsEnum) throw new InvalidOperationException("Type must be enumeration type.");
            // IsLiteral keeps the declared constants and drops the instance value__ field that
            // every enum type has.
            return typeof(T).GetFields().Where(field => field.IsLiteral && !string.IsNullOrEmpty(field.Name)).Select(field => (T)field.GetValue(null));
        }
    }
}
