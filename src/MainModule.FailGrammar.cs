/*
 * Checks a message against the configured fail grammar, a set of regex rules separated by bars in
 * which bracketed placeholders such as 【MyMobile】 become named capture groups. The rule and the
 * message both lose their line breaks and all spaces before matching, so rules are written and
 * compared without whitespace. The first rule that matches returns a row of asterisks followed by
 * five captured values. If none matches, the last non-blank rule tried yields the 【FailGrammar】
 * marker. The rules come from the class field failgrammar, which must be set before the call.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace QrDisplayFree
{
    public partial class MainModule
    {
        /// <summary>
        /// Returns an empty string when failgrammar is null or empty or holds only blank rules.
        /// Example: the rule "No:【MyTrackNo】Tel:【MyMobile】" and the message "No: 123 Tel: 456" are
        /// compared as "No:123Tel:456". The result is the asterisk row plus "456123", because the
        /// mobile value is appended before the track number.
        /// </summary>
        public string checkRegexFail(string grammarMsg)
        {
            object result = "";
            Match objMatch = null;
            string[] strlist = null;

            if (!string.IsNullOrEmpty(failgrammar))
            {
                //如果包含多个规则，多个规则之间的符号为 | 。

                if (failgrammar.Contains('|'))
                {
                    strlist = failgrammar.Split('|');

                    int xx = 0;
                    for (xx = 0; xx <= strlist.Length - 1; xx++)
                    {
                        // A blank entry, such as the one after a trailing bar, is skipped, so an
                        // earlier failure notice stands.
                        if (strlist[xx].ToString().Trim() == "")
                        {
                            continue;
                        }
                        else
                        {
                            // Each placeholder becomes a greedy (.*) group, and 【MyTrackOutNo】
                            // maps to the group TrackOutNo. TextMsg, MyNumber, MyGoodsName and
                            // MyName are captured but never added to the result.
                            string cstrGrammar = strlist[xx].Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Trim().Replace(" ", "").Replace("【MyTextMsg】", "(?<TextMsg>.*)").Replace("【MyTrackOutNo】", "(?<TrackOutNo>.*)").Replace("【MyMobile】", "(?<MyMobile>.*)").Replace("【MyMaHao】", "(?<MyMaHao>.*)").Replace("【MyNumber】", "(?<MyNumber>.*)").Replace("【MyTrackNo】", "(?<MyTrackNo>.*)").Replace("【MyOrderNo】", "(?<MyOrderNo>.*)").Replace("【MyGoodsName】", "(?<MyGoodsName>.*)").Replace("【MyName】", "(?<MyName>.*)");
                            grammarMsg = grammarMsg.Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Trim().Replace(" ", "");
                            // A rule that is not a valid pattern makes the Regex constructor throw
                            // an ArgumentException.
                            Regex regExpress = new Regex(cstrGrammar, RegexOptions.IgnoreCase);

                            // The match is unanchored and case-insensitive, so the rule may match
                            // anywhere in the message.
                            objMatch = regExpress.Match(grammarMsg);
                            if (objMatch.Success)
                            {
                                result = "";
                                result = "***************************************************";
                                // Captures are appended with no separator, in this fixed order. A
                                // group absent from the rule adds nothing.
                                result += objMatch.Groups["TrackOutNo"].Value.Trim();
                                result += objMatch.Groups["MyMobile"].Value.Trim();
                                result += objMatch.Groups["MyMaHao"].Value.Trim();
                                result += objMatch.Groups["MyTrackNo"].Value.Trim();
                                result += objMatch.Groups["MyOrderNo"].Value.Trim();

                                // The first matching rule wins, and later rules are not tried.
                                break;
                            }
                            else
                            {
                                // A failed match leaves every group empty, so this yields only the
                                // marker. Any later rule overwrites it, so only a match changes
                                // the outcome.
                                result = "";
                                result = "【FailGrammar】";
                                result += objMatch.Groups["TrackOutNo"].Value.Trim();
                                result += objMatch.Groups["MyMobile"].Value.Trim();
                                result += objMatch.Groups["MyMaHao"].Value.Trim();
                                result += objMatch.Groups["MyTrackNo"].Value.Trim();
                                result += objMatch.Groups["MyOrderNo"].Value.Trim();
                            }

                        }

                    }

                    return result + "";
                }
                else
                {
                    // A single rule goes through the same conversion and matching as each rule in
                    // the loop above, but the result is returned directly.
                    string cstrGrammar = failgrammar.Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Trim().Replace(" ", "").Replace("【MyTextMsg】", "(?<TextMsg>.*)").Replace("【MyTrackOutNo】", "(?<TrackOutNo>.*)").Replace("【MyMobile】", "(?<MyMobile>.*)").Replace("【MyMaHao】", "(?<MyMaHao>.*)").Replace("【MyNumber】", "(?<MyNumber>.*)").Replace("【MyTrackNo】", "(?<MyTrackNo>.*)").Replace("【MyOrderNo】", "(?<MyOrderNo>.*)").Replace("【MyGoodsName】", "(?<MyGoodsName>.*)").Replace("【MyName】", "(?<MyName>.*)");
                    grammarMsg = grammarMsg.Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Trim().Replace(" ", "");
                    Regex regExpress = new Regex(cstrGrammar, RegexOptions.IgnoreCase);

                    objMatch = regExpress.Match(grammarMsg);
                    if (objMatch.Success)
                    {
                        result = "***************************************************";
                        result += objMatch.Groups["TrackOutNo"].Value.Trim();
                        result += objMatch.Groups["MyMobile"].Value.Trim();
                        result += objMatch.Groups["MyMaHao"].Value.Trim();
                        result += objMatch.Groups["MyTrackNo"].Value.Trim();
                        result += objMatch.Groups["MyOrderNo"].Value.Trim();

                        return result + "";
                    }
                    else
                    {
                        result = "【FailGrammar】";
                        result += objMatch.Groups["TrackOutNo"].Value.Trim();
                        result += objMatch.Groups["MyMobile"].Value.Trim();
                        result += objMatch.Groups["MyMaHao"].Value.Trim();
                        result += objMatch.Groups["MyTrackNo"].Value.Trim();
                        result += objMatch.Groups["MyOrderNo"].Value.Trim();
                        return result + "";
                    }

                }

            }

            // Reached only when failgrammar is null or empty.
            return result + "";
        }
    }
}
