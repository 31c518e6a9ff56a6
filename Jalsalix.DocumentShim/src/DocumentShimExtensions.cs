/*
 * Extension helpers: Json.NET serialization of any object, string comparison that ignores
 * positions holding the WordPerfect special-character placeholder in either string, and
 * Roman-numeral conversion by greedy subtraction over a shared read-only table.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace Jalsalix.DocumentShim
{
    public static class DocumentShimExtensions
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static bool EqualsIgnoringWordPerfectSpecialChars(this string me, string other)
        {
            if (me.Length != other.Length)
            {
                return false;
            }
            // After the equal-length check, positions where me holds the placeholder are removed
            // from both strings. Then positions where the reduced other holds it are removed from
            // both. With P as placeholder, "aPc" vs "abc" becomes "ac" vs "ac", so true.
            List<int> indexes = new List<int>();
            string otherWithoutWordPerfectSpecialChars = other;
            string meWithoutWordPerfectSpecialChars = me;
            for (int i = 0; i < me.Length; i++)
            {
                if (me.Substring(i,1).Equals(Constants.WordPerfectSpecialCharacterPlaceholder))
                {
                    indexes.Add(i);
                }
            }
            // Removing the highest index first keeps the lower recorded indexes valid.
            indexes.Reverse();
            foreach (int i in indexes)
            {
                otherWithoutWordPerfectSpecialChars = otherWithoutWordPerfectSpecialChars.Remove(i, 1);
                meWithoutWordPerfectSpecialChars = meWithoutWordPerfectSpecialChars.Remove(i, 1);
            }
            indexes.Clear();
            for (int i = 0; i < otherWithoutWordPerfectSpecialChars.Length; i++)
            {
                if (otherWithoutWordPerfectSpecialChars.Substring(i,1).Equals(Constants.WordPerfectSpecialCharacterPlaceholder))
                {
                    indexes.Add(i);
                }
            }
            indexes.Reverse();
            foreach (int i in indexes)
            {
                otherWithoutWordPerfectSpecialChars = otherWithoutWordPerfectSpecialChars.Remove(i, 1);
                meWithoutWordPerfectSpecialChars = meWithoutWordPerfectSpecialChars.Remove(i, 1);
            }
            return meWithoutWordPerfectSpecialChars.Equals(otherWithoutWordPerfectSpecialChars);
        }

        public static string ToRomanNumber(this int number)
        {
            StringBuilder result = new StringBuilder();
            // Each value is subtracted as often as it fits, in listed order: 1994 gives M, CM, XC,
            // IV, so MCMXCIV. Zero or negative input returns an empty string.
            foreach (KeyValuePair<short, string> n in NumberRomanDictionary)
            {
                while (number >= n.Key)
                {
                    result.Append(n.Value);
                    number -= n.Key;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Subtractive pairs like 900 and 4 sit between neighbours, so no symbol repeats four
        /// times.
        /// </summary>
        private static readonly Dictionary<short, string> NumberRomanDictionary = new Dictionary<short, string>{
            { 1000,"M"},
            { 900,"CM"},
            { 500,"D"},
            { 400,"CD"},
            { 100,"C"},
            { 90,"XC"},
            { 50,"L"},
            { 40,"XL"},
            { 10,"X"},
            { 9,"IX"},
            { 5,"V"},
            { 4,"IV"},
            { 1,"I"} };

    }
}
