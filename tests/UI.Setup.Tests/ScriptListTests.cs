/*
 * Checks, by matching regular expressions against the script texts, that the lists refer to each
 * other consistently. Every procedure that a job step runs with EXEC is created by a
 * stored-procedure script. Every quoted metric name that the dashboard procedure passes to a
 * scalar function is seeded into PerformanceThresholds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace UI.Setup.Tests
{
    public class ScriptListTests
    {
        private static IEnumerable<string> Matches(string script, string pattern)
        {
            // Each pattern must have exactly one capture group, and only that group's text is
            // returned.
            return Regex.Matches(script, pattern).Cast<Match>().Select(m => m.Groups[1].Value);
        }

        [Fact]
        public void JobStepsAndDashboardMetricsAreInstalled()
        {
            HashSet<string> procedures = new HashSet<string>(StoredProcedure.GetStoredProcedures
                .SelectMany(p => Matches(p.Script, @"PROCEDURE \[?dbo\]?\.\[?(\w+)")));
            // The job steps contain 19 EXEC calls in all; the set built from them may be smaller
            // if a procedure is called twice.
            List<string> steps = Job.GetJobs.SelectMany(j => Matches(j.Script, @"EXEC dbo\.(\w+)")).ToList();

            Assert.Equal(19, steps.Count);
            Assert.Subset(procedures, new HashSet<string>(steps));

            HashSet<string> seeded = new HashSet<string>(DefaultSetting.GetDefaults
                .SelectMany(d => Matches(d.Script, @"INSERT INTO \[dbo\]\.\[PerformanceThresholds\][^\r\n]*\r?\nVALUES \(@id, N'(\w+)'")));
            string functions = string.Join("|", ScalarValuedFunction.GetScalarFunctions.Select(f => f.Name));
            string dashboard = StoredProcedure.GetStoredProcedures.Single(p => p.Name == "PerfGuardDashboard").Script;
            // The function names become an alternation, the first group takes the rest of the line
            // after each call's opening parenthesis, and every quoted word in it counts as a
            // passed metric.
            HashSet<string> passed = new HashSet<string>(Matches(dashboard, @"dbo\.(?:" + functions + @")\(([^\r\n]*)")
                .SelectMany(arguments => Matches(arguments, @"'(\w+)'")));

            // An empty set would pass the Subset check trivially.
            Assert.NotEmpty(passed);
            Assert.Subset(seeded, passed);
        }
    }
}
