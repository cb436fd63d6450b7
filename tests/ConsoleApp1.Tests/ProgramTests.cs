/*
 * Tests the console program from outside. One test calls EachDay directly. The other empties
 * BPMT_TRANS_HDR, then runs the built program twice as a child process. It checks the printed
 * dates and the table against what records.json predicts, so the second run must add or change
 * nothing. Table rows and expected rows are both pipe-joined strings of five columns, sorted
 * before comparing, so row order doesn't matter.
 */
using jCore;
using jCore.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ConsoleApp1.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void EachDayIncludesTheEndDayIgnoresTimesAndGivesNothingBackwards()
        {
            // A 23:00 start and a 01:00 end still give both whole dates, with the time parts
            // dropped.
            Assert.Equal(new[] { new DateTime(2019, 1, 30), new DateTime(2019, 1, 31) },
                Program.EachDay(new DateTime(2019, 1, 30, 23, 0, 0), new DateTime(2019, 1, 31, 1, 0, 0)));
            // A start after the end gives an empty sequence, not an error.
            Assert.Empty(Program.EachDay(new DateTime(2019, 2, 1), new DateTime(2019, 1, 31)));
        }

        // Needs `. stubs/up.sh`: PostgreSQL and the registry's stand-in serving stubs/records.json.
        [Fact]
        public void SyncWritesEachJanuaryRecordOnceWithTheLaterValuesAndAgainChangesNothing()
        {
            Database.Execute("DELETE FROM BPMT_TRANS_HDR", new ParameterCollection(), command => command.ExecuteNonQuery());
            var records = JsonConvert.DeserializeObject<List<Program.CGI_MODEL>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "records.json")));
            // Records sharing a business name and date collapse into one expected row with the
            // last one's certificate, cancel flag and premium. For example, two entries for one
            // shop on 2019-01-05 give one row holding the second entry's values.
            var expected = records.Where(r => r.transactionDate.StartsWith("2019-01"))
                .GroupBy(r => (r.businessName, r.transactionDate))
                .Select(g => string.Join("|", g.Key.businessName, g.Key.transactionDate, g.Last().certificateNumber, g.Last().isCancel, g.Last().premium));
            var days = Enumerable.Range(0, 31).Select(i => new DateTime(2019, 1, 1).AddDays(i).ToString("yyyy-MM-dd"));

            for (var run = 0; run < 2; run++)
            {
                var program = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ConsoleApp1.dll")) { RedirectStandardOutput = true });
                // Waits at most 60 seconds, and kills a program still running then, so the test
                // fails instead of hanging.
                var exited = program.WaitForExit(60000);
                if (!exited) program.Kill();
                Assert.True(exited);
                var output = program.StandardOutput.ReadToEnd();
                Assert.Equal(0, program.ExitCode);
                Assert.Equal(days, output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                Assert.Equal(expected.OrderBy(r => r), Rows().OrderBy(r => r));
            }
        }

        static List<string> Rows() => Database.Execute(
            "SELECT BUSINESS_NAME, TRANS_DATE, CERTIFICATE_NO, IS_CANCEL, PREMIUM FROM BPMT_TRANS_HDR", new ParameterCollection(), command =>
            {
                var rows = new List<string>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join("|", reader[0], reader[1], reader[2], reader[3], reader[4]));
                return rows;
            });
    }
}
