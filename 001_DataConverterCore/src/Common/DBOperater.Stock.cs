/*
 * Builds opening-stock adjustment sheets in the target database from the stock quantities held in
 * the source database. TransSpecialStock first checks that stock transfer is selected and that no
 * sheet with the import memo exists yet. It then picks a source query by version name, loads the
 * non-zero stock rows, and reads a per-item purchase spec used to derive large_qty. On one target
 * connection and transaction it writes master rows to t_im_sheet_master and detail rows to
 * t_im_sheet_detail, either summed per item under branch 000001 or grouped per source branch.
 * Negative and positive stock go to separate '-' and '+' sheets, each cut at
 * Config.TransferSheetMaxCount rows. Progress and failures are reported through
 * transHelper.ReportMessage, and any exception while writing rolls the transaction back.
 */
using DataConverter.Core.DBHelper;
using DataConverter.Core.Model;
using EVMETOR.Core;
using JalviNo.eShop.CloudVIpService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using static DataConverter.Core.Common.DBOperater;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// 数据库操作类
    /// </summary>
    public partial class DBOperater
    {
        /// <summary>
        /// Runs the whole stock import once. It returns without touching the target when stock
        /// transfer is not selected, when an earlier import sheet is found, or when the source
        /// stock query fails or returns no rows. Errors in those steps and in the writing step are
        /// reported through transHelper rather than thrown.
        /// </summary>
        private void TransSpecialStock(ITransHelper transHelper)
        {
            // Both conditions must hold: the 库存 key must exist in TrasDataTypeList and its IsTrans
            // flag must be set. Testing ContainsKey first keeps the indexer from throwing on a
            // missing key.
            if (!transHelper.TrasDataTypeList.ContainsKey("库存") || !transHelper.TrasDataTypeList["库存"].IsTrans) return;
            transHelper.ReportMessage(string.Format("开始生成库存调整单......"));
            // sql is reused for every query below. sheetno holds the number of the master row
            // currently being filled, and every detail insert takes it.
            string sql = string.Empty;
            string sheetno = string.Empty;
            // Master template for sheets that raise stock: db_no is '+', approve_flag is '0', and
            // the memo is the marker that the existence check below searches for.
            string sqlCreateAdjustMaster = @"INSERT INTO t_im_sheet_master(sheet_no, trans_no,db_no,branch_no, coin_no,approve_flag,oper_date, order_man,oper_id,confirm_man,sheet_amt,memo) 
                                                 VALUES(        @sheet_no, 'OO',    '+', @branch_no, 'RMB',   '0',       @oper_date,@order_man,@oper_id,@confirm_man,@sheet_amt,'初始库存导入')";
            // Same as the template above except that db_no is '-'. Negative quantities are written
            // onto these sheets as absolute values.
            string sqlCreateAdjustMasterNegative = @"INSERT INTO t_im_sheet_master(sheet_no, trans_no,db_no,branch_no, coin_no,approve_flag,oper_date, order_man,oper_id,confirm_man,sheet_amt,memo) 
                                                 VALUES(        @sheet_no, 'OO',    '-', @branch_no, 'RMB',   '0',       @oper_date,@order_man,@oper_id,@confirm_man,@sheet_amt,'初始库存导入')";
            // Detail template without barcode or date columns. It is used by the per-item path,
            // and by the per-branch path when the loaded stock table has no item_barcode column.
            string SqlCreateAdjustDetial = @"INSERT INTO t_im_sheet_detail(sheet_no, item_no, real_qty,large_qty,valid_price,sub_amt) 
                                                 VALUES(@sheet_no, @item_no, @real_qty,@large_qty,@valid_price,@sub_amt)";
            // Detail template that also stores item_barcode, valid_date and produce_date. It is
            // chosen only when the loaded stock table has an item_barcode column, which only the
            // two barcode-stock queries below produce, and it serves positive sheets as well as
            // negative ones.
            string SqlCreateAdjustDetialNegative = @"INSERT INTO t_im_sheet_detail(sheet_no, item_no, real_qty,large_qty,valid_price,sub_amt,item_barcode,valid_date,produce_date) 
                                                 VALUES(@sheet_no, @item_no, @real_qty,@large_qty,@valid_price,@sub_amt,@item_barcode,@valid_date,@produce_date)";
            // The existence check runs in its own try, so a failing query ends the step with a
            // message instead of an exception.
            try
            {
                // Any master row carrying the import memo counts as an earlier run. Every insert
                // below goes through one transaction that is rolled back in the catch, so the memo
                // only remains after a committed run.
                sql = "select top 1 sheet_no from t_im_sheet_master where memo='初始库存导入'";
                // A non-null scalar means such a sheet exists, so the step stops here and nothing
                // is written.
                if (TargetDBHelper.ExecuteQueryAsSingle(sql, CommandType.Text, null) != null) //已经生产过库存调整单，生成库存调整单跳过
                {
                    transHelper.ReportMessage(string.Format("已成功生成过库存调整单，跳过库存导入。"));
                    return;
                }

            }
            catch (Exception ex)
            {
                // The error is reported and the method returns without rethrowing, so a failed
                // check ends the step before any sheet is written.
                transHelper.ReportMessage(string.Format("生成过库存调整单失败。原因：查询源库存失败，详细：{0}", ex.Message));
                return;
            }
            // dt stays null only if the query below throws, and in that case the method has
            // already returned before dt is used.
            DataTable dt = null;
            try
            {
                // Default query, used when none of the version tests below match. It trims item
                // and branch numbers, turns null quantity and cost into 0, computes cost_amt as
                // quantity times average cost, and keeps only rows with non-zero stock, ordered by
                // branch.
                sql = "select rtrim(ltrim([item_no])) as item_no,rtrim(ltrim([branch_no])) as branch_no,isnull(stock_qty,0) as stock_qty,isnull(avg_cost,0) as avg_cost,cost_amt=isnull(stock_qty,0)*isnull(avg_cost,0)  from t_im_branch_stock where stock_qty <> 0 order by branch_no";
                // Version names are matched by substring and the first test that matches wins, so
                // a name containing strings from two tests gets the earlier query.
                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童专业版"))
                {
                    // Three-part union driven by t_bd_item_info.type_id. Type B items take branch
                    // stock as it is, with an empty barcode and null dates. Type P items take one
                    // row per barcode-stock entry, keeping the barcode and dates. Type F items
                    // take one row per barcode-stock entry, with item_barcode placed in item_no
                    // and an empty barcode. Barcode rows use the branch avg_cost, so 4 units at
                    // 2.5 give cost_amt 10.
                    sql = @"(select rtrim(ltrim(s.item_no)) as item_no,rtrim(ltrim(s.branch_no)) as branch_no,
                                                        s.stock_qty,s.avg_cost,cost_amt=s.stock_qty*s.avg_cost,'' as item_barcode,null as valid_date,null as produce_date 
                                                        from t_im_branch_stock s 
                                                        inner join t_bd_item_info i on s.item_no = i.item_no
                                                        where s.stock_qty <> 0 and i.[type_id]='B'
                                                        )
                                                        union ALL
                                                        (select rtrim(ltrim(b.item_no)) as item_no,rtrim(ltrim(b.branch_no)) as branch_no,
                                                        b.stock_qty,s.avg_cost,cost_amt=b.stock_qty*s.avg_cost,b.item_barcode,b.valid_date,b.produce_date 
                                                        from t_im_branch_stock s 
                                                        inner join t_im_barcode_stock b on s.item_no=b.item_no  AND s.branch_no=b.branch_no
                                                        inner join t_bd_item_info i on s.item_no = i.item_no
                                                        where b.stock_qty <> 0 and i.[type_id]='P'
                                                        )
                                                        union ALL
                                                        (select rtrim(ltrim(b.item_barcode)) as item_no,rtrim(ltrim(b.branch_no)) as branch_no,
                                                        b.stock_qty,s.avg_cost,cost_amt=b.stock_qty*s.avg_cost,'' as item_barcode,b.valid_date,b.produce_date 
                                                        from t_im_branch_stock s 
                                                        inner join t_im_barcode_stock b on s.item_no=b.item_no  AND s.branch_no=b.branch_no
                                                        inner join t_bd_item_info i on s.item_no = i.item_no
                                                        where b.stock_qty <> 0 and i.[type_id]='F') 
                                                        order by branch_no ,item_no";
                }
                else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童3"))
                {
                    // Same three-part union as above, except that the B/P/F type is read from the
                    // item class row in t_bd_item_cls, joined through item_clsno, instead of from
                    // t_bd_item_info.
                    sql = @"(select rtrim(ltrim(s.item_no)) as item_no,rtrim(ltrim(s.branch_no)) as branch_no,
                                                        s.stock_qty,s.avg_cost,cost_amt=s.stock_qty*s.avg_cost,'' as item_barcode,null as valid_date,null as produce_date 
                                                        from t_im_branch_stock s 
                                                        inner join t_bd_item_info i on s.item_no = i.item_no
                                                        inner join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                                        where s.stock_qty <> 0 and c.[type_id]='B'
                                                        )
                                                        union ALL
                                                        (select rtrim(ltrim(b.item_no)) as item_no,rtrim(ltrim(b.branch_no)) as branch_no,
                                                        b.stock_qty,s.avg_cost,cost_amt=b.stock_qty*s.avg_cost,b.item_barcode,b.valid_date,b.produce_date 
                                                        from t_im_branch_stock s 
                                                        inner join t_im_barcode_stock b on s.item_no=b.item_no  AND s.branch_no=b.branch_no
                                                        inner join t_bd_item_info i on s.item_no = i.item_no
                                                        inner join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                                        where b.stock_qty <> 0 and c.[type_id]='P'
                                                        )
                                                        union ALL
                                                        (select rtrim(ltrim(b.item_barcode)) as item_no,rtrim(ltrim(b.branch_no)) as branch_no,
                                                        b.stock_qty,s.avg_cost,cost_amt=b.stock_qty*s.avg_cost,'' as item_barcode,b.valid_date,b.produce_date 
                                                        from t_im_branch_stock s 
                                                        inner join t_im_barcode_stock b on s.item_no=b.item_no  AND s.branch_no=b.branch_no
                                                        inner join t_bd_item_info i on s.item_no = i.item_no
                                                        inner join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                                        where b.stock_qty <> 0 and c.[type_id]='F') 
                                                        order by branch_no ,item_no";
                }else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop") || 
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("考拉") ||
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("小象") || 
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("服装"))
                {
                    // Like the default query, but it joins t_bd_item_info and drops items whose
                    // sale_flag is 2. Because that test sits in WHERE, stock rows with no matching
                    // item row are dropped as well.
                    sql = @"select rtrim(ltrim(a.[item_no])) as item_no,rtrim(ltrim([branch_no])) as branch_no,isnull(stock_qty,0) stock_qty,isnull(avg_cost,0) avg_cost,cost_amt=isnull(stock_qty,0)*isnull(avg_cost,0) from t_im_branch_stock a
                            LEFT JOIN dbo.t_bd_item_info b ON a.item_no=b.item_no
                            where stock_qty <> 0  AND b.sale_flag<>2 order by branch_no";
                }
                else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("佳为"))
                {
                    // Reads branch, item, quantity and unit cost from jkcxtab, converts the key
                    // columns to strings and computes cost_amt as quantity times cost. This query
                    // has no stock_qty filter, so rows with zero stock can be loaded; they fall
                    // into neither the negative nor the positive lists below.
                    sql = "select convert(varchar(10),sn#) as branch_no,convert(varchar(30),ks#) as item_no,ukc as stock_qty,kcjj as avg_cost,ukc * kcjj as cost_amt,0 as min_qty,0 as max_qty from jkcxtab";
                }
                // dt is the only source of stock rows for every sheet written below and is not
                // changed afterwards.
                dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
                // An empty result ends the step before any target connection is opened.
                if (dt.Rows.Count == 0) //不存在大于0的库存
                {
                    transHelper.ReportMessage(string.Format("不存在库存大于0的商品，跳过导入库存信息。"));
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failure in either the query or the row check ends the step here, again without
                // writing anything.
                transHelper.ReportMessage(string.Format("导入库存信息失败。原因：验证库存失败，详细：{0}", ex.Message));
                return;
            }
            //数量转换成件数
            Dictionary<string, decimal> dicPuchageSpec = new Dictionary<string, decimal>();
            // The dictionary above maps trimmed item_no to purchase_spec. Each detail's large_qty
            // is its quantity divided by this spec, rounded to 4 places, or the plain quantity
            // when the item has no entry.
            DataTable dtPurchaseSpec;
            // The version that reads jkcxtab skips this lookup and leaves the dictionary empty, so
            // every large_qty there equals the plain quantity.
            if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("佳为"))
            {
                // This query runs outside the try blocks, so an exception here propagates out of
                // the method instead of being reported.
                sql = @"select purchase_spec,rtrim(ltrim([item_no])) as item_no from t_bd_item_info where purchase_spec is not null";
                dtPurchaseSpec = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
                foreach (DataRow dr in dtPurchaseSpec.Rows)
                {
                    // Only the first row for each trimmed item_no is kept. Later duplicates are
                    // ignored, which keeps Add from throwing.
                    if (!dicPuchageSpec.ContainsKey(dr["item_no"].ToString().Trim()))
                    {
                        // A null or non-positive spec is stored as 1, so the later division never
                        // divides by zero. For example, spec 6 and quantity 24 give large_qty
                        // 4.0000. The cast requires purchase_spec to come back as a decimal.
                        if (dr["purchase_spec"] != DBNull.Value && (decimal)dr["purchase_spec"] > 0)
                            dicPuchageSpec.Add(dr["item_no"].ToString().Trim(), (decimal)dr["purchase_spec"]);
                        else
                            dicPuchageSpec.Add(dr["item_no"].ToString().Trim(), 1);
                    }
                }
            }
            // One target connection carries the sheet-number lookups, every master and detail
            // insert and the final cleanup, all under the same transaction.
            using (var connection = TargetDBHelper.CreateConnection())
            {
                // Declared before the try so the catch can tell whether a transaction was started.
                // It stays null if Open or BeginTransaction throws, and then no rollback is
                // attempted.
                var transaction = default(DbTransaction);
                try
                {
                    // Open and BeginTransaction sit inside the try, so their failures are reported
                    // the same way as insert failures.
                    connection.Open();                   
                    transaction = connection.BeginTransaction();//开始事务
                    // When IsCreateHQStock is set, stock from all branches is summed per item onto
                    // sheets under branch 000001. Otherwise sheets are written per source branch,
                    // mapped to a target branch where needed.
                    if (transHelper.UserSettingInfo.IsCreateHQStock)  //生成库存调整单
                    {
                        //总部的数量相加
                        var stockHQ = from row in dt.Rows.Cast<DataRow>()
                                      group row by Convert.ToString(row["item_no"]).Trim() into @group
                                      select new
                                      {
                                          // Groups by trimmed item_no across all branches. stockHQ
                                          // is a deferred query, so each Count() and Where below
                                          // groups dt again, with the same result because dt does
                                          // not change. An item whose branch quantities cancel
                                          // out, such as +5 and -5, sums to 0 and appears on no
                                          // sheet.
                                          Key = @group.Key,
                                          StockQty = @group.Sum(x => Convert.ToDecimal(x["stock_qty"])),
                                          CostAmt = @group.Sum(x => Convert.ToDecimal(x["cost_amt"]))
                                      };
                        //读取转换参数，获取每个单据最大的商品笔数
                        Config config = Singleton<Config>.Instance;
                        // TransferSheetMaxCount, read from the Config singleton, is the largest
                        // number of detail rows allowed on one sheet.
                        int sheetcount = 0;
                        // A zero limit means no splitting. Setting sheetcount to 1 here also keeps
                        // the modulo and division below from dividing by zero.
                        if (config.TransferSheetMaxCount == 0)//如果为0则不分单，否则分单
                        {
                            sheetcount = 1;
                        }
                        else
                        {
                            // Ceiling of the grouped item count over the limit, counting zero-sum
                            // items too. For example, 250 items with limit 100 give 250 % 100 =
                            // 50, so 250 / 100 + 1 = 3, while 200 items give exactly 2. Any count
                            // up to the limit gives 1, so small imports also take the unsplit
                            // path.
                            sheetcount = stockHQ.Count() % config.TransferSheetMaxCount == 0 ? stockHQ.Count() / config.TransferSheetMaxCount : stockHQ.Count() / config.TransferSheetMaxCount + 1;
                        }
                        //分为负库存和正库存导入
                        var stockHQNP = stockHQ.Where(a => a.StockQty < 0).ToList();
                        // Negative and positive totals go to separate lists so that each becomes
                        // its own sheet type. Both lists are materialised with ToList, so
                        // ElementAt(j) below indexes a list instead of re-running the grouping.
                        var stockHQPP = stockHQ.Where(a => a.StockQty > 0).ToList();
                        // sheetcount comes from the combined count, so the split path is taken
                        // whenever all items together exceed the limit. For example, 150 items
                        // with limit 100 take the split path even with only 30 negatives, and
                        // those 30 then fit on one sheet.
                        if (sheetcount == 1)
                        {
                            #region 单据数量最大为0，不分单
                            // Holds the sheet_amt of whichever master row is being written; it is
                            // reassigned before the positive sheet.
                            decimal AdjustMaster = 0;
                            // No '-' sheet is created when no item nets below zero.
                            if (stockHQNP.Count > 0)
                            {
                                //负库存
                                sheetno = GetSheetno(transHelper, connection, transaction, "OO", "000001");
                                // sheet_amt is the sum of absolute cost amounts, so the '-' master
                                // carries a positive total. For example, costs of -37.5 and -12
                                // give 49.5.
                                AdjustMaster = stockHQNP.Sum(a => Math.Abs(a.CostAmt));
                                // The master row is inserted before its details, through the same
                                // transaction. oper_id is fixed at 1001, and order_man and
                                // confirm_man are left empty.
                                TargetDBHelper.ExecuteNonQuery(connection, sqlCreateAdjustMasterNegative, CommandType.Text, new List<DbParameter>()
                                    {
                                        TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@branch_no","000001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@order_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@sheet_amt",AdjustMaster,ParameterDirection.Input)
                                    }, transaction);


                                decimal valid_price = 0;
                                // Filters the deferred stockHQ again instead of reusing stockHQNP;
                                // both select the same items with negative totals.
                                var dataP1 = stockHQ.Where(a => a.StockQty < 0);
                                foreach (var stock in dataP1)
                                {
                                    // Reset for each item, so an item without cost gets
                                    // valid_price 0 rather than the previous item's price.
                                    valid_price = 0;
                                    // The division happens only when both quantity and cost are
                                    // non-zero. For example, quantity -3 and cost -37.5 give 37.5
                                    // / 3 = 12.5, rounded to 4 places with halves rounded away
                                    // from zero.
                                    if (Math.Abs(stock.StockQty) > 0 && Math.Abs(stock.CostAmt) > 0)
                                    {
                                        valid_price = Math.Round(Math.Abs(stock.CostAmt) / Math.Abs(stock.StockQty), 4, MidpointRounding.AwayFromZero);
                                    }
                                    // Negative totals are written as absolute values on the '-'
                                    // sheet. Quantity -3 becomes real_qty 3 and sub_amt 37.5;
                                    // large_qty is 1.5 with purchase spec 2, or 3 when the item
                                    // has no spec entry.
                                    TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetial, CommandType.Text, new List<DbParameter>()
                                    {
                                    TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@item_no",stock.Key,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@real_qty",Math.Abs(stock.StockQty),ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@sub_amt",Math.Abs(stock.CostAmt),ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock.Key)?Math.Round( Math.Abs(stock.StockQty)/ dicPuchageSpec[stock.Key],4):Math.Abs(stock.StockQty) ,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@valid_price",valid_price,ParameterDirection.Input),
                               }, transaction);
                                }
                            }

                            // Positive totals get their own '+' sheet, written after the negative
                            // one within the same transaction.
                            if (stockHQPP.Count > 0)
                            {
                                //正库存
                                sheetno = GetSheetno(transHelper, connection, transaction, "OO", "000001");
                                // The '+' master total is the plain sum of the items' cost_amt
                                // values, with no absolute value taken.
                                AdjustMaster = stockHQPP.Sum(a => a.CostAmt);
                                TargetDBHelper.ExecuteNonQuery(connection, sqlCreateAdjustMaster, CommandType.Text, new List<DbParameter>()
                                    {
                                        TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@branch_no","000001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@order_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@sheet_amt",AdjustMaster,ParameterDirection.Input)
                                    }, transaction);

                                decimal valid_price = 0;
                                // Same items as stockHQPP, taken from the deferred query again.
                                var dataP2 = stockHQ.Where(a => a.StockQty > 0);
                                foreach (var stock in dataP2)
                                {
                                    valid_price = 0;
                                    // An item with positive quantity but zero or negative cost
                                    // keeps valid_price 0. For example, 10 units costing 25 give
                                    // 2.5.
                                    if (stock.StockQty > 0 && stock.CostAmt > 0)
                                    {
                                        valid_price = Math.Round(stock.CostAmt / stock.StockQty, 4, MidpointRounding.AwayFromZero);
                                    }
                                    // Summed quantities and costs are written as they are, without
                                    // absolute value.
                                    TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetial, CommandType.Text, new List<DbParameter>()
                                    {
                                    TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@item_no",stock.Key,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@real_qty",stock.StockQty,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@sub_amt",stock.CostAmt,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock.Key)? Math.Round(stock.StockQty/dicPuchageSpec[stock.Key],4):stock.StockQty,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@valid_price",valid_price,ParameterDirection.Input),
                                }, transaction);
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            #region 按最大数量分单
                            // Split path: each sign is cut into consecutive chunks of at most
                            // TransferSheetMaxCount items, with one master row per chunk.
                            if (stockHQNP.Count > 0)
                            {
                                //负库存
                                int sheetcountNP = stockHQNP.Count % config.TransferSheetMaxCount == 0 ?
                                    stockHQNP.Count / config.TransferSheetMaxCount : stockHQNP.Count / config.TransferSheetMaxCount + 1;
                                // npIndex counts down from the number of negative sheets. The
                                // progress message shows it next to stockHQ.Count(), the number of
                                // grouped items.
                                int npIndex = sheetcountNP;
                                // Each pass writes one '-' sheet: first its total, then its master
                                // row, then its details.
                                for (int i = 0; i < sheetcountNP; i++)
                                {
                                    transHelper.ReportMessage(string.Format("生成库存调整单--{0}/{1}", npIndex, stockHQ.Count()));
                                    npIndex--;
                                    // The total is accumulated before the master insert because
                                    // sheet_amt must be known when the master row is written.
                                    decimal AdjustAmt = 0;//主表成本金额
                                    // Chunk i covers indexes from i*limit up to the smaller of the
                                    // list size and (i+1)*limit. For example, 130 negatives with
                                    // limit 50 give chunks 0-49, 50-99 and 100-129.
                                    for (int j = i * config.TransferSheetMaxCount; j < Math.Min(stockHQNP.Count(), (i + 1) * config.TransferSheetMaxCount); j++)
                                    {
                                        var stock = stockHQNP.ElementAt(j);
                                        // Absolute cost, so the '-' master total is positive, as
                                        // in the unsplit path.
                                        AdjustAmt += Math.Abs(stock.CostAmt);
                                    }
                                    // A new sheet number is fetched for every chunk, on the same
                                    // connection and transaction as the inserts.
                                    sheetno = GetSheetno(transHelper, connection, transaction, "OO", "000001");
                                    TargetDBHelper.ExecuteNonQuery(connection, sqlCreateAdjustMasterNegative, CommandType.Text, new List<DbParameter>()
                                    {
                                        TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@branch_no","000001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@order_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@sheet_amt",AdjustAmt,ParameterDirection.Input)
                                    }, transaction);

                                    decimal valid_price = 0;
                                    // Walks the same index range as the total loop, so the sub_amt
                                    // values of a sheet add up to its sheet_amt.
                                    for (int j = i * config.TransferSheetMaxCount; j < Math.Min(stockHQNP.Count(), (i + 1) * config.TransferSheetMaxCount); j++)
                                    {
                                        valid_price = 0;
                                        var stock = stockHQNP.ElementAt(j);
                                        // Same pricing rule as the unsplit negative path: absolute
                                        // cost over absolute quantity when both are non-zero.
                                        if (Math.Abs(stock.StockQty) > 0 && Math.Abs(stock.CostAmt) > 0)
                                        {
                                            valid_price = Math.Round(Math.Abs(stock.CostAmt) / Math.Abs(stock.StockQty), 4, MidpointRounding.AwayFromZero);
                                        }
                                        // Written as absolute values against the sheetno fetched
                                        // for this chunk.
                                        TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetial, CommandType.Text, new List<DbParameter>()
                                        {
                                            TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@item_no",stock.Key,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@real_qty",Math.Abs(stock.StockQty),ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@sub_amt",Math.Abs(stock.CostAmt),ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock.Key)?Math.Round(Math.Abs(stock.StockQty)/dicPuchageSpec[stock.Key],4):Math.Abs(stock.StockQty),ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@valid_price",valid_price,ParameterDirection.Input),
                                        }, transaction);
                                    }
                                }
                            }
                            // Positive items are chunked the same way, independently of how many
                            // negative sheets were written.
                            if (stockHQPP.Count > 0)
                            {
                                //正库存
                                int sheetcountPP = stockHQPP.Count % config.TransferSheetMaxCount == 0 ?
                                    stockHQPP.Count / config.TransferSheetMaxCount : stockHQPP.Count / config.TransferSheetMaxCount + 1;
                                // No progress message is sent for positive sheets in the per-item
                                // path.
                                for (int i = 0; i < sheetcountPP; i++)
                                {
                                    decimal AdjustAmt = 0;//主表成本金额
                                    // Same index-range formula as the negative chunks, applied to
                                    // stockHQPP.
                                    for (int j = i * config.TransferSheetMaxCount; j < Math.Min(stockHQPP.Count(), (i + 1) * config.TransferSheetMaxCount); j++)
                                    {
                                        var stock = stockHQPP.ElementAt(j);
                                        AdjustAmt += stock.CostAmt;
                                    }
                                    // Each positive chunk gets its own sheet number before its
                                    // master row is inserted.
                                    sheetno = GetSheetno(transHelper, connection, transaction, "OO", "000001");
                                    TargetDBHelper.ExecuteNonQuery(connection, sqlCreateAdjustMaster, CommandType.Text, new List<DbParameter>()
                                    {
                                        TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@branch_no","000001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@order_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@sheet_amt",AdjustAmt,ParameterDirection.Input)
                                    }, transaction);

                                    decimal valid_price = 0;
                                    // The details cover the same range that was summed above, so
                                    // sheet_amt equals the sum of the sheet's sub_amt.
                                    for (int j = i * config.TransferSheetMaxCount; j < Math.Min(stockHQPP.Count(), (i + 1) * config.TransferSheetMaxCount); j++)
                                    {
                                        valid_price = 0;
                                        var stock = stockHQPP.ElementAt(j);
                                        // Price is cost over quantity, rounded to 4 places, only
                                        // when both are positive; otherwise it stays 0.
                                        if (stock.StockQty > 0 && stock.CostAmt > 0)
                                        {
                                            valid_price = Math.Round(stock.CostAmt / stock.StockQty, 4, MidpointRounding.AwayFromZero);
                                        }
                                        // Positive values are written unchanged.
                                        TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetial, CommandType.Text, new List<DbParameter>()
                                    {
                                    TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@item_no",stock.Key,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@real_qty",stock.StockQty,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@sub_amt",stock.CostAmt,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock.Key)?Math.Round(stock.StockQty/dicPuchageSpec[stock.Key],4):stock.StockQty,ParameterDirection.Input),
                                    TargetDBHelper.CreateParameter("@valid_price",valid_price,ParameterDirection.Input),
                                }, transaction);
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    else //生成调拨分部需要按机构
                    {
                        // Per-branch path: rows are split by the sign of each source row, not of
                        // per-item totals, and rows with zero stock go to neither side.
                        var dataP1 = dt.Select(" stock_qty<0 ");
                        // dt1 starts as an empty table, so when there are no negative rows it
                        // keeps zero rows and the '-' section below is skipped.
                        DataTable dt1 = new DataTable();
                        if (dataP1.Length > 0)
                        {
                            // GetTable receives the selected negative rows, and its result
                            // replaces the empty table.
                            dt1 = GetTable(dataP1);
                        }
                        var dataP2 = dt.Select(" stock_qty>0 ");
                        DataTable dt2 = new DataTable();
                        if (dataP2.Length > 0)
                        {
                            // Same handling for positive rows: dt2 stays an empty table when there
                            // are none.
                            dt2 = GetTable(dataP2);
                        }
                        // Both the null test and the row count guard the grouping; an empty table
                        // skips the whole '-' section.
                        if (dt1 != null && dt1.Rows.Count > 0)//负库存
                        {
                            // Groups negative rows by branch_no as loaded; the key is trimmed
                            // again below before use.
                            var stockNP = from row in dt1.Rows.Cast<DataRow>()
                                          group row by Convert.ToString(row["branch_no"]) into @group
                                          select new
                                          {
                                              // StockAmt sums the absolute cost amounts per branch
                                              // and becomes sheet_amt when a branch fits on one
                                              // sheet. rows keeps the group's rows for the detail
                                              // inserts.
                                              Key = @group.Key,
                                              rows = @group,
                                              StockAmt = @group.Sum(x => Math.Abs(Convert.ToDecimal(x["cost_amt"])))
                                          };
                            // Reassigned for each branch: first the trimmed source number, then
                            // possibly the mapped target number.
                            string strbranch = string.Empty;
                            // Countdown for the progress messages, shown next to the total number
                            // of branch groups.
                            int stockNPCout = stockNP.Count();
                            foreach (var adjustitem in stockNP)
                            {
                                // With 3 branch groups the messages read 3/3, 2/3 and 1/3.
                                // stockNP.Count() groups the deferred query again on each call.
                                transHelper.ReportMessage(string.Format("生成库存调整单(调减)--{0}/{1}", stockNPCout, stockNP.Count()));
                                stockNPCout--;
                                strbranch = adjustitem.Key.Trim();
                                // Branch mapping applies to every version except the four listed
                                // here; for those four the trimmed source branch number is used
                                // directly.
                                if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop") &&
                                            !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("考拉") &&
                                            !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("小象")&&
                                            !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("服装"))
                                {
                                    // Looks up the target branch in t_sys_branchconversion_record.
                                    // A record is accepted when its trimmed Now_branchno is longer
                                    // than 4 characters, or always when the source branch number
                                    // is longer than 4, because that length is spliced into the
                                    // SQL as a constant and the test becomes, for example, 6>  4.
                                    var temObj = TargetDBHelper.ExecuteQueryAsSingle("select Now_branchno from  t_sys_branchconversion_record where Source_branchno = @source_branchno and (len(rtrim(Now_branchno)) > 4 or " + strbranch.Length + ">  4 )", CommandType.Text,
                                        new List<DbParameter>() { TargetDBHelper.CreateParameter("@source_branchno", strbranch, ParameterDirection.Input) });
                                    // A branch with no accepted mapping is skipped with a message.
                                    // Its rows are left off every sheet, and the other branches
                                    // still import.
                                    if (temObj == null)
                                    {
                                        transHelper.ReportMessage(string.Format("库存调整单--机构对照表中不存在仓库{0}工具将忽略!", strbranch));
                                        continue;
                                    }
                                    else
                                    {
                                        // SIString.TryStr turns the scalar into the branch string
                                        // used both for the sheet number and for the master
                                        // branch_no.
                                        strbranch = SIString.TryStr(temObj);
                                        // A mapped branch of 4 characters gets 01 appended, so
                                        // 0002 becomes 000201.
                                        if (strbranch.Length == 4)
                                        {
                                            strbranch = strbranch.TrimEnd() + "01";
                                        }
                                    }
                                }

                                //读取转换参数，获取每个单据最大的商品笔数
                                Config config = Singleton<Config>.Instance;
                                // Config is read again for each branch, with the same rule that a
                                // zero limit means no splitting.
                                int sheetcount = 0;
                                if (config.TransferSheetMaxCount == 0)//如果为0则不分单，否则分单
                                {
                                    sheetcount = 1;
                                }
                                else
                                {
                                    // Sheet count per branch is the ceiling of the branch's row
                                    // count over the limit. For example, 120 rows with limit 50
                                    // give 3 sheets.
                                    sheetcount = adjustitem.rows.Count() % config.TransferSheetMaxCount == 0 ? adjustitem.rows.Count() / config.TransferSheetMaxCount : adjustitem.rows.Count() / config.TransferSheetMaxCount + 1;
                                }
                                // A single sheet holds all rows of the branch and takes the
                                // precomputed StockAmt as its total.
                                if (sheetcount == 1)
                                {
                                    sheetno = GetSheetno(transHelper, connection, transaction, "OO", strbranch);
                                    // '-' master row for this branch, with its sheet number taken
                                    // from GetSheetno for the mapped branch.
                                    TargetDBHelper.ExecuteNonQuery(connection, sqlCreateAdjustMasterNegative, CommandType.Text,
                                        new List<DbParameter>() {
                                            TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@branch_no",strbranch,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@word_date",DateTime.Now,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@order_man","",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@sheet_amt",adjustitem.StockAmt,ParameterDirection.Input)
                                        }, transaction);



                                    // Details follow the order of the rows within the group, which
                                    // is the order of the source query.
                                    foreach (var stock in adjustitem.rows)
                                    {
                                        // Only the barcode-stock queries return item_barcode, so
                                        // this test picks the detail template for every row of a
                                        // run in the same way.
                                        if (dt.Columns.Contains("item_barcode")) //库存查询带条码、效期列的版本
                                        {
                                            // Negative rows are stored as absolute values.
                                            // valid_price is the row's own avg_cost made positive,
                                            // not cost divided by quantity, and the barcode and
                                            // date values pass through, including the nulls from
                                            // the type B part of the union.
                                            TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetialNegative, CommandType.Text, new List<DbParameter>()
                                            {
                                                TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_no",stock["item_no"].ToString(),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@real_qty",Math.Abs((decimal)stock["stock_qty"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@sub_amt",Math.Abs((decimal)stock["cost_amt"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock["item_no"].ToString().Trim())?Math.Round(Math.Abs((decimal)stock["stock_qty"])/dicPuchageSpec[stock["item_no"].ToString().Trim()],4):Math.Abs((decimal)stock["stock_qty"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_price",Math.Abs((decimal)stock["avg_cost"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_barcode",stock["item_barcode"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_date",stock["valid_date"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@produce_date",stock["produce_date"],ParameterDirection.Input),
                                            }, transaction);
                                        }
                                        else
                                        {
                                            // Same absolute-value mapping, without barcode and
                                            // date fields.
                                            TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetial, CommandType.Text, new List<DbParameter>()
                                            {
                                                TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_no",stock["item_no"].ToString(),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@real_qty",Math.Abs((decimal)stock["stock_qty"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@sub_amt",Math.Abs((decimal)stock["cost_amt"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock["item_no"].ToString().Trim())?Math.Round(Math.Abs((decimal)stock["stock_qty"])/dicPuchageSpec[stock["item_no"].ToString().Trim()],4):Math.Abs((decimal)stock["stock_qty"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_price",Math.Abs((decimal)stock["avg_cost"]),ParameterDirection.Input),
                                            }, transaction);
                                        }

                                    }
                                }
                                else
                                {
                                    // Split path for a branch: rows are taken by position from the
                                    // group, in chunks of at most TransferSheetMaxCount.
                                    for (int i = 0; i < sheetcount; i++)
                                    {
                                        decimal AdjustAmt = 0;//主表成本金额
                                        // ElementAt walks the group by position. The same range is
                                        // walked again for the details, so each sheet's sheet_amt
                                        // matches its rows.
                                        for (int j = i * config.TransferSheetMaxCount; j < Math.Min(adjustitem.rows.Count(), (i + 1) * config.TransferSheetMaxCount); j++)
                                        {
                                            var stock = adjustitem.rows.ElementAt(j);
                                            // Absolute cost of each row, matching the sub_amt
                                            // written for that row's detail.
                                            AdjustAmt += Math.Abs((decimal)stock["cost_amt"]);
                                        }
                                        // Each chunk gets its own sheet number for the mapped
                                        // branch.
                                        sheetno = GetSheetno(transHelper, connection, transaction, "OO", strbranch);
                                        TargetDBHelper.ExecuteNonQuery(connection, sqlCreateAdjustMasterNegative, CommandType.Text, new List<DbParameter>()
                                    {
                                        TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@branch_no",strbranch,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@word_date",DateTime.Now,ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@order_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                        TargetDBHelper.CreateParameter("@sheet_amt",AdjustAmt,ParameterDirection.Input)
                                    }, transaction);

                                        // A second pass over the same index range writes the
                                        // details under this chunk's sheetno.
                                        for (int j = i * config.TransferSheetMaxCount; j < Math.Min(adjustitem.rows.Count(), (i + 1) * config.TransferSheetMaxCount); j++)
                                        {
                                            var stock = adjustitem.rows.ElementAt(j);
                                            // The template is chosen per row, as in the unsplit
                                            // path.
                                            if (dt.Columns.Contains("item_barcode")) //库存查询带条码、效期列的版本
                                            {
                                                // Values are made absolute, and barcode and dates
                                                // pass through, as in the single-sheet negative
                                                // branch.
                                                TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetialNegative, CommandType.Text, new List<DbParameter>()
                                            {
                                                TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_no",stock["item_no"].ToString(),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@real_qty",Math.Abs((decimal)stock["stock_qty"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@sub_amt",Math.Abs((decimal)stock["cost_amt"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock["item_no"].ToString().Trim())?Math.Round(Math.Abs((decimal)stock["stock_qty"])/dicPuchageSpec[stock["item_no"].ToString().Trim()],4):Math.Abs((decimal)stock["stock_qty"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_price",Math.Abs((decimal)stock["avg_cost"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_barcode",stock["item_barcode"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_date",stock["valid_date"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@produce_date",stock["produce_date"],ParameterDirection.Input),
                                            }, transaction);
                                            }
                                            else
                                            {
                                                // Absolute-value mapping without barcode and date
                                                // fields, for queries that have no item_barcode
                                                // column.
                                                TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetial, CommandType.Text, new List<DbParameter>()
                                            {
                                                TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_no",stock["item_no"].ToString(),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@real_qty",Math.Abs((decimal)stock["stock_qty"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@sub_amt",Math.Abs((decimal)stock["cost_amt"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock["item_no"].ToString().Trim())?Math.Round(Math.Abs((decimal)stock["stock_qty"])/dicPuchageSpec[stock["item_no"].ToString().Trim()],4):Math.Abs((decimal)stock["stock_qty"]),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_price",Math.Abs((decimal)stock["avg_cost"]),ParameterDirection.Input),
                                            }, transaction);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        // Positive rows follow the same per-branch steps as the negative ones, but
                        // use '+' masters and write values without absolute value. They are
                        // processed after all negative branches.
                        if (dt2 != null && dt2.Rows.Count > 0)//正库存
                        {
                            var stockPP = from row in dt2.Rows.Cast<DataRow>()
                                          group row by Convert.ToString(row["branch_no"]) into @group
                                          select new
                                          {
                                              // StockAmt here is the plain sum of cost_amt per
                                              // branch.
                                              Key = @group.Key,
                                              rows = @group,
                                              StockAmt = @group.Sum(x => Convert.ToDecimal(x["cost_amt"]))
                                          };
                            string strbranch = string.Empty;
                            // Unlike the negative loop, this loop sends no progress message per
                            // branch.
                            foreach (var adjustitem in stockPP)
                            {
                                // Only trailing spaces are removed from the key here, while the
                                // negative loop trims both ends.
                                strbranch = adjustitem.Key.TrimEnd();
                                if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop") &&
                                            !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("考拉") &&
                                            !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("小象")&&
                                            !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("服装"))
                                {

                                    // Same mapping lookup as for negative rows; a source branch
                                    // longer than 4 characters makes the length test always true.
                                    var temObj = TargetDBHelper.ExecuteQueryAsSingle("select Now_branchno from  t_sys_branchconversion_record where Source_branchno = @source_branchno and (len(rtrim(Now_branchno)) > 4 or " + strbranch.Length + ">  4 )", CommandType.Text,
                                        new List<DbParameter>() { TargetDBHelper.CreateParameter("@source_branchno", strbranch, ParameterDirection.Input) });
                                    // An unmapped branch is skipped here too, so its positive rows
                                    // are not imported.
                                    if (temObj == null)
                                    {
                                        transHelper.ReportMessage(string.Format("库存调整单--机构对照表中不存在仓库{0}工具将忽略!", strbranch));
                                        continue;
                                    }
                                    else
                                    {
                                        strbranch = SIString.TryStr(temObj);
                                        // The same 4-character rule applies: the mapped branch
                                        // gets 01 appended.
                                        if (strbranch.Length == 4)
                                        {
                                            strbranch = strbranch.TrimEnd() + "01";
                                        }
                                    }
                                }

                                //读取转换参数，获取每个单据最大的商品笔数
                                Config config = Singleton<Config>.Instance;
                                int sheetcount = 0;
                                if (config.TransferSheetMaxCount == 0)//如果为0则不分单，否则分单
                                {
                                    sheetcount = 1;
                                }
                                else
                                {
                                    // Ceiling of this branch's positive row count over the limit,
                                    // computed the same way as for negative rows.
                                    sheetcount = adjustitem.rows.Count() % config.TransferSheetMaxCount == 0 ? adjustitem.rows.Count() / config.TransferSheetMaxCount : adjustitem.rows.Count() / config.TransferSheetMaxCount + 1;
                                }
                                // A single '+' sheet takes the branch's StockAmt as its total.
                                if (sheetcount == 1)
                                {
                                    sheetno = GetSheetno(transHelper, connection, transaction, "OO", strbranch);
                                    TargetDBHelper.ExecuteNonQuery(connection, sqlCreateAdjustMaster, CommandType.Text,
                                        new List<DbParameter>() {
                                            TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@branch_no",strbranch,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@word_date",DateTime.Now,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@order_man","",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@sheet_amt",adjustitem.StockAmt,ParameterDirection.Input)
                                        }, transaction);



                                    // One detail row is written for each source row of the branch,
                                    // in group order.
                                    foreach (var stock in adjustitem.rows)
                                    {
                                        if (dt.Columns.Contains("item_barcode")) //库存查询带条码、效期列的版本
                                        {
                                            // Positive values pass through unchanged, and
                                            // valid_price is the row's avg_cost as loaded.
                                            TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetialNegative, CommandType.Text, new List<DbParameter>()
                                            {
                                                TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_no",stock["item_no"].ToString(),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@real_qty",(decimal)stock["stock_qty"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@sub_amt",(decimal)stock["cost_amt"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock["item_no"].ToString().Trim())? Math.Round((decimal)stock["stock_qty"]/dicPuchageSpec[stock["item_no"].ToString().Trim()],4):(decimal)stock["stock_qty"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_price",(decimal)stock["avg_cost"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_barcode",stock.Table.Columns.Contains("item_barcode")?stock["item_barcode"]:"",ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_date",stock["valid_date"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@produce_date",stock["produce_date"],ParameterDirection.Input),
                                            }, transaction);
                                        }
                                        else
                                        {
                                            // Plain template for queries without barcode columns;
                                            // values are again written unchanged.
                                            TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetial, CommandType.Text, new List<DbParameter>()
                                            {
                                                TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_no",stock["item_no"].ToString(),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@real_qty",(decimal)stock["stock_qty"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@sub_amt",(decimal)stock["cost_amt"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock["item_no"].ToString().Trim())? Math.Round((decimal)stock["stock_qty"]/dicPuchageSpec[stock["item_no"].ToString().Trim()],4):(decimal)stock["stock_qty"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_price",(decimal)stock["avg_cost"],ParameterDirection.Input),
                                            }, transaction);
                                        }

                                    }
                                }
                                else
                                {
                                    // Each chunk of this branch becomes its own '+' sheet.
                                    for (int i = 0; i < sheetcount; i++)
                                    {
                                        decimal AdjustAmt = 0;//主表成本金额
                                        for (int j = i * config.TransferSheetMaxCount; j < Math.Min(adjustitem.rows.Count(), (i + 1) * config.TransferSheetMaxCount); j++)
                                        {
                                            var stock = adjustitem.rows.ElementAt(j);
                                            // Plain cost sum, matching the sub_amt written for
                                            // each of the chunk's rows.
                                            AdjustAmt += (decimal)stock["cost_amt"];
                                        }
                                        sheetno = GetSheetno(transHelper, connection, transaction, "OO", strbranch);
                                        TargetDBHelper.ExecuteNonQuery(connection, sqlCreateAdjustMaster, CommandType.Text,
                                            new List<DbParameter>() {
                                            TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@branch_no",strbranch,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@oper_date",DateTime.Now,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@word_date",DateTime.Now,ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@order_man","",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@oper_id","1001",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@confirm_man","",ParameterDirection.Input),
                                            TargetDBHelper.CreateParameter("@sheet_amt",AdjustAmt,ParameterDirection.Input)
                                        }, transaction);

                                        // Details for the chunk use the same index range as the
                                        // total above.
                                        for (int j = i * config.TransferSheetMaxCount; j < Math.Min(adjustitem.rows.Count(), (i + 1) * config.TransferSheetMaxCount); j++)
                                        {
                                            var stock = adjustitem.rows.ElementAt(j);
                                            // Same per-row template choice as in every other
                                            // per-branch path.
                                            if (dt.Columns.Contains("item_barcode")) //库存查询带条码、效期列的版本
                                            {
                                                TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetialNegative, CommandType.Text, new List<DbParameter>()
                                            {
                                                TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_no",stock["item_no"].ToString(),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@real_qty",(decimal)stock["stock_qty"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@sub_amt",(decimal)stock["cost_amt"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock["item_no"].ToString().Trim())? Math.Round((decimal)stock["stock_qty"]/dicPuchageSpec[stock["item_no"].ToString().Trim()],4):(decimal)stock["stock_qty"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_price",(decimal)stock["avg_cost"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_barcode",stock.Table.Columns.Contains("item_barcode")?stock["item_barcode"]:"",ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_date",stock["valid_date"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@produce_date",stock["produce_date"],ParameterDirection.Input),
                                            }, transaction);
                                            }
                                            else
                                            {
                                                TargetDBHelper.ExecuteNonQuery(connection, SqlCreateAdjustDetial, CommandType.Text, new List<DbParameter>()
                                            {
                                                TargetDBHelper.CreateParameter("@sheet_no",sheetno,ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@item_no",stock["item_no"].ToString(),ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@real_qty",(decimal)stock["stock_qty"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@sub_amt",(decimal)stock["cost_amt"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@large_qty",dicPuchageSpec.ContainsKey(stock["item_no"].ToString().Trim())? Math.Round((decimal)stock["stock_qty"]/dicPuchageSpec[stock["item_no"].ToString().Trim()],4):(decimal)stock["stock_qty"],ParameterDirection.Input),
                                                TargetDBHelper.CreateParameter("@valid_price",(decimal)stock["avg_cost"],ParameterDirection.Input),
                                                 }, transaction);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Before the commit, deletes every detail row in the target whose item_no has
                    // no row in t_bd_item_info, not only the rows written in this run. The delete
                    // runs in the same transaction, so it rolls back together with the inserts on
                    // failure.
                    TargetDBHelper.ExecuteNonQuery(connection, @"delete t_im_sheet_detail where item_no not in (select item_no from t_bd_item_info)", CommandType.Text, null, transaction);
                    // The commit happens only after every sheet and the cleanup succeed. From then
                    // on, the memo check at the start skips later runs.
                    transaction.Commit();//提交事务
                    transHelper.ReportMessage(string.Format("导入库存信息成功。"));
                }
                catch (Exception ex)
                {
                    // transaction is null when opening the connection or starting the transaction
                    // failed, and then there is nothing to roll back.
                    if (transaction != null)
                    {
                        // Undoes every master row, detail row and the cleanup from this run, so no
                        // memo-marked sheet is left to block a retry.
                        transaction.Rollback();
                    }
                    // The exception is reported and not rethrown, so callers learn of the failure
                    // only through this message.
                    transHelper.ReportMessage(string.Format("导入库存信息失败。原因：生成库存调整单失败，详细：{0}", ex.Message));
                }
            }
        }
    }
}
