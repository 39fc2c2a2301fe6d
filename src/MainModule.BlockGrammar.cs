/*
 * Matches a message against one or more regex grammars held in BlockGrammar and packs five named
 * captures into one delimited string. Shorthand tokens in the grammar text are expanded into regex
 * syntax, the message gets the same whitespace-token cleanup, and matching is case-insensitive.
 * With several bar-separated grammars, the first one that matches wins. Whenever a grammar is
 * tried, the output carries the five fields in a fixed order, each prefixed by a control character
 * from 2 to 6.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.IO.Compression;
using Microsoft.VisualBasic;
using ZXing;
using System.Windows.Forms;
using System.Text.RegularExpressions;


namespace QrDisplayFree

{
    public partial class MainModule
    {
        /// <summary>
        /// Returns an empty string when BlockGrammar is null or empty, or when every bar-separated
        /// segment is blank.
        /// </summary>
        public string checkRegexBlock(string grammarMsg)
        {
            dynamic result = "";
            Match m = null;
            string[] patterns = null;

            if (!string.IsNullOrEmpty(BlockGrammar))
            {
                if (BlockGrammar.Contains("|"))
                {
                    // Because the text is split on every bar, a single grammar cannot use '|' as
                    // regex alternation.
                    patterns = BlockGrammar.Split('|');
                    // array is divided in single regex
                    for (int x = 0; x <= patterns.Length - 1; x++)
                    {   
                        // A blank segment, such as from a trailing bar, is skipped and leaves the
                        // result as it was.
                        if (patterns[x].ToString().Trim() == "")
                        {
                            continue;
                        }
                        else
                        {
                            //trim new line ready regex
                            string p = patterns[x].Replace("~sp~", "[ ]").Replace("~n~", "").Replace("~r~", "").Trim().Replace("~t~", "[\t]").Replace("$RDF(", "(?<").Replace(")RDF$", ">(?<=$|[^\\)]).*?)(?=(\\;|$))").Replace("(B)", "(.{1})").Replace("(TB)", "(\v)").Replace("(STB)", "(\x11)").Replace("(ETB)", "(\x12)").Replace("(ANYNUM)", "([+-]?[0-9]+)").Replace("(ANYNUMSPACE)", "([- 0-9]+)").Replace("(NUMLIST)", "((?<=^|DELIM)&&&&)");

                            // The message is cleaned again on each pass, which changes nothing
                            // after the first pass because the tokens are already replaced and the
                            // text already trimmed.
                            grammarMsg = grammarMsg.Replace("~sp~", "[ ]").Replace("~n~", "").Replace("~r~", "").Trim().Replace("~t~", "[\t]");

                            // If the expanded pattern is not valid regex, this constructor throws
                            // ArgumentException, and nothing here catches it.
                            Regex r = new Regex(p, RegexOptions.IgnoreCase);
                            m = r.Match(grammarMsg);

                            if (m.Success)
                            {
                                // now return together all the token in the regexp

                                result = "";
                                result = "";
                                // Each captured value is trimmed. Example: if barcpicktype
                                // captures "P" and barcpickID1 captures "7", and the other three
                                // groups are absent, the result is char 2, P, char 3, 7, then
                                // chars 4, 5 and 6 with nothing between them.
                                result += (char)2 + m.Groups["barcpicktype"].Value.Trim();
                                result += (char)3 + m.Groups["barcpickID1"].Value.Trim();
                                result += (char)4 + m.Groups["barcID2check"].Value.Trim();
                                result += (char)5 + m.Groups["barchostID1"].Value.Trim();
                                result += (char)6 + m.Groups["barchostID2"].Value.Trim();
                                // Stopping at the first match makes the order of grammars in
                                // BlockGrammar their priority.
                                break;
                            }
                            else
                            {
                                // now return together all the token in the regexp
                                result = "";
                                result = "";
                                // A failed match gives empty group values, so this builds the five
                                // delimiters with no data. A later grammar can still replace it,
                                // but if none matches, the caller receives this empty-field
                                // string.
                                result += (char)2 + m.Groups["barcpicktype"].Value.Trim();
                                result += (char)3 + m.Groups["barcpickID1"].Value.Trim();
                                result += (char)4 + m.Groups["barcID2check"].Value.Trim();
                                result += (char)5 + m.Groups["barchostID1"].Value.Trim();
                                result += (char)6 + m.Groups["barchostID2"].Value.Trim();
                            }
                        }
                    }

                    return default(string) + (result);
                }
                else
                {
                    // ~sp~ becomes a one-space class, ~t~ a tab class, and ~n~ and ~r~ are
                    // removed. $RDF(name)RDF$ becomes a named group that lazily captures up to the
                    // next ';' or the end. (ANYNUM) becomes an optionally signed integer and
                    // (ANYNUMSPACE) a run of digits, spaces and hyphens.
                    string sti = BlockGrammar.Replace("~sp~", "[ ]").Replace("~n~", "").Replace("~r~", "").Trim().Replace("~t~", "[\t]").Replace("$RDF(", "(?<").Replace(")RDF$", ">(?<=$|[^\\)]).*?)(?=(\\;|$))").Replace("(B)", "(.{1})").Replace("(TB)", "(\v)").Replace("(STB)", "(\x11)").Replace("(ETB)", "(\x12)").Replace("(ANYNUM)", "([+-]?[0-9]+)").Replace("(ANYNUMSPACE)", "([- 0-9]+)").Replace("(NUMLIST)", "((?<=^|DELIM)&&&&)");


                    grammarMsg = grammarMsg.Replace("~sp~", "[ ]").Replace("~n~", "").Replace("~r~", "").Trim().Replace("~t~", "[\t]");

                    Regex p = new Regex(sti, RegexOptions.IgnoreCase);
                    m = p.Match(grammarMsg);

                    if (m.Success)
                    {
                        // return together all the token in the regexp
                        result = "";
                        result += (char)2 + m.Groups["barcpicktype"].Value.Trim();
                        result += (char)3 + m.Groups["barcpickID1"].Value.Trim();
                        result += (char)4 + m.Groups["barcID2check"].Value.Trim();
                        result += (char)5 + m.Groups["barchostID1"].Value.Trim();
                        result += (char)6 + m.Groups["barchostID2"].Value.Trim();

                        return default(string) + result;
                    }
                    else
                    {
                        result = "";
                        // Group names that the pattern never defines also return empty values here
                        // rather than throwing.
                        result += (char)2 + m.Groups["barcpicktype"].Value.Trim();
                        result += (char)3 + m.Groups["barcpickID1"].Value.Trim();
                        result += (char)4 + m.Groups["barcID2check"].Value.Trim();
                        result += (char)5 + m.Groups["barchostID1"].Value.Trim();
                        result += (char)6 + m.Groups["barchostID2"].Value.Trim();

                        return default(string) + result;
                    }
                }
            }
            else
            {
                // Concatenating a null string with the initial empty result yields an empty
                // string, not null.
                return default(string) + result;
            }
        }
    }
}
