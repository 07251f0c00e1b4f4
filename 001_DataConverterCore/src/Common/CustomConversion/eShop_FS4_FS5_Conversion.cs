/*
 * Copies colour, colour group, size, size group and barcode data from the source database into the
 * target tables of the same names, replacing what the target held. Each step reads one source
 * query into a DataTable, names it after its target table, empties that table and bulk-writes the
 * rows. Every target statement runs on one connection and one transaction, which commits only
 * after the last table. The two helper fields are rebuilt from the user settings on each call: one
 * for source reads, one for target writes.
 */
using System.Data;
using System.Data.SqlClient;
using DataConverter.Core.Model;
using EVMETOR.Core.Data;


namespace DataConverter.Core.Common.CustomConversion
{
    /// <summary>
    /// 服装4到服装5转换
    /// </summary>
    [CustomFunction("eShop服装4", "eShop服装5")]
    public class eShop_FS4_FS5_Conversion : ICustomDataConversion
    {
        /// <summary>
        /// Replaced at the start of each Transmission call and used only inside it; between calls
        /// they still hold the helpers of the last run.
        /// </summary>
        private MsSqlHelper _sourceHelper = null;
        private MsSqlHelper _targetHelper = null;
        /// <summary>
        /// Same replace sequence as the FS8 and FS9 conversions, in one target transaction, so a
        /// failure leaves the target tables as they were.
        /// </summary>
        public void Transmission(ITransHelper transHelper)
        {
            _sourceHelper = new MsSqlHelper(transHelper.UserSettingInfo.SourceDB.GetDBConnectString());
            _targetHelper = new MsSqlHelper(transHelper.UserSettingInfo.TargetDB.GetDBConnectString());

            // Only the target side gets an explicit connection. The source reads pass no
            // connection or transaction, so they are not part of the transaction begun below.
            using (var conn = _targetHelper.CreateConnection())
            {
                conn.Open();
                var trans = conn.BeginTransaction();
                //颜色
                var dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT rtrim(code_id) AS color_id, code_name AS color_name, memo FROM dbo.t_bd_base_code WHERE type_no='CO'", CommandType.Text);
                // The write receives no table name except through the DataTable, so this name must
                // equal the table emptied on the next line.
                dt.TableName = "t_bd_color_code";
                // Truncate runs first; a failed bulk copy rolls it back with the transaction.
                _targetHelper.ExecuteNonQuery(conn, "truncate table t_bd_color_code", CommandType.Text, null, trans);
                // An empty source result still leaves the table truncated, so after commit the
                // target table is empty. TableLock holds a bulk update lock on the table while the
                // rows are copied.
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
                dt = _sourceHelper.ExecuteQueryAsDataTable(@"SELECT rtrim(code_id) AS size_id,code_name AS size_name,memo FROM dbo.t_bd_base_code WHERE type_no = 'SI' and code_id <> '00'", CommandType.Text);
                // Code '00' is left out of this read and spared by the delete below, so the
                // target's own '00' row survives and is not written twice. Every other SI row is
                // copied as is: a code that appears in several SI rows gives that many target
                // rows. Example: a target holding 00, 01, 02, with source SI rows 00, 01, 03, ends
                // as 00, 01, 03.
                dt.TableName = "t_bd_size_code";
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

                trans.Commit();
            }
        }
    }
}
