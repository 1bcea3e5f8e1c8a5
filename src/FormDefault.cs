using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace UI.Setup
{
    /// <summary>
    /// Main window: runs the scripts of the lists against the database that the connection string
    /// names and writes each object's outcome into the log.
    /// </summary>
    public partial class FormDefault : Form
    {
        public FormDefault()
        {
            InitializeComponent();
        }

        private void buttonInstall_Click(object sender, EventArgs e)
        {
            // Tables come before their seed rows, and the job batch ends in msdb, so it runs last.
            RunScripts(Table.GetTables, DefaultSetting.GetDefaults, ScalarValuedFunction.GetScalarFunctions,
                StoredProcedure.GetStoredProcedures, Job.GetJobs);
        }

        private void buttonDropTables_Click(object sender, EventArgs e)
        {
            RunScripts(Table.DropTables);
        }

        /// <summary>
        /// Sends every script as one batch over one connection, in the order given, and stops at
        /// the first failure.
        /// </summary>
        private void RunScripts(params List<DatabaseObjectInfo>[] lists)
        {
            string name = null;
            try
            {
                using (SqlConnection connection = new SqlConnection(textBoxConnectionString.Text))
                {
                    connection.Open();
                    foreach (List<DatabaseObjectInfo> list in lists)
                    {
                        foreach (DatabaseObjectInfo info in list)
                        {
                            name = info.Name;
                            using (SqlCommand command = new SqlCommand(info.Script, connection))
                            {
                                command.ExecuteNonQuery();
                            }
                            WriteLog(name + ": erledigt");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog((name == null ? "" : name + ": ") + "Fehler: " + ex.Message);
            }
        }

        private void WriteLog(string line)
        {
            textBoxLog.AppendText(line + Environment.NewLine);
        }
    }
}
