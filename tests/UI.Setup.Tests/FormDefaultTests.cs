/*
 * Drives FormDefault through its buttons, as a user would, against a separate StandIn process for
 * each test, then compares the form's log with the lines StandIn printed, one line per batch it
 * received. The install and drop tests check the order, the object names and the batch texts. The
 * failure tests check that a missing connection or a rejected script ends the run with a single
 * error line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace UI.Setup.Tests
{
    public class FormDefaultTests
    {
        /// <summary>
        /// Opens the main window as the program does, enters the connection string, clicks the
        /// button and returns the lines of the log.
        /// </summary>
        private static string[] Click(string connectionString, string button)
        {
            using (FormDefault form = new FormDefault())
            {
                // The form is shown first because PerformClick raises Click only on a button that
                // can be selected, and a button on a hidden form cannot.
                form.Show();
                form.Controls["textBoxConnectionString"].Text = connectionString;
                ((Button)form.Controls[button]).PerformClick();
                // WriteLog ends every line with a newline, so RemoveEmptyEntries drops the empty
                // entry that would follow the last one.
                return form.Controls["textBoxLog"].Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private static IEnumerable<string> Received(IEnumerable<DatabaseObjectInfo> scripts)
        {
            // "Monitoring" is the Initial Catalog that StandIn's connection string sends at login,
            // and StandIn prints that name with each batch's first line.
            return scripts.Select(s => "Monitoring | " + new StringReader(s.Script).ReadLine() + " | ok");
        }

        [Fact]
        public void InstallWithEmptyConnectionStringLogsTheFailure()
        {
            // Opening the connection fails before any script has run, so name is still null and
            // the single line has no name in front of it.
            string[] log = Click("", "buttonInstall");

            Assert.StartsWith("Fehler: ", Assert.Single(log));
        }

        [Fact]
        public void InstallRunsTheFiveListsInOrderInTheNamedDatabase()
        {
            List<DatabaseObjectInfo> scripts = Table.GetTables.Concat(DefaultSetting.GetDefaults)
                .Concat(ScalarValuedFunction.GetScalarFunctions).Concat(StoredProcedure.GetStoredProcedures)
                .Concat(Job.GetJobs).ToList();
            using (StandIn standIn = new StandIn())
            {
                string[] log = Click(standIn.ConnectionString, "buttonInstall");

                // Fixing the count means that a list which came back empty would fail here instead
                // of passing every comparison that follows.
                Assert.Equal(52, scripts.Count);
                Assert.Equal(scripts.Select(s => s.Name + ": erledigt"), log);
                // StandIn's output arrives on another thread, so Lines waits for all 52 lines
                // before comparing.
                Assert.Equal(Received(scripts), standIn.Lines(scripts.Count));
            }
        }

        [Fact]
        public void RemoveTablesDropsEveryTable()
        {
            using (StandIn standIn = new StandIn())
            {
                string[] log = Click(standIn.ConnectionString, "buttonDropTables");

                Assert.Equal(22, log.Length);
                Assert.Equal(Table.DropTables.Select(s => s.Name + ": erledigt"), log);
                Assert.Equal(Received(Table.DropTables), standIn.Lines(22));
            }
        }

        [Fact]
        public void FailingScriptIsLoggedWithItsNameAndStopsTheRun()
        {
            DatabaseObjectInfo broken = new DatabaseObjectInfo("Broken", "DROP TABLE IF");
            // DropTables is static and shared with the other tests, so the broken entry goes in at
            // index 1, after the first drop, and the finally block takes it out again.
            Table.DropTables.Insert(1, broken);
            try
            {
                using (StandIn standIn = new StandIn())
                {
                    string[] log = Click(standIn.ConnectionString, "buttonDropTables");
                    string received = standIn.Lines(2)[1];

                    // Exactly one object succeeds: the entry at index 0, which therefore has to be
                    // IndexFillFactor.
                    Assert.Equal("IndexFillFactor: erledigt", Assert.Single(log, line => line.EndsWith(": erledigt")));
                    Assert.StartsWith("Broken: Fehler: ", log[1]);
                    Assert.StartsWith("Monitoring | DROP TABLE IF | error 102, line 1: ", received);
                    // The text after the prefix in the form's log must equal the parser message
                    // StandIn sent, so the error text reaches the log unchanged.
                    Assert.EndsWith(log[1].Substring("Broken: Fehler: ".Length), received);
                }
            }
            finally
            {
                Table.DropTables.Remove(broken);
            }
        }
    }
}
