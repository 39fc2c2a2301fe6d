using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;

namespace QrDisplayFree
{
    public partial class MainModule
    {
        /// <summary>
        /// Tests grammarMsg against the UsedGrammar member and returns a prefix followed by five
        /// named group captures. UsedGrammar is read as one regular expression, or as several
        /// patterns separated by '|' when it contains that character. Each pattern and the message
        /// go through the same first Replace steps, so both sides share one normalized form, and
        /// the pattern then gets further substitutions of its own. Matching ignores case. If a
        /// rewritten pattern is not valid regex syntax, the Regex constructor throws
        /// ArgumentException, which is not caught here.
        /// </summary>
        public string checkRegexUsed(string grammarMsg)
        {
            // Declared dynamic but only ever given strings. It stays empty and is returned that
            // way when UsedGrammar is null or empty, or when every '|' segment is blank.
            dynamic result = "";
            Match match = null;
            if (!string.IsNullOrEmpty(UsedGrammar))
            {
                // Any '|' in UsedGrammar selects the multi-pattern path, so "a|b" is tried as
                // pattern "a" and then pattern "b", not as one alternation.
                if (Enumerable.Contains<char>(UsedGrammar, '|'))
                {
                    // Split keeps empty entries, so "a||b" yields three segments, and the blank
                    // middle one is handled by the skip below.
                    string[] patterns = UsedGrammar.Split(new char[]
                    {
                        '|'
                    });
                    // Patterns are tried in order, and the first success ends the loop, so earlier
                    // patterns win when several could match.
                    for (int i = 0; i <= patterns.Length - 1; i++)
                    {
                        // A blank segment, such as one produced by a leading, trailing or doubled
                        // '|', is skipped, so the result of the last pattern tried stands.
                        if (patterns[i].ToString().Trim() == "")
                        {
                            continue;
                        }
                        else
                        {
                            // The first four replacements share one target, with Trim placed
                            // between the third and the fourth, so text the fourth inserts at the
                            // ends is not trimmed. The nine pairs after that apply to the pattern
                            // only, never to grammarMsg. Each Replace works on the previous
                            // output, so reordering the pairs can change what a later pair finds.
                            Regex regex = new Regex(patterns[i].Replace(ConstantsVB.TempConstant_19540.Resolve(),
                                ConstantsVB.TempConstant_19546.Resolve()).Replace(ConstantsVB.TempConstant_19552.Resolve(),
                                    ConstantsVB.TempConstant_19546.Resolve()).Replace(
                                ConstantsVB.TempConstant_19558.Resolve(), ConstantsVB.TempConstant_19546.Resolve())
                                                        .Trim().Replace(ConstantsVB.TempConstant_19564.Resolve(),
                                    ConstantsVB.TempConstant_19546.Resolve()).Replace(
                                ConstantsVB.TempConstant_19570.Resolve(), ConstantsVB.TempConstant_19594.Resolve()).
                                                            Replace(ConstantsVB.TempConstant_19630.Resolve(),
                                                                ConstantsVB.TempConstant_19644.Resolve()).Replace(
                                                                ConstantsVB.TempConstant_19670.Resolve(),
                                                                ConstantsVB.TempConstant_19684.Resolve()).Replace(
                                                                ConstantsVB.TempConstant_19710.Resolve(),
                                                                ConstantsVB.TempConstant_19726.Resolve()).Replace(
                                                                ConstantsVB.TempConstant_19780.Resolve(),
                                                                ConstantsVB.TempConstant_19802.Resolve()).Replace(
                                                                ConstantsVB.TempConstant_19814.Resolve(),
                                                                ConstantsVB.TempConstant_19838.Resolve()).Replace(
                                                                ConstantsVB.TempConstant_19898.Resolve(),
                                                                ConstantsVB.TempConstant_19924.Resolve()).Replace(
                                                                ConstantsVB.TempConstant_19984.Resolve(),
                                                                ConstantsVB.TempConstant_20016.Resolve()).Replace(
                                                                ConstantsVB.TempConstant_20090.Resolve(),
                                                                ConstantsVB.TempConstant_20110.Resolve()),
                                RegexOptions.IgnoreCase);
                            // Applies the same first four replacements and Trim as the pattern, so
                            // message and pattern agree on that normalization. The parameter is
                            // reassigned, so each later iteration rewrites the already rewritten
                            // message again.
                            grammarMsg = grammarMsg.Replace(ConstantsVB.TempConstant_19540.Resolve(),
                                    ConstantsVB.TempConstant_19546.Resolve()).Replace(
                                ConstantsVB.TempConstant_19552.Resolve(), ConstantsVB.TempConstant_19546.Resolve()
                                                        ).Replace(
                                ConstantsVB.TempConstant_19558.Resolve(), ConstantsVB.TempConstant_19546.Resolve()).Trim()
                                                    .Replace(ConstantsVB.TempConstant_19564.Resolve(),
                                    ConstantsVB.TempConstant_19546.Resolve());
                            // Searches for the pattern anywhere in the message unless the pattern
                            // itself is anchored.
                            match = regex.Match(grammarMsg);
                            if (match.Success)
                            {
                                result = "";
                                // Success form: the prefix from TempConstant_20164, then, for five
                                // named groups in a fixed order, the separator TempConstant_19546
                                // and the trimmed capture. A group that took no part in the match
                                // contributes an empty string, leaving only its separator, so the
                                // layout keeps five fields.
                                result = ConstantsVB.TempConstant_20164.Resolve();
                                result += ConstantsVB.TempConstant_19546.Resolve() +
                                          match.Groups[ConstantsVB.TempConstant_20182.Resolve()].Value.Trim();
                                result += ConstantsVB.TempConstant_19546.Resolve() +
                                          match.Groups[ConstantsVB.TempConstant_20194.Resolve()].Value.Trim();
                                result += ConstantsVB.TempConstant_19546.Resolve() +
                                          match.Groups[ConstantsVB.TempConstant_20214.Resolve()].Value.Trim();
                                result += ConstantsVB.TempConstant_19546.Resolve() +
                                          match.Groups[ConstantsVB.TempConstant_20224.Resolve()].Value.Trim();
                                result += ConstantsVB.TempConstant_19546.Resolve() +
                                          match.Groups[ConstantsVB.TempConstant_20234.Resolve()].Value.Trim();
                                // Stops at the first matching pattern so its success form is what
                                // gets returned.
                                break;
                            }
                            // Builds the failure form with the prefix from TempConstant_20254. The
                            // match failed, so every named group reads as empty and the string is
                            // that prefix followed by five separators. Each later non-blank
                            // pattern overwrites it, so after a loop with no success it comes from
                            // the last pattern tried.
                            result = "";
                            result = ConstantsVB.TempConstant_20254.Resolve();
                            result += ConstantsVB.TempConstant_19546.Resolve() +
                                      match.Groups[ConstantsVB.TempConstant_20182.Resolve()].Value.Trim();
                            result += ConstantsVB.TempConstant_19546.Resolve() +
                                      match.Groups[ConstantsVB.TempConstant_20194.Resolve()].Value.Trim();
                            result += ConstantsVB.TempConstant_19546.Resolve() +
                                      match.Groups[ConstantsVB.TempConstant_20214.Resolve()].Value.Trim();
                            result += ConstantsVB.TempConstant_19546.Resolve() +
                                      match.Groups[ConstantsVB.TempConstant_20224.Resolve()].Value.Trim();
                            result += ConstantsVB.TempConstant_19546.Resolve() +
                                      match.Groups[ConstantsVB.TempConstant_20234.Resolve()].Value.Trim();
                        }
                    }
                    // Returns the first success form, the failure form of the last non-blank
                    // pattern, or the empty string when every segment was blank.
                    return result;
                }
                // Without '|', the whole of UsedGrammar is one pattern rewritten by the same chain
                // as in the loop. A change to either chain must be copied to the other, or the two
                // paths will treat the same grammar differently.
                string pattern =
                    UsedGrammar.Replace(ConstantsVB.TempConstant_19540.Resolve(),
                                        ConstantsVB.TempConstant_19546.Resolve()).Replace(
                        ConstantsVB.TempConstant_19552.Resolve(), ConstantsVB.TempConstant_19546.Resolve()
                                            ).Replace(ConstantsVB.TempConstant_19558.Resolve(),
                                                      ConstantsVB.TempConstant_19546.Resolve()).Trim().Replace(
                        ConstantsVB.TempConstant_19564.Resolve(), ConstantsVB.TempConstant_19546.Resolve()).Replace(
                        ConstantsVB.TempConstant_19570.Resolve(), ConstantsVB.TempConstant_19594.Resolve()).Replace(
                        ConstantsVB.TempConstant_19630.Resolve(), ConstantsVB.TempConstant_19644.Resolve()).Replace(
                        ConstantsVB.TempConstant_19670.Resolve(), ConstantsVB.TempConstant_19684.Resolve()).Replace(
                        ConstantsVB.TempConstant_19710.Resolve(), ConstantsVB.TempConstant_19726.Resolve()).Replace(
                        ConstantsVB.TempConstant_19780.Resolve(), ConstantsVB.TempConstant_19802.Resolve()).Replace(
                        ConstantsVB.TempConstant_19814.Resolve(), ConstantsVB.TempConstant_19838.Resolve()).Replace(
                        ConstantsVB.TempConstant_19898.Resolve(), ConstantsVB.TempConstant_19924.Resolve()).Replace(
                        ConstantsVB.TempConstant_19984.Resolve(), ConstantsVB.TempConstant_20016.Resolve()).Replace(
                        ConstantsVB.TempConstant_20090.Resolve(), ConstantsVB.TempConstant_20110.Resolve());
                // Same message normalization as inside the loop, applied once here.
                grammarMsg = grammarMsg.Replace(ConstantsVB.TempConstant_19540.Resolve(),
                                                ConstantsVB.TempConstant_19546.Resolve()).Replace(
                    ConstantsVB.TempConstant_19552.Resolve(), ConstantsVB.TempConstant_19546.Resolve()).Replace(
                    ConstantsVB.TempConstant_19558.Resolve(), ConstantsVB.TempConstant_19546.Resolve()).
                    Trim().Replace(ConstantsVB.TempConstant_19564.Resolve(),
                                   ConstantsVB.TempConstant_19546.Resolve());
                Regex singleRegex = new Regex(pattern, RegexOptions.IgnoreCase);
                match = singleRegex.Match(grammarMsg);
                // Both branches build the same five-field layout and differ only in the prefix
                // constant.
                if (match.Success)
                {
                    result = ConstantsVB.TempConstant_20164.Resolve();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20182.Resolve()].Value.Trim();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20194.Resolve()].Value.Trim();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20214.Resolve()].Value.Trim();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20224.Resolve()].Value.Trim();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20234.Resolve()].Value.Trim();
                    return result;
                }
                else
                {
                    // As in the loop, a failed match yields empty group values, so this gives the
                    // failure prefix and five separators.
                    result = ConstantsVB.TempConstant_20254.Resolve();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20182.Resolve()].Value.Trim();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20194.Resolve()].Value.Trim();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20214.Resolve()].Value.Trim();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20224.Resolve()].Value.Trim();
                    result += ConstantsVB.TempConstant_19546.Resolve() +
                              match.Groups[ConstantsVB.TempConstant_20234.Resolve()].Value.Trim();
                    return result;
                }
            }
            // Reached only when UsedGrammar is null or empty, since both inner paths return, so it
            // returns the initial empty string.
            return result;
        }
    }
}
