/*
 * Produces CREATE OR ALTER scripts for six T-SQL scalar functions. Five of them look up a metric
 * name in dbo.PerformanceThresholds and turn raw values into labels: a traffic-light colour, a
 * description, a hint, a display text and a trend between two readings. The sixth explains a wait
 * type without using the table. Each method builds its script with a StringBuilder and returns it,
 * and GetScalarFunctions gathers all six with their names once, at type initialization. Because
 * the scripts use CREATE OR ALTER, running them again replaces existing functions; the threshold
 * table must exist before the functions are called.
 */
using System.Collections.Generic;
using System.Text;

namespace UI.Setup
{
    public static class ScalarValuedFunction
    {
        #region GetTrafficLightIndicatorStringByMetric
        /// <summary>
        /// InverseLogic 0 treats high values as bad and 1 treats low values as bad. Example with
        /// InverseLogic 0, YellowThreshold 70 and RedThreshold 90: value 95 gives ROT, 75 gives
        /// GELB and 50 gives GRÜN.
        /// </summary>
        public static string GetTrafficLightIndicatorStringByMetric()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.AppendLine("CREATE OR ALTER FUNCTION [dbo].[GetTrafficLightIndicatorStringByMetric]");
            sb.AppendLine("(");
            sb.AppendLine("    @MetricName NVARCHAR(MAX),");
            sb.AppendLine("    @Value INT");
            sb.AppendLine(")");
            sb.AppendLine("RETURNS NVARCHAR(10)");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    DECLARE ");
            sb.AppendLine("        @YellowThreshold INT,");
            sb.AppendLine("        @RedThreshold INT,");
            sb.AppendLine("        @InverseLogic BIT,");
            sb.AppendLine("        @Result NVARCHAR(10);");
            sb.AppendLine("");
            // When no row matches @MetricName, all three variables stay NULL. A non-NULL value
            // then fails the test @InverseLogic = 0, enters the inverse branch, fails both NULL
            // comparisons and ends as GRÜN.
            sb.AppendLine("    SELECT ");
            sb.AppendLine("        @YellowThreshold = YellowThreshold,");
            sb.AppendLine("        @RedThreshold = RedThreshold,");
            sb.AppendLine("        @InverseLogic = InverseLogic");
            sb.AppendLine("    FROM dbo.PerformanceThresholds");
            sb.AppendLine("    WHERE MetricName = @MetricName;");
            sb.AppendLine("");
            sb.AppendLine("    SET @Result = ");
            sb.AppendLine("        CASE ");
            // NULL is tested first, so a missing value yields '-' whatever the thresholds are.
            sb.AppendLine("            WHEN @Value IS NULL THEN '-'");
            sb.AppendLine("            WHEN @InverseLogic = 0 THEN");
            sb.AppendLine("                CASE ");
            // Red is tested before yellow and both bounds are inclusive. With Red 90 and Yellow
            // 70, exactly 90 gives ROT and exactly 70 gives GELB.
            sb.AppendLine("                    WHEN @Value >= @RedThreshold THEN 'ROT'");
            sb.AppendLine("                    WHEN @Value >= @YellowThreshold THEN 'GELB'");
            sb.AppendLine("                    ELSE 'GRÜN'");
            sb.AppendLine("                END");
            sb.AppendLine("            ELSE");
            sb.AppendLine("                CASE ");
            // Inverse comparisons are strict. With Red 20 and Yellow 50, 10 gives ROT, 30 gives
            // GELB, and exactly 50 gives GRÜN.
            sb.AppendLine("                    WHEN @Value < @RedThreshold THEN 'ROT'");
            sb.AppendLine("                    WHEN @Value < @YellowThreshold THEN 'GELB'");
            sb.AppendLine("                    ELSE 'GRÜN'");
            sb.AppendLine("                END");
            sb.AppendLine("        END;");
            sb.AppendLine("");
            sb.AppendLine("    RETURN @Result;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        #endregion GetTrafficLightIndicatorStringByMetric

        #region GetMetricDescriptionByMetric
        /// <summary>
        /// Matches MetricName by plain equality, so case sensitivity follows the column's
        /// collation. Unlike the hint and text functions it has no fallback and returns NULL when
        /// no row matches.
        /// </summary>
        public static string GetMetricDescriptionByMetric()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER FUNCTION [dbo].[GetMetricDescriptionByMetric] (");
            sb.AppendLine("    @MetricName NVARCHAR(MAX)");
            sb.AppendLine(")");
            sb.AppendLine("RETURNS NVARCHAR(MAX)");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    DECLARE @Description NVARCHAR(MAX);");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @Description = Description");
            sb.AppendLine("    FROM dbo.PerformanceThresholds");
            sb.AppendLine("    WHERE MetricName = @MetricName;");
            sb.AppendLine("");
            sb.AppendLine("    RETURN @Description;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        #endregion GetMetricDescriptionByMetric

        #region GetHintByMetricName
        public static string GetHintByMetricName()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER FUNCTION [dbo].[GetHintByMetricName] (");
            sb.AppendLine("    @MetricName NVARCHAR(MAX)");
            sb.AppendLine(")");
            sb.AppendLine("RETURNS NVARCHAR(MAX)");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    DECLARE @Hint NVARCHAR(MAX);");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @Hint = Hint");
            sb.AppendLine("    FROM dbo.PerformanceThresholds");
            // UPPER on both sides makes the match case-insensitive even under a case-sensitive
            // collation.
            sb.AppendLine("    WHERE UPPER(MetricName) = UPPER(@MetricName);");
            sb.AppendLine("");
            // A missing row or a NULL Hint column both end in the fixed fallback text, so callers
            // never receive NULL.
            sb.AppendLine("    RETURN ISNULL(@Hint, N'Kein Hinweis verfügbar.');");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        #endregion GetHintByMetricName

        #region GetWaitTypeExplanation
        public static string GetWaitTypeExplanation()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER FUNCTION [dbo].[GetWaitTypeExplanation]");
            sb.AppendLine("(");
            sb.AppendLine("    @WaitType NVARCHAR(100),");
            sb.AppendLine("    @ReadsInMs FLOAT");
            sb.AppendLine(")");
            sb.AppendLine("RETURNS NVARCHAR(MAX)");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    DECLARE @Explanation NVARCHAR(MAX);");
            sb.AppendLine("");
            // Readings that are NULL or below 10 ms skip classification, so 9.9 gives the fixed
            // note. ISNULL keeps a NULL wait type from turning this message into NULL.
            sb.AppendLine("    IF @ReadsInMs IS NULL OR @ReadsInMs < 10");
            sb.AppendLine("        SET @Explanation = N'WaitType [' + ISNULL(@WaitType, N'n/a') + N']: Wert < 10 ms – Analyse ggf. nicht aussagekräftig.';");
            sb.AppendLine("    ELSE");
            sb.AppendLine("        SET @Explanation =");
            sb.AppendLine("            CASE ");
            // CASE stops at the first matching WHEN, so a wait type that fits several patterns
            // gets the text of the earliest one.
            sb.AppendLine("                WHEN @WaitType LIKE N'PAGEIOLATCH%' THEN ");
            // The reading is rounded and then cast to DECIMAL(18, 2), so it always shows two
            // decimals. 123.456 becomes 123.46 and 5 becomes 5.00, then NVARCHAR without a length
            // takes the default of 30 characters.
            sb.AppendLine("                    N'WaitType [' + @WaitType + N']: Langsame I/O-Zugriffe (' + CAST(CAST(ROUND(@ReadsInMs, 2) AS DECIMAL(18, 2)) AS NVARCHAR) + N' ms). Indexe prüfen, Storage optimieren.'");
            sb.AppendLine("                WHEN @WaitType LIKE N'IO_%' THEN ");
            sb.AppendLine("                    N'WaitType [' + @WaitType + N']: I/O-Subsystem ausgelastet (' + CAST(CAST(ROUND(@ReadsInMs, 2) AS DECIMAL(18, 2)) AS NVARCHAR) + N' ms). Dateien verteilen, schnelleren Storage verwenden.'");
            sb.AppendLine("                WHEN @WaitType LIKE N'LCK_%' THEN ");
            sb.AppendLine("                    N'WaitType [' + @WaitType + N']: Blockierungen (' + CAST(CAST(ROUND(@ReadsInMs, 2) AS DECIMAL(18, 2)) AS NVARCHAR) + N' ms). Transaktionen verkürzen, Indexe prüfen.'");
            // The RESOURCE_SEMAPHORE, THREADPOOL and CX branches leave the millisecond value out
            // of the message.
            sb.AppendLine("                WHEN @WaitType = N'RESOURCE_SEMAPHORE' THEN ");
            sb.AppendLine("                    N'WaitType [' + @WaitType + N']: RAM reicht nicht. Große Abfragen prüfen, Speicher erhöhen.'");
            sb.AppendLine("                WHEN @WaitType = N'THREADPOOL' THEN ");
            sb.AppendLine("                    N'WaitType [' + @WaitType + N']: Nicht genug Worker Threads. MAXDOP anpassen, Abfragen parallelisieren.'");
            sb.AppendLine("                WHEN @WaitType LIKE N'CX%' THEN ");
            sb.AppendLine("                    N'WaitType [' + @WaitType + N']: Parallelisierung ineffizient. MAXDOP, Statistiken prüfen.'");
            sb.AppendLine("                ELSE ");
            sb.AppendLine("                    N'WaitType [' + @WaitType + N']: Nicht klassifizierter WaitType (' + CAST(CAST(ROUND(@ReadsInMs, 2) AS DECIMAL(18, 2)) AS NVARCHAR) + N' ms).'");
            sb.AppendLine("            END;");
            sb.AppendLine("");
            sb.AppendLine("    RETURN @Explanation;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        #endregion GetWaitTypeExplanation

        #region GetMetricTextByMetricName
        public static string GetMetricTextByMetricName()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER FUNCTION [dbo].[GetMetricTextByMetricName] (");
            sb.AppendLine("    @MetricName NVARCHAR(MAX)");
            sb.AppendLine(")");
            sb.AppendLine("RETURNS NVARCHAR(MAX)");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    DECLARE @Text NVARCHAR(MAX);");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @Text = MetricText");
            sb.AppendLine("    FROM dbo.PerformanceThresholds");
            // Same case-insensitive lookup as the hint function; a missing row or a NULL
            // MetricText falls back to the fixed unknown-metric text.
            sb.AppendLine("    WHERE UPPER(MetricName) = UPPER(@MetricName);");
            sb.AppendLine("");
            sb.AppendLine("    RETURN ISNULL(@Text, N'Unbekannte Metrik');");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        #endregion GetMetricTextByMetricName

        #region GetTrend
        public static string GetTrend()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("CREATE OR ALTER FUNCTION [dbo].[GetTrend]");
            sb.AppendLine("(");
            sb.AppendLine("    @OldValue FLOAT,");
            sb.AppendLine("    @NewValue FLOAT,");
            sb.AppendLine("    @MetricName NVARCHAR(MAX)");
            sb.AppendLine(")");
            sb.AppendLine("RETURNS NVARCHAR(10)");
            sb.AppendLine("AS");
            sb.AppendLine("BEGIN");
            sb.AppendLine("    DECLARE @Trend NVARCHAR(10);");
            sb.AppendLine("    DECLARE @InverseLogic BIT;");
            sb.AppendLine("");
            // '?' remains the result when either value is NULL, or when no row matches and
            // @InverseLogic stays NULL, because then neither branch below is entered.
            sb.AppendLine("    SET @Trend = N'?';");
            sb.AppendLine("");
            sb.AppendLine("    SELECT @InverseLogic = InverseLogic");
            sb.AppendLine("    FROM dbo.PerformanceThresholds");
            sb.AppendLine("    WHERE MetricName = @MetricName;");
            sb.AppendLine("");
            sb.AppendLine("    IF @OldValue IS NOT NULL AND @NewValue IS NOT NULL");
            sb.AppendLine("    BEGIN");
            sb.AppendLine("        IF @InverseLogic = 0");
            sb.AppendLine("        BEGIN");
            // A change counts only outside a ±5 % band around the old value. With old 100 the
            // bounds are 95 and 105, so new 90 gives POSITIV, 110 gives NEGATIV and 103 gives '='.
            sb.AppendLine("            IF @NewValue < @OldValue * 0.95");
            sb.AppendLine("                SET @Trend = N'POSITIV';");
            sb.AppendLine("            ELSE IF @NewValue > @OldValue * 1.05");
            sb.AppendLine("                SET @Trend = N'NEGATIV';");
            sb.AppendLine("            ELSE");
            sb.AppendLine("                SET @Trend = N'=';");
            sb.AppendLine("        END");
            sb.AppendLine("        ELSE IF @InverseLogic = 1");
            sb.AppendLine("        BEGIN");
            // With inverse logic the directions swap: with old 100, new 110 gives POSITIV and 90
            // gives NEGATIV.
            sb.AppendLine("            IF @NewValue > @OldValue * 1.05");
            sb.AppendLine("                SET @Trend = N'POSITIV';");
            sb.AppendLine("            ELSE IF @NewValue < @OldValue * 0.95");
            sb.AppendLine("                SET @Trend = N'NEGATIV';");
            sb.AppendLine("            ELSE");
            sb.AppendLine("                SET @Trend = N'=';");
            sb.AppendLine("        END");
            sb.AppendLine("    END");
            sb.AppendLine("");
            sb.AppendLine("    RETURN @Trend;");
            sb.AppendLine("END;");

            return sb.ToString();
        }
        #endregion GetTrend

        /// <summary>
        /// Each entry pairs a literal name with the script produced by calling the matching method
        /// once, at type initialization. The names are plain strings, so renaming a method does not
        /// update them.
        /// </summary>
        public static readonly List<DatabaseObjectInfo> GetScalarFunctions = new List<DatabaseObjectInfo>
        {
            new DatabaseObjectInfo("GetTrafficLightIndicatorStringByMetric",  GetTrafficLightIndicatorStringByMetric()),
            new DatabaseObjectInfo("GetMetricDescriptionByMetric", GetMetricDescriptionByMetric()),
            new DatabaseObjectInfo("GetHintByMetricName", GetHintByMetricName()),
            new DatabaseObjectInfo("GetWaitTypeExplanation", GetWaitTypeExplanation()),
            new DatabaseObjectInfo("GetMetricTextByMetricName", GetMetricTextByMetricName()),
            new DatabaseObjectInfo("GetTrend", GetTrend()),

        };
    }
}
