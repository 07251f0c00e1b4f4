/*
 * Turns each source branch's non-zero stock cost into price-adjustment sheets in the target
 * database, imports special stored-value records, and supplies DataTable helpers for the partial
 * DBOperater class. TransSpecialPrice reads stock per branch from SourceDBHelper and maps the
 * source branch code to a target code. Then, in one target transaction per branch, it draws sheet
 * numbers through GetSheetno, inserts a master row per sheet and bulk-writes that sheet's detail
 * rows. TransSpecialVipSpecSav copies two source queries into target tables by bulk write and
 * stops at the first failure. Both entry methods act only when transHelper.TrasDataTypeList flags
 * their data type for transfer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using DataConverter.Core.DBHelper;
using DataConverter.Core.Model;
using JalviNo.eShop.CloudVIpService;
using EVMETOR.Core;


namespace DataConverter.Core.Common
{
    /// <summary>
    /// 数据库操作类，用于数据库操作
    /// </summary>
    public partial class DBOperater
    {
        /// <summary>
        /// 将行集合并为一张表
        /// </summary>
        public DataTable GetTable(DataRow[] rows)
        {
            // An empty input still yields a table, but one with no columns, since there is no
            // first row whose schema could be copied.
            DataTable dt = new DataTable();
            if (rows.Length == 0)
            {
                return dt;
            }
            // Only the first row's table supplies the schema (columns, constraints and table name,
            // with no rows), so every row passed in should share that schema.
            dt = rows[0].Table.Clone();
            // The clone is put into a DataSet because Merge is a DataSet method; Merge matches
            // incoming rows to a table by name, and the clone keeps the name of the rows' own
            // table.
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            // Merge copies the rows into the clone; where the cloned schema has a primary key, a
            // row whose key is already present updates that row instead of being added a second
            // time.
            ds.Merge(rows);
            // Tables[0] is the clone added above, now holding the merged rows.
            return ds.Tables[0];
        }

        /// <summary>
        /// 去除目标库中已存在主键的行
        /// </summary>
        private DataTable DelTargetRepeatRows(ITransHelper transHelper, DataTable dt, string keyColumn, TransTableInfo tableInfo)
        {
            // A blank key column means there is nothing to compare against, so the table comes
            // back unchanged and no query is sent to the target.
            if (string.IsNullOrWhiteSpace(keyColumn))
            {
                return dt;
            }

            // repeatKeys feeds the log messages and repeatRows the later removal; both are filled
            // in the same pass so they stay in step.
            List<string> repeatKeys = new List<string>();
            List<DataRow> repeatRows = new List<DataRow>();
            // Trim strips single quotes, commas and plus signs only from the two ends of
            // keyColumn, so "'item_no'," becomes item_no before it is put in the SELECT list.
            string sText = string.Format("SELECT {0} FROM {1}", keyColumn.Trim(new char[] { '\'', ',', '\'', '+' }), tableInfo.Name);
            // For source version names containing this marker, two tables read a fixed single key
            // column instead of the trimmed keyColumn.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("佳为"))
            {
                if (tableInfo.Name == "t_rm_vip_info")
                {
                    sText = string.Format("SELECT {0} FROM {1}", "card_id", tableInfo.Name);
                }
                if (tableInfo.Name == "t_bd_item_info")
                {
                    sText = string.Format("SELECT {0} FROM {1}", "item_no", tableInfo.Name);
                }
            }

            // Item keys are also checked against an optional companion table, so a source item
            // already present in either target table counts as a repeat.
            if (tableInfo.Name == "t_bd_item_info")
            {
                // sysobjects rows with xtype 'U' are user tables; COUNT(1) returns 1 when the
                // companion table exists and 0 when it does not, so the UNION is added only when
                // its table can be read.
                string sCheck = "SELECT COUNT(1) FROM sysobjects WHERE xtype = 'U' AND name = 't_bd_item_info_dis'";
                object objExists = TargetDBHelper.ExecuteQueryAsSingle(sCheck, CommandType.Text, null);
                if (objExists != null && objExists.ToString() == "1")
                {
                    sText += " UNION SELECT item_no FROM t_bd_item_info_dis ";
                }
            }

            // Each target key is taken from the first column as text with no trimming, so a source
            // key must match that text exactly after its own trimming.
            DataTable dt_target = TargetDBHelper.ExecuteQueryAsDataTable(sText, CommandType.Text, null);
            List<string> targetKeys = new List<string>();
            foreach (DataRow dr in dt_target.Rows)
            {
                targetKeys.Add(dr[0].ToString());
            }

            string key = string.Empty;
            // Each source key joins every key column's trimmed text with commas and drops the
            // final comma. For example, item_no "A01 " and branch_no "0001" give "A01,0001", and a
            // single key column gives just its trimmed value.
            foreach (DataRow dr in dt.Rows)
            {
                key = string.Empty;
                foreach (TransColumnInfo column in tableInfo.KeyColumnList.Values)
                {
                    key += string.Format("{0},", dr[column.Name].ToString().Trim());
                }
                key = key.TrimEnd(new char[] { ',' });
                // targetKeys.Contains is a linear scan, so each source row costs one pass over all
                // target keys.
                if (targetKeys.Contains(key))
                {
                    repeatKeys.Add(key);
                    repeatRows.Add(dr);
                }
            }

            // Every repeat key is logged before any row is removed.
            repeatKeys.ForEach(repeatKey =>
            {
                transHelper.ReportLog(string.Format("清除目标库中重复的主键（{0}）", repeatKey));
            });

            // Rows are removed only after the loop over dt.Rows has finished, because removing
            // from a DataRowCollection while enumerating it breaks the enumeration.
            foreach (DataRow dr in repeatRows)
            {
                dt.Rows.Remove(dr);
            }
            // The same DataTable instance is returned after in-place edits, so the caller's own
            // reference has also lost the repeat rows.
            return dt;
        }

        /// <summary>
        /// 获取单据号
        /// </summary>
        private string GetSheetno(ITransHelper transHelper, DbConnection conn, DbTransaction trans, string sheet_id, string branch_no)
        {
            // The output parameter is built directly as a SqlParameter so its Value can be read
            // back after the call. Size 40 sets how many characters of the returned number are
            // accepted.
            SqlParameter outParam = new SqlParameter("@v_no", "1");
            outParam.Direction = ParameterDirection.Output;
            outParam.DbType = DbType.String;
            outParam.Size = 40;
            // The procedure runs on the caller's connection and transaction. SqlClient requires
            // the transaction to be passed when the connection has an open local transaction, so
            // every caller must supply the one it began.
            TargetDBHelper.ExecuteNonQuery(conn, "pr_getsheetno", CommandType.StoredProcedure
                                           , new List<DbParameter>()
                                             {
                                                 TargetDBHelper.CreateParameter("@sheet_id",sheet_id,ParameterDirection.Input),
                                                 TargetDBHelper.CreateParameter("@branch_no",branch_no,ParameterDirection.Input),
                                                 outParam
                                             }, trans);
            // The sheet number is read only after ExecuteNonQuery returns, since output parameter
            // values are filled in once the procedure completes.
            return outParam.Value.ToString();
        }

        //生成成本调价单
        private void TransSpecialPrice(ITransHelper transHelper)
        {
            // Nothing happens unless the cost-price entry exists in TrasDataTypeList and is
            // flagged IsTrans; checking ContainsKey first avoids a KeyNotFoundException from the
            // indexer.
            if (!transHelper.TrasDataTypeList.ContainsKey("成本价") || !transHelper.TrasDataTypeList["成本价"].IsTrans)
            {
                return;
            }

            transHelper.ReportMessage(string.Format("开始生成成本调价单......"));
            string sqlStr_Stock = string.Empty;
            string sheetNo = string.Empty;
            // Every master inserted below has import_flag '1' and trans_no 'PC'. Finding any such
            // row means an earlier run already committed at least one branch, so the whole method,
            // including the final cleanup, is skipped.
            object importedSheetNo = TargetDBHelper.ExecuteQueryAsSingle("select top 1 sheet_no from t_pc_price_flow_master where import_flag='1' AND trans_no='PC'", CommandType.Text, null);
            if (importedSheetNo != null)
            {
                transHelper.ReportMessage(string.Format("已成功生成成本调价单，跳过成本价导入。"));
                return;
               
            }

            

            // branchnoLenth is the prefix length for the fallback branch lookup. It defaults to 4
            // and is replaced by the shortest source branch code of two or more characters; for
            // example, codes 01, 0101 and 010101 give 2.
            int branchnoLenth = 4;
            object objbranchnoLenth = SourceDBHelper.ExecuteQueryAsSingle("SELECT min(LEN(branch_no)) from t_bd_branch_info where LEN(branch_no)>=2", CommandType.Text, null);
            // MIN returns NULL when no code qualifies, which arrives as DBNull and keeps the
            // default. LEN yields an int, so the unboxing cast matches.
            if (objbranchnoLenth != null && objbranchnoLenth != DBNull.Value)
            {
                branchnoLenth = (int)objbranchnoLenth;
            }

            // Each master is inserted with trans_no 'PC', approve_flag '0' and import_flag '1';
            // import_flag and trans_no are the two values the skip check above looks for.
            string sqlStr_F = "INSERT INTO t_pc_price_flow_master(sheet_no,  branch_no,trans_no,oper_date, oper_id, confirm_man,approve_flag,import_flag,valid_date, branch_list,  branch_flag, price_list, valid_flag, memo) \r\n                                                              VALUES(@sheet_no,@branch_no,'PC',   @oper_date,@oper_id,@confirm_man,'0',         '1',        @valid_date,@branch_list,@branch_flag,@price_list,@valid_flag,@memo)";

            // One detail table is built once and reused for every sheet, with its rows cleared
            // before each fill. new_price4 and new_base1 to new_base4 are never set, so they go
            // out as DBNull.
            DataTable dt_sheetdetail = new DataTable();
            dt_sheetdetail.TableName = "t_pc_price_flow_detail";
            dt_sheetdetail.Columns.Add("sheet_no", typeof(string));
            dt_sheetdetail.Columns.Add("item_no", typeof(string));
            dt_sheetdetail.Columns.Add("stock_qty", typeof(decimal));
            dt_sheetdetail.Columns.Add("old_price", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_price", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_price1", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_price2", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_price3", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_price4", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_base1", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_base2", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_base3", typeof(decimal));
            dt_sheetdetail.Columns.Add("new_base4", typeof(decimal));


            // Default stock query: one row per item for the branch given as @branch_no, with
            // trimmed codes and NULL quantities and costs turned into 0. The filter stock_qty <> 0
            // leaves out zero and NULL stock.
            sqlStr_Stock = "select rtrim(ltrim([item_no])) as item_no,rtrim(ltrim([branch_no])) as branch_no,isnull(stock_qty,0) stock_qty,isnull(avg_cost,0) avg_cost,isnull(cost_amt,0) cost_amt from t_im_branch_stock  \r\n                           where rtrim(ltrim([branch_no]))  = @branch_no and stock_qty <> 0 \r\n                        ";
            // For source version names containing either marker, stock is assembled by item class
            // type_id. 'B' rows come from branch stock, 'P' rows come from barcode stock under the
            // item number, and 'F' rows come from barcode stock with the barcode used as item_no.
            // Every part takes avg_cost from branch stock.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝"))
            {
                sqlStr_Stock = "(select rtrim(ltrim(s.item_no)) as item_no,rtrim(ltrim(s.branch_no)) as branch_no,\r\n                                s.stock_qty,s.avg_cost,cost_amt=s.stock_qty*s.avg_cost,'' as item_barcode,null as valid_date,null as produce_date \r\n                                from t_im_branch_stock s \r\n                                inner join t_bd_item_info i on s.item_no = i.item_no\r\n                                inner join t_bd_item_cls c on c.item_clsno = i.item_clsno\r\n                                where s.branch_no = @branch_no and s.stock_qty <> 0\r\n                                        and c.[type_id]='B'\r\n                                )\r\n                                union ALL\r\n                                (select rtrim(ltrim(b.item_no)) as item_no,rtrim(ltrim(b.branch_no)) as branch_no,\r\n                                b.stock_qty,s.avg_cost,cost_amt=b.stock_qty*s.avg_cost,b.item_barcode,b.valid_date,b.produce_date \r\n                                from t_im_branch_stock s \r\n                                inner join t_im_barcode_stock b on s.item_no=b.item_no and s.branch_no = b.branch_no\r\n                                inner join t_bd_item_info i on s.item_no = i.item_no\r\n                                inner join t_bd_item_cls c on c.item_clsno = i.item_clsno\r\n                                where b.branch_no = @branch_no and s.stock_qty  <> 0\r\n                                and c.[type_id]='P'\r\n                                )\r\n                                union ALL\r\n                                (select rtrim(ltrim(b.item_barcode)) as item_no,rtrim(ltrim(b.branch_no)) as branch_no,\r\n                                b.stock_qty,s.avg_cost,cost_amt=b.stock_qty*s.avg_cost,'' as item_barcode,b.valid_date,b.produce_date \r\n                                from t_im_branch_stock s \r\n                                inner join t_im_barcode_stock b on s.item_no=b.item_no and s.branch_no = b.branch_no\r\n                                inner join t_bd_item_info i on s.item_no = i.item_no\r\n                                inner join t_bd_item_cls c on c.item_clsno = i.item_clsno\r\n                                where b.branch_no = @branch_no and  s.stock_qty <> 0 \r\n                                and c.[type_id]='F') ";
            }
            // With IsCreateHQStock set, the same queries are grouped and take MIN of avg_cost, so
            // rows sharing item, branch, quantity and amount collapse to one with the lowest cost.
            // This check comes after the version check, so it replaces whichever query was chosen
            // above.
            if (transHelper.UserSettingInfo.IsCreateHQStock)
            {
                sqlStr_Stock = "select rtrim(ltrim([item_no])) as item_no,rtrim(ltrim([branch_no])) as branch_no,isnull(stock_qty,0) stock_qty,\r\n                            avg_cost = min(isnull(avg_cost,0))\r\n                                , isnull(cost_amt,0) cost_amt\r\n                        from t_im_branch_stock  where rtrim(ltrim([branch_no]))  = @branch_no and stock_qty <> 0\r\n                        group by [item_no] ,[branch_no],stock_qty,cost_amt  ";
                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝"))
                {
                    sqlStr_Stock = "(select rtrim(ltrim(s.item_no)) as item_no,rtrim(ltrim(s.branch_no)) as branch_no,\r\n                                    s.stock_qty,avg_cost = min(s.avg_cost),cost_amt=s.stock_qty*s.avg_cost,'' as item_barcode,null as valid_date,null as produce_date \r\n                                    from t_im_branch_stock s \r\n                                    inner join t_bd_item_info i on s.item_no = i.item_no\r\n                                    inner join t_bd_item_cls c on c.item_clsno = i.item_clsno\r\n                                    where s.branch_no = @branch_no and s.stock_qty <> 0 \r\n                                    and c.[type_id]='B'\r\n                                    group by s.item_no ,s.branch_no,s.stock_qty,s.stock_qty*s.avg_cost\r\n                                    )\r\n                                    union ALL\r\n                                    (select rtrim(ltrim(b.item_no)) as item_no,rtrim(ltrim(b.branch_no)) as branch_no,\r\n                                    b.stock_qty,avg_cost=min(s.avg_cost),cost_amt=b.stock_qty*s.avg_cost,b.item_barcode,b.valid_date,b.produce_date \r\n                                    from t_im_branch_stock s \r\n                                    inner join t_im_barcode_stock b on s.item_no=b.item_no and s.branch_no = b.branch_no\r\n                                    inner join t_bd_item_info i on s.item_no = i.item_no\r\n                                    inner join t_bd_item_cls c on c.item_clsno = i.item_clsno\r\n                                    where b.branch_no = @branch_no and s.stock_qty  <> 0 \r\n                                    and c.[type_id]='P'\r\n                                    group by  b.item_no ,b.branch_no,b.stock_qty,b.stock_qty*s.avg_cost,b.item_barcode,b.valid_date,b.produce_date \r\n                                    )\r\n                                    union ALL\r\n                                    (select rtrim(ltrim(b.item_barcode)) as item_no,rtrim(ltrim(b.branch_no)) as branch_no,\r\n                                    b.stock_qty,avg_cost=min(s.avg_cost),cost_amt=b.stock_qty*s.avg_cost,'' as item_barcode,b.valid_date,b.produce_date \r\n                                    from t_im_branch_stock s \r\n                                    inner join t_im_barcode_stock b on s.item_no=b.item_no and s.branch_no = b.branch_no\r\n                                    inner join t_bd_item_info i on s.item_no = i.item_no\r\n                                    inner join t_bd_item_cls c on c.item_clsno = i.item_clsno\r\n                                    where b.branch_no = @branch_no and  s.stock_qty <> 0 \r\n                                    and c.[type_id]='F'\r\n                                    group by b.item_barcode ,b.branch_no, b.stock_qty,b.stock_qty*s.avg_cost,b.valid_date,b.produce_date )";
                }
            }

            // i_count counts every branch visited, skipped ones included, and is shown as progress
            // against the total number of source branches.
            int i_count = 0;

            // Branches are the distinct trimmed branch codes in source stock, read WITH(NOLOCK) so
            // the read does not wait on locks held by other work.
            DataTable dtCost = SourceDBHelper.ExecuteQueryAsDataTable(" select distinct rtrim(ltrim([branch_no])) as branch_no from t_im_branch_stock with(nolock)",
                        CommandType.Text, null);

            foreach (DataRow drBranch in dtCost.Rows)
            {
                i_count = i_count + 1;
                // branchNo may be replaced by a mapped code below, so the untouched source code is
                // kept separately in branchno_source_bak.
                string branchNo = drBranch["branch_no"].ToString();
                string branchno_source_bak = branchNo;
                transHelper.ReportMessage(string.Format("开始 生成门店{0}成本调价单。", branchno_source_bak));
                // Branch codes go through the target's conversion table unless the source version
                // name contains one of these four markers; in those cases branchNo stays the
                // source code.
                if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop")
                    && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("考拉")
                    && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("小象")
                    && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("服装"))
                {
                    //判断机构对照表中是否存在
                    object now_branchno = TargetDBHelper.ExecuteQueryAsSingle("select Now_branchno from  t_sys_branchconversion_record where Source_branchno = @source_branchno and len(rtrim(Now_branchno))=4"
                           , CommandType.Text, new List<DbParameter>() { TargetDBHelper.CreateParameter("@source_branchno", branchno_source_bak, ParameterDirection.Input) });
                    // Only mappings whose target code is four characters after right-trimming are
                    // accepted. If the full source code has none, its prefix is tried: with
                    // branchnoLenth 4, code 010203 is looked up as 0102, and a shorter code is
                    // used whole because of Math.Min.
                    if (now_branchno == null)
                    {
                        now_branchno = TargetDBHelper.ExecuteQueryAsSingle("select Now_branchno from  t_sys_branchconversion_record where Source_branchno = @source_branchno and len(rtrim(Now_branchno))=4"
                        , CommandType.Text, new List<DbParameter>() { TargetDBHelper.CreateParameter("@source_branchno", branchno_source_bak.Substring(0, Math.Min(branchnoLenth, branchno_source_bak.Length)), ParameterDirection.Input) });
                        // A branch with no mapping in either lookup gets no sheet, and the loop
                        // goes on to the next branch.
                        if (now_branchno == null)
                        {
                            transHelper.ReportMessage(string.Format("成本调价单--机构对照表中不存在源机构{0}工具将忽略!", branchno_source_bak));
                            continue;
                        }
                    }
                    // From here on, branchNo is the target code used on the sheet, while
                    // branchno_source_bak stays the source code for the stock query, memo and
                    // messages.
                    branchNo = now_branchno.TryStr();
                }


                DataTable dt_source_stock = null;

                //分店库存
                try
                {
                    // The stock query is given the source branch code, not the mapped one, because
                    // it runs against the source database.
                    dt_source_stock = SourceDBHelper.ExecuteQueryAsDataTable(sqlStr_Stock, CommandType.Text
                        , new List<DbParameter>() { SourceDBHelper.CreateParameter("@branch_no", branchno_source_bak, ParameterDirection.Input) });

                    // A branch with no non-zero stock is skipped before any target connection is
                    // opened, so no empty sheet is made for it.
                    if (dt_source_stock.Rows.Count == 0)
                    {
                        transHelper.ReportMessage(string.Format("门店{0}不存在库存记录，跳过导入成本价信息。", branchno_source_bak));
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // A failed source query is reported, and only that branch is skipped.
                    transHelper.ReportMessage(string.Format("门店{0}生成成本调价单失败。原因：查询源库存失败，详细：{1}", branchno_source_bak, ex.Message));
                    continue;
                }

                // maxNum is the number of sheets for this branch. It is rows divided by
                // TransferSheetMaxCount, rounded up: 2500 rows with a maximum of 1000 give 2 plus
                // 1 for the remainder, so 3; 2000 rows give exactly 2; 800 give 1.
                int maxNum = 0;
                    Config config = Singleton<Config>.Instance;
                // A maximum of 0 means no limit: all rows go onto one sheet and the division by
                // zero is avoided.
                if (config.TransferSheetMaxCount == 0)
                {
                    maxNum = 1;
                }
                else
                {
                    maxNum = dt_source_stock.Rows.Count % config.TransferSheetMaxCount == 0 ? dt_source_stock.Rows.Count / config.TransferSheetMaxCount : dt_source_stock.Rows.Count / config.TransferSheetMaxCount + 1;
                }

                // Each branch gets its own connection and transaction, so a failure rolls back
                // only that branch's sheets while branches already committed stay in the target.
                using (DbConnection conn = TargetDBHelper.CreateConnection())
                {
                    DbTransaction trans = null;
                    try
                    {
                        conn.Open();
                        // Every sheet-number call, master insert and bulk write below receives
                        // this transaction, so all sheets of the branch are committed together or
                        // not at all.
                        trans = conn.BeginTransaction();

                        //按总部机构生成调价单
                        if (transHelper.UserSettingInfo.IsCreateHQStock)
                        {
                            // In HQ mode every sheet is issued for branch 0000 with branch list
                            // 0000 and a fixed HQ memo, whatever the source branch was, so each
                            // source branch still yields its own set of 0000 sheets.
                            if (maxNum == 1)
                            {
                                // With one sheet, every stock row goes onto it; this covers both
                                // an unlimited maximum and a row count at or below the maximum.
                                sheetNo = GetSheetno(transHelper, conn, trans, "PC", "0000");
                                TargetDBHelper.ExecuteNonQuery(conn, sqlStr_F, CommandType.Text
                                                                                  , new List<DbParameter>()
                                                                                    {   
                                                                                        TargetDBHelper.CreateParameter("@sheet_no",sheetNo,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_no","0000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@valid_date",DateTime.Now.Date,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_list","0000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_flag","0000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@price_list","00000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@valid_flag","0",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@memo","[0000]总部",ParameterDirection.Input), 
                                                                                    }, trans);

                                // Rows left from the previous sheet or branch are cleared before
                                // this sheet's details are added.
                                dt_sheetdetail.Rows.Clear();
                                foreach (DataRow dr_detail in dt_source_stock.Rows)
                                {
                                    // Each detail takes its quantity and new price from the stock
                                    // row and sets old_price and new_price1 to new_price3 to 0.
                                    // The (decimal) unboxing needs the source columns to arrive as
                                    // decimal; any other type throws and rolls back the whole
                                    // branch.
                                    DataRow row_detail = dt_sheetdetail.NewRow();
                                    row_detail["sheet_no"] = sheetNo;
                                    row_detail["item_no"] = dr_detail["item_no"].ToString();
                                    row_detail["old_price"] = 0;
                                    row_detail["stock_qty"] = (decimal)dr_detail["stock_qty"];
                                    row_detail["new_price"] = (decimal)dr_detail["avg_cost"];
                                    row_detail["new_price1"] = 0;
                                    row_detail["new_price2"] = 0;
                                    row_detail["new_price3"] = 0;
                                    dt_sheetdetail.Rows.Add(row_detail);
                                }

                                ((MsSqlHelper)TargetDBHelper).BulkWriteData(conn, trans, dt_sheetdetail, dt_sheetdetail.Rows.Count, Int32.MaxValue, SqlBulkCopyOptions.Default);
                            }
                            else
                            {
                                // Sheet i takes stock rows from i × TransferSheetMaxCount up to,
                                // but not including, the lesser of the row count and (i + 1) ×
                                // TransferSheetMaxCount. With 2500 rows and a maximum of 1000,
                                // sheet 2 takes rows 2000 to 2499.
                                for (int i = 0; i < maxNum; i++)
                                {
                                    // A new sheet number is drawn for each slice, so every slice
                                    // becomes its own master with its own details.
                                    sheetNo = GetSheetno(transHelper, conn, trans, "PC", "0000");
                                    TargetDBHelper.ExecuteNonQuery(conn, sqlStr_F, CommandType.Text
                                                                                      , new List<DbParameter>()
                                                                                    {   
                                                                                        TargetDBHelper.CreateParameter("@sheet_no",sheetNo,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_no","0000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@valid_date",DateTime.Now.Date,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_list","0000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_flag","0000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@price_list","00000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@valid_flag","0",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@memo","[0000]总部",ParameterDirection.Input), 
                                                                                    }, trans);

                                    dt_sheetdetail.Rows.Clear();
                                    for (int k = i * config.TransferSheetMaxCount; k < Math.Min(dt_source_stock.Rows.Count, (i + 1) * config.TransferSheetMaxCount); k++)
                                    {
                                        //本次单据规定的序号
                                        DataRow dr_detail = dt_source_stock.Rows[k];
                                        DataRow row_detail = dt_sheetdetail.NewRow();
                                        row_detail["sheet_no"] = sheetNo;
                                        row_detail["item_no"] = dr_detail["item_no"].ToString();
                                        row_detail["old_price"] = 0;
                                        row_detail["stock_qty"] = (decimal)dr_detail["stock_qty"];
                                        row_detail["new_price"] = (decimal)dr_detail["avg_cost"];
                                        row_detail["new_price1"] = 0;
                                        row_detail["new_price2"] = 0;
                                        row_detail["new_price3"] = 0;
                                        dt_sheetdetail.Rows.Add(row_detail);
                                    }

                                    ((MsSqlHelper)TargetDBHelper).BulkWriteData(conn, trans, dt_sheetdetail, dt_sheetdetail.Rows.Count, Int32.MaxValue, SqlBulkCopyOptions.Default);
                                }
                            }
                        }
                        else
                        {
                            // Outside HQ mode each sheet belongs to the mapped branch: branch_no
                            // and branch_list carry the target code, and memo records the source
                            // code.
                            if (maxNum == 1)
                            {
                                // Sheet numbers are requested for the mapped branch, so numbering
                                // follows the target branch rather than 0000.
                                sheetNo = GetSheetno(transHelper, conn, trans, "PC", branchNo);
                                TargetDBHelper.ExecuteNonQuery(conn, sqlStr_F, CommandType.Text
                                                                                  , new List<DbParameter>()
                                                                                    {   
                                                                                        TargetDBHelper.CreateParameter("@sheet_no",sheetNo,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_no",branchNo,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@valid_date",DateTime.Now.Date,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_list",branchNo,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_flag","0000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@price_list","00000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@valid_flag","0",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@memo",branchno_source_bak,ParameterDirection.Input), 
                                                                                    }, trans);

                                dt_sheetdetail.Rows.Clear();
                                foreach (DataRow dr in dt_source_stock.Rows)
                                {
                                    DataRow dr_detail = dt_sheetdetail.NewRow();
                                    dr_detail["sheet_no"] = sheetNo;
                                    dr_detail["item_no"] = dr["item_no"].ToString();
                                    dr_detail["old_price"] = 0;
                                    dr_detail["stock_qty"] = (decimal)dr["stock_qty"];
                                    dr_detail["new_price"] = (decimal)dr["avg_cost"];
                                    dr_detail["new_price1"] = 0;
                                    dr_detail["new_price2"] = 0;
                                    dr_detail["new_price3"] = 0;
                                    dt_sheetdetail.Rows.Add(dr_detail);
                                }

                                ((MsSqlHelper)TargetDBHelper).BulkWriteData(conn, trans, dt_sheetdetail, 1000, Int32.MaxValue, SqlBulkCopyOptions.Default);
                            }
                            else
                            {
                                // Same slicing as the HQ path, with the mapped branch code in
                                // place of 0000.
                                for (int i = 0; i < maxNum; i++)
                                {
                                    sheetNo = GetSheetno(transHelper, conn, trans, "PC", branchNo);
                                    TargetDBHelper.ExecuteNonQuery(conn, sqlStr_F, CommandType.Text
                                                                                     , new List<DbParameter>()
                                                                                    {   
                                                                                        TargetDBHelper.CreateParameter("@sheet_no",sheetNo,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_no",branchNo,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@valid_date",DateTime.Now.Date,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_list",branchNo,ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@branch_flag","0000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@price_list","00000",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@valid_flag","0",ParameterDirection.Input),
                                                                                        TargetDBHelper.CreateParameter("@memo",branchno_source_bak,ParameterDirection.Input), 
                                                                                    }, trans);

                                    dt_sheetdetail.Rows.Clear();
                                    for (int k = i * config.TransferSheetMaxCount; k < Math.Min(dt_source_stock.Rows.Count, (i + 1) * config.TransferSheetMaxCount); k++)
                                    {

                                        //本次单据规定的序号
                                        DataRow dr = dt_source_stock.Rows[k];
                                        DataRow row_detail = dt_sheetdetail.NewRow();
                                        row_detail["sheet_no"] = sheetNo;
                                        row_detail["item_no"] = dr["item_no"].ToString();
                                        row_detail["old_price"] = 0;
                                        row_detail["stock_qty"] = (decimal)dr["stock_qty"];
                                        row_detail["new_price"] = (decimal)dr["avg_cost"];
                                        row_detail["new_price1"] = 0;
                                        row_detail["new_price2"] = 0;
                                        row_detail["new_price3"] = 0;
                                        dt_sheetdetail.Rows.Add(row_detail);
                                    }

                                    ((MsSqlHelper)TargetDBHelper).BulkWriteData(conn, trans, dt_sheetdetail, 1000, Int32.MaxValue, SqlBulkCopyOptions.Default);
                                }
                            }
                        }
                        // The commit happens once, after every sheet of the branch has been
                        // written.
                        trans.Commit();

                        transHelper.ReportMessage(string.Format("生成门店{0}成本调价单成功。{1}/{2}", branchno_source_bak, i_count, dtCost.Rows.Count));
                    }
                    catch (Exception ex)
                    {
                        // trans is null only when opening the connection or starting the
                        // transaction failed, in which case there is nothing to roll back.
                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                        // The failure is reported and the loop moves to the next branch; the
                        // exception is not rethrown.
                        transHelper.ReportMessage(string.Format("生成门店{0}成本调价单失败{1}/{2}。/r原因：生成库存调整单失败，详细：{3}", branchno_source_bak, i_count, dtCost.Rows.Count, ex.Message));
                    }
                }
            }

            //删除无商品的调价明细及无明细的调价单
            transHelper.ReportMessage(string.Format("成本调价单,正在删除数据不完整在的信息。。。。"));
            // After all branches, details whose item is missing from the target item table are
            // deleted, then masters left with no details. The order matters because the first
            // delete can empty masters for the second to remove. Both deletes cover every row in
            // the two tables, not only sheets made in this run.
            using (DbConnection conn = TargetDBHelper.CreateConnection())
            {
                DbTransaction trans = null;
                try
                {
                    conn.Open();
                    TargetDBHelper.ExecuteNonQuery(conn, string.Format("delete t_pc_price_flow_detail where item_no not in (select item_no from t_bd_item_info with(nolock))"), CommandType.Text,null, trans);
                    TargetDBHelper.ExecuteNonQuery(conn, string.Format("delete t_pc_price_flow_master where sheet_no not in (select distinct sheet_no from t_pc_price_flow_detail with(nolock))"), CommandType.Text, null, trans);
                   
                }
                catch (Exception ex)
                {
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                    // A cleanup failure is reported, and the final success message below is still
                    // sent.
                    transHelper.ReportMessage(string.Format("成本调价单,删除不存在的信息失败。/r详细：{0}", ex.Message));
                }
            }

            transHelper.ReportMessage(string.Format("生成成本调价单成功。"));
        }


        //特会专项储值
        private void TransSpecialVipSpecSav(ITransHelper transHelper)
        {
            // Runs only when the special stored-value entry exists in TrasDataTypeList and is
            // flagged IsTrans.
            if (!transHelper.TrasDataTypeList.ContainsKey("专项储值") || !transHelper.TrasDataTypeList["专项储值"].IsTrans)
            {
                return;
            }

           
            // Renames source columns (Real_num to real_num, check_cls to check_items,
            // Savelist_flowno to savelist_flowno) and fixes value_type at 0. limit_type maps to
            // check_flag: B becomes I, P becomes B, and anything else, NULL included, becomes C.
            string sText = "select card_id,acc_num,Real_num as real_num,dec_num,last_num,last_date,oper_date,check_cls as check_items,0 as value_type,Savelist_flowno \r\n"
               +"as savelist_flowno,memo,(case limit_type when 'B' then 'I' when 'P' then 'B' else 'C' end) as check_flag from t_rm_vip_specsav with(nolock)";

            transHelper.ReportMessage(string.Format("开始导入专项储值信息......"));
            try
            {
                DataTable dt_SpecialInfo = SourceDBHelper.ExecuteQueryAsDataTable(sText
                                               , CommandType.Text, null);
                // TableName is set to the target table's name before the table is handed to
                // BulkWriteData.
                dt_SpecialInfo.TableName = "t_rm_vip_specsav";
                TargetDBHelper.BulkWriteData(dt_SpecialInfo, dt_SpecialInfo.Rows.Count, 300, SqlBulkCopyOptions.Default);
            }
            catch (Exception ex)
            {
                // A failure here returns at once, so the recharge records below are not imported
                // either.
                transHelper.ReportMessage(string.Format("导入专项储值信息失败，详细：{0}", ex.Message));
                return;
            }
            transHelper.ReportMessage(string.Format("导入专项储值信息成功。"));


            // Only savelist rows with specsav_flag 1 are taken; db_flag is fixed at 1 and real_amt
            // is renamed remain_amt.
            sText = "select card_id,card_no,card_type,branch_no,flow_no,1 as db_flag,consum_amt,real_amt as remain_amt,oper_des,oper_type,oper_id\r\n"
                + ",ope_date,memo,sale_qty,item_no,com_flag,specsav_flag \r\nfrom t_rm_vip_savelist with(nolock) WHERE specsav_flag = 1";

            //专项储值充值信息
            transHelper.ReportMessage(string.Format("开始导入专项储值充值信息......"));
            try
            {
                DataTable dt_SpecialSuppInfo = SourceDBHelper.ExecuteQueryAsDataTable(sText
                                               , CommandType.Text, null);
                dt_SpecialSuppInfo.TableName = "t_rm_vip_savelist";
                // TranTargetBranchNo is applied to the whole table before any write, with both of
                // its flags passed as false.
                transHelper.TranTargetBranchNo(dt_SpecialSuppInfo, false, false);

                // Rows are written only when the lower-cased source version name lacks this
                // marker; otherwise nothing is written, yet the success message below is still
                // reported.
                if (!transHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("eshop"))
                {
                    TargetDBHelper.BulkWriteData(dt_SpecialSuppInfo, dt_SpecialSuppInfo.Rows.Count, 300, SqlBulkCopyOptions.Default);

                   
                }
            }
            catch (Exception ex)
            {
                // Failures are reported, and the method returns without the success message.
                transHelper.ReportMessage(string.Format("导入专项储值充值信息失败，详细：{0}", ex.Message));
                return;
            }
            transHelper.ReportMessage(string.Format("导入专项储值充值信息成功。"));
        }
    }
}
