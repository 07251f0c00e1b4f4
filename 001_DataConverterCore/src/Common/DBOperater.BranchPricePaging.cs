/*
 * Copies one table of per-store item prices from the source database into the target, one store at
 * a time. A single pass holds the whole job. It clears the target table, then lists each store and
 * its row count. For each store it reads rows in pages of 10000, drops duplicate keys, converts
 * store numbers unless the source is an eShop database, bulk-writes each page and reports
 * progress. On an older source database the paging is done in SQL by row number. On a newer one,
 * each store's rows are read in one query and split into pages in memory by CalcPageNums and
 * GetPagedTable. Any exception ends the whole transfer, and the message names the last step
 * recorded in stepInfo.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DataConverter.Core.Model;
using DataConverter.Core.DBHelper;
using EVMETOR.Core.Data;
using System.Windows.Forms;
using EVMETOR.Core.Data.Schema;

namespace DataConverter.Core.Common
{
    public partial class DBOperater
    {
        /// <summary>
        /// 按门店分页导入门店价格信息
        /// </summary>
        /// <param name="transHelper">转换辅助类</param>
        /// <param name="tableInfo">单表信息</param>
        /// <param name="stepInfo">执行过程中所在的步骤</param>
        private void TransferBranchPricePageQuery(ITransHelper transHelper, TransTableInfo tableInfo, ref string stepInfo)
        {
            try
            {
                // The target table is only emptied for t_pc_branch_price, so a rerun does not add
                // a second copy of the same rows.
                if (tableInfo.Name == "t_pc_branch_price")
                {
                    TargetDBHelper.ExecuteNonQuery("truncate table t_pc_branch_price", CommandType.Text, null);
                }
                StringBuilder selectColumns;
                StringBuilder keyColumn;
                StringBuilder wheres;
                GetSelectSQLString(out selectColumns, out keyColumn, out wheres, tableInfo, transHelper);
                EVMETOR.Core.Data.MsSqlHelper sourceDbHelper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
                sourceDbHelper.CommandTimeout = this.CommandTimeout;
                // Paging query for older databases. w1 holds one store's rows keyed by item_no. w2
                // numbers the first pageIndex*pageSize keys. w3 keeps the rows numbered after
                // (pageIndex-1)*pageSize. w4 gives the highest number in the page and w5 the
                // store's total. The cross join copies row_cnt and max_num onto every row. For
                // example, with 25000 rows and page 3, rows 20001..25000 come back with max_num
                // 25000.
                string theSql = string.Format(@"
								with w1 as ( 
									SELECT row_key = (item_no), {0} FROM {1} {2} {3} branch_no = @branch_no   
								), 
								w2 as (SELECT top (@pageIndex*@pageSize) row_number() OVER (ORDER BY row_key ASC) row_num,row_key FROM w1),
								w3 as ( 
									select w2.row_num,w1.* 
									from w1 inner join w2 on w2.row_key = w1.row_key 
									WHERE w2.row_num > ((@pageIndex-1)*@pageSize) 	
								),
								w4 as (select max(row_num) as max_num from w3),
								w5 as (select count(1) as row_cnt,@pageIndex as page_index from w1)
								select w5.row_cnt,w4.max_num,w3.* from w5,w4,w3 ORDER BY row_num ASC ;"
                    , selectColumns.ToString().Trim(','), tableInfo.SourceName, wheres.ToString(), wheres.Length > 0 ? "AND" : "WHERE");
                transHelper.ReportLog(theSql);

                // At first this counts the whole source table, for the starting message only. It
                // is reset below and reused as the running total of stores already done.
                decimal all_count = 0;
                all_count = Convert.ToDecimal(sourceDbHelper.ExecuteQueryAsSingle(string.Format(@"select count(1) as cnt from {0}", tableInfo.SourceName), CommandType.Text));
                transHelper.ReportMessage(string.Format("将导入{0}，数量{1}，请稍候。", tableInfo.ZWName, all_count));
                stepInfo = "查询门店信息";
                string branchCountSql = ";with w1 as (select branch_no,count(1) as cnt from t_pc_branch_price group by branch_no),w2 as (select isnull(sum(cnt),0) as sumcnt from w1)\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tselect * from w1,w2 ";
                // The version check picks the path. An older database gets the row-numbered paging
                // SQL. A newer one gets a plain per-store select and a grouping query that returns
                // the grand total on every row.
                bool isNewDbVer = CheckSourceDBVersion(VersionInfoCls.Check_DB_Version, transHelper);
                if (isNewDbVer)
                {
                    branchCountSql = @"SELECT   branch_no ,
                                            COUNT(1) AS cnt,
		                                    sumcnt=(SELECT   COUNT(1)  FROM  t_pc_branch_price)
                                    FROM     t_pc_branch_price
                                    GROUP BY branch_no";
                    theSql = string.Format(@"SELECT row_key = (item_no), {0} FROM {1} {2} {3} branch_no = @branch_no ", selectColumns.ToString().Trim(','), tableInfo.SourceName, wheres.ToString(), wheres.Length > 0 ? "AND" : "WHERE");
                }
                // Both grouping queries run on the source connection. Each returned row is one
                // store, with its own count (cnt) and the table total (sumcnt).
                DataTable branchCounts = sourceDbHelper.ExecuteQueryAsDataTable(branchCountSql, CommandType.Text);
                if (branchCounts != null && branchCounts.Rows.Count > 0)
                {
                    all_count = 0;
                    foreach (DataRow dr in branchCounts.Rows)
                    {
                        string branch_no = string.Empty;
                        decimal sm_count = 0;
                        decimal sm_sumcount = 0;
                        branch_no = Convert.ToString(dr["branch_no"]);
                        sm_count = Convert.ToDecimal(dr["cnt"]);
                        sm_sumcount = Convert.ToDecimal(dr["sumcnt"]);
                        stepInfo = string.Format("查询门店{0}价格信息", branch_no);
                        // The remaining figure is taken before this store is added. With stores A
                        // of 3000 and B of 5000, sumcnt is 8000: A reports 8000 remaining and B
                        // reports 5000.
                        transHelper.ReportMessage(string.Format("导入 门店({0}) {1}，当前数量 {2} -> 总数量 {3} 剩余数量{4}。", branch_no, tableInfo.ZWName, sm_count, sm_sumcount, sm_sumcount - all_count));
                        all_count += sm_count;
                        int page_size = 10000;
                        int page_index = 1;
                        double row_cnt = 0;
                        double max_num = 0;
                        if (!isNewDbVer)
                        {
                            do
                            {
                                // Both counters are reset each round, so an empty page ends the
                                // loop through the break rather than through stale values.
                                row_cnt = 0;
                                max_num = 0;
                                DataTable dataTable = sourceDbHelper.ExecuteQueryAsDataTable(theSql, CommandType.Text, new List<DbParameter>
						{
							new SqlParameter("@branch_no", branch_no) { SqlDbType = SqlDbType.VarChar },
							new SqlParameter("@pageIndex", page_index) { SqlDbType = SqlDbType.Int },
							new SqlParameter("@pageSize", page_size) { SqlDbType = SqlDbType.Int }
						}.ToArray());
                                // Store numbers are converted by the helper only when the source
                                // is not an eShop version.
                                if (!transHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("eshop"))
                                {
                                    transHelper.TranTargetBranchNo(dataTable, false, false);
                                }
                                dataTable.TableName = string.Format("{0}", tableInfo.Name);
                                if (dataTable == null || dataTable.Rows.Count <= 0)
                                {
                                    break;
                                }
                                DataRow row = dataTable.Rows[0];
                                row_cnt = Convert.ToDouble(row["row_cnt"]);
                                max_num = Convert.ToDouble(row["max_num"]);
                                // The paging helper columns are dropped so that the table holds
                                // only data columns for the bulk write.
                                dataTable.Columns.Remove("row_cnt");
                                dataTable.Columns.Remove("max_num");
                                dataTable.Columns.Remove("row_num");
                                dataTable.Columns.Remove("row_key");
                                stepInfo = "过滤源库中重复主键";
                                dataTable = DelSourceRepeatRows(transHelper, dataTable, tableInfo);

                                stepInfo = "过滤目标库中重复主键";

                                stepInfo = "其他处理";
                                stepInfo = "导入目标库";
                                dataTable.TableName = tableInfo.Name;
                                ExportLog(dataTable);
                                TargetDBHelper.BulkWriteData(dataTable, dataTable.Rows.Count, 300);
                                transHelper.ReportMessage(string.Format("导入 门店({0}) {1}，数量 {2} -> 总数 {3} 剩余 {4}。", branch_no, tableInfo.ZWName, dataTable.Rows.Count, row_cnt, row_cnt - max_num));
                                page_index++;
                            } while (row_cnt > max_num);
                        }
                        else
                        {
                            DataTable dataTable = new DataTable();
                            dataTable = sourceDbHelper.ExecuteQueryAsDataTable(theSql, CommandType.Text, new List<DbParameter>
						    {
							    new SqlParameter("@branch_no", branch_no) { SqlDbType = SqlDbType.VarChar },
						    }.ToArray());
                            if (dataTable == null || dataTable.Rows.Count < 1)
                            {
                                continue;
                            }
                            int allrows = dataTable.Rows.Count;
                            // The number of pages comes from the rows actually read for this
                            // store, not from the cnt reported by the grouping query.
                            int pageNums = CalcPageNums(page_size, allrows);
                            do
                            {
                                DataTable pagedTable = this.GetPagedTable(dataTable, page_index, page_size);
                                if (!transHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("eshop"))
                                {
                                    transHelper.TranTargetBranchNo(pagedTable, false, false);
                                }
                                pagedTable.TableName = string.Format("{0}", tableInfo.Name);
                                stepInfo = "过滤源库中重复主键";
                                pagedTable = DelSourceRepeatRows(transHelper, pagedTable, tableInfo);
                                stepInfo = "导入目标库";
                                pagedTable.TableName = tableInfo.Name;
                                ExportLog(pagedTable);
                                // row_key is removed after ExportLog, so the log still sees it but
                                // the bulk write does not.
                                if (pagedTable.Columns.Contains("row_key"))
                                {
                                    pagedTable.Columns.Remove("row_key");
                                }
                                TargetDBHelper.BulkWriteData(pagedTable, pagedTable.Rows.Count, 300);
                                // The remainder uses the row count after duplicates are dropped.
                                // For example, with 25000 rows, page 2 and 10000 rows written, it
                                // reports 25000 - 10000 - 10000 = 5000.
                                var surplus_num = allrows - (page_index - 1) * page_size - pagedTable.Rows.Count;
                                transHelper.ReportMessage(string.Format("导入 门店({0}) {1}，数量 {2} -> 总数 {3} 剩余  {4}。", branch_no, tableInfo.ZWName, pagedTable.Rows.Count, allrows, surplus_num));
                                page_index++;
                            } while (page_index <= pageNums);
                            dataTable.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // stepInfo is passed by ref, so both this message and the caller show the last
                // step reached.
                transHelper.ReportMessage(string.Format("导入“{0}－{1}”表数据失败，{2}原因：{3}", tableInfo.Name, tableInfo.ZWName, string.IsNullOrEmpty(stepInfo) ? "" : stepInfo + "异常。", ex.Message));
                transHelper.ReportErr(ex);
            }
        }

        /// <summary>
        /// Divides pageSize into sumcount, rounding up, with a minimum of 1. For example, with a
        /// page size of 10000: 25000 gives a remainder of 5000, so 20000/10000 + 1 = 3 pages. 20000
        /// gives exactly 2 pages. Any count up to 10000, including 0, gives 1.
        /// </summary>
        private static int CalcPageNums(int pageSize, decimal sumcount)
        {
            int _totalPages = 1;
            if (sumcount > pageSize)
            {
                var _rem = sumcount % pageSize;
                if (_rem == 0)
                {
                    _totalPages = Convert.ToInt32(sumcount / pageSize);
                }
                else
                {
                    _totalPages = Convert.ToInt32((sumcount - _rem) / pageSize) + 1;
                }
            }
            return _totalPages;
        }



        /// <summary>分页
        /// 
        /// </summary>
        /// <param name="dt">表</param>
        /// <param name="PageIndex">页数</param>
        /// <param name="PageSize">分页个数</param>
        /// <returns></returns>
        public DataTable GetPagedTable(DataTable dt, int PageIndex, int PageSize)
        {
            // Page 0 returns the original table itself, not a copy.
            if (PageIndex == 0)
                return dt;
            // Copying and then clearing keeps the columns and schema of dt but leaves no rows.
            DataTable newdt = dt.Copy();
            newdt.Clear();
            // The page is the half-open row range [begin, end). For example, page 3 of size 10000
            // over 25000 rows starts at 20000, and the end of 30000 is capped to 25000 below.
            int rowbegin = (PageIndex - 1) * PageSize;
            int rowend = PageIndex * PageSize;

            // A page past the last row returns the empty table that has the same columns.
            if (rowbegin >= dt.Rows.Count)
                return newdt;

            if (rowend > dt.Rows.Count)
                rowend = dt.Rows.Count;
            for (int i = rowbegin; i <= rowend - 1; i++)
            {
                DataRow newdr = newdt.NewRow();
                DataRow dr = dt.Rows[i];
                foreach (DataColumn column in dt.Columns)
                {
                    newdr[column.ColumnName] = dr[column.ColumnName];
                }
                newdt.Rows.Add(newdr);
            }
            return newdt;
        }
    }

}
