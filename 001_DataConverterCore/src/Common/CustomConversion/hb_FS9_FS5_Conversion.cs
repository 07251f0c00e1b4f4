/*
 * Replaces the target colour, colour group, size, size group and barcode tables with data read
 * from the source database, one table at a time. For each table a source query fills a DataTable
 * named after the target table; the target table is emptied and the rows are bulk-copied into it.
 * Every target statement uses the same connection and transaction, committed once after the last
 * table. Helpers for both databases are built from the user settings on every call.
 */
using System.Data;
using System.Data.SqlClient;
using DataConverter.Core.Model;
using EVMETOR.Core.Data;


namespace DataConverter.Core.Common.CustomConversion
{
    /// <summary>
    /// FS9 到 FS5转换
    /// </summary>
    [CustomFunction("服装9", "eShop服装5")]
    public class hb_FS9_FS5_Conversion : ICustomDataConversion
    {
        /// <summary>
        /// Reset on each Transmission call from the settings in the helper passed in.
        /// </summary>
        private MsSqlHelper _sourceHelper = null;
        private MsSqlHelper _targetHelper = null;
        /// <summary>
        /// Same table-by-table replace as the FS8 conversion, in one target transaction that a
        /// failure rolls back.
        /// </summary>
        public void Transmission(ITransHelper transHelper)
        {
            _sourceHelper = new MsSqlHelper(transHelper.UserSettingInfo.SourceDB.GetDBConnectString());
            _targetHelper = new MsSqlHelper(transHelper.UserSettingInfo.TargetDB.GetDBConnectString());

            // The source reads take neither this connection nor the transaction, so they run
            // outside it.
            using (var conn = _targetHelper.CreateConnection())
            {
                conn.Open();
                var trans = conn.BeginTransaction();
                //颜色
                var dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT rtrim(code_id) AS color_id, code_name AS color_name, memo FROM dbo.t_bd_base_code WHERE type_no='CO'", CommandType.Text);
                // The bulk write takes its destination only from this DataTable, so the name has
                // to match the truncated table.
                dt.TableName = "t_bd_color_code";
                // The table is emptied before the copy; if the copy fails, the rollback restores it.
                _targetHelper.ExecuteNonQuery(conn, "truncate table t_bd_color_code", CommandType.Text, null, trans);
                // An empty source table still truncates the target table, which then stays empty
                // after the commit.
                _targetHelper.BulkWriteData(conn, trans, dt, dt.Rows.Count, 600, SqlBulkCopyOptions.TableLock);

                //颜色组
                dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT rtrim(color_group_id) as color_group_id , color_group_name , sort_no FROM dbo.t_bd_color_group", CommandType.Text);
                dt.TableName = "t_bd_color_group";
                _targetHelper.ExecuteNonQuery(conn, "truncate table t_bd_color_group", CommandType.Text, null, trans);
                _targetHelper.BulkWriteData(conn, trans, dt, dt.Rows.Count, 600, SqlBulkCopyOptions.TableLock);

                //颜色组明细
                dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT rtrim(color_group_id) as color_group_id, color_id , sort_no FROM dbo.t_bd_color_group_detail", CommandType.Text);
                dt.TableName = "t_bd_color_group_detail";
                _targetHelper.ExecuteNonQuery(conn, "truncate table t_bd_color_group_detail", CommandType.Text, null, trans);
                _targetHelper.BulkWriteData(conn, trans, dt, dt.Rows.Count, 600, SqlBulkCopyOptions.TableLock);

                //尺码
                dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT DISTINCT rtrim(code_id) AS size_id,code_name AS size_name,memo FROM dbo.t_bd_base_code WHERE type_no = 'SI' and code_id <> '00'", CommandType.Text);
                dt.TableName = "t_bd_size_code";
                // Delete is used instead of truncate so the '00' row survives.
                _targetHelper.ExecuteNonQuery(conn, "delete from t_bd_size_code where size_id <> '00'", CommandType.Text, null, trans);
                _targetHelper.BulkWriteData(conn, trans, dt, dt.Rows.Count, 600, SqlBulkCopyOptions.TableLock);

                //尺码组
                dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT rtrim(code_id) AS size_group_id,code_name AS size_group_name, 1 as sort_no FROM dbo.t_bd_base_code WHERE type_no = 'CZ'", CommandType.Text);
                dt.TableName = "t_bd_size_group";
                _targetHelper.ExecuteNonQuery(conn, "truncate table t_bd_size_group", CommandType.Text, null, trans);
                _targetHelper.BulkWriteData(conn, trans, dt, dt.Rows.Count, 600, SqlBulkCopyOptions.TableLock);

                //尺码组明细
                dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT rtrim(size_group_id) as size_group_id,rtrim(code_id) AS size_id, 1 as sort_no FROM dbo.t_bd_base_code WHERE type_no = 'SI'", CommandType.Text);
                dt.TableName = "t_bd_size_group_detail";
                _targetHelper.ExecuteNonQuery(conn, "truncate table t_bd_size_group_detail", CommandType.Text, null, trans);
                _targetHelper.BulkWriteData(conn, trans, dt, dt.Rows.Count, 600, SqlBulkCopyOptions.TableLock);

                //条码
                dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT rtrim(item_no) as item_no, rtrim(item_barcode) as item_barcode, null as modify_date, color_code as color_id, size_code as size_id FROM dbo.t_bd_item_barcode", CommandType.Text);
                dt.TableName = "t_bd_item_barcode";
                _targetHelper.ExecuteNonQuery(conn, "truncate table t_bd_item_barcode", CommandType.Text, null, trans);
                _targetHelper.BulkWriteData(conn, trans, dt, dt.Rows.Count, 600, SqlBulkCopyOptions.TableLock);

                // Reached only if every step succeeded; otherwise nothing above is committed.
                trans.Commit();
            }
        }
    }
}
