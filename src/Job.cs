/*
 * Builds one T-SQL script that creates a SQL Server Agent job running nineteen TSQL steps in a
 * fixed chain every 15 minutes, in the database the script is executed from. The script first
 * drops any job with the same name. It then creates the job owned by the executing login, adds the
 * steps linked by their on-success actions, sets the start step, attaches a daily schedule and
 * registers the job with the local server. GetJobs pairs the finished script text with a name so a
 * caller can run it; the text is built once, when the class is first used.
 */
using System.Collections.Generic;
using System.Text;

namespace UI.Setup
{
    /// <summary>
    /// The class holds no state besides GetJobs; the script method takes no input, so every call
    /// produces the same text.
    /// </summary>
    public static class Job
    {

        #region MaintenanceGetPerformanceIndicatorsForPerfGuard
        public static string MaintenanceGetPerformanceIndicatorsForPerfGuard()
        {
            StringBuilder sb = new StringBuilder();
            // DB_NAME() must be read before USE [msdb] changes the context; read afterwards it
            // would return msdb and every step below would run in msdb instead of the caller's
            // database.
            sb.AppendLine("DECLARE @TargetDatabase SYSNAME = DB_NAME();");
            sb.AppendLine("USE [msdb];");
            // Dropping an existing job of the same name first lets the script be run repeatedly: a
            // second run replaces the job instead of failing in sp_add_job on the duplicate name.
            // @delete_unused_schedule = 1 also removes the old schedule when no other job uses it,
            // so reruns do not leave orphaned schedules.
            sb.AppendLine("IF EXISTS (SELECT 1 FROM msdb.dbo.sysjobs WHERE name = N'Maintenance - GetPerformanceIndicators for PerfGuard')");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    EXEC msdb.dbo.sp_delete_job ");
            sb.AppendLine("        @job_name = N'Maintenance - GetPerformanceIndicators for PerfGuard', ");
            sb.AppendLine("        @delete_unused_schedule = 1;");
            sb.AppendLine("END");
            sb.AppendLine("DECLARE @ReturnCode INT = 0;");
            // @jobId is filled by sp_add_job through OUTPUT and is the handle every later step,
            // schedule and server call uses to refer to this job.
            sb.AppendLine("DECLARE @jobId BINARY(16);");
            // SUSER_SNAME() returns the login running the script, which becomes the job owner.
            sb.AppendLine("DECLARE @Owner SYSNAME = SUSER_SNAME();");
            sb.AppendLine("EXEC @ReturnCode = msdb.dbo.sp_add_job ");
            sb.AppendLine("    @job_name = N'Maintenance - GetPerformanceIndicators for PerfGuard',");
            sb.AppendLine("    @enabled = 1,");
            sb.AppendLine("    @notify_level_eventlog = 0,");
            sb.AppendLine("    @delete_level = 0,");
            // The \n sequences are C# escapes, so the generated SQL contains real line breaks
            // inside this N'' literal. Any single quote added to the text must be doubled to keep
            // the T-SQL literal valid.
            sb.AppendLine("    @description = N'Gets performance indicators for PerfGuard\n\nSchedule\nJob runs every 15 minutes\n\nHistory\n2025.04.10 | DEV | Initial Creation\n2025.04.11 | DEV | Added Get Query\n2025.04.29 | DEV | Switched IndexesMissing to other job\n2025.05.05 | DEV | Added PlanCache\n2025.05.07 | DEV | Added VSS freezes\n2025.06.06 | DEV | Added Page Life Expectancy\n\nContact\nsupport@perfguard.example',");
            // sp_add_job expects this category to already exist on the server.
            sb.AppendLine("    @category_name = N'Data Collector',");
            sb.AppendLine("    @owner_login_name = @Owner,");
            sb.AppendLine("    @job_id = @jobId OUTPUT;");
            // Each collection step uses the TSQL subsystem, runs in @TargetDatabase and has
            // on_success_action 3, which continues with the next step. Because no on_fail_action
            // is given, the procedure's default applies and a failing step ends the job, so the
            // steps after it do not run.
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 1,");
            sb.AppendLine("    @step_name = N'010 - Get CPU (Percentage used serverwide)',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetCpuPercentageUsed;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 2,");
            sb.AppendLine("    @step_name = N'020 - Get RAM (Percentage used serverwide)',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetRamPercentageUsed;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            // Step ids must follow one another without gaps. Inserting a step means renumbering
            // every later @step_id, and only the final step may keep on_success_action 1. The
            // three-digit prefix in each step name mirrors the step order.
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 3,");
            sb.AppendLine("    @step_name = N'030 - RAM Pressure & Grants (per Instance)',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetRamPressure;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 4,");
            sb.AppendLine("    @step_name = N'040 - IO Reads/Writes (per Instance)',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetIo;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 5,");
            sb.AppendLine("    @step_name = N'050 - GetWaits',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetWaits;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 6,");
            sb.AppendLine("    @step_name = N'060 - TempDB IO',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetTempDbIo;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 7,");
            sb.AppendLine("    @step_name = N'070 - Sessions',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetSession;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 8,");
            sb.AppendLine("    @step_name = N'080 - Get Queries (per Instance)',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetQueries;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 9,");
            sb.AppendLine("    @step_name = N'090 - Get PlanCache (per Instance)',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetPlanCache;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 10,");
            sb.AppendLine("    @step_name = N'100 - Get Freezes',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetFreezes;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 11,");
            sb.AppendLine("    @step_name = N'110 - GetIndexFillFactor',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetIndexFillFactor;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 12,");
            sb.AppendLine("    @step_name = N'120 - GetHeaps',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetHeaps;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 13,");
            sb.AppendLine("    @step_name = N'130 - GetIndexDuplicates ',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetIndexDuplicates;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 14,");
            sb.AppendLine("    @step_name = N'140 - GetIndexesMissing',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetIndexesMissing;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 15,");
            sb.AppendLine("    @step_name = N'150 - GetIndexesUnnecessary',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetIndexesUnnecessary;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 16,");
            sb.AppendLine("    @step_name = N'160 - Get Statistics',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetStatistics;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 17,");
            sb.AppendLine("    @step_name = N'170 - GetInstances',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetInstances;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 18,");
            sb.AppendLine("    @step_name = N'180 - Get Page Life Expectancy',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'EXEC dbo.GetPle;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 3;");

            // Step 19 ends the chain: on_success_action 1 quits the job and reports success. Its
            // command spans several lines through \n escapes, so the two SET statements run in the
            // step's session before the cleanup procedure is called.
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobstep @job_id = @jobId, @step_id = 19,");
            sb.AppendLine("    @step_name = N'900 - Cleanup (older than 1 year)',");
            sb.AppendLine("    @subsystem = N'TSQL',");
            sb.AppendLine("    @command = N'SET ANSI_NULLS ON;\nSET QUOTED_IDENTIFIER ON;\n\nEXEC dbo.sp_CleanupTelemetryData;',");
            sb.AppendLine("    @database_name = @TargetDatabase,");
            sb.AppendLine("    @on_success_action = 1;");
            // Sets the start step explicitly so a run begins with step 1, the CPU step, regardless
            // of insertion order.
            sb.AppendLine("EXEC msdb.dbo.sp_update_job ");
            sb.AppendLine("    @job_id = @jobId, ");
            sb.AppendLine("    @start_step_id = 1;");
            // freq_type 4 with freq_interval 1 runs the job every day. freq_subday_type 4 with
            // freq_subday_interval 15 repeats it every 15 minutes between active_start_time 0 and
            // active_end_time 235959, both HHMMSS. That gives runs at 00:00, 00:15 … 23:45, or 96
            // runs a day.
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobschedule ");
            sb.AppendLine("    @job_id = @jobId, ");
            sb.AppendLine("    @name = N'Every 15 minutes',");
            sb.AppendLine("    @enabled = 1,");
            sb.AppendLine("    @freq_type = 4,");
            sb.AppendLine("    @freq_interval = 1,");
            sb.AppendLine("    @freq_subday_type = 4,");
            sb.AppendLine("    @freq_subday_interval = 15,");
            sb.AppendLine("    @active_start_date = 20250408,");
            sb.AppendLine("    @active_end_date = 99991231,");
            sb.AppendLine("    @active_start_time = 0,");
            sb.AppendLine("    @active_end_time = 235959;");
            // Without a target server the job exists in msdb but the Agent never runs it; (local)
            // binds it to the instance that executes this script.
            sb.AppendLine("EXEC msdb.dbo.sp_add_jobserver ");
            sb.AppendLine("    @job_id = @jobId, ");
            sb.AppendLine("    @server_name = N'(local)';");
            // QUOTENAME wraps the captured name in brackets, so a database named My DB becomes [My
            // DB] and still forms a valid USE statement.
            sb.AppendLine("DECLARE @SQL NVARCHAR(MAX) = N'USE ' + QUOTENAME(@TargetDatabase);");
            sb.AppendLine("EXEC(@SQL);");

            return sb.ToString();
        }
        #endregion MaintenanceGetPerformanceIndicatorsForPerfGuard

        /// <summary>
        /// The static initializer calls the script method once, when Job is first used. The first
        /// argument is a plain string, not derived from the method, so renaming the method leaves
        /// this name unchanged.
        /// </summary>
        public static readonly List<DatabaseObjectInfo> GetJobs = new List<DatabaseObjectInfo>
        {
             new DatabaseObjectInfo("MaintenanceGetPerformanceIndicatorsForPerfGuard", MaintenanceGetPerformanceIndicatorsForPerfGuard())
        };
    }
}
