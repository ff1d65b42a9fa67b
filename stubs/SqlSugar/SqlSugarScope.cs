// Stand-in for SqlSugar's SqlSugarScope and its settings: each command runs as plain SQL on SQLite through Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SqlSugar
{
    public enum DbType
    {
        Sqlite
    }

    public enum InitKeyType
    {
        Attribute
    }

    public class SugarParameter
    {
        public SugarParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class AopEvents
    {
        /// <summary>
        /// 执行每条语句前调用
        /// </summary>
        public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
        public AopEvents AopEvents { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
    }

    /// <summary>
    /// 分表字段：按其日期所在周的周一选周表
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SplitFieldAttribute : Attribute
    {
    }

    public class SplitTableInfo
    {
        public string TableName { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// 数据库访问：每条语句打开一个连接，执行后释放
    /// </summary>
    public class SqlSugarScope
    {
        private readonly ConnectionConfig _config;
        private readonly string _connectionString;
        private readonly string _pragmas = "";

        static SqlSugarScope()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        public SqlSugarScope(ConnectionConfig config)
        {
            _config = config;
            DbMaintenance = new DbMaintenance(this);
            var builder = new SqliteConnectionStringBuilder();
            foreach (var part in config.ConnectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split(new[] { '=' }, 2);
                string value = kv[1].Trim();
                switch (kv[0].Trim().ToLowerInvariant())
                {
                    case "data source":
                        builder.DataSource = value.Replace('\\', Path.DirectorySeparatorChar);
                        break;
                    case "journal mode":
                        _pragmas += "PRAGMA journal_mode=" + value + ";";
                        break;
                    case "synchronous":
                        _pragmas += "PRAGMA synchronous=" + value + ";";
                        break;
                    case "busytimeout":
                        _pragmas += "PRAGMA busy_timeout=" + value + ";";
                        break;
                }
            }
            _connectionString = builder.ToString();
        }

        public DbMaintenance DbMaintenance { get; }

        public SugarCommand<T> Insertable<T>(List<T> rows)
        {
            return new SugarCommand<T>(this, "INSERT", rows);
        }

        public SugarCommand<T> Updateable<T>(List<T> rows)
        {
            return new SugarCommand<T>(this, "UPDATE", rows);
        }

        public SugarCommand<T> Deleteable<T>(List<T> rows)
        {
            return new SugarCommand<T>(this, "DELETE", rows);
        }

        public SugarCommand<T> Deleteable<T>(T row)
        {
            return new SugarCommand<T>(this, "DELETE", new List<T> { row });
        }

        public ISugarQueryable<T> Queryable<T>()
        {
            return new SugarQueryable<T>(this, "\"" + typeof(T).Name + "\"");
        }

        public ISugarQueryable<T> SqlQueryable<T>(string sql)
        {
            return new SugarQueryable<T>(this, "(" + sql + ") t");
        }

        public SplitTableContext<T> SplitHelper<T>()
        {
            return new SplitTableContext<T>(this);
        }

        internal R Run<R>(string sql, SugarParameter[] pars, Func<SqliteCommand, R> run)
        {
            _config.AopEvents?.OnLogExecuting?.Invoke(sql, pars);
            using (var conn = new SqliteConnection(_connectionString))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                if (_pragmas != "")
                {
                    cmd.CommandText = _pragmas;
                    cmd.ExecuteNonQuery();
                }
                cmd.CommandText = sql;
                foreach (var p in pars)
                {
                    cmd.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
                }
                return run(cmd);
            }
        }

        internal int Execute(string sql, params SugarParameter[] pars)
        {
            return Run(sql, pars, cmd => cmd.ExecuteNonQuery());
        }

        internal List<R> Read<R>(string sql, SugarParameter[] pars, Func<SqliteDataReader, R> map)
        {
            return Run(sql, pars, cmd =>
            {
                var list = new List<R>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(map(reader));
                    }
                }
                return list;
            });
        }

        /// <summary>
        /// object 读成按列名取值的 ExpandoObject，其余类型按属性名赋值
        /// </summary>
        internal static T ReadRow<T>(SqliteDataReader reader)
        {
            if (typeof(T) == typeof(object))
            {
                IDictionary<string, object> row = new ExpandoObject();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                return (T)row;
            }
            T t = Activator.CreateInstance<T>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var prop = typeof(T).GetProperty(reader.GetName(i));
                if (prop == null || !prop.CanWrite || reader.IsDBNull(i))
                {
                    continue;
                }
                var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                object value = reader.GetValue(i);
                prop.SetValue(t, type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            }
            return t;
        }
    }

    /// <summary>
    /// 插入、更新或删除一组行（按 SugarColumn 主键匹配）
    /// </summary>
    public class SugarCommand<T>
    {
        private readonly SqlSugarScope _db;
        private readonly string _kind;
        private readonly List<T> _rows;
        private bool _split;

        internal SugarCommand(SqlSugarScope db, string kind, List<T> rows)
        {
            _db = db;
            _kind = kind;
            _rows = rows;
        }

        /// <summary>
        /// 每行在其分表字段（SplitField）所在的周表 T_yyyyMMdd 中执行
        /// </summary>
        public SugarCommand<T> SplitTable()
        {
            _split = true;
            return this;
        }

        public int ExecuteCommand()
        {
            if (_rows.Count == 0)
            {
                return 0;
            }
            var props = typeof(T).GetProperties();
            var keys = props.Where(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true).ToArray();
            var columns = _kind == "INSERT" ? props : _kind == "DELETE" ? keys : props.Except(keys).Concat(keys).ToArray();
            int setCount = _kind == "UPDATE" ? props.Length - keys.Length : 0;
            var assignments = columns.Select((p, i) => $"\"{p.Name}\"=@p{i}").ToArray();
            var splitField = props.FirstOrDefault(p => p.GetCustomAttribute<SplitFieldAttribute>() != null);
            if (_split && splitField == null)
            {
                throw new InvalidOperationException(typeof(T).Name + " 没有 SplitField 分表字段");
            }
            string where = " WHERE " + string.Join(" AND ", assignments.Skip(setCount));
            int count = 0;
            foreach (var row in _rows)
            {
                string table = typeof(T).Name;
                if (_split)
                {
                    var date = ((DateTime)splitField.GetValue(row)).Date;
                    table += "_" + date.AddDays(-(((int)date.DayOfWeek + 6) % 7)).ToString("yyyyMMdd");
                }
                string sql = _kind == "INSERT"
                    ? $"INSERT INTO \"{table}\" ({string.Join(",", columns.Select(p => "\"" + p.Name + "\""))}) VALUES ({string.Join(",", columns.Select((p, i) => "@p" + i))})"
                    : _kind == "UPDATE" ? $"UPDATE \"{table}\" SET {string.Join(",", assignments.Take(setCount))}{where}" : $"DELETE FROM \"{table}\"{where}";
                count += _db.Execute(sql, columns.Select((p, i) => new SugarParameter("@p" + i, p.GetValue(row))).ToArray());
            }
            return count;
        }
    }

    /// <summary>
    /// 周表：名为 T_yyyyMMdd 的表
    /// </summary>
    public class SplitTableContext<T>
    {
        private readonly SqlSugarScope _db;

        internal SplitTableContext(SqlSugarScope db)
        {
            _db = db;
        }

        public List<SplitTableInfo> GetTables()
        {
            string prefix = typeof(T).Name + "_";
            return _db.Read("SELECT name FROM sqlite_master WHERE type='table'", new SugarParameter[0], r => r.GetString(0))
                .Where(n => Regex.IsMatch(n, "^" + Regex.Escape(prefix) + @"\d{8}$"))
                .Select(n => new SplitTableInfo { TableName = n, Date = DateTime.ParseExact(n.Substring(prefix.Length), "yyyyMMdd", CultureInfo.InvariantCulture) })
                .ToList();
        }
    }

    public class DbMaintenance
    {
        private readonly SqlSugarScope _db;

        internal DbMaintenance(SqlSugarScope db)
        {
            _db = db;
        }

        public bool DropTable(string tableName)
        {
            _db.Execute($"DROP TABLE \"{tableName}\"");
            return true;
        }
    }
}
