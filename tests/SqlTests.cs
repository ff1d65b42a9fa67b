/*
 * Tests SqlHelper's SQLite databases and the week-split tables of SqlTestRow, named
 * SqlTestRow_yyyyMMdd after a Monday as the test data builds them. Sql runs raw statements on the
 * data file. WeekTables drops every existing split table and builds fresh ones with known rows,
 * and DropWeekTables runs again in finally, so each test starts and ends with no week tables. The
 * tests cover the Ex query methods on present and missing tables, a time-range query over several
 * weeks, dropping older weeks and the Monday week start.
 */
using Common;
using Microsoft.Data.Sqlite;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class SqlTestRow
    {
        [SugarColumn(IsPrimaryKey = true)]
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// SplitField marks Time as the column SqlSugar uses to place a row in its split table.
        /// </summary>
        [SplitField]
        public DateTime Time { get; set; }
        public decimal Value { get; set; }
    }

    public class SqlTests
    {
        /// <summary>
        /// Runs plain SQL on SqlHelper's data file (the project never creates its tables).
        /// </summary>
        internal static void Sql(string sql)
        {
            // Initialises the native SQLite provider that Microsoft.Data.Sqlite needs before
            // opening a connection.
            SQLitePCL.Batteries_V2.Init();
            using (var conn = new SqliteConnection("Data Source=" + SqlHelper.DataConfigPath.Replace('\\', '/')))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Week tables SqlTestRow_yyyyMMdd with rows (id, day of that week) each.
        /// </summary>
        private static void WeekTables(params string[] tables)
        {
            DropWeekTables();
            foreach (var t in tables)
            {
                // Each argument reads "yyyyMMdd:id,id,...". A row's Time is that date plus id % 7
                // days at midnight, and its Value is id.5. For example, "20240108:1,2,3" gives 9,
                // 10 and 11 January with 1.5, 2.5 and 3.5.
                var parts = t.Split(':');
                Sql($"CREATE TABLE SqlTestRow_{parts[0]} (Id INTEGER PRIMARY KEY, Name TEXT, Time TEXT, Value REAL)");
                foreach (var id in parts[1].Split(','))
                {
                    var time = DateTime.ParseExact(parts[0], "yyyyMMdd", null).AddDays(int.Parse(id) % 7);
                    Sql($"INSERT INTO SqlTestRow_{parts[0]} VALUES ({id}, 'n{id}', '{time:yyyy-MM-dd HH:mm:ss}', {id}.5)");
                }
            }
        }

        private static void DropWeekTables()
        {
            // Asks SqlSugar for the existing SqlTestRow split tables, so tables left by an earlier
            // failed run are dropped too.
            foreach (var t in SqlHelper.DataDb.SplitHelper<SqlTestRow>().GetTables())
            {
                Sql("DROP TABLE " + t.TableName);
            }
        }

        [Fact]
        public void DatabasesOpenTheirFiles()
        {
            Assert.Empty(SqlHelper.BaseConfigDb.SplitHelper<SqlTestRow>().GetTables());
            Assert.True(File.Exists("/ControlSys/BaseConfig.db"));
            SqlHelper.DataDb.SplitHelper<SqlTestRow>().GetTables();
            Assert.True(File.Exists("/ControlSys/ControlSysData.db"));
        }

        [Fact]
        public void SafeQueriesWithAndWithoutWeekTable()
        {
            WeekTables("20240108:1,2,3");
            try
            {
                var db = SqlHelper.DataDb;
                var week = db.Queryable<SqlTestRow>().SplitTable(t => t.InTableNames("SqlTestRow_20240108"));
                Assert.True(week.AnyData());
                var rows = week.ToListEx();
                Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r.Id));
                Assert.Equal(new DateTime(2024, 1, 9), rows[0].Time);
                Assert.Equal(2.5m, rows[1].Value);
                // Page 2 of size 2 over three rows holds only id 3, while total still counts all
                // three.
                Assert.Equal(new[] { 3 }, week.ToOffsetPageEx(2, 2, out int total).Select(r => r.Id));
                Assert.Equal(3, total);
                Assert.Equal(2, week.ToOffsetPageEx(1, 2).Count);

                // No table exists for this week, and the Ex methods return false, empty lists and
                // a total of 0 instead of failing.
                var none = db.Queryable<SqlTestRow>().SplitTable(t => t.InTableNames("SqlTestRow_20230102"));
                Assert.False(none.AnyData());
                Assert.Empty(none.ToListEx());
                Assert.Empty(none.ToOffsetPageEx(1, 2));
                Assert.Empty(none.ToOffsetPageEx(1, 2, out total));
                Assert.Equal(0, total);
            }
            finally
            {
                DropWeekTables();
            }
        }

        [Fact]
        public void QueryableAcrossWeekTables()
        {
            WeekTables("20240101:1", "20240108:8,10,12", "20240115:15,16", "20240122:22");
            try
            {
                // From Wednesday 10th to Tuesday 16th noon: the week of the 8th and of the 15th.
                var rows = SqlHelper.Queryable<SqlTestRow>("Id, Name", "Id <> 12", "Time", new DateTime(2024, 1, 10), new DateTime(2024, 1, 16, 12, 0, 0));
                // Rows come back as dictionaries keyed by column name, with Id as a long from
                // SQLite.
                var ids = rows.Cast<IDictionary<string, object>>().Select(r => (long)r["Id"] + ":" + r["Name"]).OrderBy(s => s);
                Assert.Equal(new[] { "10:n10", "15:n15" }, ids);
                Assert.Empty(SqlHelper.Queryable<SqlTestRow>("*", "", "Time", new DateTime(2023, 1, 1), new DateTime(2023, 2, 1)));
            }
            finally
            {
                DropWeekTables();
            }
        }

        [Fact]
        public void DeleteTableDropsOlderWeeksAndKeepsNewerRows()
        {
            // Each week numbers its rows from 1, so the old weeks' keys repeat in the newer week.
            WeekTables("20261123:1,2", "20261130:1,2,3", "20261207:1,2");
            try
            {
                var db = SqlHelper.DataDb;
                // The cut is Tuesday 1 Dec, inside the week of 30 Nov, yet that table goes along
                // with the one of 23 Nov. The table of 7 Dec remains and still lists ids 1 and 2.
                SqlHelper.DeleteTable<SqlTestRow>(new DateTime(2026, 12, 1), db.SplitHelper<SqlTestRow>().GetTables());
                Assert.Equal(new[] { "SqlTestRow_20261207" }, db.SplitHelper<SqlTestRow>().GetTables().Select(t => t.TableName));
                Assert.Equal(new[] { 1, 2 }, db.Queryable<SqlTestRow>().SplitTable(t => t.InTableNames("SqlTestRow_20261207")).ToListEx().Select(r => r.Id));
            }
            finally
            {
                DropWeekTables();
            }
        }

        [Fact]
        public void WeekStartTimeIsMonday()
        {
            Assert.Equal(new DateTime(2024, 1, 8), SqlHelper.WeekStartTime(new DateTime(2024, 1, 10, 15, 30, 0)));
            // The time of day is dropped: one second past midnight on Monday still gives that
            // Monday at 00:00.
            Assert.Equal(new DateTime(2024, 1, 8), SqlHelper.WeekStartTime(new DateTime(2024, 1, 8, 0, 0, 1)));
            // Sunday belongs to the week before.
            Assert.Equal(new DateTime(2024, 1, 8), SqlHelper.WeekStartTime(new DateTime(2024, 1, 14, 23, 0, 0)));
        }
    }
}
