/*
 * Matches scanned text against one or more regular expressions held in the class field
 * successgrammar, and reports the result as a multi-line string. The field may hold several
 * patterns separated by "|". Each pattern is unescaped and has its bracketed word tokens turned
 * into literal characters, then the patterns are tried in order until one matches. The scanned
 * text gets a lighter form of the same unescaping before matching. The returned string starts with
 * "Success" or "Fail" and then lists five named capture groups, so patterns supply values only
 * through those group names.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Windows.Forms;
using RJCP.IO.Ports;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using RestSharp;

using System.Dynamic;


using System.Security.Cryptography;
using uPLibrary.Networking.M2Mqtt;

namespace QrDisplayFree
{
    public partial class MainModule
    {

        #region  檢查成功
        /// <summary>
        /// 檢查成功
        /// </summary>
        public string checkRegexSuccess(string grammarMsg)
        {
            // jobj starts as an empty string and is returned unchanged when no pattern is tried;
            // because it is dynamic, the concatenations below are bound at run time as string
            // operations.
            dynamic jobj = "";
            System.Text.RegularExpressions.Match vMatchQrCode = null;

            // With a null or empty successgrammar nothing is matched, and the caller gets back an
            // empty string instead of "Fail".
            if (string.IsNullOrEmpty(successgrammar) == false)
            {
                // Because the field is split on "|", one pattern cannot use regex alternation; the
                // Chinese comment below relies on neither grammar nor barcode containing "|".
                if (successgrammar.Contains("|") ==  true) //"|"
                {
                    string[] arrSuccessGrammars = successgrammar.Split('|');

                    // Each non-blank entry is tried in order until the first match; if every entry
                    // is blank, as with successgrammar "|", jobj keeps its empty starting value.
                    for (int i = 0; i <= arrSuccessGrammars.Length - 1; i++)
                    {
                        // A blank entry, such as one after a trailing "|", is skipped, so the result
                        // of the last rule tried stands.
                        if ((arrSuccessGrammars[i].ToString().Trim() == ""))
                        {
                            continue;
                        }
                        else
                        {
                            // 因為不管是文法還是條碼都不會有"|"所以有固定的用法的時候將固定用法替換掉
                            string tmpGrammar = arrSuccessGrammars[i]
                                .Replace(@"\\", @"\")
                                .Replace(@"\""", @"""")
                                .Replace(@"\/", @"/")
                                .Trim()
                                .Replace(@"[space]", " ")
                                .Replace(@"[newline]", "\n")
                                .Replace(@"[carriageReturn]", "\r")
                                .Replace(@"[dot]", ".")
                                .Replace(@"[hyphen]", "-")
                                .Replace(@"[underscore]", "_")
                                .Replace(@"[LeftSqBracket]", "[")
                                .Replace(@"[RightSqBracket]", "]")
                                .Replace(@"[LeftBracket]", "(")
                                .Replace(@"[RightBracket]", ")")
                                .Replace(@"[LeftCurlyBracket]", "{")
                                .Replace(@"[RightCurlyBracket]", "}")
                                .Replace(@"[LeftangleBracket]", "<")
                                .Replace(@"[RightangleBracket]", ">");

                            // The scanned text gets the same unescaping and trimming as the
                            // pattern, but only the [space] token, so literal tokens typed into a
                            // barcode become comparable. A separate variable keeps grammarMsg
                            // unchanged, so each pattern sees the text unescaped once.
                            string tmpgrammarMsg = grammarMsg
                                .Replace(@"\\", @"\")
                                .Replace(@"\""", @"""")
                                .Replace(@"\/", @"/")
                                .Trim()
                                .Replace(@"[space]", " ");

                            // Tokens are replaced after Trim, so a [space] at either end of a
                            // pattern survives as a real space. The substituted characters reach
                            // Regex as syntax, so [dot] becomes a wildcard and [LeftBracket] opens
                            // a group. The escapes are replaced in order: `a\\"b` becomes `a\"b`
                            // and then `a"b`. An invalid pattern makes this constructor throw
                            // ArgumentException, which is not caught here.
                            Regex re = new Regex(tmpGrammar, RegexOptions.IgnoreCase);

                            // Unless the pattern is anchored with ^ and $, Match finds the first
                            // occurrence anywhere in the text; IgnoreCase lets letters match in
                            // either case.
                            vMatchQrCode = re.Match(tmpgrammarMsg);

                            if (vMatchQrCode.Success)
                            {
                                // Example: the pattern
                                // "^(?<OrderNo>\d+)[hyphen](?<CustodyCode>\w+)$" with the text
                                // "123-AB" gives
                                // "Success\r\nQrCode:\r\nOrderNo:123\r\nCustodyCode:AB\r\nCustomerShop:\r\nPickUpLocation:".
                                // A group name that the pattern lacks yields an empty value, not
                                // an error.
                                jobj = "";
                                jobj = "Success";
                                jobj += "\r\n" + "QrCode:" + vMatchQrCode.Groups["QRCode"].Value.Trim();
                                jobj += "\r\n" + "OrderNo:" + vMatchQrCode.Groups["OrderNo"].Value.Trim();
                                jobj += "\r\n" + "CustodyCode:" + vMatchQrCode.Groups["CustodyCode"].Value.Trim();
                                jobj += "\r\n" + "CustomerShop:" + vMatchQrCode.Groups["CustomerShop"].Value.Trim();
                                jobj += "\r\n" + "PickUpLocation:" + vMatchQrCode.Groups["PickUpLocation"].Value.Trim();
                                // Stopping here gives earlier entries priority, so when two
                                // patterns both match, the one listed first decides the fields.
                                break;
                            }
                            else
                            {
                                // A failed match captures nothing, so this builds "Fail" followed
                                // by the five labels with empty values; the next non-blank entry
                                // overwrites it.
                                jobj = "";
                                jobj = "Fail";
                                jobj += "\r\n" + "QrCode:" + vMatchQrCode.Groups["QRCode"].Value.Trim();
                                jobj += "\r\n" + "OrderNo:" + vMatchQrCode.Groups["OrderNo"].Value.Trim();
                                jobj += "\r\n" + "CustodyCode:" + vMatchQrCode.Groups["CustodyCode"].Value.Trim();
                                jobj += "\r\n" + "CustomerShop:" + vMatchQrCode.Groups["CustomerShop"].Value.Trim();
                                jobj += "\r\n" + "PickUpLocation:" + vMatchQrCode.Groups["PickUpLocation"].Value.Trim();
                            }
                        }
                    }
                    ;
                }
                else
                {

                    // 因為不管是文法還是條碼都不會有"|"所以有固定的用法的時候將固定用法替換掉
                    string tmpGrammar = successgrammar
                        .Replace(@"\\", @"\")
                        .Replace(@"\""", @"""")
                        .Replace(@"\/", @"/")
                        .Trim()
                        .Replace(@"[space]", " ")
                        .Replace(@"[newline]", "\n")
                        .Replace(@"[carriageReturn]", "\r")
                        .Replace(@"[dot]", ".")
                        .Replace(@"[hyphen]", "-")
                        .Replace(@"[underscore]", "_")
                        .Replace(@"[LeftSqBracket]", "[")
                        .Replace(@"[RightSqBracket]", "]")
                        .Replace(@"[LeftBracket]", "(")
                        .Replace(@"[RightBracket]", ")")
                        .Replace(@"[LeftCurlyBracket]", "{")
                        .Replace(@"[RightCurlyBracket]", "}")
                        .Replace(@"[LeftangleBracket]", "<")
                        .Replace(@"[RightangleBracket]", ">") ;

                    // As in the loop above, a separate variable keeps grammarMsg unchanged.
                    string tmpgrammarMsg = grammarMsg
                        .Replace(@"\\", @"\")
                        .Replace(@"\""", @"""")
                        .Replace(@"\/", @"/")
                        .Trim()
                        .Replace(@"[space]", " ");

                        // Unlike the loop, this path has no blank check, so a whitespace-only
                        // successgrammar trims to an empty pattern.
                        Regex re2 = new Regex(tmpGrammar, RegexOptions.IgnoreCase);

                    // An empty pattern matches at position zero of any text, so that case reports
                    // "Success" with all five fields empty.
                    vMatchQrCode = re2.Match(tmpgrammarMsg);
                    if (vMatchQrCode.Success)
                    {
                        jobj = "Success";
                        jobj += "\r\n" + "QrCode:" + vMatchQrCode.Groups["QRCode"].Value.Trim();
                        jobj += "\r\n" + "OrderNo:" + vMatchQrCode.Groups["OrderNo"].Value.Trim();
                        jobj += "\r\n" + "CustodyCode:" + vMatchQrCode.Groups["CustodyCode"].Value.Trim();
                        jobj += "\r\n" + "CustomerShop:" + vMatchQrCode.Groups["CustomerShop"].Value.Trim();
                        jobj += "\r\n" + "PickUpLocation:" + vMatchQrCode.Groups["PickUpLocation"].Value.Trim();
                    }
                    else
                    {
                        // As in the loop, a failed match leaves every group empty, so only the
                        // "Fail" header tells the caller anything.
                        jobj = "Fail";
                        jobj += "\r\n" + "QrCode:" + vMatchQrCode.Groups["QRCode"].Value.Trim();
                        jobj += "\r\n" + "OrderNo:" + vMatchQrCode.Groups["OrderNo"].Value.Trim();
                        jobj += "\r\n" + "CustodyCode:" + vMatchQrCode.Groups["CustodyCode"].Value.Trim();
                        jobj += "\r\n" + "CustomerShop:" + vMatchQrCode.Groups["CustomerShop"].Value.Trim();
                        jobj += "\r\n" + "PickUpLocation:" + vMatchQrCode.Groups["PickUpLocation"].Value.Trim();
                    }

                }
            }
            // At run time jobj always holds a string, so converting the dynamic value to the
            // declared string return type succeeds.
            return jobj;
        }
        #endregion


    }
}
