/*
 * Builds T-SQL scripts that each create one dbo table, and puts them in two matching lists: one of
 * create scripts and one of DROP TABLE IF EXISTS statements. Each create script is guarded so it
 * runs only when no user table of that name exists yet. Every table has an identity Id with a
 * clustered primary key, and most also have a Date column whose default is the current time cut to
 * the minute. GetTables fills itself during type initialization by calling the builder methods, so
 * each script string is built only once. No script depends on another, because none declares a
 * foreign key.
 */
using System.Collections.Generic;
using System.Text;

namespace UI.Setup
{
    /// <summary>
    /// Stateless apart from the two lists at the end. Each builder method returns a new string on
    /// every call, so calling one directly gives the same text that the list entry holds.
    /// </summary>
    public static class Table
    {
        /// <summary>
        /// Creates IndexFillFactor with Average and Max integer columns. Heap, IndexDuplicates,
        /// IndexUnnecessary and IndexMissing use the same Id/Date/Average/Max shape, so the five
        /// scripts stay alike only if they are edited together.
        /// </summary>
        public static string IndexFillFactor()
        {
            StringBuilder builder = new StringBuilder();
            // OBJECT_ID with type 'U' looks only for user tables. When it returns NULL, the
            // BEGIN...END block creates the table; otherwise the whole script does nothing, so
            // running it again is harmless. The check is by name only: an existing table with an
            // older column layout is left as it is, so column changes made here reach an existing
            // database only after that table is dropped.
            builder.AppendLine("IF OBJECT_ID('dbo.IndexFillFactor', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[IndexFillFactor] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            // DATEDIFF(MINUTE, 0, SYSDATETIME()) counts whole minutes from base date 0, and
            // DATEADD adds them back onto that base, which drops seconds and fractions: a server
            // time of 14:37:52.8 is stored as 14:37:00. All rows inserted within the same minute
            // therefore share one Date value. The default applies only when an insert leaves the
            // column out.
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_IndexFillFactor_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("        [Average] INT NOT NULL,");
            builder.AppendLine("        [Max] INT NOT NULL,");
            // The clustered key orders rows by Id, which IDENTITY(1,1) numbers 1, 2, 3 and so on
            // in insert order. Constraint names must be unique within a schema, which is why every
            // PK_ and DF_ name here carries its table name.
            builder.AppendLine(" CONSTRAINT [PK_IndexFillFactor] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            // FILLFACTOR = 100 fills leaf pages completely, which suits a key that only grows,
            // because new rows land at the end. With IGNORE_DUP_KEY = OFF, a duplicate key makes
            // the insert fail instead of being skipped silently.
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            // AppendLine ends each piece with a newline, so the script is multi-line text with no
            // GO separator and must be sent as one batch.
            return builder.ToString();
        }
        /// <summary>
        /// Creates Vss, which has the usual Id and minute-truncated Date plus one metric column.
        /// </summary>
        public static string Vss()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Vss', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[Vss] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_Vss_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            // FreezeSeconds is NOT NULL with no default, so every insert must supply it.
            builder.AppendLine("        [FreezeSeconds] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Vss] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates BlacklistHeapTable, which has no Date column, so its rows carry no timestamp.
        /// Only Id is unique, so the same database and table pair can be stored more than once.
        /// </summary>
        public static string BlacklistHeapTable()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.BlacklistHeapTable', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[BlacklistHeapTable] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            // [Database] and [Table] are T-SQL reserved words and must stay bracketed in every
            // query that reads them. NVARCHAR(128) is the length of SQL Server's sysname type, so
            // any object name fits.
            builder.AppendLine("        [Database] NVARCHAR(128) NOT NULL,");
            builder.AppendLine("        [Table] NVARCHAR(128) NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_BlacklistHeapTable] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates Heap with the same Id/Date/Average/Max layout as IndexFillFactor. Both value
        /// columns are NOT NULL, so an insert must supply both.
        /// </summary>
        public static string Heap()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Heap', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[Heap] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_Heap_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("        [Average] INT NOT NULL,");
            builder.AppendLine("        [Max] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Heap] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates PlanCache, with Reuse and Uptime as its two metric columns.
        /// </summary>
        public static string PlanCache()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.PlanCache', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[PlanCache] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_PlanCache_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            // Reuse and Uptime are both NOT NULL with no default, so an insert that leaves either
            // out fails.
            builder.AppendLine("        [Reuse] INT NOT NULL,");
            builder.AppendLine("        [Uptime] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_PlanCache] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates IndexDuplicates, another table with the Id/Date/Average/Max layout.
        /// </summary>
        public static string IndexDuplicates()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.IndexDuplicates', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[IndexDuplicates] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_IndexDuplicates_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("        [Average] INT NOT NULL,");
            builder.AppendLine("        [Max] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_IndexDuplicates] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates the Statistics table. Statistics is a T-SQL keyword, so it is bracketed in the
        /// CREATE and again in its DropTables entry. The OBJECT_ID argument is a string literal and
        /// needs no brackets.
        /// </summary>
        public static string Statistics()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Statistics', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[Statistics](");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_Statistics_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            // Unlike most metric columns in this class, GreaterSevenDays accepts NULL, so an
            // insert may leave it empty and readers must allow for NULL.
            builder.AppendLine("        [GreaterSevenDays] INT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Statistics] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates IndexUnnecessary with the Id/Date/Average/Max layout, named constraints
        /// PK_IndexUnnecessary and DF_IndexUnnecessary_Date.
        /// </summary>
        public static string IndexUnnecessary()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.IndexUnnecessary', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[IndexUnnecessary] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_IndexUnnecessary_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("        [Average] INT NOT NULL,");
            builder.AppendLine("        [Max] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_IndexUnnecessary] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates BlacklistIndexTable. Its purpose matches BlacklistHeapTable, but its columns are
        /// DatabaseName and TableName instead of Database and Table, so a query written for one
        /// table does not work against the other.
        /// </summary>
        public static string BlacklistIndexTable()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.BlacklistIndexTable', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[BlacklistIndexTable] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            // Both name columns are NOT NULL and 128 characters long, the same limit as SQL Server
            // object names.
            builder.AppendLine("        [DatabaseName] NVARCHAR(128) NOT NULL,");
            builder.AppendLine("        [TableName] NVARCHAR(128) NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_BlacklistIndexTable] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates IndexMissing with the Id/Date/Average/Max layout. Like its siblings, it has no
        /// unique constraint other than the primary key.
        /// </summary>
        public static string IndexMissing()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.IndexMissing', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[IndexMissing] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_IndexMissing_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("        [Average] INT NOT NULL,");
            builder.AppendLine("        [Max] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_IndexMissing] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates Query, which has a single Average metric beside Id and Date.
        /// </summary>
        public static string Query()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Query', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[Query](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            // [datetime2](0) is the same type as DATETIME2(0) in the other scripts; only the
            // spelling differs.
            builder.AppendLine("    [Date] [datetime2](0)  NOT NULL CONSTRAINT DF_Query_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("    [Average] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Query] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates WhiteListWaitType, a list of wait type names with no Date column. Only Id is
        /// unique, so a name can appear more than once.
        /// </summary>
        public static string WhiteListWaitType()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.WhiteListWaitType', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[WhiteListWaitType](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            // WaitType here holds up to 100 characters and accepts NULL, while Wait.WaitType holds
            // 200 and requires a value.
            builder.AppendLine("    [WaitType] [nvarchar](100) NULL");
            builder.AppendLine(" CONSTRAINT [PK_WhiteListWaitType] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates Wait. It stores one row per wait type and time: the wait name is required and
        /// the average wait is optional.
        /// </summary>
        public static string Wait()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Wait', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[Wait](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("    [Date] datetime2(0) NOT NULL CONSTRAINT DF_Wait_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            // WaitType is NOT NULL, so every row names its wait type. AvgWaitMs accepts NULL and
            // may be left out.
            builder.AppendLine("    [WaitType] [nvarchar](200) NOT NULL,");
            builder.AppendLine("    [AvgWaitMs] INT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Wait] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates Session, with Total and Running counts that are both NOT NULL.
        /// </summary>
        public static string Session()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Session', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    CREATE TABLE [dbo].[Session] (");
            builder.AppendLine("        [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("        [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_Session_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("        [Total] INT NOT NULL,");
            builder.AppendLine("        [Running] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Session] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates TempDbIo, with read and write averages beside the usual Id and Date.
        /// </summary>
        public static string TempDbIo()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.TempDbIo', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[TempDbIo](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("    [Date] datetime2(0) NOT NULL CONSTRAINT DF_TempDbIo_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            // AvgReadMs and AvgWriteMs both accept NULL, so either may be missing on a row.
            builder.AppendLine("    [AvgReadMs] INT NULL,");
            builder.AppendLine("    [AvgWriteMs] INT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_TempDbIo] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates RamPressure. Both of its metric columns accept NULL.
        /// </summary>
        public static string RamPressure()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.RamPressure', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[RamPressure](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("    [Date] [datetime2](0) NOT NULL CONSTRAINT DF_RamPressure_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            // Pressure and GrantsPending are independent nullable integers, so a row may carry
            // one, both or neither.
            builder.AppendLine("    [Pressure] [int] NULL,");
            builder.AppendLine("    [GrantsPending] [int] NULL,");
            builder.AppendLine(" CONSTRAINT [PK_RamPressure] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates Ram. Its PercentageUsedServer column has the same name and type as the one in
        /// Cpu, but the two tables are separate.
        /// </summary>
        public static string Ram()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Ram', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[Ram](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("    [Date] [datetime2](0) NOT NULL CONSTRAINT DF_Ram_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("    [PercentageUsedServer] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Ram] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates PerformanceThresholds, one row per named metric with optional yellow and red
        /// limits, text and a hint. It has no Date column. MetricName is nvarchar(max), which
        /// cannot be an index key, so only Id enforces uniqueness and the same MetricName may
        /// appear twice.
        /// </summary>
        public static string PerformanceThresholds()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.PerformanceThresholds', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[PerformanceThresholds](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            // MetricName is the only required text column. MetricText, Description and Hint accept
            // NULL.
            builder.AppendLine("    [MetricName] [nvarchar](max) NOT NULL,");
            builder.AppendLine("    [MetricText] [nvarchar](max) NULL,");
            builder.AppendLine("    [YellowThreshold] [int] NULL,");
            builder.AppendLine("    [RedThreshold] [int] NULL,");
            builder.AppendLine("    [Description] [nvarchar](max) NULL,");
            builder.AppendLine("    [Hint] [nvarchar](max) NULL,");
            // DEFAULT(0) has no CONSTRAINT name, so SQL Server generates one, unlike the named DF_
            // defaults elsewhere; dropping it later means looking that name up first. An insert
            // that leaves InverseLogic out stores 0.
            builder.AppendLine("    InverseLogic BIT NOT NULL DEFAULT(0),");
            builder.AppendLine(" CONSTRAINT [PK_PerformanceThresholds] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates Io, with four NOT NULL integers for average and maximum reads and writes, so
        /// every insert must supply all four.
        /// </summary>
        public static string Io()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Io', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[Io](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("    [Date] [datetime2](0) NOT NULL CONSTRAINT DF_Io_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("    [ReadsAverage] INT NOT NULL,");
            builder.AppendLine("    [WritesAverage] INT NOT NULL,");
            builder.AppendLine("    [ReadsMax] INT NOT NULL,");
            builder.AppendLine("    [WritesMax] INT NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Io] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates Cpu, with one NOT NULL PercentageUsedServer column beside Id and Date.
        /// </summary>
        public static string Cpu()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Cpu', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[Cpu](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("    [Date] DATETIME2(0) NOT NULL CONSTRAINT DF_Cpu_Date DEFAULT (DATEADD(MINUTE, DATEDIFF(MINUTE, 0, SYSDATETIME()), 0)),");
            builder.AppendLine("    [PercentageUsedServer] [int] NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Cpu] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("END;");
            return builder.ToString();
        }
        /// <summary>
        /// Creates Instance with Date declared without an inline default. DF_Instance_Date is
        /// attached afterwards with the same minute-cutting expression, so inserts that leave Date
        /// out behave as in the other tables.
        /// </summary>
        public static string Instance()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.Instance', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[Instance](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            // Until the ALTER below runs, Date is NOT NULL with no default, so the CREATE and the
            // ALTER must stay together in this block.
            builder.AppendLine("    [Date] [datetime2](0)  NOT NULL,");
            builder.AppendLine("    [Count] [int] NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_Instance] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("");
            // The ALTER sits inside BEGIN...END, so it runs only right after the CREATE. On a
            // rerun against an existing table the whole block is skipped, which avoids adding
            // DF_Instance_Date a second time.
            builder.AppendLine("ALTER TABLE [dbo].[Instance] ADD CONSTRAINT [DF_Instance_Date] DEFAULT (dateadd(minute,datediff(minute,(0),sysdatetime()),(0))) FOR [Date];");
            builder.AppendLine("END;");
            return builder.ToString();
        }

        /// <summary>
        /// Creates PageLifeExpectancy, with an optional NumaNode name and a required PleInSeconds
        /// value. Nothing makes Date unique, so several rows may share one Date, for example one
        /// per NumaNode value.
        /// </summary>
        public static string PageLifeExpectancy()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF OBJECT_ID('dbo.PageLifeExpectancy', 'U') IS NULL");
            builder.AppendLine("BEGIN");
            builder.AppendLine("CREATE TABLE [dbo].[PageLifeExpectancy](");
            builder.AppendLine("    [Id] [int] IDENTITY(1,1) NOT NULL,");
            builder.AppendLine("    [Date] [datetime2](0) NOT NULL,");
            // NumaNode accepts NULL and holds up to 128 characters, so a row may be stored with no
            // node name.
            builder.AppendLine("    [NumaNode] [nvarchar](128)  NULL,");
            builder.AppendLine("    [PleInSeconds] [int] NOT NULL,");
            builder.AppendLine(" CONSTRAINT [PK_PageLifeExpectancy] PRIMARY KEY CLUSTERED ");
            builder.AppendLine("(");
            builder.AppendLine("    [Id] ASC");
            builder.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, FILLFACTOR = 100) ON [PRIMARY]");
            builder.AppendLine(") ON [PRIMARY]");
            builder.AppendLine("");
            // As in Instance, the named Date default is attached only after CREATE TABLE in the
            // same guarded block, so a rerun does not try to add it again.
            builder.AppendLine("ALTER TABLE [dbo].[PageLifeExpectancy] ADD CONSTRAINT [DF_PageLifeExpectancy_Date] DEFAULT (dateadd(minute,datediff(minute,(0),sysdatetime()),(0))) FOR [Date];");
            builder.AppendLine("END;");
            return builder.ToString();
        }

        /// <summary>
        /// Built once during type initialization by calling each builder, so these script strings
        /// stay fixed while the process runs. readonly stops the field from being reassigned, but
        /// the list itself still allows Add and Remove. It holds 22 entries, each pairing a table
        /// name with its create script. The names match DropTables entry for entry and in the same
        /// order, so a new table needs an entry in both lists.
        /// </summary>
        public readonly static List<DatabaseObjectInfo> GetTables = new List<DatabaseObjectInfo>
        {
            new DatabaseObjectInfo("IndexFillFactor", Table.IndexFillFactor()),
            new DatabaseObjectInfo("Vss", Table.Vss()),
            new DatabaseObjectInfo("BlacklistHeapTable", Table.BlacklistHeapTable()),
            new DatabaseObjectInfo("Heap", Table.Heap()),
            new DatabaseObjectInfo("PlanCache", Table.PlanCache()),
            new DatabaseObjectInfo("IndexDuplicates", Table.IndexDuplicates()),
            new DatabaseObjectInfo("Statistics", Table.Statistics()),
            new DatabaseObjectInfo("IndexUnnecessary", Table.IndexUnnecessary()),
            new DatabaseObjectInfo("BlacklistIndexTable", Table.BlacklistIndexTable()),
            new DatabaseObjectInfo("IndexMissing", Table.IndexMissing()),
            new DatabaseObjectInfo("Query", Table.Query()),
            new DatabaseObjectInfo("WhiteListWaitType", Table.WhiteListWaitType()),
            new DatabaseObjectInfo("Wait", Table.Wait()),
            new DatabaseObjectInfo("Session", Table.Session()),
            new DatabaseObjectInfo("TempDbIo", Table.TempDbIo()),
            new DatabaseObjectInfo("RamPressure", Table.RamPressure()),
            new DatabaseObjectInfo("Ram", Table.Ram()),
            new DatabaseObjectInfo("PerformanceThresholds", Table.PerformanceThresholds()),
            new DatabaseObjectInfo("Io", Table.Io()),
            new DatabaseObjectInfo("Cpu", Table.Cpu()),
            new DatabaseObjectInfo("Instance", Table.Instance()),
            new DatabaseObjectInfo("PageLifeExpectancy", Table.PageLifeExpectancy()),
        };
        /// <summary>
        /// DROP TABLE IF EXISTS does nothing when the table is absent, so these statements can run
        /// more than once. Because no create script declares a foreign key, the entries can run in
        /// any order. Dropping a table discards all its rows; running the matching GetTables script
        /// afterwards recreates it empty with the current columns. Statistics is bracketed because
        /// it is a T-SQL keyword.
        /// </summary>
        public readonly static List<DatabaseObjectInfo> DropTables = new List<DatabaseObjectInfo>
        {
            new DatabaseObjectInfo("IndexFillFactor", "DROP TABLE IF EXISTS dbo.IndexFillFactor"),
            new DatabaseObjectInfo("Vss", "DROP TABLE IF EXISTS dbo.Vss"),
            new DatabaseObjectInfo("BlacklistHeapTable", "DROP TABLE IF EXISTS dbo.BlacklistHeapTable"),
            new DatabaseObjectInfo("Heap", "DROP TABLE IF EXISTS dbo.Heap"),
            new DatabaseObjectInfo("PlanCache", "DROP TABLE IF EXISTS dbo.PlanCache"),
            new DatabaseObjectInfo("IndexDuplicates", "DROP TABLE IF EXISTS dbo.IndexDuplicates"),
            new DatabaseObjectInfo("Statistics", "DROP TABLE IF EXISTS dbo.[Statistics]"),
            new DatabaseObjectInfo("IndexUnnecessary", "DROP TABLE IF EXISTS dbo.IndexUnnecessary"),
            new DatabaseObjectInfo("BlacklistIndexTable", "DROP TABLE IF EXISTS dbo.BlacklistIndexTable"),
            new DatabaseObjectInfo("IndexMissing", "DROP TABLE IF EXISTS dbo.IndexMissing"),
            new DatabaseObjectInfo("Query", "DROP TABLE IF EXISTS dbo.Query"),
            new DatabaseObjectInfo("WhiteListWaitType", "DROP TABLE IF EXISTS dbo.WhiteListWaitType"),
            new DatabaseObjectInfo("Wait", "DROP TABLE IF EXISTS dbo.Wait"),
            new DatabaseObjectInfo("Session", "DROP TABLE IF EXISTS dbo.Session"),
            new DatabaseObjectInfo("TempDbIo", "DROP TABLE IF EXISTS dbo.TempDbIo"),
            new DatabaseObjectInfo("RamPressure", "DROP TABLE IF EXISTS dbo.RamPressure"),
            new DatabaseObjectInfo("Ram", "DROP TABLE IF EXISTS dbo.Ram"),
            new DatabaseObjectInfo("PerformanceThresholds", "DROP TABLE IF EXISTS dbo.PerformanceThresholds"),
            new DatabaseObjectInfo("Io", "DROP TABLE IF EXISTS dbo.Io"),
            new DatabaseObjectInfo("Cpu", "DROP TABLE IF EXISTS dbo.Cpu"),
            new DatabaseObjectInfo("Instance", "DROP TABLE IF EXISTS dbo.Instance"),
            new DatabaseObjectInfo("PageLifeExpectancy", "DROP TABLE IF EXISTS dbo.PageLifeExpectancy"),
        };
    }
}
