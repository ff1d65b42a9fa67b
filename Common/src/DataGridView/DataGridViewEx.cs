/*
 * Extension methods that bind a grid to a List<T> through reflection and write it back. LoadData
 * builds one text column for each public property, shaped by DataGridViewAttribute, and fills the
 * rows. It keeps the list in the grid's Tag and each item in its row's Tag. GetData rebuilds new T
 * objects from the cell values. SaveData compares those objects with the Tag list by SqlSugar
 * primary keys to delete, update and insert, then makes the new list the baseline. LoadData must
 * run first with the same T, or SaveData returns false.
 */
using Common.Log;
using Common.Property;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Common.DataGridView
{
    public static class DataGridViewEx
    {
        public static void LoadData<T>(this System.Windows.Forms.DataGridView dgv, List<T> listData)
        {
            // Clearing first makes a second call replace the previous binding instead of appending
            // to it.
            dgv.Columns.Clear();
            dgv.Rows.Clear();
            // The caller's list reference itself becomes the baseline that SaveData compares
            // against.
            dgv.Tag = listData;
            // Every public property becomes a column named after the property, and GetData looks
            // cells up by these names, so T must match the T used here.
            var propInfos = typeof(T).GetProperties().ToList();
            foreach (var item in propInfos)
            {
                DataGridViewColumn dgvCol = new DataGridViewColumn
                {
                    Name = item.Name,
                    HeaderText = item.Name,
                    CellTemplate = new DataGridViewTextBoxCell() { ValueType = item.PropertyType }
                };
                // Without the attribute a column keeps the property name as its header and the
                // default width. With IsVisible false the column is only hidden, so its values
                // still round-trip through GetData.
                var attribute = item.GetCustomAttribute<DataGridViewAttribute>();
                if (attribute != null)
                {
                    if (attribute.IsVisible)
                    {

                        if (!attribute.Text.IsNull())
                        {
                            dgvCol.HeaderText = attribute.Text;
                        }
                        if (attribute.Fill)
                        {
                            dgvCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                        }
                        dgvCol.ReadOnly = attribute.ReadOnly;
                        dgvCol.Width = attribute.Width;
                    }
                    else
                    {
                        dgvCol.Visible = false;
                    }
                }
                dgv.Columns.Add(dgvCol);
            }
            // Rows.Add(count) requires at least one row, so it is skipped for an empty list.
            if (listData.Count > 0)
            {
                dgv.Rows.Add(listData.Count);
            }
            for (int i = 0; i < listData.Count; i++)
            {
                var row = dgv.Rows[i];
                // The row keeps the original object, which GetSelectData returns; cell edits
                // change only cell values, not this object.
                row.Tag = listData[i];
                foreach (var item in propInfos)
                {
                    row.Cells[item.Name].Value = item.GetValue(listData[i]);
                }
            }
        }
        /// <summary>
        /// 获取表格数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dgv"></param>
        /// <returns></returns>
        public static List<T> GetData<T>(this System.Windows.Forms.DataGridView dgv) where T : class, new()
        {
            var propInfos = typeof(T).GetProperties().ToList();
            List<T> listData = new List<T>();

            // Reads rows in displayed order and stops at the placeholder new-entry row, which the
            // grid keeps last.
            for (int i = 0; i < dgv.Rows.Count; i++)
            {
                // Each row yields a new instance, and properties whose cell is null or DBNull keep
                // T's defaults.
                T t = new T();
                var row = dgv.Rows[i];
                if (row.IsNewRow)
                {
                    break;
                }
                foreach (var item in propInfos)
                {
                    if (row.Cells[item.Name].Value != DBNull.Value && row.Cells[item.Name].Value != null)
                    {
                        // For Nullable<X> the cell value is converted to X; for example, an int 5
                        // in a decimal? property becomes 5m. A value that cannot convert makes
                        // Convert.ChangeType throw.
                        item.SetValue(t, Convert.ChangeType(row.Cells[item.Name].Value, Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType));
                    }
                }
                listData.Add(t);
            }
            return listData;
        }

        public static bool SaveData<T>(this System.Windows.Forms.DataGridView dgv,SqlSugarScope sqlSugar) where T : class, new()
        {
            if (dgv.Tag is List<T> list)
            {
                List<T> nNew = dgv.GetData<T>(); //表格中新的数据
                List<T> oldData = list;//原始数据
                List<T> sameData = new List<T>();//重复的
                List<T> dltData = new List<T>();//已删除的
                List<T> upData = new List<T>(); //新增的
                var TableProperties = typeof(T).GetProperties().ToList();
                var primaryKeys = TableProperties.FindAll(x => x.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true);//获取主键

                //找出相同的
                for (int i = 0; i < nNew.Count; i++)
                {
                    // Keys are compared with object.Equals on boxed values, so types must match.
                    // Example: baseline keys {1,2} and grid keys {2,3} make 2 an update and 3 an
                    // insert, and the next step marks 1 for deletion.
                    var tt = oldData.Find(s => primaryKeys.All(k => k.GetValue(s).Equals(k.GetValue(nNew[i]))));
                    if (tt == null)
                    {
                        upData.Add(nNew[i]);
                        continue;
                    }
                    sameData.Add(nNew[i]);
                }
                // Baseline rows whose key tuple no longer appears in the grid are deleted.
                dltData.AddRange(oldData.FindAll(o => !nNew.Exists(n => primaryKeys.All(k => k.GetValue(o).Equals(k.GetValue(n))))));

                sqlSugar.Deleteable(dltData).ExecuteCommand();//删除数据
                // Every matched row is updated, whether or not any of its cells changed.
                sqlSugar.Updateable(sameData).ExecuteCommand();
                sqlSugar.Insertable(upData).ExecuteCommand();
                // What was saved becomes the baseline, so a later call compares against it.
                dgv.Tag = nNew;
                return true;
            }
            else
            {
                // Nothing is written when Tag does not hold a List<T>, for example before LoadData
                // or after loading a different type.
                return false;
            }
        }

        private static LogFilePlus LogFilePlus = new LogFilePlus("");
        public static void DataErrorEx(this System.Windows.Forms.DataGridView dgv)
        {
            // Each call adds another handler, so calling it twice on one grid logs every error
            // twice.
            dgv.DataError += Dgv_DataError;
        }

        private static void Dgv_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.Cancel = false;
            // A DataError handler replaces the grid's default error dialog, so the message is only
            // queued to the log, without a timestamp or line break.
            LogFilePlus.LogContext(e.Exception.Message);
        }

        public static T GetSelectData<T>(this System.Windows.Forms.DataGridView dgv) where T : class, new()
        {
            // Gives the object LoadData stored in the row's Tag, or null when there is no current
            // cell or the row has no Tag; a Tag of another type makes the cast throw.
            if (dgv.CurrentCell!=null)
            {
                if (dgv.CurrentCell.RowIndex >= 0)
                {
                    return (T)dgv.Rows[dgv.CurrentCell.RowIndex].Tag;

                }
            }
            return null;
        }

        /// <summary>
        /// 禁用排序
        /// </summary>
        /// <param name="dgv"></param>
        public static void DisableSorting(this System.Windows.Forms.DataGridView dgv)
        {
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// 禁用指定列的排序
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="columnNames"></param>
        public static void DisableSorting(this System.Windows.Forms.DataGridView dgv,params string[] columnNames)
        {
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                // Matching by either Name or HeaderText lets callers use property names or the
                // header text set by the attribute.
                if (columnNames.Contains(column.Name)|| columnNames.Contains(column.HeaderText))
                {
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }
        }
        
        /// <summary>
        /// 开启排序
        /// </summary>
        /// <param name="dgv"></param>
        public static void EnableSorting(this System.Windows.Forms.DataGridView dgv)
        {
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                // Sorting reorders rows, and GetData reads rows in displayed order, so a sort also
                // changes the order of the returned list.
                column.SortMode = DataGridViewColumnSortMode.Automatic;
            }
        }

    }
}
