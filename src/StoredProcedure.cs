/*
 * Generates the T-SQL text of a set of SQL Server stored procedures. Most are collectors: each
 * reads system views or DMVs and adds sample rows to a dbo telemetry table. One procedure purges
 * old samples, and one builds a dashboard that compares an old and a new date range over those
 * same tables. Each static method only assembles and returns one CREATE OR ALTER PROCEDURE script
 * as a string; none of them touches a database. GetStoredProcedures pairs every procedure name
 * with its script, so the list fixes every script's text, including the date embedded in the
 * dashboard.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UI.Setup
{
    public static class StoredProcedure
    {
        /// <summary>
        /// Returns the script of the reporting procedure, which reads the tables the collector
        /// procedures fill and writes nothing back to them. The generated body runs in fixed
        /// stages: declare every variable, create a session-local result table, add header rows,
        /// compute each metric's average and worst value for the old and the new period into
        /// variables, add one result row per metric under a rising order number, then return either
        /// one HTML string or the rows themselves. Metrics with no samples in a period mostly come
        /// through as NULL; those wrapped in ISNULL come through as 0.
        /// </summary>
        public static string PerfGuardDashboard()
        {
            var sb = new StringBuilder();

            // CREATE OR ALTER replaces an existing procedure's body in place, so running the
            // script again after a change needs no separate DROP. The keywords are split over two
            // appended lines, which the server reads as one statement.
            sb.AppendLine("CREATE OR");
            sb.AppendLine("ALTER PROCEDURE [dbo].[PerfGuardDashboard]");
            // The two periods are compared as old versus new throughout. Every filter uses
            // BETWEEN, which includes both ends, and the values are DATETIME. An end given as a
            // bare day therefore means midnight at that day's start, and samples later on that day
            // fall outside the period.
            sb.AppendLine("    @StartOld DATETIME,");
            sb.AppendLine("    @EndOld DATETIME,");
            sb.AppendLine("    @StartNew DATETIME,");
            sb.AppendLine("    @EndNew DATETIME,");
            // Only the value HTML selects the HTML branch, in any letter case because of the UPPER
            // below. Any other value, including the default, returns the result rows.
            sb.AppendLine("    @OutputType NVARCHAR(4) = 'SQL'");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("SET NOCOUNT ON;");
            sb.AppendLine("SET @OutputType = UPPER(@OutputType);");
            // The metric variables start as NULL and are filled one aggregate at a time below;
            // only @ord has a start value. Decimal averages assigned to the INT variables are
            // truncated toward zero, so an average of 12.75 is stored as 12.
            sb.AppendLine("DECLARE");
            // The date comes from the clock of the machine running this C# code at the moment this
            // method runs. GetStoredProcedures calls every method in its static initializer, so
            // that is when the class is first used, not when the procedure later executes. The
            // form yyyyMMdd is read the same under every language and DATEFORMAT setting.
            sb.AppendLine($"        @dateLastEdit DATETIME = CAST('{DateTime.Now:yyyyMMdd}' AS DATETIME),");
            sb.AppendLine("        @cpuOld INT, @cpuNew INT, @cpuOldMax INT, @cpuNewMax INT,");
            sb.AppendLine("        @ramOld INT, @ramNew INT, @ramOldMax INT, @ramNewMax INT,");
            sb.AppendLine("        @pressureOld INT, @pressureNew INT,");
            sb.AppendLine("        @readsDatabaseFilesOld DECIMAL(10,2), @readsDatabaseFilesNew DECIMAL(10,2), @ioDatabaseFilesOld DECIMAL(10,2), @ioDatabaseFilesOldMax DECIMAL(10,2),");
            sb.AppendLine("        @writesDatabaseFilesOld DECIMAL(10,2), @writesDatabaseFilesNew DECIMAL(10,2), @ioDatabaseFilesNew DECIMAL(10,2), @ioDatabaseFilesNewMax DECIMAL(10,2),");
            sb.AppendLine("        @readsTempDbOld DECIMAL(10,2), @readsTempDbNew DECIMAL(10,2), @readsTempDbOldMax DECIMAL(10,2), @readsTempDbNewMax DECIMAL(10,2),");
            sb.AppendLine("        @writesTempDbOld DECIMAL(10,2), @writesTempDbNew DECIMAL(10,2), @writesTempDbOldMax DECIMAL(10,2), @writesTempDbNewMax DECIMAL(10,2),");
            sb.AppendLine("        @waitsTopType NVARCHAR(MAX), @waitsOld DECIMAL(10,2), @waitsNew DECIMAL(10,2),");
            sb.AppendLine("        @readsDatabaseFilesOldAvg INT, @readsDatabaseFilesNewAvg INT, @readsDatabaseFilesOldMax INT ,@readsDatabaseFilesNewMax INT,");
            sb.AppendLine("        @writesDatabaseFilesOldAvg INT, @writesDatabaseFilesNewAvg INT, @writesDatabaseFilesOldMax INT, @writesDatabaseFilesNewMax INT,");
            // The plan cache reuse collector stores a percentage between 0 and 100, which fits
            // DECIMAL(5,2) with room to spare.
            sb.AppendLine("        @planCacheReuseOld DECIMAL(5,2), @planCacheReuseNew DECIMAL(5,2), @planCacheReuseOldWorst DECIMAL(5,2), @planCacheReuseNewWorst DECIMAL(5,2),");
            sb.AppendLine("        @heapsAvgOld INT, @heapsAvgNew INT, @heapsMaxOld INT, @heapsMaxNew INT,");
            sb.AppendLine("        @indexDuplicatesAvgOld INT, @indexDuplicatesAvgNew INT, @indexDuplicatesMaxOld INT, @indexDuplicatesMaxNew INT,");
            sb.AppendLine("        @indexMissingOld INT, @indexMissingNew INT, @indexMissingMaxOld INT, @indexMissingMaxNew INT,");
            sb.AppendLine("        @indexUnnecessaryOld INT, @indexUnnecessaryNew INT, @indexUnnecessaryMaxOld INT, @indexUnnecessaryMaxNew INT,");
            sb.AppendLine("        @vssAvgOld INT, @vssAvgNew INT, @vssMaxOld INT, @vssMaxNew INT,");
            sb.AppendLine("        @uptimeOld INT, @uptimeNew INT,");
            sb.AppendLine("        @indexFillFactorOld INT, @indexFillFactorNew INT, @indexFillFactorMaxOld INT, @indexFillFactorMaxNew INT,");
            sb.AppendLine("        @statsAvgOld INT, @statsAvgNew INT, @statsMaxOld INT, @statsMaxNew INT,");
            sb.AppendLine("        @queryOld INT, @queryNew INT, @queryOldMax INT, @queryNewMax INT,");
            sb.AppendLine("        @instanceCountOld INT, @instanceCountNew INT,");
            sb.AppendLine("        @pleOld INT, @pleNew INT, @pleOldWorst INT, @pleNewWorst INT,");
            // @ord numbers the metric rows in the order they are inserted and is raised after each
            // one. The header rows carry 0 or 1, so they sort ahead of every metric in the table
            // output.
            sb.AppendLine("        @ord INT = 1;");
            // The result table is a # table, private to the session running the procedure. It is
            // dropped again on each return path below.
            sb.AppendLine("DROP TABLE");
            sb.AppendLine("IF EXISTS #DashboardErgebnisse;");
            // In order, the columns hold the sort number and the display text. Next come the old
            // period's average and worst value, then the new period's average and worst value.
            // Then come the trend text, the traffic light for the new average, the light for the
            // new worst value, and two text columns filled by lookup functions. The four value
            // columns are INT, so decimal inputs lose their fraction on insert: a TempDB read
            // average of 3.75 is stored as 3.
            sb.AppendLine("CREATE TABLE #DashboardErgebnisse (");
            sb.AppendLine("            Ord INT,");
            sb.AppendLine("            Metrik NVARCHAR(MAX),");
            sb.AppendLine("            InitialwertDurchschnitt INT,");
            sb.AppendLine("            InitialwertSchlechtester INT,");
            sb.AppendLine("            ErgebniswertDurchschnitt INT,");
            sb.AppendLine("            ErgebniswertSchlechtester INT,");
            sb.AppendLine("            Trend NVARCHAR(MAX),");
            sb.AppendLine("            Ampel VARCHAR(MAX),");
            sb.AppendLine("            AmpelSchlechtester VARCHAR(MAX),");
            sb.AppendLine("            Hinweis NVARCHAR(MAX),");
            sb.AppendLine("            Empfehlung NVARCHAR(MAX)");
            sb.AppendLine("    );");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            // Title row. Its two text columns are NULL, so it appears only in the row result; the
            // HTML branch keeps only rows where both text columns are set.
            sb.AppendLine("SELECT 0, 'PerfGuard - SQL Performance Command Center', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL;");
            // @dateLastEdit is fixed in the script text, while GETDATE() is read each time the
            // procedure runs. The notice row therefore appears once a run happens more than six
            // months after the script was generated, for instance a run seven months after
            // generation.
            sb.AppendLine("IF (DATEADD(mm, -6, GETDATE()) > @dateLastEdit)");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("    SELECT 0, 'Version ist älter als 6 Monate', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 'Neueste Version von PerfGuard herunterladen.';");
            sb.AppendLine("END");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            // The date is shown day first, formatted with the German culture. This row takes @ord,
            // which is 1 here, and leaves the first text column NULL, so the HTML branch leaves it
            // out as well.
            sb.AppendLine("SELECT @ord, 'Version vom ' + FORMAT(@dateLastEdit, 'dd.MM.yyyy', 'de-DE'), NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 'http://www.vendor.example';");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("");
            sb.AppendLine("    -- CPU");
            // T-SQL requires the statement before WITH to end with a semicolon, and the SET above
            // supplies one. The lone semicolon lines further down serve the same purpose for the
            // later CTEs.
            sb.AppendLine("WITH CpuMetrics AS (");
            sb.AppendLine("    SELECT");
            sb.AppendLine("        -- CPU");
            // Each CASE yields NULL outside its period, and AVG and MAX skip NULLs, so one pass
            // over the joined rows fills both periods. The CROSS JOIN pairs every CPU sample with
            // every RAM sample. Provided both tables have rows, each sample repeats the same
            // number of times, so the averages and maxima equal those of the samples themselves.
            sb.AppendLine("        AVG(CASE WHEN c.Date BETWEEN @StartOld AND @EndOld THEN c.PercentageUsedServer END) AS CpuOldAvg,");
            sb.AppendLine("        MAX(CASE WHEN c.Date BETWEEN @StartOld AND @EndOld THEN c.PercentageUsedServer END) AS CpuOldMax,");
            sb.AppendLine("        AVG(CASE WHEN c.Date BETWEEN @StartNew AND @EndNew THEN c.PercentageUsedServer END) AS CpuNewAvg,");
            sb.AppendLine("        MAX(CASE WHEN c.Date BETWEEN @StartNew AND @EndNew THEN c.PercentageUsedServer END) AS CpuNewMax,");
            sb.AppendLine("");
            sb.AppendLine("        -- RAM");
            sb.AppendLine("        AVG(CASE WHEN r.Date BETWEEN @StartOld AND @EndOld THEN r.PercentageUsedServer END) AS RamOldAvg,");
            sb.AppendLine("        MAX(CASE WHEN r.Date BETWEEN @StartOld AND @EndOld THEN r.PercentageUsedServer END) AS RamOldMax,");
            sb.AppendLine("        AVG(CASE WHEN r.Date BETWEEN @StartNew AND @EndNew THEN r.PercentageUsedServer END) AS RamNewAvg,");
            sb.AppendLine("        MAX(CASE WHEN r.Date BETWEEN @StartNew AND @EndNew THEN r.PercentageUsedServer END) AS RamNewMax");
            sb.AppendLine("    FROM dbo.Cpu c");
            sb.AppendLine("    CROSS JOIN dbo.Ram r");
            sb.AppendLine(")");
            sb.AppendLine("SELECT");
            // The CTE aggregates without GROUP BY, so it returns exactly one row and all eight
            // variables are assigned, to NULL for a period with no samples.
            sb.AppendLine("    @cpuOld     = CpuOldAvg,");
            sb.AppendLine("    @cpuOldMax  = CpuOldMax,");
            sb.AppendLine("    @cpuNew     = CpuNewAvg,");
            sb.AppendLine("    @cpuNewMax  = CpuNewMax,");
            sb.AppendLine("");
            sb.AppendLine("    @ramOld     = RamOldAvg,");
            sb.AppendLine("    @ramOldMax  = RamOldMax,");
            sb.AppendLine("    @ramNew     = RamNewAvg,");
            sb.AppendLine("    @ramNewMax  = RamNewMax");
            sb.AppendLine("FROM CpuMetrics;");
            sb.AppendLine("");
            sb.AppendLine("--RAM-Pressure");
            // The period's figure is the largest flag value plus the largest count of waiting
            // memory grants, with ISNULL turning an empty period into 0. For example, a flag of 1
            // seen at least once and at most 3 pending grants give 4. The same number later fills
            // both the average and the worst columns.
            sb.AppendLine("SELECT @pressureOld = ISNULL(MAX(Pressure), 0) + ISNULL(MAX(GrantsPending), 0) FROM dbo.RamPressure WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @pressureNew = ISNULL(MAX(Pressure), 0) + ISNULL(MAX(GrantsPending), 0) FROM dbo.RamPressure WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--Vss freezes");
            // This metric uses ISNULL, unlike the fill factor, missing and unnecessary index and
            // plan cache figures below, so a period without samples reports 0 rather than NULL.
            sb.AppendLine("SELECT @vssAvgOld = ISNULL(AVG(FreezeSeconds), 0), @vssMaxOld = ISNULL(MAX(FreezeSeconds), 0) FROM dbo.Vss WHERE [Date] BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @vssAvgNew = ISNULL(AVG(FreezeSeconds), 0), @vssMaxNew = ISNULL(MAX(FreezeSeconds), 0) FROM dbo.Vss WHERE [Date] BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--IndexFillFactor");
            // There is no ISNULL here: a period without samples leaves the variable NULL, and that
            // NULL is passed on to the row, the trend and the light functions.
            sb.AppendLine("SELECT @indexFillFactorOld = AVG([Average]) FROM dbo.IndexFillFactor WHERE [Date] BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @indexFillFactorNew = AVG([Average]) FROM dbo.IndexFillFactor WHERE [Date] BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @indexFillFactorMaxOld = MAX([Max]) FROM dbo.IndexFillFactor WHERE [Date] BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @indexFillFactorMaxNew = MAX([Max]) FROM dbo.IndexFillFactor WHERE [Date] BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--Index Missing");
            // Each collector sample already holds an average and a maximum taken across databases.
            // The period average is a plain mean of those stored averages, not weighted by how
            // many databases each sample covered. The period worst is the highest stored maximum.
            sb.AppendLine("SELECT @indexMissingOld = AVG([Average]) FROM dbo.IndexMissing WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @indexMissingNew = AVG([Average]) FROM dbo.IndexMissing WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @indexMissingMaxOld = MAX([Max]) FROM dbo.IndexMissing WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @indexMissingMaxNew = MAX([Max]) FROM dbo.IndexMissing WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--Index Unnecessary");
            sb.AppendLine("SELECT @indexUnnecessaryOld = AVG(Average) FROM dbo.IndexUnnecessary WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @indexUnnecessaryNew = AVG(Average) FROM dbo.IndexUnnecessary WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @indexUnnecessaryMaxOld = MAX(Max) FROM dbo.IndexUnnecessary WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @indexUnnecessaryMaxNew = MAX(Max) FROM dbo.IndexUnnecessary WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--PlanCache");
            // Reuse is a percentage where lower is worse, so the worst value is taken with MIN
            // rather than MAX.
            sb.AppendLine("SELECT @planCacheReuseOld = AVG(Reuse) FROM dbo.PlanCache WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @planCacheReuseNew = AVG(Reuse) FROM dbo.PlanCache WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @planCacheReuseOldWorst = MIN(Reuse) FROM dbo.PlanCache WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @planCacheReuseNewWorst = MIN(Reuse) FROM dbo.PlanCache WHERE Date BETWEEN @StartNew AND @EndNew;");
            // Uptime is stored in the plan cache samples alongside the reuse figure; MAX gives the
            // longest uptime in days seen in the period.
            sb.AppendLine("SELECT @uptimeOld = MAX(Uptime) FROM dbo.PlanCache WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @uptimeNew = MAX(Uptime) FROM dbo.PlanCache WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--Heaps");
            sb.AppendLine("SELECT @heapsAvgOld = ISNULL(AVG(Average), 0) FROM dbo.Heap WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @heapsAvgNew = ISNULL(AVG(Average), 0) FROM dbo.Heap WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @heapsMaxOld = ISNULL(MAX([Max]), 0) FROM dbo.Heap WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @heapsMaxNew = ISNULL(MAX([Max]), 0) FROM dbo.Heap WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--IndexDuplicates");
            sb.AppendLine("SELECT @indexDuplicatesAvgOld = ISNULL(AVG(Average), 0) FROM dbo.IndexDuplicates WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @indexDuplicatesAvgNew = ISNULL(AVG(Average), 0) FROM dbo.IndexDuplicates WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @indexDuplicatesMaxOld = ISNULL(MAX([Max]), 0) FROM dbo.IndexDuplicates WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @indexDuplicatesMaxNew = ISNULL(MAX([Max]), 0) FROM dbo.IndexDuplicates WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("-- IO");
            // Each file latency sample stores a traffic-weighted average and the slowest single
            // database. The period values are aggregated from these the same way as the index
            // figures.
            sb.AppendLine("SELECT @readsDatabaseFilesOldAvg = AVG(ReadsAverage) FROM dbo.Io WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @readsDatabaseFilesNewAvg = AVG(ReadsAverage) FROM dbo.Io WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @readsDatabaseFilesOldMax = MAX([ReadsMax]) FROM dbo.Io WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @readsDatabaseFilesNewMax = MAX([ReadsMax]) FROM dbo.Io WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @writesDatabaseFilesOldAvg = AVG(WritesAverage) FROM dbo.Io WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @writesDatabaseFilesNewAvg = AVG(WritesAverage) FROM dbo.Io WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @writesDatabaseFilesOldMax = MAX([WritesMax]) FROM dbo.Io WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @writesDatabaseFilesNewMax = MAX([WritesMax]) FROM dbo.Io WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("    -- TempDB I/O");
            sb.AppendLine("    ;");
            // Each CTE aggregates without GROUP BY, so each yields exactly one row even for an
            // empty period. The comma join of two one-row sets therefore always gives one row and
            // assigns all eight variables.
            sb.AppendLine("WITH TempDbAggOld AS (");
            sb.AppendLine("    SELECT");
            sb.AppendLine("        AVG(AvgReadMs) AS ReadAvg,");
            sb.AppendLine("        MAX(AvgReadMs) AS ReadMax,");
            sb.AppendLine("        AVG(AvgWriteMs) AS WriteAvg,");
            sb.AppendLine("        MAX(AvgWriteMs) AS WriteMax");
            sb.AppendLine("    FROM dbo.TempDbIo");
            sb.AppendLine("    WHERE Date BETWEEN @StartOld AND @EndOld");
            sb.AppendLine("),");
            sb.AppendLine("TempDbAggNew AS (");
            sb.AppendLine("    SELECT");
            sb.AppendLine("        AVG(AvgReadMs) AS ReadAvg,");
            sb.AppendLine("        MAX(AvgReadMs) AS ReadMax,");
            sb.AppendLine("        AVG(AvgWriteMs) AS WriteAvg,");
            sb.AppendLine("        MAX(AvgWriteMs) AS WriteMax");
            sb.AppendLine("    FROM dbo.TempDbIo");
            sb.AppendLine("    WHERE Date BETWEEN @StartNew AND @EndNew");
            sb.AppendLine(")");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @readsTempDbOld = o.ReadAvg,");
            sb.AppendLine("    @readsTempDbOldMax = o.ReadMax,");
            sb.AppendLine("    @writesTempDbOld = o.WriteAvg,");
            sb.AppendLine("    @writesTempDbOldMax = o.WriteMax,");
            sb.AppendLine("    @readsTempDbNew = n.ReadAvg,");
            sb.AppendLine("    @readsTempDbNewMax = n.ReadMax,");
            sb.AppendLine("    @writesTempDbNew = n.WriteAvg,");
            sb.AppendLine("    @writesTempDbNewMax = n.WriteMax");
            sb.AppendLine("FROM TempDbAggOld o, TempDbAggNew n;");
            sb.AppendLine("");
            sb.AppendLine("    -- Wait Stats");
            sb.AppendLine("    ;");
            // The wait type shown is chosen from the new period only. Per type, the stored
            // averages are averaged, the types are restricted to those listed in
            // WhiteListWaitType, and the highest wins.
            sb.AppendLine("WITH RelevanteWaits AS (");
            sb.AppendLine("        SELECT WaitType, AVG(AvgWaitMs) AS AvgWaitMs");
            sb.AppendLine("        FROM dbo.Wait");
            sb.AppendLine("        WHERE Date BETWEEN @StartNew AND @EndNew");
            sb.AppendLine("\t\tAND WaitType IN (SELECT WaitType FROM WhiteListWaitType)");
            sb.AppendLine("        GROUP BY WaitType");
            sb.AppendLine("    )");
            // If no sample matches, TOP 1 assigns nothing and both variables stay NULL. With equal
            // averages, the ORDER BY does not fix which type wins.
            sb.AppendLine("    SELECT TOP 1 @waitsTopType = WaitType, @waitsNew = AvgWaitMs FROM RelevanteWaits ORDER BY AvgWaitMs DESC;");
            // The old figure is taken for the same wait type as the new one, so the trend compares
            // like with like. When @waitsTopType is NULL the equality matches nothing, and
            // @waitsOld stays NULL too.
            sb.AppendLine("SELECT @waitsOld = AVG(AvgWaitMs) FROM dbo.Wait WHERE Date BETWEEN @StartOld AND @EndOld AND WaitType = @waitsTopType;");
            sb.AppendLine("");
            sb.AppendLine("--Sessions--");
            // A DECLARE may appear in the middle of a batch; these variables exist from here on
            // and are used only by the session rows.
            sb.AppendLine("DECLARE");
            sb.AppendLine("    @sessionsTotalOld DECIMAL(10,2), @sessionsTotalNew DECIMAL(10,2),");
            sb.AppendLine("    @sessionsTotalOldMax INT, @sessionsTotalNewMax INT,");
            sb.AppendLine("    @sessionsRunningOld DECIMAL(10,2), @sessionsRunningNew DECIMAL(10,2),");
            sb.AppendLine("    @sessionsRunningOldMax INT, @sessionsRunningNewMax INT;");
            sb.AppendLine("");
            sb.AppendLine("-- Total");
            // Averages are kept as DECIMAL(10,2) and maxima as INT. ISNULL makes an empty period
            // 0.
            sb.AppendLine("SELECT");
            sb.AppendLine("    @sessionsTotalOld = ISNULL(AVG(Total), 0),");
            sb.AppendLine("    @sessionsTotalOldMax = ISNULL(MAX(Total), 0)");
            sb.AppendLine("FROM dbo.Session");
            sb.AppendLine("WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @sessionsTotalNew = ISNULL(AVG(Total), 0),");
            sb.AppendLine("    @sessionsTotalNewMax = ISNULL(MAX(Total), 0)");
            sb.AppendLine("FROM dbo.Session");
            sb.AppendLine("WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("-- Running");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @sessionsRunningOld = ISNULL(AVG(Running), 0),");
            sb.AppendLine("    @sessionsRunningOldMax = ISNULL(MAX(Running), 0)");
            sb.AppendLine("FROM dbo.Session");
            sb.AppendLine("WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @sessionsRunningNew = ISNULL(AVG(Running), 0),");
            sb.AppendLine("    @sessionsRunningNewMax = ISNULL(MAX(Running), 0)");
            sb.AppendLine("FROM dbo.Session");
            sb.AppendLine("WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("-- Query Duration");
            // The worst value is the highest stored average, because each sample holds a single
            // server-wide average duration rather than a per-query maximum.
            sb.AppendLine("SELECT @queryOld = AVG(Average) FROM dbo.Query WHERE [Date] BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @queryNew = AVG(Average) FROM dbo.Query WHERE [Date] BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @queryOldMax = MAX(Average) FROM dbo.Query WHERE [Date] BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @queryNewMax = MAX(Average) FROM dbo.Query WHERE [Date] BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--Statistics");
            // The statistics collector stores one rounded-up count per sample, so both the average
            // and the worst here come from that one column.
            sb.AppendLine("SELECT @statsAvgOld = ISNULL(AVG(GreaterSevenDays), 0) FROM dbo.[Statistics] WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @statsAvgNew = ISNULL(AVG(GreaterSevenDays), 0) FROM dbo.[Statistics] WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("SELECT @statsMaxOld = ISNULL(MAX(GreaterSevenDays), 0) FROM dbo.[Statistics] WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @statsMaxNew = ISNULL(MAX(GreaterSevenDays), 0) FROM dbo.[Statistics] WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--Instances");
            // The result lands in an INT variable, so samples of 1 and 2 instances give 1, not
            // 1.5.
            sb.AppendLine("SELECT @instanceCountOld = ISNULL(AVG([Count]), 0) FROM dbo.[Instance] WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @instanceCountNew = ISNULL(AVG([Count]), 0) FROM dbo.[Instance] WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("--Page Life Expectancy");
            // The figures are taken across all NUMA nodes; an empty period gives 0.
            sb.AppendLine("SELECT @pleOld = ISNULL(AVG(PleInSeconds), 0) FROM dbo.[PageLifeExpectancy] WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @pleNew = ISNULL(AVG(PleInSeconds), 0) FROM dbo.[PageLifeExpectancy] WHERE Date BETWEEN @StartNew AND @EndNew;");
            // Lower page life expectancy is worse, so the worst value is the minimum.
            sb.AppendLine("SELECT @pleOldWorst = ISNULL(MIN(PleInSeconds), 0) FROM dbo.[PageLifeExpectancy] WHERE Date BETWEEN @StartOld AND @EndOld;");
            sb.AppendLine("SELECT @pleNewWorst = ISNULL(MIN(PleInSeconds), 0) FROM dbo.[PageLifeExpectancy] WHERE Date BETWEEN @StartNew AND @EndNew;");
            sb.AppendLine("");
            sb.AppendLine("-- Serverbasierte Metriken hinzufügen");
            // Every metric row has the same layout. It holds the @ord value, the display text, the
            // four period values, a trend computed from the two averages, lights for the new
            // average and the new worst value, and then two lookup texts. Only the new values are
            // rated; the old period's worst value gets no light.
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("        @ord,");
            sb.AppendLine("        dbo.GetMetricTextByMetricName('CPU'),");
            sb.AppendLine("        ROUND(@cpuOld, 2) AS Altwert,");
            sb.AppendLine("        ROUND(@cpuOldMax, 2) AS AltwertSchlechtester,");
            sb.AppendLine("        ROUND(@cpuNew, 2) AS Neuwert,");
            sb.AppendLine("        ROUND(@cpuNewMax, 2) AS NeuwertSchlechtester,");
            sb.AppendLine("        dbo.GetTrend(@cpuOld, @cpuNew, 'CPU'),");
            // The light function takes an INT, so decimal figures are cast first. CAST truncates,
            // so 79.9 is rated as 79.
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('CPU', CAST(@cpuNew AS INT)) AS Ampel,");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('CPU', CAST(@cpuNewMax AS INT)) AmpelMax,");
            sb.AppendLine("        dbo.GetMetricDescriptionByMetric('CPU'),");
            sb.AppendLine("        dbo.GetHintByMetricName('CPU');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("        @ord,");
            sb.AppendLine("        dbo.GetMetricTextByMetricName('RAM'),");
            sb.AppendLine("        ROUND(@ramOld, 2),");
            sb.AppendLine("        ROUND(@ramOldMax, 2),");
            sb.AppendLine("        ROUND(@ramNew, 2),");
            sb.AppendLine("        ROUND(@ramNewMax, 2),");
            sb.AppendLine("        dbo.GetTrend(@ramOld, @ramNew, 'RAM'),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('RAM', CAST(@ramNew AS INT)),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('RAM', CAST(@ramNewMax AS INT)),");
            sb.AppendLine("        dbo.GetMetricDescriptionByMetric('RAM'),");
            sb.AppendLine("        dbo.GetHintByMetricName('RAM');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("        @ord,");
            // Pressure has one figure per period, so that figure fills both the average and the
            // worst columns, and both lights rate the same value.
            sb.AppendLine("        dbo.GetMetricTextByMetricName('Pressure'),");
            sb.AppendLine("        @pressureOld,");
            sb.AppendLine("        @pressureOld,");
            sb.AppendLine("        @pressureNew,");
            sb.AppendLine("        @pressureNew,");
            sb.AppendLine("        dbo.GetTrend(@pressureOld, @pressureNew, 'Pressure'),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('Pressure', @pressureNew),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('Pressure', @pressureNew),");
            sb.AppendLine("        dbo.GetMetricDescriptionByMetric('Pressure'),");
            sb.AppendLine("        dbo.GetHintByMetricName('Pressure');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("        @ord,");
            // Here the worst columns take the minimum PLE, and the second light rates that lowest
            // value.
            sb.AppendLine("        dbo.GetMetricTextByMetricName('Ple'),");
            sb.AppendLine("        @pleOld,");
            sb.AppendLine("        @pleOldWorst,");
            sb.AppendLine("        @pleNew,");
            sb.AppendLine("        @pleNewWorst,");
            sb.AppendLine("        dbo.GetTrend(@pleOld, @pleNew, 'Ple'),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('Ple', @pleNew),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('Ple', @pleNewWorst),");
            sb.AppendLine("        dbo.GetMetricDescriptionByMetric('Ple'),");
            sb.AppendLine("        dbo.GetHintByMetricName('Ple');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            // Uptime, like pressure, has a single figure per period, repeated in both value
            // columns and both lights.
            sb.AppendLine("    dbo.GetMetricTextByMetricName('Uptime'),");
            sb.AppendLine("    @uptimeOld,");
            sb.AppendLine("    @uptimeOld,");
            sb.AppendLine("    @uptimeNew,");
            sb.AppendLine("    @uptimeNew,");
            sb.AppendLine("    dbo.GetTrend(@uptimeOld, @uptimeNew, 'Uptime'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Uptime', @uptimeNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Uptime', @uptimeNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('Uptime'),");
            sb.AppendLine("    dbo.GetHintByMetricName('Uptime');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            // Reuse values keep two decimals in the variables but lose them in the INT columns, so
            // 87.5 becomes 87.
            sb.AppendLine("    dbo.GetMetricTextByMetricName('PlanCache'),");
            sb.AppendLine("    @planCacheReuseOld,");
            sb.AppendLine("    @planCacheReuseOldWorst,");
            sb.AppendLine("    @planCacheReuseNew,");
            sb.AppendLine("    @planCacheReuseNewWorst,");
            sb.AppendLine("    dbo.GetTrend(@planCacheReuseOld, @planCacheReuseNew, 'PlanCache'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('PlanCache', CAST(@planCacheReuseNew AS INT)),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('PlanCache', CAST(@planCacheReuseNewWorst AS INT)),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('PlanCache'),");
            sb.AppendLine("    dbo.GetHintByMetricName('PlanCache');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("        @ord,");
            // The TempDB worst values are passed without rounding; like the averages, they lose
            // any fraction in the INT columns.
            sb.AppendLine("        dbo.GetMetricTextByMetricName('TempDBRead'),");
            sb.AppendLine("        ROUND(@readsTempDbOld, 2),");
            sb.AppendLine("        @readsTempDbOldMax,");
            sb.AppendLine("        ROUND(@readsTempDbNew, 2),");
            sb.AppendLine("        @readsTempDbNewMax,");
            sb.AppendLine("        dbo.GetTrend(@readsTempDbOld, @readsTempDbNew, 'TempDBRead'),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('TempDBRead', CAST(@readsTempDbNew AS INT)),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('TempDBRead', CAST(@readsTempDbNewMax AS INT)),");
            sb.AppendLine("        dbo.GetMetricDescriptionByMetric('TempDBRead'),");
            sb.AppendLine("        dbo.GetHintByMetricName('TempDBRead');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("        @ord,");
            sb.AppendLine("        dbo.GetMetricTextByMetricName('TempDBWrite'),");
            sb.AppendLine("        ROUND(@writesTempDbOld, 2),");
            sb.AppendLine("        @writesTempDbOldMax,");
            sb.AppendLine("        ROUND(@writesTempDbNew, 2),");
            sb.AppendLine("        @writesTempDbNewMax,");
            sb.AppendLine("        dbo.GetTrend(@writesTempDbOld, @writesTempDbNew, 'TempDBWrite'),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('TempDBWrite', CAST(@writesTempDbNew AS INT)),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('TempDBWrite', CAST(@writesTempDbNewMax AS INT)),");
            sb.AppendLine("        dbo.GetMetricDescriptionByMetric('TempDBWrite'),");
            sb.AppendLine("        dbo.GetHintByMetricName('TempDBWrite');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            // The file latency variables are already INT, so the CASTs to INT leave their values
            // as they are.
            sb.AppendLine("    dbo.GetMetricTextByMetricName('IO_Read'),");
            sb.AppendLine("    @readsDatabaseFilesOldAvg,");
            sb.AppendLine("    @readsDatabaseFilesOldMax,");
            sb.AppendLine("    @readsDatabaseFilesNewAvg,");
            sb.AppendLine("    @readsDatabaseFilesNewMax,");
            sb.AppendLine("    dbo.GetTrend(@readsDatabaseFilesOldAvg, @readsDatabaseFilesNewAvg, 'IO_Read'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IO_Read', CAST(@readsDatabaseFilesNewAvg AS INT)),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IO_Read', CAST(@readsDatabaseFilesNewMax AS INT)),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('IO_Read'),");
            sb.AppendLine("    dbo.GetHintByMetricName('IO_Read');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('IO_Write'),");
            sb.AppendLine("    @writesDatabaseFilesOldAvg,");
            sb.AppendLine("    @writesDatabaseFilesOldMax,");
            sb.AppendLine("    @writesDatabaseFilesNewAvg,");
            sb.AppendLine("    @writesDatabaseFilesNewMax,");
            sb.AppendLine("    dbo.GetTrend(@writesDatabaseFilesOldAvg, @writesDatabaseFilesNewAvg, 'IO_Write'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IO_Write', CAST(@writesDatabaseFilesNewAvg AS INT)),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IO_Write', CAST(@writesDatabaseFilesNewMax AS INT)),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('IO_Write'),");
            sb.AppendLine("    dbo.GetHintByMetricName('IO_Write');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            // The INT columns discard the cast to DECIMAL(10,2), and the light calls receive the
            // plain INT values.
            sb.AppendLine("    dbo.GetMetricTextByMetricName('Vss'),");
            sb.AppendLine("    CAST(@vssAvgOld AS DECIMAL(10,2)),");
            sb.AppendLine("    CAST(@vssMaxOld AS DECIMAL(10,2)),");
            sb.AppendLine("    CAST(@vssAvgNew AS DECIMAL(10,2)),");
            sb.AppendLine("    CAST(@vssMaxNew AS DECIMAL(10,2)),");
            sb.AppendLine("    dbo.GetTrend(@vssAvgOld, @vssAvgNew, 'Vss'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Vss', @vssAvgNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Vss', @vssMaxNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('Vss'),");
            sb.AppendLine("    dbo.GetHintByMetricName('Vss');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            // For fill factor, the worst is the highest stored share of indexes with a reduced
            // fill factor, and the second light rates that share.
            sb.AppendLine("    dbo.GetMetricTextByMetricName('IndexFillFactor'),");
            sb.AppendLine("    @indexFillFactorOld,");
            sb.AppendLine("    @indexFillFactorMaxOld,");
            sb.AppendLine("    @indexFillFactorNew,");
            sb.AppendLine("    @indexFillFactorMaxNew,");
            sb.AppendLine("    dbo.GetTrend(@indexFillFactorOld, @indexFillFactorNew, 'IndexFillFactor'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IndexFillFactor', @indexFillFactorNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IndexFillFactor', @indexFillFactorMaxNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('IndexFillFactor'),");
            sb.AppendLine("    dbo.GetHintByMetricName('IndexFillFactor');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('Heap'),");
            sb.AppendLine("    @heapsAvgOld,");
            sb.AppendLine("    @heapsMaxOld,");
            sb.AppendLine("    @heapsAvgNew,");
            sb.AppendLine("    @heapsMaxNew,");
            sb.AppendLine("    dbo.GetTrend(@heapsAvgOld, @heapsAvgNew, 'Heap'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Heap', @heapsAvgNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Heap', @heapsMaxNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('Heap'),");
            sb.AppendLine("    dbo.GetHintByMetricName('Heap');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('IndexMissing'),");
            sb.AppendLine("    @indexMissingOld,");
            sb.AppendLine("    @indexMissingMaxOld,");
            sb.AppendLine("    @indexMissingNew,");
            sb.AppendLine("    @indexMissingMaxNew,");
            sb.AppendLine("    dbo.GetTrend(@indexMissingOld, @indexMissingNew, 'IndexMissing'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IndexMissing', @indexMissingNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IndexMissing', @indexMissingMaxNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('IndexMissing'),");
            sb.AppendLine("    dbo.GetHintByMetricName('IndexMissing');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('IndexUnnecessary'),");
            sb.AppendLine("    CAST(@indexUnnecessaryOld AS DECIMAL(10,2)),");
            sb.AppendLine("    CAST(@indexUnnecessaryMaxOld AS DECIMAL(10,2)),");
            sb.AppendLine("    CAST(@indexUnnecessaryNew AS DECIMAL(10,2)),");
            sb.AppendLine("    CAST(@indexUnnecessaryMaxNew AS DECIMAL(10,2)),");
            sb.AppendLine("    dbo.GetTrend(@indexUnnecessaryOld, @indexUnnecessaryNew, 'IndexUnnecessary'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IndexUnnecessary', @indexUnnecessaryNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IndexUnnecessary', @indexUnnecessaryMaxNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('IndexUnnecessary'),");
            sb.AppendLine("    dbo.GetHintByMetricName('IndexUnnecessary');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('IndexDuplicates'),");
            sb.AppendLine("    @indexDuplicatesAvgOld,");
            sb.AppendLine("    @indexDuplicatesMaxOld,");
            sb.AppendLine("    @indexDuplicatesAvgNew,");
            sb.AppendLine("    @indexDuplicatesMaxNew,");
            sb.AppendLine("    dbo.GetTrend(@indexDuplicatesAvgOld, @indexDuplicatesAvgNew, 'IndexDuplicates'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IndexDuplicates', @indexDuplicatesAvgNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('IndexDuplicates', @indexDuplicatesMaxNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('IndexDuplicates'),");
            sb.AppendLine("    dbo.GetHintByMetricName('IndexDuplicates');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('Statistics'),");
            sb.AppendLine("    @statsAvgOld,");
            sb.AppendLine("    @statsMaxOld,");
            sb.AppendLine("    @statsAvgNew,");
            sb.AppendLine("    @statsMaxNew,");
            sb.AppendLine("    dbo.GetTrend(@statsAvgOld, @statsAvgNew, 'Statistics'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Statistics', @statsAvgNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Statistics', @statsMaxNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('Statistics'),");
            sb.AppendLine("    dbo.GetHintByMetricName('Statistics');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("        @ord,");
            // The wait row shows the average wait of the single type picked above. Both value
            // pairs repeat that figure, because no separate worst value is computed.
            sb.AppendLine("        dbo.GetMetricTextByMetricName('WaitStats'),");
            sb.AppendLine("        ROUND(@waitsOld, 2),");
            sb.AppendLine("        ROUND(@waitsOld, 2),");
            sb.AppendLine("        ROUND(@waitsNew, 2),");
            sb.AppendLine("        ROUND(@waitsNew, 2),");
            sb.AppendLine("        dbo.GetTrend(@waitsOld, @waitsNew, 'WaitStats'),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('WaitStats', CAST(@waitsNew AS INT)),");
            sb.AppendLine("        dbo.GetTrafficLightIndicatorStringByMetric('WaitStats', CAST(@waitsNew AS INT)),");
            sb.AppendLine("        dbo.GetMetricDescriptionByMetric('WaitStats'),");
            // Unlike the other rows, the last column comes from an explanation keyed by the
            // winning wait type and its new average, so it changes with which type won.
            sb.AppendLine("        dbo.GetWaitTypeExplanation(@waitsTopType, @waitsNew);");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            // Session averages are DECIMAL and are truncated in the INT columns, while the maxima
            // are whole session counts.
            sb.AppendLine("    dbo.GetMetricTextByMetricName('SessionsTotal'),");
            sb.AppendLine("    @sessionsTotalOld,");
            sb.AppendLine("    @sessionsTotalOldMax,");
            sb.AppendLine("    @sessionsTotalNew,");
            sb.AppendLine("    @sessionsTotalNewMax,");
            sb.AppendLine("    dbo.GetTrend(@sessionsTotalOld, @sessionsTotalNew, 'SessionsTotal'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('SessionsTotal', CAST(@sessionsTotalNew AS INT)),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('SessionsTotal', CAST(@sessionsTotalNewMax AS INT)),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('SessionsTotal'),");
            sb.AppendLine("    dbo.GetHintByMetricName('SessionsTotal');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('SessionsRunning'),");
            sb.AppendLine("    @sessionsRunningOld,");
            sb.AppendLine("    @sessionsRunningOldMax,");
            sb.AppendLine("    @sessionsRunningNew,");
            sb.AppendLine("    @sessionsRunningNewMax,");
            sb.AppendLine("    dbo.GetTrend(@sessionsRunningOld, @sessionsRunningNew, 'SessionsRunning'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('SessionsRunning', CAST(@sessionsRunningNew AS INT)),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('SessionsRunning', CAST(@sessionsRunningNewMax AS INT)),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('SessionsRunning'),");
            sb.AppendLine("    dbo.GetHintByMetricName('SessionsRunning');");
            sb.AppendLine("SET @ord = @ord +1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('Instance'),");
            sb.AppendLine("    @instanceCountOld,");
            sb.AppendLine("    @instanceCountOld,");
            sb.AppendLine("    @instanceCountNew,");
            sb.AppendLine("    @instanceCountNew,");
            sb.AppendLine("    dbo.GetTrend(@instanceCountOld, @instanceCountNew, 'Instance'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Instance', @instanceCountNew),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Instance', @instanceCountNew),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('Instance'),");
            sb.AppendLine("    dbo.GetHintByMetricName('Instance');");
            sb.AppendLine("SET @ord = @ord + 1;");
            sb.AppendLine("INSERT INTO #DashboardErgebnisse");
            sb.AppendLine("SELECT");
            sb.AppendLine("    @ord,");
            sb.AppendLine("    dbo.GetMetricTextByMetricName('Query'),");
            sb.AppendLine("    @queryOld,");
            sb.AppendLine("    @queryOldMax,");
            sb.AppendLine("    @queryNew,");
            sb.AppendLine("    @queryNewMax,");
            sb.AppendLine("    dbo.GetTrend(@queryOld, @queryNew, 'Query'),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Query', CAST(@queryNew AS INT)),");
            sb.AppendLine("    dbo.GetTrafficLightIndicatorStringByMetric('Query', CAST(@queryNewMax AS INT)),");
            sb.AppendLine("    dbo.GetMetricDescriptionByMetric('Query'),");
            sb.AppendLine("    dbo.GetHintByMetricName('Query');");
            sb.AppendLine("SET @ord = @ord + 1;");
            // The HTML branch builds one string and ends the procedure with RETURN, so a caller
            // gets either the HTML or the row set, never both.
            sb.AppendLine("IF @OutputType = 'HTML'");
            sb.AppendLine("BEGIN");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @server NVARCHAR(250);");
            // A default instance has no InstanceName, which gives just the machine name; a named
            // instance appends a backslash and its name. The doubled backslash in the C# source
            // emits a single backslash into the SQL.
            sb.AppendLine("    SELECT @server = CAST(SERVERPROPERTY('MachineName') AS NVARCHAR) + CASE WHEN SERVERPROPERTY('InstanceName') IS NULL THEN '' ELSE '\\' + CAST(SERVERPROPERTY('InstanceName') AS NVARCHAR) END;");
            sb.AppendLine("    DECLARE @HtmlDashboard NVARCHAR(MAX);");
            sb.AppendLine("    SELECT @HtmlDashboard =");
            // Every fragment ends with CHAR(13) + CHAR(10), so the HTML has Windows line breaks
            // and stays readable when saved to a file.
            sb.AppendLine("    '<!DOCTYPE html>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '<html lang=\"de\">' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '<head>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '  <meta charset=\"UTF-8\">' + CHAR(13) + CHAR(10) +");
            // The title and the heading show only the new period, day first, formatted with the
            // German culture.
            sb.AppendLine("    '  <title>PerfGuard – SQL Performance Dashboard (' +");
            sb.AppendLine("    FORMAT(@StartNew, 'dd.MM.yyyy', 'de-DE') + ' – ' + FORMAT(@EndNew, 'dd.MM.yyyy', 'de-DE') + ')</title>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '  <style>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    body { font-family: Arial, sans-serif; background: #f9f9f9; color: #333; padding: 20px; }' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    h2 { color: #2c3e50; }' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    table { border-collapse: collapse; width: 100%; font-size: 14px; margin-top: 20px; }' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    th, td { border: 1px solid #ccc; padding: 8px 10px; text-align: left; vertical-align: top; }' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    th { background-color: #e9ecef; }' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    .icon { width: 20px; height: 20px; display: inline-block; vertical-align: middle; }' + CHAR(13) + CHAR(10) +");
            // Inside the SQL string literal, each doubled single quote stands for one quote, and
            // the C# escaped double quotes become plain double quotes. The CSS thus embeds a small
            // coloured circle as inline SVG for each light class.
            sb.AppendLine("    '    .icon.red { background: url(\"data:image/svg+xml;utf8,<svg fill=''red'' xmlns=''http://www.w3.org/2000/svg'' viewBox=''0 0 16 16''><circle cx=''8'' cy=''8'' r=''8''/></svg>\") no-repeat center center; background-size: contain; }' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    .icon.yellow { background: url(\"data:image/svg+xml;utf8,<svg fill=''gold'' xmlns=''http://www.w3.org/2000/svg'' viewBox=''0 0 16 16''><circle cx=''8'' cy=''8'' r=''8''/></svg>\") no-repeat center center; background-size: contain; }' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    .icon.green { background: url(\"data:image/svg+xml;utf8,<svg fill=''green'' xmlns=''http://www.w3.org/2000/svg'' viewBox=''0 0 16 16''><circle cx=''8'' cy=''8'' r=''8''/></svg>\") no-repeat center center; background-size: contain; }' + CHAR(13) + CHAR(10) +");
            // The second and third rows of the table, the first two after the header row, get a
            // light blue background.
            sb.AppendLine("    '    table tr:nth-child(2) { background-color: #e3f2fd; } ' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '    table tr:nth-child(3) { background-color: #e3f2fd; } ' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '  </style>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '</head>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '<body>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '  <h2>PerfGuard – SQL Performance Dashboard für ' + @server + ' (' +");
            sb.AppendLine("    FORMAT(@StartNew, 'dd.MM.yyyy', 'de-DE') + ' – ' + FORMAT(@EndNew, 'dd.MM.yyyy', 'de-DE') + ')</h2>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '  <table>' + CHAR(13) + CHAR(10) +");
            // The HTML table shows only the new period's average and worst value, the light of the
            // new average, and the two text columns. The old values, the trend and the second
            // light are left out.
            sb.AppendLine("    '    <tr><th>Metrik</th><th>Ø-Wert</th><th>Schlechtester Wert</th><th>Ampel</th><th>Hinweis</th><th>Empfehlung</th></tr>' + CHAR(13) + CHAR(10) +");
            // STRING_AGG turns the qualifying result rows into one HTML table row each, joined by
            // line breaks.
            sb.AppendLine("    STRING_AGG(");
            sb.AppendLine("      '    <tr><td>' + Metrik + '</td><td>' +");
            // Each value is wrapped in ISNULL because, under default null concatenation, one NULL
            // operand makes the whole + chain NULL. STRING_AGG skips NULL inputs, so that metric's
            // row would disappear from the table.
            sb.AppendLine("      ISNULL(CAST(ErgebniswertDurchschnitt AS NVARCHAR), '') + '</td><td>' +");
            sb.AppendLine("      ISNULL(CAST(ErgebniswertSchlechtester AS NVARCHAR), '') + '</td><td>' +");
            sb.AppendLine("      '<span class=\"icon ' +");
            // Only the exact strings ROT, GELB and GRÜN map to a colour class. Any other value,
            // including NULL, leaves the span without a colour.
            sb.AppendLine("        CASE");
            sb.AppendLine("          WHEN Ampel = 'ROT' THEN 'red'");
            sb.AppendLine("          WHEN Ampel = 'GELB' THEN 'yellow'");
            sb.AppendLine("          WHEN Ampel = 'GRÜN' THEN 'green'");
            sb.AppendLine("          ELSE ''");
            sb.AppendLine("        END +");
            sb.AppendLine("      '\"></span></td><td>' +");
            sb.AppendLine("      ISNULL(Hinweis, '') + '</td><td>' + ISNULL(Empfehlung, '') + '</td></tr>',");
            sb.AppendLine("      CHAR(13) + CHAR(10)");
            sb.AppendLine("    )");
            sb.AppendLine("    + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '  </table>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '  <br>' + CHAR(13) + CHAR(10) +");
            // The footer repeats the date embedded when the script was generated.
            sb.AppendLine("    '  <footer>PerfGuard Version vom ' + FORMAT(@dateLastEdit, 'dd.MM.yyyy', 'de-DE') + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '  </footer>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '</body>' + CHAR(13) + CHAR(10) +");
            sb.AppendLine("    '</html>'");
            sb.AppendLine("FROM #DashboardErgebnisse");
            // Only rows with both text columns set reach the HTML, which drops the title, the age
            // notice and the row carrying the generation date. If no row qualifies, STRING_AGG
            // returns NULL and the whole @HtmlDashboard becomes NULL.
            sb.AppendLine("WHERE Hinweis IS NOT NULL AND Empfehlung IS NOT NULL;");
            sb.AppendLine("");
            // The single result column is named CopyToHtmlFile and holds the full page.
            sb.AppendLine("SELECT @HtmlDashboard AS CopyToHtmlFile;");
            sb.AppendLine("DROP TABLE #DashboardErgebnisse;");
            sb.AppendLine("RETURN;");
            sb.AppendLine("END");
            // Row output returns every row of the result table in Ord order, so the header rows
            // with 0 and 1 come first. The Ord column itself is not returned.
            sb.AppendLine("SELECT Metrik");
            sb.AppendLine("      ,InitialwertDurchschnitt");
            sb.AppendLine("      ,InitialwertSchlechtester");
            sb.AppendLine("      ,ErgebniswertDurchschnitt");
            sb.AppendLine("      ,ErgebniswertSchlechtester");
            sb.AppendLine("      ,Trend");
            sb.AppendLine("      ,Ampel");
            sb.AppendLine("      ,AmpelSchlechtester");
            sb.AppendLine("      ,Hinweis");
            sb.AppendLine("      ,Empfehlung");
            sb.AppendLine("FROM #DashboardErgebnisse");
            sb.AppendLine("ORDER BY Ord;");
            sb.AppendLine("DROP TABLE #DashboardErgebnisse;");
            sb.AppendLine("RETURN;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that records page life expectancy per NUMA node. Each call
        /// inserts one row for every buffer node counter, so a server with two nodes adds two rows
        /// per call, and the dashboard later averages across them. The LIKE on the object name
        /// selects the per-node counters and skips the instance-wide buffer manager counter of the
        /// same name. Within those rows, instance_name holds the node number as text.
        /// </summary>
        public static string GetPle()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE dbo.GetPle");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.PageLifeExpectancy ([NumaNode], [PleInSeconds])");
            sb.AppendLine("    SELECT instance_name AS numa_node");
            sb.AppendLine("          ,cntr_value AS page_life_expectancy_seconds");
            sb.AppendLine("    FROM sys.dm_os_performance_counters");
            sb.AppendLine("    WHERE [counter_name] = 'Page life expectancy'");
            sb.AppendLine("    AND [object_name] LIKE '%Buffer Node%';");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a purge procedure that deletes samples older than a cutoff from every telemetry
        /// table the dashboard reads; the wait type whitelist and the blacklist tables are left
        /// alone. Without an argument, the cutoff is one year before the moment of the call. The
        /// comparison is strict, so a row stamped exactly at the cutoff is kept. Each DELETE is its
        /// own statement with no surrounding transaction, so an error part way through leaves the
        /// tables before it already purged.
        /// </summary>
        public static string sp_CleanupTelemetryData()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[sp_CleanupTelemetryData]");
            sb.AppendLine("    @CutoffDate DATETIME2(0) = NULL");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    IF @CutoffDate IS NULL");
            sb.AppendLine("        SET @CutoffDate = DATEADD(YEAR, -1, GETDATE());");
            sb.AppendLine("");
            // Style 120 prints the cutoff as year-month-day hour:minute:second in an informational
            // message.
            sb.AppendLine("    PRINT 'Lösche Daten vor ' + CONVERT(NVARCHAR(20), @CutoffDate, 120);");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.Cpu");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.Heap");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.IndexDuplicates");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.IndexFillFactor");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.IndexMissing");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.IndexUnnecessary");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.Instance");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.[Io]");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.[PageLifeExpectancy]");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.PlanCache");
            sb.AppendLine("    WHERE [Date] < @CutoffDate");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.Query");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.Ram");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.RamPressure");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.[Session]");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.[Statistics]");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.TempDbIo");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.Vss");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    DELETE FROM dbo.Wait");
            sb.AppendLine("    WHERE [Date] < @CutoffDate;");
            sb.AppendLine("");
            sb.AppendLine("    PRINT 'Bereinigung abgeschlossen.';");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that counts the instances installed on the machine by
        /// reading the InstalledInstances registry value through xp_regread. The rows come into a
        /// temporary table via INSERT ... EXEC, which requires the table's column count to match
        /// the columns xp_regread returns. One row holding the count is added per call.
        /// </summary>
        public static string GetInstances()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE dbo.GetInstances");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    IF OBJECT_ID('tempdb..#Instances') IS NOT NULL");
            sb.AppendLine("        DROP TABLE #Instances;");
            sb.AppendLine("");
            sb.AppendLine("    CREATE TABLE #Instances");
            sb.AppendLine("    (");
            sb.AppendLine("        Instance_Number NVARCHAR(MAX),");
            sb.AppendLine("        Instance_Name NVARCHAR(MAX),");
            sb.AppendLine("        Data_Field NVARCHAR(MAX)");
            sb.AppendLine("    );");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO #Instances (Instance_Number, Instance_Name, Data_Field)");
            sb.AppendLine("    EXEC master.sys.xp_regread @rootkey = 'HKEY_LOCAL_MACHINE',");
            sb.AppendLine("                                   @key = 'SOFTWARE\\Microsoft\\Microsoft SQL Server',");
            sb.AppendLine("                                   @value_name = 'InstalledInstances';");
            sb.AppendLine("");
            // COUNT on a column counts only non-NULL values, so a read that yields no rows stores
            // 0.
            sb.AppendLine("    INSERT INTO dbo.Instance ([Count])");
            sb.AppendLine("    SELECT COUNT(Instance_Number) FROM #Instances;");
            sb.AppendLine("");
            sb.AppendLine("    DROP TABLE #Instances;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that records one wait type per call. It picks the type
        /// with the highest total wait time after excluding a fixed list of idle and background
        /// waits. Its average is total wait milliseconds divided by the number of waits, so 12000
        /// ms over 400 waits gives 30. The view is cumulative, so each sample covers the whole span
        /// since the counters were last cleared, not the time since the previous call.
        /// </summary>
        public static string GetWaits()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetWaits]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @WaitType NVARCHAR(100),");
            sb.AppendLine("        @AvgWaitMs INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT TOP 1");
            sb.AppendLine("        @WaitType = wait_type,");
            // NULLIF turns a zero wait count into NULL instead of a division error, and the IF
            // below then skips the insert.
            sb.AppendLine("        @AvgWaitMs = CAST(wait_time_ms * 1.0 / NULLIF(waiting_tasks_count, 0) AS INT)");
            sb.AppendLine("    FROM sys.dm_os_wait_stats");
            sb.AppendLine("    WHERE wait_type NOT IN (");
            sb.AppendLine("        'SLEEP_TASK','LAZYWRITER_SLEEP','RESOURCE_QUEUE','WAITFOR','LOGMGR_QUEUE',");
            sb.AppendLine("        'REQUEST_FOR_DEADLOCK_SEARCH','SQLTRACE_BUFFER_FLUSH','CLR_SEMAPHORE','CLR_AUTO_EVENT',");
            sb.AppendLine("        'XE_TIMER_EVENT','XE_DISPATCHER_WAIT','BROKER_RECEIVE_WAITFOR','BROKER_TASK_STOP',");
            sb.AppendLine("        'BROKER_EVENTHANDLER','DISPATCHER_QUEUE_SEMAPHORE','FT_IFTS_SCHEDULER_IDLE_WAIT',");
            sb.AppendLine("        'FT_IFTSHC_MUTEX','HADR_FILESTREAM_IOMGR_IOCOMPLETION','HADR_WORK_QUEUE',");
            sb.AppendLine("        'KSOURCE_WAKEUP','PREEMPTIVE_OS_GETPROCADDRESS','PREEMPTIVE_OS_AUTHENTICATIONOPS',");
            sb.AppendLine("        'PREEMPTIVE_OS_GENERICOPS','PREEMPTIVE_OS_WAITFORSINGLEOBJECT','WAIT_XTP_HOST_WAIT',");
            sb.AppendLine("        'SP_SERVER_DIAGNOSTICS_SLEEP'");
            sb.AppendLine("    )");
            sb.AppendLine("    ORDER BY wait_time_ms DESC;");
            sb.AppendLine("");
            sb.AppendLine("    IF @WaitType IS NOT NULL AND @AvgWaitMs IS NOT NULL");
            sb.AppendLine("    BEGIN");
            sb.AppendLine("        INSERT INTO dbo.Wait (WaitType, AvgWaitMs)");
            sb.AppendLine("        VALUES (@WaitType, @AvgWaitMs);");
            sb.AppendLine("    END");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that measures the duration of the most recent I/O freeze
        /// recorded in the current error log and stores it in seconds. Nothing is inserted when the
        /// log holds no freeze followed by a resume.
        /// </summary>
        public static string GetFreezes()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetFreezes]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @FreezeEvents TABLE (");
            sb.AppendLine("        LogDate DATETIME,");
            sb.AppendLine("        ProcessInfo NVARCHAR(32),");
            sb.AppendLine("        [Text] NVARCHAR(MAX)");
            sb.AppendLine("    );");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO @FreezeEvents");
            // Log 0 is the current log and type 1 the SQL Server error log, followed by the search
            // text, no second filter or time bounds, and newest first. INSERT ... EXEC requires
            // the three table columns to match the rows returned.
            sb.AppendLine("    EXEC xp_readerrorlog 0, 1, N'I/O', NULL, NULL, NULL, N'desc';");
            sb.AppendLine("");
            // Freeze and resume messages are numbered from the newest. A resume numbered n pairs
            // with the message numbered n + 1, the one just before it in time, so a pair forms
            // only when a freeze is directly followed by its resume.
            sb.AppendLine("    ;WITH OrderedEvents AS (");
            sb.AppendLine("        SELECT *, ROW_NUMBER() OVER (ORDER BY LogDate DESC) AS rn");
            sb.AppendLine("        FROM @FreezeEvents");
            sb.AppendLine("        WHERE [Text] LIKE 'I/O is frozen%' OR [Text] LIKE 'I/O was resumed%'");
            sb.AppendLine("    ),");
            sb.AppendLine("    LastFreeze AS (");
            sb.AppendLine("        SELECT");
            sb.AppendLine("            Freeze.LogDate AS FreezeStart,");
            // The duration is the whole number of seconds between the two log times, so a freeze
            // logged 7 seconds before its resume gives 7.
            sb.AppendLine("            CEILING(DATEDIFF(SECOND, Freeze.LogDate, Resume.LogDate)) AS FreezeSeconds");
            sb.AppendLine("        FROM OrderedEvents AS Freeze");
            sb.AppendLine("        JOIN OrderedEvents AS Resume ON Freeze.rn = Resume.rn + 1");
            sb.AppendLine("        WHERE ");
            sb.AppendLine("            Freeze.[Text] LIKE 'I/O is frozen%'");
            sb.AppendLine("            AND Resume.[Text] LIKE 'I/O was resumed%'");
            // OFFSET and FETCH keep only the newest pair. If no newer freeze has happened, a later
            // call finds the same pair and inserts its duration again.
            sb.AppendLine("        ORDER BY Freeze.LogDate DESC");
            sb.AppendLine("        OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY");
            sb.AppendLine("    )");
            sb.AppendLine("    INSERT INTO dbo.Vss (FreezeSeconds)");
            sb.AppendLine("    SELECT FreezeSeconds");
            sb.AppendLine("    FROM LastFreeze;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that records TempDB read and write latency. For each
        /// TempDB file, the stall time is divided by the operation count and truncated to whole
        /// milliseconds. AVG then takes the plain mean over the files, not weighted by traffic: 900
        /// ms over 300 reads and 500 ms over 100 reads give files of 3 and 5 and a result of 4. A
        /// file without reads yields NULL through NULLIF and is left out of the mean. The counters
        /// are cumulative since the server started.
        /// </summary>
        public static string GetTempDbIo()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetTempDbIo]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @AvgReadMs INT,");
            sb.AppendLine("        @AvgWriteMs INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT");
            sb.AppendLine("        @AvgReadMs = AVG(CAST(io_stall_read_ms * 1.0 / NULLIF(num_of_reads, 0) AS INT)),");
            sb.AppendLine("        @AvgWriteMs = AVG(CAST(io_stall_write_ms * 1.0 / NULLIF(num_of_writes, 0) AS INT))");
            sb.AppendLine("    FROM sys.dm_io_virtual_file_stats(DB_ID(N'tempdb'), NULL) vfs");
            sb.AppendLine("    JOIN sys.master_files mf ");
            sb.AppendLine("        ON mf.database_id = vfs.database_id AND mf.file_id = vfs.file_id");
            sb.AppendLine("    WHERE mf.database_id = 2;");
            sb.AppendLine("");
            // If every file lacks reads, or every file lacks writes, one average is NULL and the
            // call adds no row.
            sb.AppendLine("    IF @AvgReadMs IS NOT NULL AND @AvgWriteMs IS NOT NULL");
            sb.AppendLine("    BEGIN");
            sb.AppendLine("        INSERT INTO dbo.TempDbIo (AvgReadMs, AvgWriteMs)");
            sb.AppendLine("        VALUES (@AvgReadMs, @AvgWriteMs);");
            sb.AppendLine("    END");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that, for each database, counts statistics on user tables
        /// that are at least seven days old and have seen changes to more than a fifth of the
        /// table's rows. It then stores the mean of these counts across databases, rounded up. The
        /// cursor skips system databases, databases that are not online, snapshots, read-only
        /// databases and the distribution database.
        /// </summary>
        public static string GetStatistics()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetStatistics]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @sql NVARCHAR(MAX),");
            sb.AppendLine("        @db NVARCHAR(255),");
            sb.AppendLine("        @avg INT;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @Results TABLE (CountValue INT);");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE db_cursor CURSOR FOR");
            sb.AppendLine("    SELECT name FROM sys.databases");
            sb.AppendLine("    WHERE state = 0");
            sb.AppendLine("      AND name NOT IN ('master','model','msdb','tempdb')");
            sb.AppendLine("      AND source_database_id IS NULL");
            sb.AppendLine("      AND is_read_only = 0");
            sb.AppendLine("      AND is_distributor = 0;");
            sb.AppendLine("");
            sb.AppendLine("    OPEN db_cursor");
            sb.AppendLine("    FETCH NEXT FROM db_cursor INTO @db");
            sb.AppendLine("");
            sb.AppendLine("    WHILE @@FETCH_STATUS = 0");
            sb.AppendLine("    BEGIN");
            // The query runs as dynamic SQL because USE cannot take a variable. QUOTENAME brackets
            // the name, so names with spaces or brackets work, and the doubled quotes become
            // single quotes when the batch runs. The USE affects only that batch.
            sb.AppendLine("        SET @sql = '");
            sb.AppendLine("        USE ' + QUOTENAME(@db) + ';");
            sb.AppendLine("        SELECT ISNULL(COUNT(CASE ");
            sb.AppendLine("            WHEN sp.last_updated <= DATEADD(DAY, -7, GETDATE()) ");
            // In a table of 1000 rows, a statistic qualifies after more than 200 modifications
            // since its last update, provided that update is at least seven days old.
            sb.AppendLine("                 AND sp.modification_counter > (ISNULL(sp.rows, 0) * 0.2) ");
            sb.AppendLine("            THEN 1 END), 0)");
            sb.AppendLine("        FROM sys.stats AS st");
            sb.AppendLine("        INNER JOIN sys.objects AS t ON st.object_id = t.object_id");
            sb.AppendLine("        OUTER APPLY sys.dm_db_stats_properties(st.object_id, st.stats_id) AS sp");
            sb.AppendLine("        WHERE t.type = ''U'' AND sp.last_updated IS NOT NULL;';");
            sb.AppendLine("");
            // INSERT ... EXEC collects the single count each batch returns, giving one row per
            // database.
            sb.AppendLine("        INSERT INTO @Results");
            sb.AppendLine("        EXEC(@sql);");
            sb.AppendLine("");
            sb.AppendLine("        FETCH NEXT FROM db_cursor INTO @db");
            sb.AppendLine("    END");
            sb.AppendLine("");
            sb.AppendLine("    CLOSE db_cursor");
            sb.AppendLine("    DEALLOCATE db_cursor");
            sb.AppendLine("");
            // Multiplying by 1.0 keeps the mean fractional before CEILING, so counts of 0, 3 and 4
            // give 2.33 and store 3. With no database scanned, the mean is NULL and a NULL row is
            // inserted.
            sb.AppendLine("    SELECT @avg = CEILING(AVG(1.0 * CountValue)) FROM @Results;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO [dbo].[Statistics] (GreaterSevenDays)");
            sb.AppendLine("    VALUES (@avg);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that counts all sessions, including system sessions, and
        /// those with status running in one pass over the session view. The session running this
        /// query is itself running, so the running count is at least 1.
        /// </summary>
        public static string GetSession()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetSession]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @Total INT,");
            sb.AppendLine("        @Running INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT ");
            sb.AppendLine("        @Total = COUNT(*),");
            sb.AppendLine("        @Running = SUM(CASE WHEN status = 'running' THEN 1 ELSE 0 END)");
            sb.AppendLine("    FROM sys.dm_exec_sessions;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.Session (Total, Running)");
            sb.AppendLine("    VALUES (@Total, @Running);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that records whether the process reports low physical
        /// memory, as 0 or 1, together with the number of memory grant requests still waiting,
        /// meaning those without a grant time. COUNT always returns a number, so the pending count
        /// is 0 rather than NULL when nothing waits.
        /// </summary>
        public static string GetRamPressure()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetRamPressure]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @Pressure BIT,");
            sb.AppendLine("        @GrantsPending INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @Pressure = process_physical_memory_low");
            sb.AppendLine("    FROM sys.dm_os_process_memory;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @GrantsPending = COUNT(*)");
            sb.AppendLine("    FROM sys.dm_exec_query_memory_grants");
            sb.AppendLine("    WHERE grant_time IS NULL;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.RamPressure (Pressure, GrantsPending)");
            sb.AppendLine("    VALUES (@Pressure, @GrantsPending);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that stores the mean elapsed time per execution over all
        /// plans still in the plan cache, in whole milliseconds rounded up. The view reports
        /// microseconds, hence the division by 1000: 5,000,000 microseconds over 2,000 executions
        /// is 2.5 ms, stored as 3. Plans evicted from the cache no longer count, and an empty cache
        /// stores 0.
        /// </summary>
        public static string GetQueries()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetQueries]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @avg_ms INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @avg_ms = CEILING(");
            // The CAST to FLOAT keeps the fraction through both divisions, so CEILING rounds the
            // real value up.
            sb.AppendLine("        CAST(SUM(total_elapsed_time) AS FLOAT) / NULLIF(SUM(execution_count), 0) / 1000.0");
            sb.AppendLine("    )");
            sb.AppendLine("    FROM sys.dm_exec_query_stats");
            sb.AppendLine("    WHERE execution_count > 0;");
            sb.AppendLine("");
            sb.AppendLine("    IF @avg_ms IS NULL SET @avg_ms = 0;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.[Query] (Average)");
            sb.AppendLine("    VALUES (@avg_ms);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that stores the percentage of compiled plans used more
        /// than once, rounded up, together with the days since the server started. With 150 reused
        /// out of 400 plans the share is 37.5, and 38 is stored. An empty cache makes NULLIF return
        /// NULL, and the IF below stores 0.
        /// </summary>
        public static string GetPlanCache()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetPlanCache]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @Reuse INT,");
            sb.AppendLine("        @Uptime INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT ");
            sb.AppendLine("        @Reuse = CEILING(");
            sb.AppendLine("            (SELECT COUNT(*) * 1.0 ");
            sb.AppendLine("             FROM sys.dm_exec_cached_plans ");
            sb.AppendLine("             WHERE usecounts > 1 AND cacheobjtype = 'Compiled Plan')");
            sb.AppendLine("            /");
            sb.AppendLine("            NULLIF(");
            sb.AppendLine("                (SELECT COUNT(*) * 1.0 ");
            sb.AppendLine("                 FROM sys.dm_exec_cached_plans ");
            sb.AppendLine("                 WHERE cacheobjtype = 'Compiled Plan'), 0");
            sb.AppendLine("            ) * 100");
            sb.AppendLine("        ),");
            // DATEDIFF with DAY counts midnights crossed, so a start late the previous evening
            // already counts as 1.
            sb.AppendLine("        @Uptime = DATEDIFF(DAY, sqlserver_start_time, GETDATE())");
            sb.AppendLine("    FROM sys.dm_os_sys_info;");
            sb.AppendLine("");
            sb.AppendLine("    IF @Reuse IS NULL SET @Reuse = 0;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.PlanCache (Reuse, Uptime)");
            sb.AppendLine("    VALUES (@Reuse, @Uptime);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that measures read and write latency of user database
        /// files. For each database it computes the stall per operation, rounded up, and keeps the
        /// highest value as the maximum. It also sums the raw totals, so the stored average is
        /// weighted by traffic. For example, 5000 ms over 1000 reads and 200 ms over 10 reads give
        /// per-database values of 5 and 20. The maximum is 20, and the average is 5200 / 1010,
        /// rounded up to 6.
        /// </summary>
        public static string GetIo()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetIo]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @TotalReads BIGINT = 0,");
            sb.AppendLine("        @TotalReadStall BIGINT = 0,");
            sb.AppendLine("        @TotalWrites BIGINT = 0,");
            sb.AppendLine("        @TotalWriteStall BIGINT = 0,");
            sb.AppendLine("        @ReadsAverage INT = 0,");
            sb.AppendLine("        @WritesAverage INT = 0,");
            sb.AppendLine("        @ReadsMax INT = 0,");
            sb.AppendLine("        @WritesMax INT = 0,");
            sb.AppendLine("        @dbid INT,");
            sb.AppendLine("        @ReadsDB INT,");
            sb.AppendLine("        @WritesDB INT;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE db_cursor CURSOR FOR");
            sb.AppendLine("    SELECT database_id");
            sb.AppendLine("    FROM sys.databases");
            // Database IDs 1 to 4 are the system databases. Databases that are offline or
            // read-only, and snapshots, are skipped as well.
            sb.AppendLine("    WHERE database_id > 4 AND state = 0 AND is_read_only = 0 AND source_database_id IS NULL;");
            sb.AppendLine("");
            sb.AppendLine("    OPEN db_cursor;");
            sb.AppendLine("    FETCH NEXT FROM db_cursor INTO @dbid;");
            sb.AppendLine("");
            sb.AppendLine("    WHILE @@FETCH_STATUS = 0");
            sb.AppendLine("    BEGIN");
            sb.AppendLine("        SELECT ");
            sb.AppendLine("            @ReadsDB = CASE ");
            // The CASE turns a database whose files have no reads into 0 instead of a division by
            // zero.
            sb.AppendLine("                          WHEN SUM(num_of_reads) > 0 THEN CEILING(SUM(io_stall_read_ms * 1.0) / SUM(num_of_reads)) ");
            sb.AppendLine("                          ELSE 0 ");
            sb.AppendLine("                      END,");
            sb.AppendLine("            @WritesDB = CASE ");
            sb.AppendLine("                          WHEN SUM(num_of_writes) > 0 THEN CEILING(SUM(io_stall_write_ms * 1.0) / SUM(num_of_writes)) ");
            sb.AppendLine("                          ELSE 0 ");
            sb.AppendLine("                       END,");
            // The totals carry across loop iterations, and ISNULL keeps them from turning NULL
            // when a database contributes no file rows.
            sb.AppendLine("            @TotalReads = @TotalReads + ISNULL(SUM(num_of_reads), 0),");
            sb.AppendLine("            @TotalReadStall = @TotalReadStall + ISNULL(SUM(io_stall_read_ms), 0),");
            sb.AppendLine("            @TotalWrites = @TotalWrites + ISNULL(SUM(num_of_writes), 0),");
            sb.AppendLine("            @TotalWriteStall = @TotalWriteStall + ISNULL(SUM(io_stall_write_ms), 0)");
            sb.AppendLine("        FROM sys.dm_io_virtual_file_stats(@dbid, NULL);");
            sb.AppendLine("");
            // @ReadsMax and @WritesMax start at 0, so with no databases both maxima stay 0.
            sb.AppendLine("        IF @ReadsDB > @ReadsMax SET @ReadsMax = @ReadsDB;");
            sb.AppendLine("        IF @WritesDB > @WritesMax SET @WritesMax = @WritesDB;");
            sb.AppendLine("");
            sb.AppendLine("        FETCH NEXT FROM db_cursor INTO @dbid;");
            sb.AppendLine("    END");
            sb.AppendLine("");
            sb.AppendLine("    CLOSE db_cursor;");
            sb.AppendLine("    DEALLOCATE db_cursor;");
            sb.AppendLine("");
            sb.AppendLine("    SET @ReadsAverage = CASE ");
            sb.AppendLine("                            WHEN @TotalReads > 0 THEN CEILING(@TotalReadStall * 1.0 / @TotalReads) ");
            sb.AppendLine("                            ELSE 0 ");
            sb.AppendLine("                        END;");
            sb.AppendLine("");
            sb.AppendLine("    SET @WritesAverage = CASE ");
            sb.AppendLine("                            WHEN @TotalWrites > 0 THEN CEILING(@TotalWriteStall * 1.0 / @TotalWrites) ");
            sb.AppendLine("                            ELSE 0 ");
            sb.AppendLine("                         END;");
            sb.AppendLine("");
            // Unlike the other collectors, this one writes the Date column explicitly with the
            // current time.
            sb.AppendLine("    INSERT INTO dbo.Io (Date, ReadsAverage, WritesAverage, ReadsMax, WritesMax)");
            sb.AppendLine("    VALUES (GETDATE(), @ReadsAverage, @WritesAverage, @ReadsMax, @WritesMax);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that counts, per user database, indexes with no seeks,
        /// scans or lookups but at least one update since usage statistics were last reset. Several
        /// kinds of index are excluded: primary keys, unique constraints, disabled, heap and
        /// unnamed entries, names containing FK, system-shipped objects and blacklisted tables. The
        /// dynamic batches write the counts straight into a ## table. The mean per database is
        /// rounded up and stored with the maximum, so counts of 0, 2 and 5 give 3 and 5.
        /// </summary>
        public static string GetIndexesUnnecessary()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetIndexesUnnecessary]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @sql NVARCHAR(MAX),");
            sb.AppendLine("        @db NVARCHAR(255),");
            sb.AppendLine("        @escapedDb NVARCHAR(200);");
            sb.AppendLine("");
            // A table of this name left from an earlier run is dropped first, so the counts start
            // empty.
            sb.AppendLine("    IF OBJECT_ID('tempdb..##UnnecessaryIndexCounts') IS NOT NULL DROP TABLE ##UnnecessaryIndexCounts;");
            sb.AppendLine("");
            sb.AppendLine("    CREATE TABLE ##UnnecessaryIndexCounts (");
            sb.AppendLine("        DatabaseName NVARCHAR(128),");
            sb.AppendLine("        UnusedIndexCount INT");
            sb.AppendLine("    );");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE db_cursor CURSOR FOR");
            sb.AppendLine("    SELECT name FROM sys.databases");
            sb.AppendLine("    WHERE ");
            sb.AppendLine("        state = 0");
            sb.AppendLine("        AND name NOT IN ('master', 'model', 'msdb', 'tempdb')");
            sb.AppendLine("        AND source_database_id IS NULL");
            sb.AppendLine("        AND is_read_only = 0");
            sb.AppendLine("        AND is_distributor = 0;");
            sb.AppendLine("");
            sb.AppendLine("    OPEN db_cursor");
            sb.AppendLine("    FETCH NEXT FROM db_cursor INTO @db");
            sb.AppendLine("");
            sb.AppendLine("    WHILE @@FETCH_STATUS = 0");
            sb.AppendLine("    BEGIN");
            // The name is used in two ways: QUOTENAME makes it a bracketed identifier for USE, and
            // doubling its single quotes lets it sit inside a string literal in the generated
            // batch.
            sb.AppendLine("        SET @escapedDb = REPLACE(@db, '''', '''''');");
            sb.AppendLine("");
            sb.AppendLine("        SET @sql = '");
            sb.AppendLine("        USE ' + QUOTENAME(@db) + ';");
            sb.AppendLine("        INSERT INTO ##UnnecessaryIndexCounts (DatabaseName, UnusedIndexCount)");
            sb.AppendLine("        SELECT ");
            sb.AppendLine("            ''' + @escapedDb + ''' ,");
            sb.AppendLine("            COUNT(*)");
            sb.AppendLine("        FROM sys.indexes i");
            sb.AppendLine("        LEFT JOIN sys.dm_db_index_usage_stats us");
            // DB_ID() is evaluated inside the batch after USE, so it names the database being
            // scanned. The usage view covers the whole server, and without this condition its rows
            // for other databases would be mixed in.
            sb.AppendLine("            ON us.object_id = i.object_id AND us.index_id = i.index_id AND us.database_id = DB_ID()");
            sb.AppendLine("        JOIN sys.objects o ON o.object_id = i.object_id");
            sb.AppendLine("        WHERE ");
            sb.AppendLine("            OBJECTPROPERTY(i.object_id, ''IsUserTable'') = 1");
            sb.AppendLine("            AND i.index_id > 0");
            sb.AppendLine("            AND i.is_primary_key = 0");
            sb.AppendLine("            AND i.is_unique_constraint = 0");
            sb.AppendLine("            AND i.is_disabled = 0");
            sb.AppendLine("            AND ISNULL(us.user_seeks, 0) = 0");
            sb.AppendLine("            AND ISNULL(us.user_scans, 0) = 0");
            sb.AppendLine("            AND ISNULL(us.user_lookups, 0) = 0");
            sb.AppendLine("            AND ISNULL(us.user_updates, 0) > 0");
            sb.AppendLine("            AND i.name IS NOT NULL");
            sb.AppendLine("            AND i.name NOT LIKE ''%FK%''");
            sb.AppendLine("            AND o.is_ms_shipped = 0");
            sb.AppendLine("            AND NOT EXISTS (");
            sb.AppendLine("                SELECT 1");
            // DB_NAME() runs while the string is being built, in the database that holds this
            // procedure, so the blacklist is always read from there. Entries match by database
            // name and table name only, without a schema.
            sb.AppendLine("                FROM ' + QUOTENAME(DB_NAME()) + '.dbo.BlacklistIndexTable bl");
            sb.AppendLine("                WHERE bl.DatabaseName = ''' + @escapedDb + '''");
            sb.AppendLine("                AND bl.TableName = OBJECT_NAME(i.object_id)");
            sb.AppendLine("            );';");
            sb.AppendLine("");
            sb.AppendLine("        EXEC (@sql)");
            sb.AppendLine("        FETCH NEXT FROM db_cursor INTO @db");
            sb.AppendLine("    END");
            sb.AppendLine("");
            sb.AppendLine("    CLOSE db_cursor");
            sb.AppendLine("    DEALLOCATE db_cursor;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @avg INT, @max INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT ");
            // Each database adds exactly one row, because COUNT has no GROUP BY. With no database
            // scanned, both values are NULL and a NULL row is inserted.
            sb.AppendLine("        @avg = CEILING(AVG(CAST(UnusedIndexCount AS FLOAT))),");
            sb.AppendLine("        @max = MAX(UnusedIndexCount)");
            sb.AppendLine("    FROM ##UnnecessaryIndexCounts;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.IndexUnnecessary (Average, Max)");
            sb.AppendLine("    VALUES (@avg, @max);");
            sb.AppendLine("");
            sb.AppendLine("    DROP TABLE ##UnnecessaryIndexCounts;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that counts, per online user database, missing-index
        /// suggestions whose estimated benefit passes a threshold. It then stores the rounded-up
        /// mean and the maximum across databases. Unlike the other index collectors, its cursor
        /// does not skip read-only databases or snapshots. The missing-index views are server-wide,
        /// so each batch keeps only suggestions for DB_ID(), the database it switched to.
        /// </summary>
        public static string GetIndexesMissing()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetIndexesMissing]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @sql NVARCHAR(MAX),");
            sb.AppendLine("        @db NVARCHAR(255),");
            sb.AppendLine("        @escapedDb NVARCHAR(200);");
            sb.AppendLine("");
            sb.AppendLine("    IF OBJECT_ID('tempdb..##MissingIndexCounts') IS NOT NULL DROP TABLE ##MissingIndexCounts;");
            sb.AppendLine("");
            sb.AppendLine("    CREATE TABLE ##MissingIndexCounts (");
            sb.AppendLine("        DatabaseName NVARCHAR(128),");
            sb.AppendLine("        MissingIndexCount INT");
            sb.AppendLine("    );");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE db_cursor CURSOR FOR");
            sb.AppendLine("    SELECT name FROM sys.databases");
            sb.AppendLine("    WHERE state = 0 AND name NOT IN ('master','model','msdb','tempdb');");
            sb.AppendLine("");
            sb.AppendLine("    OPEN db_cursor");
            sb.AppendLine("    FETCH NEXT FROM db_cursor INTO @db");
            sb.AppendLine("");
            sb.AppendLine("    WHILE @@FETCH_STATUS = 0");
            sb.AppendLine("    BEGIN");
            sb.AppendLine("        SET @escapedDb = REPLACE(@db, '''', '''''');");
            sb.AppendLine("");
            sb.AppendLine("        SET @sql = '");
            sb.AppendLine("        USE ' + QUOTENAME(@db) + ';");
            sb.AppendLine("        INSERT INTO ##MissingIndexCounts (DatabaseName, MissingIndexCount)");
            sb.AppendLine("        SELECT ");
            sb.AppendLine("            ''' + @escapedDb + ''' ,");
            sb.AppendLine("            COUNT(*)");
            sb.AppendLine("        FROM sys.dm_db_missing_index_groups mig");
            sb.AppendLine("        JOIN sys.dm_db_missing_index_group_stats migs ON mig.index_group_handle = migs.group_handle");
            sb.AppendLine("        JOIN sys.dm_db_missing_index_details mid ON mig.index_handle = mid.index_handle");
            sb.AppendLine("        WHERE mid.database_id = DB_ID()");
            // The score is average cost times average impact times the number of seeks and scans.
            // Cost 50, impact 80 and 300 seeks give 1,200,000, which is above the threshold.
            sb.AppendLine("          AND (migs.avg_total_user_cost * migs.avg_user_impact) * ");
            sb.AppendLine("              (migs.user_seeks + migs.user_scans) > 1000000;';");
            sb.AppendLine("");
            sb.AppendLine("        EXEC (@sql)");
            sb.AppendLine("        FETCH NEXT FROM db_cursor INTO @db");
            sb.AppendLine("    END");
            sb.AppendLine("");
            sb.AppendLine("    CLOSE db_cursor");
            sb.AppendLine("    DEALLOCATE db_cursor;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @avg INT, @max INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT ");
            sb.AppendLine("        @avg = CEILING(AVG(CAST(MissingIndexCount AS FLOAT))),");
            sb.AppendLine("        @max = MAX(MissingIndexCount)");
            sb.AppendLine("    FROM ##MissingIndexCounts;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.IndexMissing (Average, Max)");
            sb.AppendLine("    VALUES (@avg, @max);");
            sb.AppendLine("");
            sb.AppendLine("    DROP TABLE ##MissingIndexCounts;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that stores, per online user database, the percentage of
        /// named indexes on user tables whose fill factor is between 1 and 99. It then stores the
        /// mean and the maximum of those percentages. Fill factors 0 and 100 both mean full pages
        /// and are not counted. The batch reaches each database through three-part names instead of
        /// USE, and runs through sp_executesql.
        /// </summary>
        public static string GetIndexFillFactor()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE dbo.GetIndexFillFactor");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            // A ##Results table left from an earlier run is dropped first, so only this run's
            // databases are averaged.
            sb.AppendLine("    IF OBJECT_ID('tempdb..##Results') IS NOT NULL DROP TABLE ##Results;");
            sb.AppendLine("    CREATE TABLE ##Results (");
            sb.AppendLine("        DbName SYSNAME,");
            sb.AppendLine("        [Percent] INT");
            sb.AppendLine("    );");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @dbName SYSNAME, @sql NVARCHAR(MAX);");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE db_cursor CURSOR FOR");
            sb.AppendLine("    SELECT name FROM sys.databases");
            sb.AppendLine("    WHERE state_desc = 'ONLINE'");
            sb.AppendLine("      AND name NOT IN ('master', 'model', 'msdb', 'tempdb');");
            sb.AppendLine("");
            sb.AppendLine("    OPEN db_cursor;");
            sb.AppendLine("    FETCH NEXT FROM db_cursor INTO @dbName;");
            sb.AppendLine("");
            sb.AppendLine("    WHILE @@FETCH_STATUS = 0");
            sb.AppendLine("    BEGIN");
            sb.AppendLine("        SET @sql = '");
            sb.AppendLine("        DECLARE @cntAll INT, @cntFiltered INT;");
            sb.AppendLine("");
            sb.AppendLine("        SELECT @cntAll = COUNT(*)");
            sb.AppendLine("        FROM ' + QUOTENAME(@dbName) + '.sys.indexes i");
            sb.AppendLine("        JOIN ' + QUOTENAME(@dbName) + '.sys.objects o ON i.object_id = o.object_id");
            sb.AppendLine("        WHERE o.type = ''U'' AND i.name IS NOT NULL;");
            sb.AppendLine("");
            sb.AppendLine("        SELECT @cntFiltered = COUNT(*)");
            sb.AppendLine("        FROM ' + QUOTENAME(@dbName) + '.sys.indexes i");
            sb.AppendLine("        JOIN ' + QUOTENAME(@dbName) + '.sys.objects o ON i.object_id = o.object_id");
            sb.AppendLine("        WHERE i.fill_factor > 0 AND i.fill_factor < 100");
            sb.AppendLine("          AND o.type = ''U''");
            sb.AppendLine("          AND i.name IS NOT NULL;");
            sb.AppendLine("");
            sb.AppendLine("        INSERT INTO ##Results (DbName, [Percent])");
            sb.AppendLine("        SELECT ''' + REPLACE(@dbName, '''', '''''') + ''' ,");
            // Integer division truncates, so 3 of 8 indexes give 300 / 8 = 37. A database without
            // named user indexes counts as 0.
            sb.AppendLine("               CASE WHEN @cntAll = 0 THEN 0 ELSE (@cntFiltered * 100) / @cntAll END;';");
            sb.AppendLine("");
            sb.AppendLine("        EXEC sp_executesql @sql;");
            sb.AppendLine("        FETCH NEXT FROM db_cursor INTO @dbName;");
            sb.AppendLine("    END");
            sb.AppendLine("");
            sb.AppendLine("    CLOSE db_cursor;");
            sb.AppendLine("    DEALLOCATE db_cursor;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @avg INT, @max INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT ");
            // The mean is truncated by the INT cast, not rounded up as in several other
            // collectors, so 37 and 40 give 38.5 and store 38.
            sb.AppendLine("        @avg = CAST(AVG(CAST([Percent] AS FLOAT)) AS INT),");
            sb.AppendLine("        @max = MAX([Percent])");
            sb.AppendLine("    FROM ##Results;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.IndexFillFactor (Average, Max)");
            sb.AppendLine("    VALUES (@avg, @max);");
            sb.AppendLine("");
            sb.AppendLine("    DROP TABLE ##Results;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that finds pairs of indexes on the same table with
        /// identical key columns and identical included columns, leaving out primary keys and
        /// unique constraints. For each database it divides the number of duplicate pairs by the
        /// number of tables that have any, using integer division. A table with three identical
        /// indexes forms three pairs, and one with a single pair adds one, so 4 pairs over 2 tables
        /// give 2. The procedure's #Counts table is visible to the dynamic batches it runs.
        /// </summary>
        public static string GetIndexDuplicates()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetIndexDuplicates]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @sql NVARCHAR(MAX),");
            sb.AppendLine("        @db NVARCHAR(255);");
            sb.AppendLine("");
            sb.AppendLine("    CREATE TABLE #Counts (AverageDuplicateCount INT);");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE db_cursor CURSOR FOR");
            sb.AppendLine("    SELECT name FROM sys.databases");
            sb.AppendLine("    WHERE state = 0");
            sb.AppendLine("      AND name NOT IN ('master','model','msdb','tempdb')");
            sb.AppendLine("      AND source_database_id IS NULL");
            sb.AppendLine("      AND is_read_only = 0");
            sb.AppendLine("      AND is_distributor = 0;");
            sb.AppendLine("");
            sb.AppendLine("    OPEN db_cursor");
            sb.AppendLine("    FETCH NEXT FROM db_cursor INTO @db");
            sb.AppendLine("");
            sb.AppendLine("    WHILE @@FETCH_STATUS = 0");
            sb.AppendLine("    BEGIN");
            sb.AppendLine("        SET @sql = '");
            sb.AppendLine("        USE ' + QUOTENAME(@db) + ';");
            sb.AppendLine("        BEGIN");
            sb.AppendLine("            WITH IndexDefinition AS (");
            sb.AppendLine("                SELECT ");
            sb.AppendLine("                    i.object_id,");
            sb.AppendLine("                    i.index_id,");
            sb.AppendLine("                    (");
            // Indexes are compared by these comma-joined strings of column_id values, key columns
            // in key order and included columns by column id, separately.
            sb.AppendLine("                        SELECT STRING_AGG(CAST(column_id AS VARCHAR), '','') WITHIN GROUP (ORDER BY key_ordinal)");
            sb.AppendLine("                        FROM sys.index_columns ic");
            sb.AppendLine("                        WHERE ic.object_id = i.object_id ");
            sb.AppendLine("                          AND ic.index_id = i.index_id ");
            sb.AppendLine("                          AND ic.is_included_column = 0");
            sb.AppendLine("                    ) AS KeyColumns,");
            sb.AppendLine("                    (");
            sb.AppendLine("                        SELECT STRING_AGG(CAST(column_id AS VARCHAR), '','') WITHIN GROUP (ORDER BY column_id)");
            sb.AppendLine("                        FROM sys.index_columns ic");
            sb.AppendLine("                        WHERE ic.object_id = i.object_id ");
            sb.AppendLine("                          AND ic.index_id = i.index_id ");
            sb.AppendLine("                          AND ic.is_included_column = 1");
            sb.AppendLine("                    ) AS IncludeColumns");
            sb.AppendLine("                FROM sys.indexes i");
            sb.AppendLine("                JOIN sys.objects o ON i.object_id = o.object_id");
            sb.AppendLine("                WHERE o.type = ''U''");
            sb.AppendLine("                  AND i.is_primary_key = 0 ");
            sb.AppendLine("                  AND i.is_unique_constraint = 0");
            sb.AppendLine("            ),");
            sb.AppendLine("            Duplicates AS (");
            sb.AppendLine("                SELECT ");
            sb.AppendLine("                    d1.object_id");
            sb.AppendLine("                FROM IndexDefinition d1");
            sb.AppendLine("                JOIN IndexDefinition d2");
            sb.AppendLine("                  ON d1.object_id = d2.object_id");
            // Requiring the lower index_id first counts each pair once. A heap row in sys.indexes
            // has no key columns, so its list is NULL and never equals another list.
            sb.AppendLine("                 AND d1.index_id < d2.index_id");
            sb.AppendLine("                 AND d1.KeyColumns = d2.KeyColumns");
            // ISNULL treats two indexes without included columns as equal, which a plain
            // comparison of two NULLs would not.
            sb.AppendLine("                 AND ISNULL(d1.IncludeColumns, '''') = ISNULL(d2.IncludeColumns, '''')");
            sb.AppendLine("            )");
            sb.AppendLine("            INSERT INTO #Counts (AverageDuplicateCount)");
            sb.AppendLine("            SELECT ");
            sb.AppendLine("                CASE ");
            // The aggregate has no GROUP BY, so every database adds exactly one row, which is 0
            // when it has no duplicates.
            sb.AppendLine("                    WHEN COUNT(DISTINCT object_id) > 0 ");
            sb.AppendLine("                    THEN COUNT(*) / COUNT(DISTINCT object_id) ");
            sb.AppendLine("                    ELSE 0 ");
            sb.AppendLine("                END");
            sb.AppendLine("            FROM Duplicates;");
            sb.AppendLine("        END';");
            sb.AppendLine("");
            sb.AppendLine("        EXEC(@sql);");
            sb.AppendLine("        FETCH NEXT FROM db_cursor INTO @db");
            sb.AppendLine("    END");
            sb.AppendLine("");
            sb.AppendLine("    CLOSE db_cursor");
            sb.AppendLine("    DEALLOCATE db_cursor");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.IndexDuplicates (Average, Max)");
            sb.AppendLine("    SELECT ");
            sb.AppendLine("        CAST(AVG(CAST(AverageDuplicateCount AS FLOAT)) AS INT),");
            sb.AppendLine("        MAX(AverageDuplicateCount)");
            sb.AppendLine("    FROM #Counts;");
            sb.AppendLine("");
            sb.AppendLine("    DROP TABLE #Counts;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that lists, per user database, tables without a clustered
        /// index and removes those named in BlackListHeapTable. It then stores the mean number of
        /// heaps per scanned database and the largest count in any one database. The mean divides
        /// by every scanned database, including those without heaps, using integer division, so 7
        /// heaps across 3 databases give 2.
        /// </summary>
        public static string GetHeaps()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE dbo.GetHeaps");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @db SYSNAME;");
            sb.AppendLine("    DECLARE @sql NVARCHAR(MAX);");
            sb.AppendLine("    DECLARE @HeapsCount INT = 0;");
            sb.AppendLine("    DECLARE @DatabaseCount INT = 0;");
            sb.AppendLine("    DECLARE @AverageHeapsPerDatabase INT = 0;");
            sb.AppendLine("    DECLARE @MaxHeapsPerDatabase INT = 0;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @Heaps TABLE (");
            sb.AppendLine("        [DbName] NVARCHAR(128),");
            sb.AppendLine("        [TableName] NVARCHAR(128)");
            sb.AppendLine("    );");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @HeapsPerDb TABLE (");
            sb.AppendLine("        [DbName] NVARCHAR(128),");
            sb.AppendLine("        HeapCount INT");
            sb.AppendLine("    );");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE db_cursor CURSOR FOR");
            sb.AppendLine("    SELECT name");
            sb.AppendLine("    FROM sys.databases");
            sb.AppendLine("    WHERE state = 0");
            sb.AppendLine("      AND name NOT IN ('master', 'model', 'msdb', 'tempdb')");
            sb.AppendLine("      AND source_database_id IS NULL");
            sb.AppendLine("      AND is_read_only = 0");
            sb.AppendLine("      AND is_distributor = 0;");
            sb.AppendLine("");
            sb.AppendLine("    OPEN db_cursor;");
            sb.AppendLine("    FETCH NEXT FROM db_cursor INTO @db;");
            sb.AppendLine("");
            sb.AppendLine("    WHILE @@FETCH_STATUS = 0");
            sb.AppendLine("    BEGIN");
            sb.AppendLine("        SET @sql = '");
            sb.AppendLine("        SELECT ");
            // The database name goes into the batch as a literal with its quotes doubled, so every
            // returned row names its database. QUOTENAME is used where the name stands as an
            // identifier in the three-part names.
            sb.AppendLine("            ''' + REPLACE(@db, '''', '''''') + ''' AS [DbName],");
            sb.AppendLine("            t.name AS [TableName]");
            sb.AppendLine("        FROM ' + QUOTENAME(@db) + '.sys.tables t");
            sb.AppendLine("        INNER JOIN ' + QUOTENAME(@db) + '.sys.schemas s ON t.schema_id = s.schema_id");
            sb.AppendLine("        WHERE NOT EXISTS (");
            sb.AppendLine("            SELECT 1");
            sb.AppendLine("            FROM ' + QUOTENAME(@db) + '.sys.indexes i");
            // Index type 1 is a clustered rowstore index; a table without one is listed.
            sb.AppendLine("            WHERE i.object_id = t.object_id AND i.type = 1");
            sb.AppendLine("        );';");
            sb.AppendLine("");
            sb.AppendLine("        INSERT INTO @Heaps ([DbName], [TableName])");
            sb.AppendLine("        EXEC(@sql);");
            sb.AppendLine("");
            sb.AppendLine("        INSERT INTO @HeapsPerDb ([DbName], HeapCount)");
            // This count is taken before the blacklist is applied and is recomputed after the
            // loop.
            sb.AppendLine("        SELECT @db, COUNT(*)");
            sb.AppendLine("        FROM @Heaps");
            sb.AppendLine("        WHERE [DbName] = @db;");
            sb.AppendLine("");
            sb.AppendLine("        SET @DatabaseCount += 1;");
            sb.AppendLine("        FETCH NEXT FROM db_cursor INTO @db;");
            sb.AppendLine("    END");
            sb.AppendLine("");
            sb.AppendLine("    CLOSE db_cursor;");
            sb.AppendLine("    DEALLOCATE db_cursor;");
            sb.AppendLine("");
            // Blacklist entries match on database and table name, without a schema.
            sb.AppendLine("    DELETE h");
            sb.AppendLine("    FROM @Heaps h");
            sb.AppendLine("    JOIN dbo.BlackListHeapTable b");
            sb.AppendLine("      ON b.[Database] = h.[DbName]");
            sb.AppendLine("     AND b.[Table] = h.[TableName];");
            sb.AppendLine("");
            // The per-database counts are taken again without the blacklisted heaps.
            sb.AppendLine("    UPDATE p SET HeapCount = (SELECT COUNT(*) FROM @Heaps h WHERE h.[DbName] = p.[DbName])");
            sb.AppendLine("    FROM @HeapsPerDb p;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @HeapsCount = COUNT(*) FROM @Heaps;");
            sb.AppendLine("");
            // With no database scanned, the average stays 0, and MAX over the empty table variable
            // leaves the maximum NULL.
            sb.AppendLine("    IF @DatabaseCount > 0");
            sb.AppendLine("        SET @AverageHeapsPerDatabase = @HeapsCount / @DatabaseCount;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @MaxHeapsPerDatabase = MAX(HeapCount)");
            sb.AppendLine("    FROM @HeapsPerDb;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.Heap (Average, Max)");
            sb.AppendLine("    VALUES (@AverageHeapsPerDatabase, @MaxHeapsPerDatabase);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that stores how much of the machine's physical memory is
        /// in use by all processes, as a whole percentage truncated toward zero. With 32 GB total
        /// and 8 GB available, the value is 75.
        /// </summary>
        public static string GetRamPercentageUsed()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetRamPercentageUsed]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @PercentageUsedServer INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @PercentageUsedServer =");
            sb.AppendLine("        CAST(100.0 * (total_physical_memory_kb - available_physical_memory_kb) / total_physical_memory_kb AS INT)");
            sb.AppendLine("    FROM sys.dm_os_sys_memory;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.Ram (PercentageUsedServer)");
            sb.AppendLine("    VALUES (@PercentageUsedServer);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Returns a collector procedure that stores total machine CPU use from the newest
        /// scheduler monitor record, as 100 minus the idle percentage, so an idle value of 85 gives
        /// 15. The record is held as text and cast to XML to read the value, and the LIKE keeps
        /// only records with a system health section. If no record is found, the variable stays
        /// NULL and a NULL row is inserted.
        /// </summary>
        public static string GetCpuPercentageUsed()
        {
            var sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER PROCEDURE [dbo].[GetCpuPercentageUsed]");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    SET NOCOUNT ON;");
            sb.AppendLine("");
            sb.AppendLine("    DECLARE @PercentageUsedServer INT;");
            sb.AppendLine("");
            sb.AppendLine("    SELECT TOP 1");
            sb.AppendLine("        @PercentageUsedServer = 100 - CAST(x.XmlRecord.value('(./Record/SchedulerMonitorEvent/SystemHealth/SystemIdle)[1]', 'INT') AS INT)");
            sb.AppendLine("    FROM sys.dm_os_ring_buffers AS rb");
            sb.AppendLine("    CROSS APPLY (SELECT CAST(rb.record AS XML) AS XmlRecord) AS x");
            sb.AppendLine("    WHERE rb.ring_buffer_type = N'RING_BUFFER_SCHEDULER_MONITOR'");
            sb.AppendLine("      AND rb.record LIKE '%<SystemHealth>%'");
            sb.AppendLine("    ORDER BY rb.timestamp DESC;");
            sb.AppendLine("");
            sb.AppendLine("    INSERT INTO dbo.Cpu (PercentageUsedServer)");
            sb.AppendLine("    VALUES (@PercentageUsedServer);");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        /// <summary>
        /// Pairs each procedure name, without schema, with its generated script, listed with the
        /// dashboard first. As a static readonly field, it is filled once by calling every
        /// generator method. readonly stops the field from being reassigned, but entries can still
        /// be added to or removed from the list.
        /// </summary>
        public static readonly List<DatabaseObjectInfo> GetStoredProcedures = new List<DatabaseObjectInfo>()
            {
                new DatabaseObjectInfo("PerfGuardDashboard", PerfGuardDashboard()),
                new DatabaseObjectInfo("GetPle", GetPle()),
                new DatabaseObjectInfo("sp_CleanupTelemetryData", sp_CleanupTelemetryData()),
                new DatabaseObjectInfo("GetInstances", GetInstances()),
                new DatabaseObjectInfo("GetWaits", GetWaits()),
                new DatabaseObjectInfo("GetFreezes", GetFreezes()),
                new DatabaseObjectInfo("GetTempDbIo", GetTempDbIo()),
                new DatabaseObjectInfo("GetStatistics", GetStatistics()),
                new DatabaseObjectInfo("GetSession", GetSession()),
                new DatabaseObjectInfo("GetRamPressure", GetRamPressure()),
                new DatabaseObjectInfo("GetQueries", GetQueries()),
                new DatabaseObjectInfo("GetPlanCache", GetPlanCache()),
                new DatabaseObjectInfo("GetIo", GetIo()),
                new DatabaseObjectInfo("GetIndexesUnnecessary", GetIndexesUnnecessary()),
                new DatabaseObjectInfo("GetIndexesMissing", GetIndexesMissing()),
                new DatabaseObjectInfo("GetIndexFillFactor", GetIndexFillFactor()),
                new DatabaseObjectInfo("GetIndexDuplicates", GetIndexDuplicates()),
                new DatabaseObjectInfo("GetHeaps", GetHeaps()),
                new DatabaseObjectInfo("GetRamPercentageUsed", GetRamPercentageUsed()),
                new DatabaseObjectInfo("GetCpuPercentageUsed", GetCpuPercentageUsed())
            };
    }
}
