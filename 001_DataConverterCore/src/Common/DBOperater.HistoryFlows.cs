/*
 * Copies historical flow data from a source SQL Server database into the matching "_his" tables of
 * the target database. Each Transfer method queries the source, usually for rows on or after a
 * cutoff of now minus a configured number of days, and IsTransferMemberHistoryFlowAll can widen
 * that. It names the resulting DataTable after the target table and passes it through
 * FillMissingColumns, which reshapes the columns to the target schema, before BulkWriteData writes
 * the rows. The member score and amount methods merge two source queries into one table before
 * these steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Schema;
using System.Data.Common;
using DataConverter.Core.Model;
using DataConverter.Core.Utils;
using DataConverter.Core.DBHelper;

namespace DataConverter.Core.Common
{
    public partial class DBOperater
    {
        /// <summary>
        /// Loads sale flow rows into t_rm_saleflow_his. The source table must exist, because its
        /// schema supplies the column list; the target memo column is widened, and sign correction
        /// is applied after the columns are aligned.
        /// </summary>
        private void TransferHistorySale(ITransHelper transHelper)
        {
            transHelper.ReportMessage(string.Format("开始导入销售流水数据。"));
            Config config = Singleton<Config>.Instance;
            var srcTableName = "t_rm_saleflow";
            // Cutoff example: with TransferSaleHistoryDays = 30, the cutoff is 30 days before the
            // current moment, at the same time of day.
            var date = DateTime.Now.AddDays(-config.TransferSaleHistoryDays);
            EVMETOR.Core.Data.MsSqlHelper srcMsSqlHelper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
            Table table = srcMsSqlHelper.Tables.Where(t => t.TableName.Equals(srcTableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            // Builds the SELECT list from the source schema. A string column "Item_No" becomes
            // "RTRIM([Item_No]) AS item_no". A non-string column "Sale_Qnty" becomes
            // "[sale_qnty]". Every output name is lowercase, and string values lose trailing
            // blanks.
            var strColumns = table.Columns.Select(c => c.CSharpType.Equals("string", StringComparison.CurrentCultureIgnoreCase) ? "RTRIM([" + c.ColumnName + "]) AS " + c.ColumnName.ToLower() : "[" + c.ColumnName.ToLower() + "]").Aggregate((s1, s2) => s1 + ", " + s2);

            // Rows dated on or after the cutoff are always taken. When
            // IsTransferMemberHistoryFlowAll is set, rows with a non-empty card_id are also taken
            // at any date; otherwise "1=0" makes that branch false. The cutoff is passed as a
            // typed DateTime parameter.
            DataTable data = SourceDBHelper.ExecuteQueryAsDataTable(string.Format("SELECT {0} FROM {1} WHERE [oper_date] >= @oper_date or ({2})", strColumns, srcTableName, config.IsTransferMemberHistoryFlowAll ? "isnull(card_id,'')<>''" : "1=0"), CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });
            // FillMissingColumns looks the target schema up by this name, so the name must be set
            // before that call; here it is "t_rm_saleflow_his".
            data.TableName = string.Format("{0}_his", srcTableName);
            // Widens the target memo column to VARCHAR(150) on every run, before any rows are
            // written.
            TargetDBHelper.ExecuteNonQuery(string.Format("ALTER TABLE {0} ALTER COLUMN {1} VARCHAR(150)", data.TableName, "memo"), CommandType.Text, null);
            FillMissingColumns(data);
            // Runs after FillMissingColumns, so it only sees columns the target table keeps;
            // sale_qnty and sale_money are checked for presence before use.
            ModifySymbolColumns(data, transHelper);
            // TableLock takes a bulk update lock for the copy. KeepIdentity writes source identity
            // values instead of generating new ones. KeepNulls writes nulls instead of applying
            // column defaults.
            TargetDBHelper.BulkWriteData(data, data.Rows.Count, 60000, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Same steps as the sale transfer for t_rm_payflow, with its own day count
        /// (TransferPayHistoryDays) and the same card_id widening. This path does not alter memo
        /// and does not correct signs.
        /// </summary>
        private void TransferHistoryCash(ITransHelper transHelper)
        {
            transHelper.ReportMessage(string.Format("开始导入收银流水数据。"));
            Config config = Singleton<Config>.Instance;
            var srcTableName = "t_rm_payflow";
            var date = DateTime.Now.AddDays(-config.TransferPayHistoryDays);
            EVMETOR.Core.Data.MsSqlHelper srcMsSqlHelper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
            Table table = srcMsSqlHelper.Tables.Where(t => t.TableName.Equals(srcTableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            var strColumns = table.Columns.Select(c => c.CSharpType.Equals("string", StringComparison.CurrentCultureIgnoreCase) ? "RTRIM([" + c.ColumnName + "]) AS " + c.ColumnName.ToLower() : "[" + c.ColumnName.ToLower() + "]").Aggregate((s1, s2) => s1 + ", " + s2);
            DataTable data = SourceDBHelper.ExecuteQueryAsDataTable(string.Format("SELECT {0} FROM {1} WHERE [oper_date] >= @oper_date or ({2})", strColumns, srcTableName, config.IsTransferMemberHistoryFlowAll ? "isnull(card_id,'')<>''" : "1=0"), CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });
            data.TableName = string.Format("{0}_his", srcTableName);
            FillMissingColumns(data);
            TargetDBHelper.BulkWriteData(data, data.Rows.Count, 60000, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Copies every branch, with no date filter, as two trimmed columns. The table skips
        /// FillMissingColumns, so these two columns go to the write as they are, and the write uses
        /// only TableLock.
        /// </summary>
        private void TransferHistoryBranch(ITransHelper transHelper)
        {
            transHelper.ReportMessage(string.Format("开始导入门店历史数据。"));
            var data = SourceDBHelper.ExecuteQueryAsDataTable("SELECT RTRIM(branch_no) AS branch_no, RTRIM(branch_name) AS branch_name FROM dbo.t_bd_branch_info", CommandType.Text, null);
            data.TableName = "t_bd_branch_info_his";
            TargetDBHelper.BulkWriteData(data, data.Rows.Count, 300, SqlBulkCopyOptions.TableLock);
        }

        /// <summary>
        /// Makes the DataTable's columns match the target table named by data.TableName. Columns
        /// the target has and the data lacks are added and filled, and data columns the target
        /// lacks are removed. The first lookup needs the name to end in "_his". If no such table is
        /// found, PrepareTransfer runs, the schema is reloaded, and the table is looked up again by
        /// name alone.
        /// </summary>
        private void FillMissingColumns(DataTable data)
        {
            EVMETOR.Core.Data.MsSqlHelper targetMsSqlHelper = new EVMETOR.Core.Data.MsSqlHelper(TargetDBHelper.ConnectionString);
            Table newTbl = targetMsSqlHelper.Tables.Where(h => h.TableName.EndsWith("_his") && h.TableName.Equals(data.TableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            if (newTbl == null)
            {
                PrepareTransfer();
                targetMsSqlHelper.LoadSchema();
                newTbl = targetMsSqlHelper.Tables.Where(h => h.TableName.Equals(data.TableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            }
            // Identity and primary-key columns are never added, and neither are columns the data
            // already has. They reach the bulk write only if the source query supplied them.
            var columns = newTbl.Columns.Where(c => !c.IsIdentity && !c.IsPrimaryKey && !data.Columns.Contains(c.ColumnName)).ToList();
            foreach (var column in columns)
            {
                // The column is created without a type, so it takes DataColumn's default string
                // type.
                data.Columns.Add(new DataColumn(column.ColumnName));
                // A database default takes precedence over the type-based fill below.
                if (!string.IsNullOrEmpty(column.DefaultValue))
                {
                    FillMissingValue(data, column);
                    continue;
                }
                // Fill by CLR type name. A string column gets "", an int, double or decimal column
                // gets 0, a datetime column gets today at midnight, and a guid column gets
                // Guid.Empty. Any other type is left DBNull, and KeepNulls writes that DBNull to
                // the target as null.
                switch (column.CSharpType.ToLower())
                {
                    case "string":
                        FillMissingValue(data, column, string.Empty);
                        break;
                    case "int":
                    case "double":
                    case "decimal":
                        FillMissingValue(data, column, 0);
                        break;
                    case "datetime":
                        FillMissingValue(data, column, DateTime.Now.Date);
                        break;
                    case "guid":
                        FillMissingValue(data, column, Guid.Empty);
                        break;
                    default:
                        break;
                }
            }
            // Drops data columns with no case-insensitive name match in the target schema. The
            // list is materialised first so that removing columns does not disturb the
            // enumeration.
            var removableColumns = data.Columns.OfType<DataColumn>().Where(dc => !newTbl.Columns.Any(c => c.ColumnName.Equals(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase))).ToList();
            foreach (var dc in removableColumns)
            {
                data.Columns.Remove(dc);
            }
            string s1 = data.Columns.OfType<DataColumn>().Select(c => c.ColumnName).OrderBy(c => c).Aggregate((s11, s21) => s11 + "," + s21);
            string s2 = newTbl.Columns.Select(c => c.ColumnName).OrderBy(c => c).Aggregate((s11, s21) => s11 + "," + s21);
        }

        /// <summary>
        /// Applies only when the source version name contains one of the four listed markers. For
        /// each row whose trimmed sell_way is "B", sale_qnty and sale_money are replaced by their
        /// absolute values: -2 becomes 2, -35.50 becomes 35.50, and positive values are unchanged.
        /// The sell_way column must be present in the data.
        /// </summary>
        private void ModifySymbolColumns(DataTable data, ITransHelper transHelper)
        {
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10"))
            {
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    if (data.Rows[i]["sell_way"].ToString().Trim()=="B")
                    {
                        if (data.Columns.Contains("sale_qnty"))
                        {
                            data.Rows[i]["sale_qnty"] = Math.Abs(Convert.ToDecimal(data.Rows[i]["sale_qnty"]));
                        }
                        if (data.Columns.Contains("sale_money"))
                        {
                            data.Rows[i]["sale_money"] = Math.Abs(Convert.ToDecimal(data.Rows[i]["sale_money"]));
                        }
                    }                
                }
            }
        }

        /// <summary>
        /// Sets column in every row. A non-null value is written as given. With no value, the
        /// column's database default text is used after parentheses and single quotes are stripped:
        /// "((0))" gives "0", and "('N')" gives "N".
        /// </summary>
        private void FillMissingValue(DataTable dt, Column column, object value = null)
        {
            foreach (DataRow dr in dt.Rows)
            {
                if (value != null)
                {
                    dr[column.ColumnName] = value;
                }
                else
                {
                    string defaultValue = column.DefaultValue.Replace("(", string.Empty).Replace(")", string.Empty).Replace("'", string.Empty);
                    // The check ignores case, so "(GETDATE())" also matches. Each row is set to
                    // DateTime.Now at the moment that row is processed.
                    if (defaultValue.IndexOf("getdate", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        dr[column.ColumnName] = DateTime.Now;
                    }
                    else
                    {
                        dr[column.ColumnName] = defaultValue;
                    }
                }
            }
        }

        /// <summary>
        /// Builds t_rm_vip_acclist_his from two sources. The first gives card payment rows where
        /// card_type is '1' or vip_acc is non-zero, each with db_flag 1, oper_type '2' and oper_id
        /// '1001'. The second, taken only when t_rm_vip_good_flow exists, gives score adjustment
        /// rows. Both use the TransferMemberScoreHistoryDays cutoff, and both take all dates when
        /// IsTransferMemberHistoryFlowAll is set.
        /// </summary>
        private void TransferHistoryVipScoreSY(ITransHelper transHelper)
        {
            Config config = Singleton<Config>.Instance;
            var date = DateTime.Now.AddDays(-config.TransferMemberScoreHistoryDays);
            var data = SourceDBHelper.ExecuteQueryAsDataTable(string.Format(@"SELECT  card_id , branch_no , flow_no , 1 AS db_flag , vip_acc AS acc_num , oper_des =CASE WHEN card_type='1' THEN '会员消费积分' ELSE '会员其它消费积分' end, '2' AS oper_type , 
                        '1001' AS oper_id , pay_time AS ope_date , amount AS sale_amount 
                        FROM    t_rm_card_paylist 
                        WHERE (card_type='1' OR vip_acc<>0) AND (pay_time>= @oper_date or ({0}))", config.IsTransferMemberHistoryFlowAll ? "1=1" : "1=0"), CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });

            var srcTableName = "t_rm_vip_good_flow";
            EVMETOR.Core.Data.MsSqlHelper srcMsSqlHelper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
            Table table = srcMsSqlHelper.Tables.Where(t => t.TableName.Equals(srcTableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            string sql = string.Empty;
            if (table != null)
            {
                // The memo column must match "memo" exactly, including case. When it does, the
                // second query also selects memo.
                var memoColumn = table.Columns.Where(c => c.ColumnName == "memo").FirstOrDefault();
                if (memoColumn != null)
                {
                    // vgf_flag mapping: '1' gives oper_type '1' with db_flag -1, '2' gives '3'
                    // with -1, '3' gives '2' with +1, and '4' gives '6' with -1. Any other flag
                    // gives NULL for oper_type, db_flag and oper_des.
                    sql = @"SELECT  vgf_vip_no AS card_id , vgf_branch_no AS branch_no , '' AS flow_no , db_flag= CASE WHEN vgf_flag='1' THEN -1 WHEN vgf_flag='2' THEN -1 WHEN vgf_flag='3' THEN 1 WHEN vgf_flag='4' THEN -1 end , vgf_vip_num AS acc_num , oper_des =CASE WHEN vgf_flag='1' THEN '积分冲减' WHEN vgf_flag='2' THEN '兑换礼品减积分' WHEN vgf_flag='3' THEN '积分奖励' WHEN vgf_flag='4' THEN '积分转储值' end  , oper_type=CASE WHEN vgf_flag='1' THEN '1' WHEN vgf_flag='2' THEN '3' WHEN vgf_flag='3' THEN '2' WHEN vgf_flag='4' THEN '6' end , vgf_oper AS oper_id , vgf_date AS ope_date, 0.00 AS sale_amount,memo FROM    t_rm_vip_good_flow WHERE vgf_date>= @oper_date or {0}";
                }
                else
                {
                    sql = @"SELECT  vgf_vip_no AS card_id , vgf_branch_no AS branch_no , '' AS flow_no , db_flag= CASE WHEN vgf_flag='1' THEN -1 WHEN vgf_flag='2' THEN -1 WHEN vgf_flag='3' THEN 1 WHEN vgf_flag='4' THEN -1 end , vgf_vip_num AS acc_num , oper_des =CASE WHEN vgf_flag='1' THEN '积分冲减' WHEN vgf_flag='2' THEN '兑换礼品减积分' WHEN vgf_flag='3' THEN '积分奖励' WHEN vgf_flag='4' THEN '积分转储值' end  , oper_type=CASE WHEN vgf_flag='1' THEN '1' WHEN vgf_flag='2' THEN '3' WHEN vgf_flag='3' THEN '2' WHEN vgf_flag='4' THEN '6' end , vgf_oper AS oper_id , vgf_date AS ope_date, 0.00 AS sale_amount FROM    t_rm_vip_good_flow WHERE vgf_date>= @oper_date or {0}";
                }
                // Fills {0} with "1=1" or "1=0"; with "1=1" every good-flow row passes, whatever
                // its date.
                sql = string.Format(sql, config.IsTransferMemberHistoryFlowAll ? "1=1" : "1=0");
            }

            // sql stays empty when the good-flow table is absent, and then only the card payment
            // rows are written.
            if (sql.Length > 0)
            {
                DataTable tempData2 = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });
                // No primary keys are set, so Merge appends the good-flow rows after the payment
                // rows. Columns that only the second result has, such as memo, are added, and the
                // first result's rows hold DBNull in them.
                data.Merge(tempData2);
            }
            data.TableName = "t_rm_vip_acclist_his";
            // Columns added by Merge already exist here, so FillMissingColumns does not fill them,
            // and the payment rows keep null memo values.
            FillMissingColumns(data);
            TargetDBHelper.BulkWriteData(data, data.Rows.Count, 600, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Copies t_rm_vip_acclist in one query. oper_type 'F' becomes '3' and '0' becomes '2', and
        /// other codes keep their value. db_flag is -1 for 'F', '3', '1' and '6', and +1 for every
        /// other code. The oper_des text is chosen from the original oper_type. memo falls back to
        /// oper_des when empty and is cut to 40 characters. branch_no is converted to VARCHAR(8).
        /// </summary>
        private void TransferHistoryVipScoreZM(ITransHelper transHelper)
        {
            Config config = Singleton<Config>.Instance;
            var date = DateTime.Now.AddDays(-config.TransferMemberScoreHistoryDays);
            var data = SourceDBHelper.ExecuteQueryAsDataTable(string.Format(@"SELECT card_id ,card_no, card_type,oper_id, new_cardno, CONVERT(VARCHAR(8),branch_no) AS branch_no,flow_no , consum_amt AS sale_amount , acc_num , ( CASE oper_type WHEN 'F' THEN '3' WHEN '3' THEN '3' WHEN '2' THEN '2' WHEN '1' THEN '1' WHEN '0' THEN '2' WHEN '6' THEN '6' ELSE oper_type END ) AS oper_type , ope_date , ( CASE WHEN oper_type = '3' AND oper_des = '兑换礼品减积分' THEN '兑换礼品减积分' WHEN oper_type = '3' THEN '积分付款' WHEN oper_type = '2' AND ( oper_des = '会员卡积分(批量)' ) THEN '批量制卡(预存积分)' WHEN oper_type = '2' THEN '会员消费积分' WHEN oper_type = '1' THEN '积分冲减' WHEN oper_type = '0' AND ( oper_des = '积分兑换礼品' ) THEN '兑换礼品减积分' WHEN oper_type = '0' AND ( oper_des = '使用积分抽奖' OR oper_des = '抽奖' ) THEN '兑换礼品减积分' WHEN oper_type = '0' THEN '会员消费积分' WHEN oper_type = '6' THEN '积分转储值' WHEN oper_type = 'F' THEN '积分付款' ELSE oper_des END ) AS oper_des , CONVERT( VARCHAR(40), ( CASE WHEN LEN(ISNULL(memo, '')) = 0 THEN oper_des ELSE memo END )) AS memo , ( CASE WHEN oper_type = 'F' THEN -1 WHEN oper_type = '3' THEN -1 WHEN oper_type = '2' THEN 1 WHEN oper_type = '1' THEN -1  WHEN oper_type = '0' THEN 1 WHEN oper_type = '6' THEN -1  ELSE 1 END ) AS db_flag FROM    t_rm_vip_acclist  WHERE ope_date>= @oper_date or {0}", config.IsTransferMemberHistoryFlowAll ? "1=1" : "1=0"), CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });
            data.TableName = "t_rm_vip_acclist_his";
            FillMissingColumns(data);
            TargetDBHelper.BulkWriteData(data, data.Rows.Count, 600, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Produces the same two queries and merged rows as TransferHistoryVipScoreSY. Here the {0}
        /// placeholder is filled inside each branch instead of after them.
        /// </summary>
        private void TransferHistoryVipScoreBLD8(ITransHelper transHelper)
        {
            Config config = Singleton<Config>.Instance;
            var date = DateTime.Now.AddDays(-config.TransferMemberScoreHistoryDays);
            var data = SourceDBHelper.ExecuteQueryAsDataTable(string.Format(@"SELECT  card_id , branch_no , flow_no , 1 AS db_flag , vip_acc AS acc_num , oper_des =CASE WHEN card_type='1' THEN '会员消费积分' ELSE '会员其它消费积分' end, '2' AS oper_type , '1001' AS oper_id , pay_time AS ope_date , amount AS sale_amount FROM    t_rm_card_paylist WHERE (card_type='1' OR vip_acc<>0) AND (pay_time>= @oper_date or ({0}))", config.IsTransferMemberHistoryFlowAll ? "1=1" : "1=0"), CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });

            var srcTableName = "t_rm_vip_good_flow";
            EVMETOR.Core.Data.MsSqlHelper srcMsSqlHelper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
            Table table = srcMsSqlHelper.Tables.Where(t => t.TableName.Equals(srcTableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            string sql = string.Empty;
            if (table != null)
            {
                var memoColumn = table.Columns.Where(c => c.ColumnName == "memo").FirstOrDefault();
                if (memoColumn != null)
                {
                    sql = string.Format(@"SELECT  vgf_vip_no AS card_id , vgf_branch_no AS branch_no , '' AS flow_no , db_flag= CASE WHEN vgf_flag='1' THEN -1 WHEN vgf_flag='2' THEN -1 WHEN vgf_flag='3' THEN 1 WHEN vgf_flag='4' THEN -1 end , vgf_vip_num AS acc_num , oper_des =CASE WHEN vgf_flag='1' THEN '积分冲减' WHEN vgf_flag='2' THEN '兑换礼品减积分' WHEN vgf_flag='3' THEN '积分奖励' WHEN vgf_flag='4' THEN '积分转储值' end  , oper_type=CASE WHEN vgf_flag='1' THEN '1' WHEN vgf_flag='2' THEN '3' WHEN vgf_flag='3' THEN '2' WHEN vgf_flag='4' THEN '6' end , vgf_oper AS oper_id , vgf_date AS ope_date, 0.00 AS sale_amount,memo FROM    t_rm_vip_good_flow WHERE vgf_date>= @oper_date or {0}", config.IsTransferMemberHistoryFlowAll ? "1=1" : "1=0");
                }
                else
                {
                    sql = string.Format(@"SELECT  vgf_vip_no AS card_id , vgf_branch_no AS branch_no , '' AS flow_no , db_flag= CASE WHEN vgf_flag='1' THEN -1 WHEN vgf_flag='2' THEN -1 WHEN vgf_flag='3' THEN 1 WHEN vgf_flag='4' THEN -1 end , vgf_vip_num AS acc_num , oper_des =CASE WHEN vgf_flag='1' THEN '积分冲减' WHEN vgf_flag='2' THEN '兑换礼品减积分' WHEN vgf_flag='3' THEN '积分奖励' WHEN vgf_flag='4' THEN '积分转储值' end  , oper_type=CASE WHEN vgf_flag='1' THEN '1' WHEN vgf_flag='2' THEN '3' WHEN vgf_flag='3' THEN '2' WHEN vgf_flag='4' THEN '6' end , vgf_oper AS oper_id , vgf_date AS ope_date, 0.00 AS sale_amount FROM    t_rm_vip_good_flow WHERE vgf_date>= @oper_date or {0}", config.IsTransferMemberHistoryFlowAll ? "1=1" : "1=0");
                }
            }

            if (sql.Length > 0)
            {
                DataTable tempData2 = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });
                data.Merge(tempData2);
            }
            data.TableName = "t_rm_vip_acclist_his";
            FillMissingColumns(data);
            TargetDBHelper.BulkWriteData(data, data.Rows.Count, 600, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Builds t_rm_vip_savelist_his from two sources using the TransferMemberAmountHistoryDays
        /// cutoff only; IsTransferMemberHistoryFlowAll plays no part. Card payments with card_type
        /// '2' become oper_type '5' rows with real_amt 0.00. Recharge records whose other1 is
        /// empty, null or contains the listed text become oper_type '4' rows, with memo taken from
        /// other1.
        /// </summary>
        private void TransferHistoryVipAmountSY(ITransHelper transHelper)
        {
            Config config = Singleton<Config>.Instance;
            var date = DateTime.Now.AddDays(-config.TransferMemberAmountHistoryDays);
            var data = SourceDBHelper.ExecuteQueryAsDataTable("SELECT  card_id ,branch_no ,flow_no ,1 AS db_flag ,amount AS consum_amt ,'储值卡消费' AS oper_des ,'5' AS oper_type ,'1001' AS oper_id ,pay_time AS ope_date ,0.00 AS real_amt FROM    t_rm_card_paylist WHERE card_type='2' AND pay_time>= @oper_date", CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });

            var tempData2 = SourceDBHelper.ExecuteQueryAsDataTable("SELECT  card_id , branch_no , '' AS flow_no , 1 AS db_flag , plus_count AS consum_amt , '储值卡充值' AS oper_des ,  '4' AS oper_type , oper_id , oper_date AS ope_date ,  plus_real_count AS real_amt , other1 AS memo FROM    t_rm_saving_plus_record WHERE (ISNULL(other1,'')='' OR other1 like  '%积分转储值%') AND oper_date>= @oper_date", CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });
            // Merge adds memo from the recharge rows, so the payment rows carry DBNull memo
            // values, and FillMissingColumns leaves them unset.
            data.Merge(tempData2);
            data.TableName = "t_rm_vip_savelist_his";
            FillMissingColumns(data);
            TargetDBHelper.BulkWriteData(data, data.Rows.Count, 600, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Same queries, merge and write as TransferHistoryVipAmountSY, with the same cutoff and no
        /// IsTransferMemberHistoryFlowAll widening.
        /// </summary>
        private void TransferHistoryVipAmountBLD8(ITransHelper transHelper)
        {
            Config config = Singleton<Config>.Instance;
            var date = DateTime.Now.AddDays(-config.TransferMemberAmountHistoryDays);
            var data = SourceDBHelper.ExecuteQueryAsDataTable("SELECT  card_id ,branch_no ,flow_no ,1 AS db_flag ,amount AS consum_amt ,'储值卡消费' AS oper_des ,'5' AS oper_type ,'1001' AS oper_id ,pay_time AS ope_date ,0.00 AS real_amt FROM    t_rm_card_paylist WHERE card_type='2' AND pay_time>= @oper_date", CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });

            var tempData2 = SourceDBHelper.ExecuteQueryAsDataTable("SELECT  card_id , branch_no , '' AS flow_no , 1 AS db_flag , plus_count AS consum_amt , '储值卡充值' AS oper_des ,  '4' AS oper_type , oper_id , oper_date AS ope_date ,  plus_real_count AS real_amt , other1 AS memo FROM    t_rm_saving_plus_record WHERE (ISNULL(other1,'')='' OR other1 like  '%积分转储值%') AND oper_date>= @oper_date", CommandType.Text, new List<DbParameter> { new SqlParameter("@oper_date", date) { SqlDbType = SqlDbType.DateTime } });
            data.Merge(tempData2);
            data.TableName = "t_rm_vip_savelist_his";
            FillMissingColumns(data);
            TargetDBHelper.BulkWriteData(data, data.Rows.Count, 600, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls);
        }
    }
}
