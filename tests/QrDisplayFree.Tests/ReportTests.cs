/*
 * Drives the report window through reflection. Search sets both private date pickers, calls the
 * private button1_Click handler, and reads the three private total labels, all on the UI thread
 * via Ui.OnUi. Tests compare totals before and after inserting rows, because the shared database
 * file may already hold rows for today.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using QrDisplayFree.Forms;
using Xunit;

namespace QrDisplayFree.Tests
{
    public class ReportTests
    {
        private static T Field<T>(TeleUserReport report, string name)
        {
            // The names must match TeleUserReport's private fields. An unknown name makes GetField
            // return null, and the GetValue call then throws.
            return (T)typeof(TeleUserReport).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(report);
        }

        private static string[] Search(DateTime from, DateTime to)
        {
            return Ui.OnUi(() =>
            {
                using (TeleUserReport report = new TeleUserReport())
                {
                    report.Show();
                    Field<DateTimePicker>(report, "dateTimePicker1").Value = from;
                    Field<DateTimePicker>(report, "dateTimePicker2").Value = to;
                    typeof(TeleUserReport).GetMethod("button1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, new object[] { null, EventArgs.Empty });
                    return new[] { Field<Label>(report, "Successlbl").Text, Field<Label>(report, "faillbl").Text, Field<Label>(report, "pendinglbl").Text };
                }
            });
        }

        [Fact]
        public void SearchSumsTheRecordedResultsOfEachStatus()
        {
            // Creating a Database makes sure the results table exists before any insert.
            new Database();
            string[] before = Search(DateTime.Today, DateTime.Today);
            Database.insertData("R1", "10.50", "Success");
            Database.insertData("R2", "2", "Fail");
            Database.insertData("R3", "3.25", "Pending");
            Database.insertData("R4", "1", "Success");
            string[] after = Search(DateTime.Today, DateTime.Today);
            // Both Success rows fall on today, so the total grows by 10.50 + 1 = 11.5. Values are
            // compared to two decimal places.
            Assert.Equal(Amount(before[0]) + 11.5, Amount(after[0]), 2);
            Assert.Equal(Amount(before[1]) + 2, Amount(after[1]), 2);
            Assert.Equal(Amount(before[2]) + 3.25, Amount(after[2]), 2);
        }

        [Fact]
        public void AnEmptyRangeShowsZero()
        {
            new Database();
            Database.insertData("R5", "4", "Success");
            // A range long before any insert shows every total as 0.00, in the form 'Status Amount
            // : value'.
            Assert.Equal(new[] { "Success Amount : 0.00", "Fail Amount : 0.00", "Pending Amount : 0.00" }, Search(new DateTime(2001, 1, 1), new DateTime(2001, 1, 2)));
        }

        private static double Amount(string label)
        {
            // Parses the text after the last colon. For example, 'Success Amount : 11.50' gives
            // 11.5; the leading space is accepted by double.Parse.
            return double.Parse(label.Substring(label.LastIndexOf(':') + 1));
        }
    }
}
