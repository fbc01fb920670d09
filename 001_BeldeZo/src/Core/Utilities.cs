/*
 * Static helpers that turn JSON text into typed objects with Newtonsoft.Json and normalise text so
 * that searches ignore case and accents. The JSON helpers parse the whole string first and then
 * convert it element by element. PrepareSearch lower-cases the text and then strips accents
 * through RemoveDiacritics.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BeldeZo.Core
{
    public static class Utilities
    {
        public static List<T> JsonToList<T>(string json)
        {
            var result = new List<T>();

            // Children<JObject>() yields only object elements, so numbers, strings or nested
            // arrays in the top-level array are left out. If the top-level value is not an array,
            // JArray.Parse throws.
            foreach (var item in JArray.Parse(json).Children<JObject>())
            {
                result.Add(item.ToObject<T>());
            }

            return result;
        }

        public static T JsonToObject<T>(string json)
        {
            // The text must be a single JSON object; an array here throws.
            return JObject.Parse(json).ToObject<T>();
        }

        public static ObservableCollection<T> JsonToObservableCollection<T>(string json)
        {
            var result = new ObservableCollection<T>();

            foreach (var item in JArray.Parse(json).Children<JObject>())
            {
                result.Add(item.ToObject<T>());
            }

            return result;
        }

        public static bool IsAnyNullOrEmpty(object obj)
        {
            if (obj == null)
                return true;

            // iterate over the properties for the object
            foreach (PropertyInfo pi in obj.GetType().GetProperties(
              BindingFlags.Public | BindingFlags.Instance))
            {
                // if it can't be read, pass this iteration.
                if (!pi.CanRead)
                    continue;

                // skip value types
                if (pi.PropertyType.IsValueType)
                    continue;

                // get the value for the property.
                object value = pi.GetValue(pi.GetGetMethod().IsStatic ? null : obj);

                if (value == null)
                    return true;
            }

            return false;
        }

        private static String RemoveDiacritics(String text)
        {
            // FormD splits an accented letter into its base letter plus a combining mark, for
            // example "é" into "e" and U+0301. Those marks are NonSpacingMark and are dropped
            // below.
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                var c = normalizedString[i];
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            // Recomposes the remaining characters into composed form.
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string PrepareSearch(string text)
        {
            // Null becomes an empty string so callers can compare without null checks. For
            // example, "Élan" becomes "elan".
            if (text == null)
                return "";

            return RemoveDiacritics(text.ToLower());
        }
    }
}
