using System;
using System.Collections.Generic;

namespace ZenleTix
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text without the given words, each taken out once as a whole space-separated token
        /// together with its space, so "NATIVEAGENT 1 1 MESSAGE:at 10:30" without "NATIVEAGENT",
        /// "1" and "1" is "MESSAGE:at 10:30".
        /// </summary>
        public static string RemoveThese(this string text, string[] words)
        {
            List<string> tokens = new List<string>(text.Split(' '));
            foreach (string word in words)
            {
                tokens.Remove(word);
            }
            return string.Join(" ", tokens);
        }

        /// <summary>
        /// The text between the first start and the first end after it; empty when either is
        /// missing.
        /// </summary>
        public static string GetBetween(this string text, string start, string end)
        {
            int from = text.IndexOf(start);
            if (from < 0)
                return "";
            from += start.Length;
            int to = text.IndexOf(end, from);
            if (to < 0)
                return "";
            return text.Substring(from, to - from);
        }

        /// <summary>
        /// The index of the first element that starts with prefix, or -1.
        /// </summary>
        public static int FindStartingWith(this string[] items, string prefix)
        {
            return Array.FindIndex(items, item => item != null && item.StartsWith(prefix));
        }
    }
}
