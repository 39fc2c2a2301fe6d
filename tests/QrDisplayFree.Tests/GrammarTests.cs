/*
 * Tests the four regex checks of MainModule against rule files. Each test writes a rule file with
 * Ui.Write, has Global.f reload its rules through ReadGrammar, and compares the formatted result
 * string. Alternatives are separated by '|', and named groups or markers fill the fields of the
 * result.
 */
using Xunit;

namespace QrDisplayFree.Tests
{
    public class GrammarTests
    {
        /// <summary>
        /// Returns the shared Global.f instance, so state from earlier rule loads carries over. The
        /// file must be written before ReadGrammar runs.
        /// </summary>
        private static MainModule Rules(string file, string rules)
        {
            Ui.Write(file, rules);
            Global.f.ReadGrammar();
            return Global.f;
        }

        [Fact]
        public void SuccessRulesMatchTheFirstFittingRule()
        {
            MainModule f = Rules("success.txt", @"paid (?<OrderNo>\w+)|paid (?<QRCode>\w+)");
            // 'paid A1' fits both alternatives, but only OrderNo is filled, so the first fitting
            // rule wins. Text matching no rule gives Fail with every field empty.
            Assert.Equal("Success\r\nQrCode:\r\nOrderNo:A1\r\nCustodyCode:\r\nCustomerShop:\r\nPickUpLocation:", f.checkRegexSuccess("paid A1"));
            Assert.Equal("Fail\r\nQrCode:\r\nOrderNo:\r\nCustodyCode:\r\nCustomerShop:\r\nPickUpLocation:", f.checkRegexSuccess("refused"));
        }

        [Fact]
        public void FailRulesReturnTheNamedFields()
        {
            MainModule f = Rules("fail.txt", "failed【MyOrderNo】|declined【MyMobile】");
            // Fail rules name their fields with 【…】 markers; a miss returns the 【FailGrammar】
            // marker instead.
            Assert.Equal("***************************************************B2", f.checkRegexFail("declined B2"));
            Assert.Equal("【FailGrammar】", f.checkRegexFail("paid"));
        }

        [Fact]
        public void BlockRulesReturnTheNamedFields()
        {
            MainModule f = Rules("block.txt", @"pick(?<barcpicktype>\d)|host(?<barchostID1>\d+)");
            Assert.Equal("\u0002\u0003\u0004\u0005" + "77\u0006", f.checkRegexBlock("host77"));
            // The $RDF(name)RDF$ marker form gives the same result as a named group, and trailing
            // input such as ';x' does not stop the match.
            Rules("block.txt", "host$RDF(barchostID1)RDF$");
            Assert.Equal("\u0002\u0003\u0004\u0005" + "77\u0006", f.checkRegexBlock("host77;x"));
        }

        [Fact]
        public void UsedRulesReturnTheirMarkerAndFields()
        {
            MainModule f = Rules("used.txt", @"used (?<TempConstant_20182>\d+)|spent (?<TempConstant_20194>\d+)");
            string separator = ConstantsVB.TempConstant_19546.Resolve();
            // The 9 captured by the spent rule sits between the second and third separators.
            Assert.Equal(ConstantsVB.TempConstant_20164.Resolve() + separator + separator + "9" + separator + separator + separator, f.checkRegexUsed("spent 9"));
            Assert.StartsWith(ConstantsVB.TempConstant_20254.Resolve(), f.checkRegexUsed("new"));
        }
    }
}
