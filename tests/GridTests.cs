using Common.DataGridView;
using Common.Log;
using Common.Property;
using Common;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The attributes drive the columns LoadData builds; Id is the SqlSugar primary key.
    /// </summary>
    public class GridTestRow
    {
        [SugarColumn(IsPrimaryKey = true)]
        [DataGridView(Width = 60, ReadOnly = true)]
        public int Id { get; set; }
        [DataGridView(Text = "名称", Width = 120)]
        public string Name { get; set; }
        [DataGridView(IsVisible = false)]
        public decimal Value { get; set; }
    }

    public class GridNullableRow
    {
        public int? Count { get; set; }
    }

    public class GridTests
    {
        /// <summary>
        /// Exposes the protected OnDataError so a DataError can be raised without a bad cell value.
        /// </summary>
        private class Grid : DataGridView
        {
            public void RaiseDataError(Exception e)
            {
                OnDataError(false, new DataGridViewDataErrorEventArgs(e, 0, 0, DataGridViewDataErrorContexts.Commit));
            }
        }

        private static List<GridTestRow> Rows(params int[] ids)
        {
            // Each row gets a distinct decimal, e.g. id 2 gives Value 2.5.
            return ids.Select(i => new GridTestRow { Id = i, Name = "n" + i, Value = i + 0.5m }).ToList();
        }

        [Fact]
        public void LoadDataGetDataAndSelection()
        {
            using (var dgv = new DataGridView())
            {
                var list = Rows(1, 2);
                dgv.LoadData(list);
                var cols = dgv.Columns.Cast<DataGridViewColumn>().ToList();
                // Without Text the header keeps the property name.
                Assert.Equal(new[] { "Id", "名称", "Value" }, cols.Select(c => c.HeaderText));
                Assert.Equal(new[] { 60, 120 }, new[] { cols[0].Width, cols[1].Width });
                // Value is hidden but still read back by GetData below (2.5 for row 2).
                Assert.Equal(new[] { true, true, false }, cols.Select(c => c.Visible));
                Assert.Equal(new[] { true, false }, new[] { cols[0].ReadOnly, cols[1].ReadOnly });
                Assert.Equal("n2", dgv.Rows[1].Cells["Name"].Value);

                var back = dgv.GetData<GridTestRow>();
                Assert.Equal(new[] { "1 n1 1.5", "2 n2 2.5" }, back.Select(r => $"{r.Id} {r.Name} {r.Value}"));
                dgv.CurrentCell = dgv.Rows[1].Cells[1];
                // Assert.Same: the selected row is the loaded list object itself.
                Assert.Same(list[1], dgv.GetSelectData<GridTestRow>());

                // Loading another type replaces the columns; the int? value is read back as 3.
                dgv.LoadData(new List<GridNullableRow> { new GridNullableRow { Count = 3 } });
                Assert.Equal(3, dgv.GetData<GridNullableRow>()[0].Count);
            }
        }

        [Fact]
        public void SaveDataUpdatesInsertsAndDeletes()
        {
            // DROP IF EXISTS lets CREATE succeed even when a GridTestRow table is already there.
            SqlTests.Sql("DROP TABLE IF EXISTS GridTestRow; CREATE TABLE GridTestRow (Id INTEGER PRIMARY KEY, Name TEXT, Value REAL)");
            try
            {
                var db = SqlHelper.DataDb;
                db.Insertable(Rows(1, 2, 3)).ExecuteCommand();
                using (var dgv = new DataGridView())
                {
                    dgv.LoadData(db.Queryable<GridTestRow>().ToList());
                    dgv.Rows[1].Cells["Name"].Value = "改";
                    // Row 1 is removed, row 2 is renamed and row 4 is new, so the save has to
                    // delete, update and insert.
                    dgv.Rows.RemoveAt(0);
                    dgv.Rows.Add(4, "n4", 4.5m);
                    Assert.True(dgv.SaveData<GridTestRow>(db));
                    var saved = db.Queryable<GridTestRow>().ToList().Select(r => $"{r.Id} {r.Name} {r.Value}");
                    Assert.Equal(new[] { "2 改 2.5", "3 n3 3.5", "4 n4 4.5" }, saved);

                    // A second save compares against what the first one saved.
                    dgv.Rows.Add(5, "n5", 5.5m);
                    Assert.True(dgv.SaveData<GridTestRow>(db));
                    // Rows 2, 3, 4 and 5: only row 5 is inserted, and nothing saved by the first
                    // save is deleted or duplicated.
                    Assert.Equal(4, db.Queryable<GridTestRow>().ToList().Count);

                    // The grid now holds no GridTestRow data, and SaveData reports false.
                    dgv.LoadData(new List<string>());
                    Assert.False(dgv.SaveData<GridTestRow>(db));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so no table is left behind.
                SqlTests.Sql("DROP TABLE GridTestRow");
            }
        }

        [Fact]
        public void DataErrorIsLogged()
        {
            // The Guid keeps an earlier entry in the same day's log from satisfying the check.
            string message = "grid error " + Guid.NewGuid();
            using (var dgv = new Grid())
            {
                dgv.DataErrorEx();
                dgv.RaiseDataError(new FormatException(message));
            }
            string file = Path.Combine(LogFilePlus.LogPath, DateTime.Now.ToString("yyyy-MM-dd") + "_.log");
            // Polls up to 10 s; a timeout is not checked here, so the assertion below reports it.
            FormHost.WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains(message), 10000);
            Assert.Contains(message, File.ReadAllText(file));
        }

        [Fact]
        public void SortingSwitches()
        {
            using (var dgv = new DataGridView())
            {
                dgv.LoadData(Rows(1));
                var cols = dgv.Columns.Cast<DataGridViewColumn>().ToList();
                dgv.DisableSorting();
                Assert.All(cols, c => Assert.Equal(DataGridViewColumnSortMode.NotSortable, c.SortMode));
                dgv.EnableSorting();
                Assert.All(cols, c => Assert.Equal(DataGridViewColumnSortMode.Automatic, c.SortMode));
                // By column name or by header text.
                dgv.DisableSorting("Id", "名称");
                Assert.Equal("NotSortable,NotSortable,Automatic", string.Join(",", cols.Select(c => c.SortMode)));
            }
        }
    }
}
