/*
 * The members the import path calls besides those of the other parts: the progress channel
 * (WriteUIMessage adds a row to t_toolimport_message, the table SetupImportModule creates and
 * ReadUIMessage polls), the reads of one value and of the product version, and the write of a
 * kind through its temp table as the inline t_bd_item_combsplit block of ImportTable does it
 * (WriteData with CheckTempTableSchema, CreateIndexOnSrcTable, CheckTempTable and
 * SplitDataTable), plus the 零钱包 and PLUS购买记录 imports.
 */
using DataConverter.Core.Common;
using EVMETOR.Core.Data.Schema;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.DataImportTool.Utils
{
    public partial class DataImportTooler : IDisposable
    {
        /// <summary>
        /// 写进度消息：加到 t_toolimport_message 供界面读取；写不进去时不打断导入（ReadUIMessage 等在 catch 中也调用它）
        /// </summary>
        void WriteUIMessage(string message)
        {
            try
            {
                _dbHelper.ExecuteNonQuery("INSERT INTO t_toolimport_message(message) VALUES(@message)", CommandType.Text,
                    new SqlParameter("@message", message) { SqlDbType = SqlDbType.VarChar, Size = 8000 });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 第一行第一列的值，没有行时为 null
        /// </summary>
        object GetSingelValue(string sql)
        {
            return _dbHelper.ExecuteQueryAsSingle(sql, CommandType.Text);
        }

        /// <summary>
        /// 当前软件发行日期，如 20211214：与 XNVersionConfig.GetTargetDBVersion 一样取 DataBase_Version 中第一个'2'起的8位，取不到为 0
        /// </summary>
        int GetCurrentProductVersion()
        {
            // Convert.ToString gives an empty string when the query returns null, so a missing row
            // falls through to version 0 rather than failing at Trim.
            var value = Convert.ToString(GetSingelValue("select sys_var_value from t_sys_system with(nolock) where sys_var_id = 'DataBase_Version'")).Trim();
            int version = 0;
            // For "9.0.20211214" the first '2' is at index 4 and the length 12 reaches 4 + 8, so
            // "20211214" is parsed. For "1.2.20211214" the first '2' comes earlier, the eight
            // characters "2.202112" fail TryParse, and the result stays 0.
            int x = value.IndexOf('2');
            if (x >= 0 && value.Length >= x + 8)
            {
                int.TryParse(value.Substring(x, 8), out version);
            }
            return version;
        }

        /// <summary>
        /// 写入一种数据：建临时表、上传、建索引、只留本批次、pr_import_transferdata 转入目标表、导入后处理。
        /// 返回（是否成功，本批条数，无错误条数）
        /// </summary>
        Tuple<bool, int, int> WriteData(string tableNameCn, DataTable data)
        {
            var destTable = data.TableName;
            var dic = new Dictionary<string, DbParameter[]>();
            var tempTableName = Gfunc2.GetTempTableName(tableNameCn);
            Table srcTableDesc = _dbHelper.Tables.Where(t => t.TableName.Equals(destTable, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            // This must run before the CREATE below. A temp table whose columns no longer match is
            // dropped here, so the "if object_id ... is null" CREATE rebuilds it with the current
            // columns. Its index is dropped with it, so CreateIndexOnSrcTable builds a fresh one.
            CheckTempTableSchema(data, tempTableName);

            var sql = new StringBuilder();
            foreach (DataColumn col in data.Columns)
            {
                // ErrorMsg and UUID are skipped here and added with fixed types after the loop.
                // Every other column becomes varchar, except oper_date, which becomes datetime.
                // Destination primary-key columns get varchar(100) so CreateIndexOnSrcTable can
                // use them as index keys.
                if (col.ColumnName.Equals("ErrorMsg") || col.ColumnName.Equals("UUID")) continue;
                var dicCol = srcTableDesc.Columns.Where(c => c.ColumnName.Equals(col.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                sql.Append(string.Format("{0} {1},",
                    col.ColumnName,
                    !col.ColumnName.Equals("oper_date", StringComparison.CurrentCultureIgnoreCase) ? string.Format("varchar({0})", dicCol != null && dicCol.IsPrimaryKey ? "100" : MAX_TEXT_LENGTH.ToString()) : "datetime"));
            }
            // The loop leaves a trailing comma, which this fixed tail completes, e.g. "item_no
            // varchar(100),oper_date datetime, ErrorMsg NVARCHAR(2000) NULL, UUID UNIQUEIDENTIFIER
            // NOT NULL". Because UUID is NOT NULL, every uploaded row needs a UUID value.
            sql.Append(string.Format(" {0} NVARCHAR(2000) NULL, UUID UNIQUEIDENTIFIER NOT NULL", "ErrorMsg"));
            dic.Add(string.Format("if object_id('{0}', 'U') is null begin CREATE TABLE {0} ({1}) end", tempTableName, sql.ToString()), null);

            // 商品数据分批写入时各批共用同一 oper_date：先删去临时表中同批次已转过的行，每批只转一次
            var batchTime = Convert.ToDateTime(data.Rows[0]["oper_date"]);
            // Data must have at least one row, since the batch time is read from row 0. Style 120
            // renders the stored datetime as yyyy-MM-dd HH:mm:ss, so rows match the batch at
            // second precision: 10:05:03.250 and 10:05:03.000 both become "2021-12-14 10:05:03".
            dic.Add(string.Format("DELETE FROM {0} WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = @oper_date", tempTableName), new DbParameter[] {
                new SqlParameter("@oper_date", batchTime.ToString("yyyy-MM-dd HH:mm:ss")) { SqlDbType = SqlDbType.VarChar, Size = 20 } });
            // Both statements go in one call, with the CREATE added first so the DELETE has a
            // table to act on.
            _dbHelper.ExecuteNonQuery(dic, 60);

            // BulkWriteData takes no destination name, so renaming data points the upload at the
            // temp table. The caller's DataTable keeps this new name, which is why destTable was
            // read from it first.
            data.TableName = tempTableName;
            WriteUIMessage(string.Format("{0}：数据上传中...", tableNameCn));
            var ok = this._dbHelper.BulkWriteData(data, data.Rows.Count, 300, SqlBulkCopyOptions.KeepNulls);
            // The index is built after the upload. When it already exists, this call only does the
            // existence check.
            CreateIndexOnSrcTable(tempTableName, destTable);
            // This runs after the upload, and the earlier DELETE has removed this batch's old
            // rows. So the temp table now holds only the rows just uploaded, and those are what
            // pr_import_transferdata and the counts below work on.
            CheckTempTable(tempTableName, batchTime.ToString("yyyy-MM-dd HH:mm:ss"));

            WriteUIMessage(string.Format("{0}：数据写入中...", tableNameCn));
            // The procedure receives the batch time as the same second-precision string that the
            // DELETEs compare against.
            var @params = new[] {
                new SqlParameter("@srcTable", tempTableName){ SqlDbType= SqlDbType.VarChar, Size= MAX_TEXT_LENGTH },
                new SqlParameter("@destTable", destTable){ SqlDbType= SqlDbType.VarChar, Size= MAX_TEXT_LENGTH },
                new SqlParameter("@oper_date", batchTime.ToString("yyyy-MM-dd HH:mm:ss")){ SqlDbType= SqlDbType.VarChar, Size= 20 },
                new SqlParameter("@msg", string.Empty) { SqlDbType= SqlDbType.NVarChar, Size= MAX_TEXT_LENGTH, Direction= ParameterDirection.InputOutput },
            };
            _dbHelper.ExecuteQueryAsSingle("pr_import_transferdata", CommandType.StoredProcedure, @params);
            // UNION ALL yields two rows, read below as row 0 (all rows of the batch) and row 1
            // (rows whose ErrorMsg is null or empty). Both are counted after the procedure has
            // run. For example, 500 rows with 12 carrying an ErrorMsg give (ok, 500, 488), which
            // callers report as 488 succeeded and 12 failed.
            var ds = _dbHelper.ExecuteQueryAsDataTable(
                string.Format("SELECT ISNULL(COUNT(0), 0) FROM dbo.{0} WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = @oper_date UNION ALL SELECT ISNULL(COUNT(0),0) FROM dbo.{0} WHERE ISNULL(ErrorMsg, '') = '' AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = @oper_date", tempTableName),
                CommandType.Text, new SqlParameter("@oper_date", batchTime.ToString("yyyy-MM-dd HH:mm:ss")) { SqlDbType = SqlDbType.VarChar, Size = 20 });

            // AfterImport receives data already renamed to the temp table name.
            AfterImport(batchTime, data);
            return new Tuple<bool, int, int>(ok, Convert.ToInt32(ds.Rows[0][0]), Convert.ToInt32(ds.Rows[1][0]));
        }

        /// <summary>
        /// 临时表已存在而列与本次数据不同时删除它，由随后的 CREATE TABLE 按本次的列重建
        /// </summary>
        void CheckTempTableSchema(DataTable data, string tempTableName)
        {
            // Syscolumns has no rows for a table that does not exist, so an empty list means there
            // is nothing to drop.
            var names = _dbHelper.ExecuteQueryAsDataTable("SELECT name FROM syscolumns WHERE id = object_id(@table)", CommandType.Text,
                new SqlParameter("@table", tempTableName) { SqlDbType = SqlDbType.VarChar, Size = 100 })
                .Rows.Cast<DataRow>().Select(r => r["name"].ToString()).ToList();
            if (names.Count == 0) return;
            // Only the column count and the names (case-insensitive) are compared, not the types.
            // A table with 6 columns against data with 7 is dropped, and so is a same-sized table
            // with one renamed column. A column whose type alone changed is kept. The temp table
            // always has ErrorMsg and UUID, so the counts agree only when data carries those two
            // columns too.
            if (names.Count == data.Columns.Count && data.Columns.Cast<DataColumn>().All(c => names.Contains(c.ColumnName, StringComparer.CurrentCultureIgnoreCase))) return;
            _dbHelper.ExecuteNonQuery(string.Format("DROP TABLE {0}", tempTableName), CommandType.Text);
        }

        /// <summary>
        /// 在临时表上按目标表的主键列（临时表中为 varchar(100)）和 UUID 建索引，已有则不再建
        /// </summary>
        void CreateIndexOnSrcTable(string tempTableName, string destTableName)
        {
            var indexName = "IX_" + tempTableName;
            // The index is found by name only, so its key list is not rebuilt while the table
            // exists; only dropping the table removes it.
            if (_dbHelper.ExecuteQueryAsSingle("SELECT 1 FROM sysindexes WHERE id = object_id(@table) AND name = @index", CommandType.Text,
                new SqlParameter("@table", tempTableName) { SqlDbType = SqlDbType.VarChar, Size = 100 }, new SqlParameter("@index", indexName) { SqlDbType = SqlDbType.VarChar, Size = 100 }) != null) return;
            var srcColumns = _dbHelper.ExecuteQueryAsDataTable("SELECT name FROM syscolumns WHERE id = object_id(@table)", CommandType.Text,
                new SqlParameter("@table", tempTableName) { SqlDbType = SqlDbType.VarChar, Size = 100 })
                .Rows.Cast<DataRow>().Select(r => r["name"].ToString()).ToList();
            var destTable = _dbHelper.Tables.Where(t => t.TableName.Equals(destTableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            // Keys are the destination primary-key columns that are not identity columns and exist
            // in the temp table. If the destination table is not found, the list starts empty.
            var keys = destTable == null ? new List<string>() : destTable.Columns
                .Where(c => c.IsPrimaryKey && !c.IsIdentity && srcColumns.Contains(c.ColumnName, StringComparer.CurrentCultureIgnoreCase))
                .Select(c => c.ColumnName).ToList();
            // UUID is always appended, so the key list is never empty. For example, keys item_no
            // and branch_no give "CREATE INDEX IX_<temp> ON <temp> (item_no,branch_no,UUID)".
            keys.Add("UUID");
            _dbHelper.ExecuteNonQuery(string.Format("CREATE INDEX {0} ON {1} ({2})", indexName, tempTableName, string.Join(",", keys)), CommandType.Text);
        }

        /// <summary>
        /// 保持临时表中只有最近一次导入的批次：删去 oper_date 不是本批次的行
        /// </summary>
        void CheckTempTable(string tempTableName, string operDate)
        {
            // operDate must be formatted as yyyy-MM-dd HH:mm:ss to match the style-120 text, which
            // compares at second precision.
            _dbHelper.ExecuteNonQuery(string.Format("DELETE FROM {0} WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') <> @oper_date", tempTableName), CommandType.Text,
                new SqlParameter("@oper_date", operDate) { SqlDbType = SqlDbType.VarChar, Size = 20 });
        }

        /// <summary>
        /// 把数据按每份 rowsPerPiece 行分成多份，一份一张表
        /// </summary>
        DataSet SplitDataTable(DataTable data, int rowsPerPiece)
        {
            var ds = new DataSet();
            DataTable piece = null;
            // RowsPerPiece must be positive, since i % 0 throws. Empty data gives an empty
            // DataSet.
            for (int i = 0; i < data.Rows.Count; i++)
            {
                // A new piece starts at rows 0, rowsPerPiece, 2×rowsPerPiece and so on. For
                // example, 250 rows at 100 per piece give T_0 and T_1 with 100 rows each and T_2
                // with 50.
                if (i % rowsPerPiece == 0)
                {
                    // Clone copies only the schema; ImportRow then copies each row's values into
                    // the current piece.
                    piece = data.Clone();
                    // Tables.Count is read before Add, so the suffixes start at 0.
                    piece.TableName = data.TableName + "_" + ds.Tables.Count.ToString();
                    ds.Tables.Add(piece);
                }
                piece.ImportRow(data.Rows[i]);
            }
            return ds;
        }

        /// <summary>
        /// 零钱包导入：与其它数据一样补全默认列、验证后经临时表写入 t_vipcoinpurse
        /// </summary>
        void Importvipcoinpurse(string tableNameCn, DataTable data)
        {
            WriteUIMessage(string.Format("开始导入：{0}", tableNameCn));
            PatchDefaultData(tableNameCn, data);
            Validation(tableNameCn, data);
            var ret = WriteData(tableNameCn, data);
            // The failure count is the batch total minus the rows without an ErrorMsg.
            WriteUIMessage(string.Format("{0} 导入完成。成功：{1}条，失败：{2}条。", tableNameCn, ret.Item3.ToString(), (ret.Item2 - ret.Item3).ToString()));
        }

        /// <summary>
        /// PLUS购买记录导入：删除时只删工具导入的（单号以 P 结尾的）记录，与 Delete 的 PLUS会员 相同。
        /// 文件自带每条的 oper_date，而 pr_import_transferdata 每次只转一个 oper_date 的行，故按 oper_date 分批写入
        /// </summary>
        void Importrmvipplusflow(string tableNameCn, DataTable data, bool deleteFlag)
        {
            WriteUIMessage(string.Format("开始导入：{0}", tableNameCn));
            if (deleteFlag)
            {
                // This delete runs before patching and validation, so it happens even when no row
                // is written afterwards.
                _dbHelper.ExecuteNonQuery("delete t_rm_vip_plusflow where flow_no like '%P'", CommandType.Text);
            }
            PatchDefaultData(tableNameCn, data);
            Validation(tableNameCn, data);
            int total = 0, success = 0;
            // Rows are grouped by the text of oper_date, giving one WriteData call per distinct
            // value. Each call's CheckTempTable removes the earlier groups from the temp table, so
            // each call's counts cover only its own group.
            foreach (var batch in data.Rows.Cast<DataRow>().GroupBy(r => r["oper_date"].ToString()))
            {
                // oper_date 不是日期的行（校验已标出）不写入，计为失败
                DateTime operDate;
                // For example, 3 rows on one date, 2 on another and 1 with "abc" give two
                // WriteData calls and a total of 6, with at most 5 successes.
                if (!DateTime.TryParse(batch.Key, out operDate))
                {
                    total += batch.Count();
                    continue;
                }
                // Clone keeps data's columns, so every group passes the same temp-table schema
                // check and reuses the table.
                var piece = data.Clone();
                foreach (var row in batch)
                {
                    piece.ImportRow(row);
                }
                var ret = WriteData(tableNameCn, piece);
                total += ret.Item2;
                success += ret.Item3;
            }
            WriteUIMessage(string.Format("{0} 导入完成。成功：{1}条，失败：{2}条。", tableNameCn, success.ToString(), (total - success).ToString()));
        }

        public void Dispose()
        {
            _dbHelper = null;
        }
    }
}
