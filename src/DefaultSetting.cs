/*
 * Builds T-SQL seed scripts as strings for three tables: threshold rows for performance metrics, a
 * list of table names per database, and a list of wait types. Each builder method appends fixed
 * statements to a StringBuilder and returns the text, without reading any input at run time. The
 * GetDefaults list calls all three builders once, when the class is first used, and pairs each
 * script with a label. Each script can be run again: its inserts are guarded by existence checks,
 * so a rerun against a seeded database adds only what is missing and leaves existing rows as they
 * are.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UI.Setup {
    /// <summary>
    /// The builders keep no state, so each can be called any number of times and returns a new copy
    /// of the same text; GetDefaults is the only field.
    /// </summary>
    public static class DefaultSetting {

        public static string PerformanceThresholds() {
            // The builder collects the script piece by piece; AppendLine ends each piece with a
            // newline, so consecutive statements stay apart in the returned text.
            var ph = new StringBuilder();

            // @id assigns Ids by position. Each block checks and inserts at the current value and
            // then adds one, whether or not its insert ran, so a row's Id depends only on how many
            // blocks come before it.
            ph.AppendLine("DECLARE @id AS INT = 1;");
            // Writing explicit values into the Id identity column needs IDENTITY_INSERT on for
            // this table, and SQL Server allows that for only one table per session at a time.
            ph.AppendLine("SET IDENTITY_INSERT [dbo].[PerformanceThresholds] ON;");

            // Without BEGIN and END, the IF covers only the INSERT that follows, so the SET after
            // it runs every time. A row that already has this Id keeps its values even if they
            // differ from the ones written here, so edited thresholds survive a rerun.
            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            // The N prefix makes these Unicode literals, so umlauts and the ≥ sign are kept. The
            // Description text states the bands, with ROT meaning red and GELB yellow: with yellow
            // 70 and red 85, a CPU reading of 75 is yellow by that text and 90 is red. An
            // apostrophe inside any of these literals has to be written twice.
            ph.AppendLine("VALUES (@id, N'CPU', N'CPU-Auslastung (%)', 70, 85, N'ROT ≥ 85, GELB ≥ 70', N'CPU-Auslastung prüfen. Hohe Werte deuten auf rechenintensive Prozesse oder fehlende Indizes hin.');");
            // New thresholds belong at the end of the method. Suppose a block is inserted at
            // position 5: every later row moves up one Id. On a database that already holds Ids 1
            // to 22, blocks 5 to 22 then find their Ids taken and are skipped. Only the former
            // last row is added, as Id 23, and the new metric never appears.
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'RAM', N'RAM-Auslastung (%)', 81, 90, N'ROT ≥ 90, GELB ≥ 81', N'RAM prüfen. Speicherengpässe verursachen hohe I/O-Last und führen zu Performanzproblemen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'IO_Read', N'Lesen Datenbankdateien (Millisekunden)', 10, 20, N'ROT ≥ 20, GELB ≥ 10', N'I/O-Latenz zu hoch. Überprüfe Storage, Autogrowth-Ereignisse und große Abfragen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'IO_Write', N'Schreiben Datenbankdateien (Millisekunden)', 10, 20, N'ROT ≥ 20, GELB ≥ 10', N'I/O-Latenz zu hoch. Überprüfe Storage, Autogrowth-Ereignisse und unnötige Indizes.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'TempDBRead', N'Lesen TempDB (Millisekunden)', 10, 20, N'ROT ≥ 20, GELB ≥ 10', N'TempDB-Leselatenz prüfen. Mehr Dateien und schneller Storage können helfen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'TempDBWrite', N'Schreiben TempDB (Millisekunden)', 10, 20, N'ROT ≥ 20, GELB ≥ 10', N'TempDB-Schreiblatenz hoch. Autogrowth verhindern, SSD einsetzen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'WaitStats', N'Wartestatistiken (Millisekunden)', 10, 20, N'ROT ≥ 20, GELB ≥ 10', N'Wait-Typen analysieren. Hohe Waits deuten auf Systemengpässe oder Blockierungen hin.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'Pressure', N'RAM-Pressure (J/N), Grants (J/N) ', 1, 11, N'ROT ≥ 2, GELB ≥ 1', N'RAM-Druck entsteht durch hohe Memory-Grants oder Sorts. Mehr RAM und Query-Tuning empfohlen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'SessionsTotal', N'Sitzungen-Gesamt', 100, 250, N'ROT ≥ 250, GELB ≥ 100', N'.NET-Verbindungen schließen (using-Statement nutzen). Application-Pooling prüfen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'SessionsRunning', N'Sitzungen-Aktiv', 30, 80, N'ROT ≥ 80, GELB ≥ 30', N'Bei anhaltend hoher CPU-Last einzelne Datenbanken emigrieren.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'Query', N'Query-Dauer (Millisekunden)', 1000, 5000, N'ROT ≥ 5000, GELB ≥ 1000', N'Queries optimieren per sys.dm_exec_query_stats. Ggbf. fehlende Indizes anlegen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'IndexMissing', N'Max. fehlende Indizes pro Datenbank', 5, 10, N'ROT ≥ 10, GELB ≥ 5', N'Fehlende Indizes anlegen. Auszuschließende Indizes in Blacklist aufnehmen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'IndexUnnecessary', N'Max. unnötige Indizes pro Datenbank', 5, 10, N'ROT ≥ 10, GELB ≥ 5', N'Unnötige Indizes prüfen und entfernen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'Statistics', N'Veraltete Statistiken pro Datenbank', 5, 10, N'ROT ≥ 10, GELB ≥ 5', N'Wartungspläne prüfen. Statistiken für ausgewählte Datenbanken häufiger aktualisieren.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint])");
            ph.AppendLine("VALUES (@id, N'IndexDuplicates', N'Index-Duplikate pro Datenbank', 3, 6, N'ROT ≥ 6, GELB ≥ 3', N'Indizes konsolidieren. Häufiger genutzten Index beibehalten, evtl. umbenennen.');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            // From here on the column list includes InverseLogic. The earlier inserts leave it
            // out, so those rows get whatever the table provides for that column.
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint], [InverseLogic])");
            // InverseLogic 1 marks a metric where lower values are worse, which is why yellow 80
            // is above red 50 here. The description reads ROT < 50, GELB < 80, so a reuse rate of
            // 60 falls in the yellow band and 40 in the red.
            ph.AppendLine("VALUES (@id, N'PlanCache', N'Execution-Plan-Cache-Wiederverwendung (%)', 80, 50, N'ROT < 50, GELB < 80', N'Server nicht wiederholt neustarten. Queries optimieren.', 1);");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint], [InverseLogic])");
            // Uptime is inverted in the same way: by its description, under 14 days is yellow and
            // under 7 is red.
            ph.AppendLine("VALUES (@id, N'Uptime', N'Uptime (Tage)', 14, 7, N'ROT < 7, GELB < 14', N'Ausführungspläne werden bei jedem Neustart verworfen. Geringe Uptime führt zu schlechten Plänen.', 1);");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint], [InverseLogic])");
            // Heap sets InverseLogic to 0 explicitly, so it uses the normal direction, where
            // yellow 3 sits below red 5.
            ph.AppendLine("VALUES (@id, N'Heap', N'Heaps pro Datenbank', 3, 5, N'ROT >= 5, GELB >= 3', N'Tabellen benötigen Clustered Index (Primärschlüssel); sonst drastische Performanz-Probleme.', 0);");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint], [InverseLogic])");
            ph.AppendLine("VALUES (@id, N'IndexFillFactor', N'Indizes mit Füllfaktor < 100% pro Datenbank (%)', 10, 30, N'ROT ≥ 30, GELB ≥ 10', N'Füllfaktor für Indizes serverweit auf 100 setzen. Index-Rebuilds ausführen.', 0);");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint], [InverseLogic])");
            ph.AppendLine("VALUES (@id, N'Vss', N'Freezes pro VSS-Backup (Sekunden)', 5, 10, N'ROT ≥ 10, GELB ≥ 5', N'Datendateien auf mehrere Storage-Volumes verteilen. Niemals mehr als 35 Datenbanken pro Volume zeitgleich sichern.', 0);");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint], [InverseLogic])");
            // Yellow and red are both 2, and the description names only a red level. By that text,
            // a count of 2 or more goes straight to red, with no yellow band in between.
            ph.AppendLine("VALUES (@id, N'Instance', N'SQL Server Instanzen', 2, 2, N'ROT ≥ 2', N'Instanzen auflösen. Das Verwalten mehrerer Instanzen auf einem gemeinsamen Windows Server verschlechtert die Performanz.', 0);");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[PerformanceThresholds] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[PerformanceThresholds] ([Id],[MetricName],[MetricText],[YellowThreshold],[RedThreshold],[Description],[Hint], [InverseLogic])");
            // The widest inverted range: by the description, a page life expectancy below 5000
            // seconds is yellow and below 300 is red.
            ph.AppendLine("VALUES (@id, N'Ple', N'Page Life Expectancy (Sekunden)', 5000, 300, N'ROT < 300, GELB < 5000', N'RAM erweitern || Indizes prüfen || Abfragen optimieren || NUMA-Konfiguration prüfen', 1);");
            ph.AppendLine("SET @id = @id + 1;");

            // Turning the option off frees it, so another table in the same session can have
            // IDENTITY_INSERT switched on.
            ph.AppendLine("SET IDENTITY_INSERT [dbo].[PerformanceThresholds] OFF;");
            // The returned text starts with the DECLARE and ends with this OFF statement, ready to
            // be run as one command.
            return ph.ToString();
        }


        /// <summary>
        /// Returns a batch that seeds 18 rows with Ids 1 through 18, each pairing the current
        /// database with a table name. The names include this file's own target tables:
        /// PerformanceThresholds, BlacklistHeapTable and WhiteListWaitType. The Id guard and
        /// numbering by position work as in PerformanceThresholds, so new names also belong at the
        /// end.
        /// </summary>
        public static string BlackListHeapTable() {
            var ph = new StringBuilder();
            // DB_NAME() with no argument returns the database the batch runs in. Every row
            // therefore records the database where the script ran, not a fixed name.
            ph.AppendLine("DECLARE @DatabaseName SYSNAME = DB_NAME();");
            ph.AppendLine("DECLARE @id INT = 1;");
            // Explicit Ids again need IDENTITY_INSERT on for this table, under the same rule of
            // one such table per session.
            ph.AppendLine("SET IDENTITY_INSERT [dbo].[BlacklistHeapTable] ON;");

            // If Id 1 is already taken, that row keeps whatever database and table it holds, even
            // if they differ from the pair given here.
            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'BlacklistHeapTable');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'BlacklistIndexTable');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'Cpu');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'Heap');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'IndexDuplicates');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'IndexUnnecessary');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'InstanceLinkedServerConfig');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'Io');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'PerformanceThresholds');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'PlanCache');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'Query');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'Ram');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'RamPressure');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'Session');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'StatisticsToBeRefreshed');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'TempDbIo');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'Wait');");
            ph.AppendLine("SET @id = @id + 1;");

            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM [dbo].[BlacklistHeapTable] WHERE [Id] = @id)");
            ph.AppendLine("INSERT INTO [dbo].[BlacklistHeapTable] ([Id], [Database], [Table])");
            ph.AppendLine("VALUES (@id, @DatabaseName, N'WhiteListWaitType');");
            // This last increment leaves @id at 19, and nothing reads it afterwards.
            ph.AppendLine("SET @id = @id + 1;");
            return ph.ToString();
        }

        /// <summary>
        /// Returns a batch that fills the wait-type list with nine names. It supplies no Id, so
        /// IDENTITY_INSERT plays no part.
        /// </summary>
        public static string WhiteListWaitType() {
            var ph = new StringBuilder();
            // Unlike the other two scripts, this guard checks whether the table has any row at
            // all; if even one wait type is present, nothing is inserted. Rows deleted by hand are
            // therefore not restored on a rerun, and a name added to this list reaches only
            // databases whose table is still empty.
            ph.AppendLine("IF NOT EXISTS (SELECT 1 FROM dbo.WhiteListWaitType)");
            ph.AppendLine("BEGIN");
            // The nine rows go in through one multi-row VALUES statement, so they are inserted as
            // a single statement. BEGIN and END keep that INSERT under the IF.
            ph.AppendLine("    INSERT INTO dbo.WhiteListWaitType (WaitType)");
            ph.AppendLine("    VALUES ");
            ph.AppendLine("        (N'PAGEIOLATCH_SH'),");
            ph.AppendLine("        (N'PAGEIOLATCH_EX'),");
            ph.AppendLine("        (N'LCK_M_S'),");
            ph.AppendLine("        (N'LCK_M_U'),");
            ph.AppendLine("        (N'CXPACKET'),");
            ph.AppendLine("        (N'CXCONSUMER'),");
            ph.AppendLine("        (N'RESOURCE_SEMAPHORE'),");
            ph.AppendLine("        (N'THREADPOOL'),");
            // The semicolon ends the multi-row VALUES list. A name added after it, or with a
            // missing comma before it, would break the statement.
            ph.AppendLine("        (N'IO_COMPLETION');");
            ph.AppendLine("END;");
            return ph.ToString();
        }

        /// <summary>
        /// Built once during type initialization, in the order PerformanceThresholds,
        /// BlackListHeapTable, WhiteListWaitType, with each entry pairing a label with the finished
        /// script text. readonly stops the field from being reassigned but does not stop the list
        /// from being changed, so code that adds or removes entries changes the defaults for every
        /// later reader.
        /// </summary>
        public static readonly List<DatabaseObjectInfo> GetDefaults = new List<DatabaseObjectInfo> {
            new DatabaseObjectInfo("PerformanceThresholds", PerformanceThresholds()),
            new DatabaseObjectInfo("BlackListHeapTable", BlackListHeapTable()),
            new DatabaseObjectInfo("WhiteListWaitType", WhiteListWaitType())
        };
    }
}
