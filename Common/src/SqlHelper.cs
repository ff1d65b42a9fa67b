/*
 * Provides the SQLite access used by the program. Two properties build SqlSugarScope instances for
 * a base-configuration database and a data database, both stored in a ControlSys folder at the
 * root of the drive the program starts from. Extension methods wrap SqlSugar queries so that a
 * query whose first table source holds a fixed no-table marker returns an empty result instead of
 * being run. DeleteTable and Queryable work on the data database's split tables: one removes
 * tables older than a cutoff, the other combines the tables of a time range into one UNION ALL
 * query, with WeekStartTime giving the Monday used as its lower bound.
 */
using SqlSugar;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System;
using System.Threading;

namespace Common
{
    public static class SqlHelper
    {

        /// <summary>
        /// Computed once when the class is first used, which also creates the folder if needed.
        /// </summary>
        public static string BaseConfigPath = GetConfigDirectory() + @"\BaseConfig.db";
        public static string DataConfigPath = GetConfigDirectory() + @"\ControlSysData.db";

        /// <summary>
        /// 文件数据库
        /// </summary>
        public static SqlSugarScope DataDb
        {
            get
            {
                // Each get builds a new SqlSugarScope. Callers that run several operations, such
                // as DeleteTable and Queryable, keep one instance in a local.
                // IsAutoCloseConnection closes the connection after each operation.
                var db = new SqlSugarScope(new ConnectionConfig()
                {
                    ConnectionString = "Data Source=" + DataConfigPath + ";" + //1.0+版本只需要这行
                                                                               // 优化参数（WAL模式）
                                       "Journal Mode=Wal;" +                 // 启用WAL模式
                                       "Synchronous=NORMAL;" +               // 降低同步级别
                                       "Pooling=true;" +                     // 启用连接池（SQLitePCLRaw会自动处理）
                                       "BusyTimeout=5000;" +                 // 增加忙等待超时（5秒）
                                       "Version=3",
                    DbType = DbType.Sqlite,
                    IsAutoCloseConnection = true,
                    InitKeyType = InitKeyType.Attribute,
                    AopEvents = new AopEvents()
                });

                return db;
            }
        }

        /// <summary>
        /// 数据库
        /// </summary>
        public static SqlSugarScope BaseConfigDb
        {
            get
            {
                // Same settings as DataDb apart from the file and an empty OnLogExecuting handler.
                return new SqlSugarScope(new ConnectionConfig()
                {
                    ConnectionString = "Data Source=" + BaseConfigPath + ";" + //1.0+版本只需要这行
                                                                               // 优化参数（WAL模式）
                                       "Journal Mode=Wal;" +                 // 启用WAL模式
                                       "Synchronous=NORMAL;" +               // 降低同步级别
                                       "Pooling=true;" +                     // 启用连接池（SQLitePCLRaw会自动处理）
                                       "BusyTimeout=5000;" +                 // 增加忙等待超时（5秒）
                                       "Version=3",
                    DbType = DbType.Sqlite,
                    IsAutoCloseConnection = true,
                    InitKeyType = InitKeyType.Attribute,
                    AopEvents = new AopEvents()
                    {
                        OnLogExecuting = (sql, p) =>
                        {

                        }
                    }
                });
            }
        }

        /// <summary>
        /// 获取配置文件夹目录
        /// </summary>
        /// <returns></returns>
        private static string GetConfigDirectory()
        {
            // Path.GetPathRoot keeps only the drive part with its trailing separator, so the
            // folder name can be appended directly.
            string rootPath = Path.GetPathRoot(Application.StartupPath);
            string configPath = rootPath + "ControlSys";      
            if(!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }
            return configPath;
        }

