// Stand-in for SqlSugar's ISugarQueryable: SELECTs on SQLite over T's table, chosen week tables or a SQL text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlSugar
{
    public interface ISugarQueryable<T>
    {
        QueryBuilder QueryBuilder { get; }
        ISugarQueryable<T> SplitTable(Func<List<SplitTableInfo>, IEnumerable<SplitTableInfo>> getTables);
        List<T> ToList();
        List<T> ToOffsetPage(int pageNumber, int pageSize);
        List<T> ToOffsetPage(int pageNumber, int pageSize, ref int totalNumber);
    }

    public class QueryBuilder
    {
        /// <summary>
        /// 类名 → 实际查询的表
        /// </summary>
        public Dictionary<string, string> AsTables { get; } = new Dictionary<string, string>();
    }

    public static class SplitTableExtensions
    {
        public static IEnumerable<SplitTableInfo> InTableNames(this List<SplitTableInfo> tables, params string[] tableNames)
        {
            return tables.Where(t => tableNames.Contains(t.TableName));
        }
    }

    internal class SugarQueryable<T> : ISugarQueryable<T>
    {
        private readonly SqlSugarScope _db;
        private readonly string _from;

        public SugarQueryable(SqlSugarScope db, string from)
        {
            _db = db;
            _from = from;
        }

        public QueryBuilder QueryBuilder { get; } = new QueryBuilder();

        private string From => QueryBuilder.AsTables.TryGetValue(typeof(T).Name, out string table) ? table : _from;

        public ISugarQueryable<T> SplitTable(Func<List<SplitTableInfo>, IEnumerable<SplitTableInfo>> getTables)
        {
            var selects = getTables(_db.SplitHelper<T>().GetTables()).Select(t => $"SELECT * FROM \"{t.TableName}\"").ToList();
            QueryBuilder.AsTables[typeof(T).Name] = selects.Count == 0 ? " (-- No table ) t " : " (" + string.Join(" UNION ALL ", selects) + ") t ";
            return this;
        }

        public List<T> ToList()
        {
            return _db.Read("SELECT * FROM " + From, new SugarParameter[0], SqlSugarScope.ReadRow<T>);
        }

        public List<T> ToOffsetPage(int pageNumber, int pageSize)
        {
            return _db.Read("SELECT * FROM " + From + " LIMIT @size OFFSET @skip",
                new[] { new SugarParameter("@size", pageSize), new SugarParameter("@skip", (pageNumber - 1) * pageSize) }, SqlSugarScope.ReadRow<T>);
        }

        public List<T> ToOffsetPage(int pageNumber, int pageSize, ref int totalNumber)
        {
            totalNumber = _db.Run("SELECT COUNT(*) FROM " + From, new SugarParameter[0], cmd => Convert.ToInt32(cmd.ExecuteScalar()));
            return ToOffsetPage(pageNumber, pageSize);
        }
    }
}
