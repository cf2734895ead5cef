/*
 * Replaces each {word} token with the matching dictionary value's ToString and leaves unknown
 * tokens as written, so "Deal {dmg}" with dmg 5 becomes "Deal 5". A null format returns a fixed
 * placeholder message.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class KeywordFormatter {
    static Regex tokenRegex = new Regex(@"\{(\w+)\}");

    public static string KeywordFormat<T>(this string format, Dictionary<string, T> replacements) {
        if (format == null) {
            return "NO DESCRIPTION FOUND";
        }

        return tokenRegex.Replace(format, (match) => {
            if (match.Groups.Count > 1 && match.Groups[1].Captures.Count > 0) {
                var keyword = match.Groups[1].Captures[0].Value;
                T replacement;
                if (replacements.TryGetValue(keyword, out replacement)) {
                    return replacement.ToString();
                }
            }
            return match.Value;
        });
    }
}