        /// <summary>
        /// 判断查询是否有数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="queryable"></param>
        /// <returns></returns>
        public static bool AnyData<T>(this ISugarQueryable<T> queryable)
        {
            // Returns false only when the first table source recorded on the query equals the
            // marker text. Anything else yields true without running a query, so rows are not
            // actually counted.
            if (queryable.QueryBuilder.AsTables.FirstOrDefault().Value == " (-- No table ) t ")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 安全查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="queryable"></param>
        /// <returns></returns>
        public static List<T> ToListEx<T>(this ISugarQueryable<T> queryable)
        {

            // In the marker case an empty list replaces executing the query.
            if (queryable.QueryBuilder.AsTables.FirstOrDefault().Value == " (-- No table ) t ")
            {
                return new List<T>();
            }
            return queryable.ToList();

        }
        /// <summary>
        /// 安全查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="queryable"></param>
        /// <returns></returns>
        public static List<T> ToOffsetPageEx<T>(this ISugarQueryable<T> queryable, int pageNumber, int pageSize)
        {

            if (queryable.QueryBuilder.AsTables.FirstOrDefault().Value == " (-- No table ) t ")
            {
                return new List<T>();
            }
            // pageNumber and pageSize go to SqlSugar's ToOffsetPage unchanged.
            return queryable.ToOffsetPage(pageNumber, pageSize);

        }
        /// <summary>
        /// 安全查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="queryable"></param>
        /// <returns></returns>
        public static List<T> ToOffsetPageEx<T>(this ISugarQueryable<T> queryable, int pageNumber, int pageSize,out int totalNumber)
        {
            // Set before the check, so the marker case reports a total of 0.
            totalNumber = 0;
            if (queryable.QueryBuilder.AsTables.FirstOrDefault().Value == " (-- No table ) t ")
            {
                return new List<T>();
            }
            return queryable.ToOffsetPage(pageNumber, pageSize,ref totalNumber);
        }

        /// <summary>
        /// 删除表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="deleteDate"></param>
        /// <param name="list"></param>
        public static void DeleteTable<T>(DateTime deleteDate, List<SplitTableInfo> list) where T : class, new()
        {
            var sugar = SqlHelper.DataDb;
            foreach (var item in list)
            {
                // Tables dated on or after deleteDate are kept; only strictly older ones are
                // processed.
                if (item.Date >= deleteDate)
                {
                    continue;
                }
                // Any failure in a table, whether loading, deleting or dropping, is swallowed. The
                // loop moves on to the next table, and that one may stay partly emptied.
                try
                {
                    // Every row is loaded into memory and deleted one at a time with a 10 ms
                    // pause. A table of 1000 rows therefore takes at least 10 seconds before
                    // DropTable removes it.
                    var rows = sugar.Queryable<T>().SplitTable(tas => tas.InTableNames(item.TableName)).ToList();
                    foreach (var s in rows)
                    {
                        sugar.Deleteable<T>(s).SplitTable().ExecuteCommand();
                        Thread.Sleep(10);
                    }
                    sugar.DbMaintenance.DropTable(item.TableName);
                }
                catch
                {

                }

            }
        }

        /// <summary>
        /// 分表查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="select"></param>
        /// <param name="where"></param>
        /// <param name="splitField"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<object> Queryable<T>(string select, string where, string splitField, DateTime beginTime, DateTime endTime) where T : class, new()
        {
            List<string> querys = new List<string>();
            var sugar = SqlHelper.DataDb;
            // Comparing table dates with the Monday of beginTime's week, rather than beginTime
            // itself, also selects a table dated earlier in that week whose rows may fall after
            // beginTime.
            var beginWeek = SqlHelper.WeekStartTime(beginTime);
            var list = sugar.SplitHelper<T>().GetTables();
            for (int i = 0; i < list.Count; i++)
            {
                // The upper bound on the table date is exclusive: a table dated exactly at endTime
                // is skipped.
                if (list[i].Date >= beginWeek && list[i].Date < endTime)
                {
                    // Each table gets its own SELECT with the caller's column list and optional
                    // extra condition. The time filter is inclusive at both ends and formatted to
                    // whole seconds.
                    querys.Add($"select {select} from {list[i].TableName} where {(where.IsNull() ? "" : where + " and ")} {splitField} >= '{beginTime:yyyy-MM-dd HH:mm:ss}' and {splitField} <= '{endTime:yyyy-MM-dd HH:mm:ss}'");
                }
            }

            if (querys.Count > 0)
            {
                // Wrapping the union in an outer SELECT lets ToListEx run it as a single query;
                // rows come back as object.
                return sugar.SqlQueryable<object>("SELECT * FROM  (" + string.Join(" UNION ALL ", querys) + ") unionTable").ToListEx();
            }
            else
            {
                // No table in range gives an empty list without running a data query.
                return new List<object>();
            }

        }

        public static DateTime WeekStartTime(DateTime time)
        {
            // DayOfWeek runs from Sunday 0 to Saturday 6, so weekNum ranges from 0 to -6.
            int weekNum = -1 * (int)time.Date.DayOfWeek;
            // Adding weekNum + 1 days moves back to Monday: Wednesday (3) gives -2 days.
            DateTime dt = time.AddDays(weekNum + 1);//返回本周开始的时间
            if (weekNum == 0)
            {
                // Sunday gives +1, the following Monday, so a week is subtracted to land on the
                // Monday six days earlier. Weeks here run Monday to Sunday.
                dt = dt.AddDays(-7);
            }
            // The time of day is dropped, so the result is midnight of that Monday.
            return dt.Date;
        }
    }
}
