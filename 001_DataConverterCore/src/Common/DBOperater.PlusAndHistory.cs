/*
 * Copies conversion data from a source database into a target database through the shared
 * SourceDBHelper and TargetDBHelper. It carries closed-branch flags across through the branch
 * conversion record. It builds column lists that line source columns up with target columns and
 * defaults. It turns active PLUS membership purchase flows into target membership, payment and
 * stored-procedure calls. It also reads version and system-variable values and bulk-copies recent
 * history flows into "_his" tables. In the PLUS conversion, the flows are bulk-written first, then
 * per-card statements are composed in memory and run in two later batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using DataConverter.Core.BLL;
using DataConverter.Core.DBHelper;
using DataConverter.Core.Model;
using DataConverter.Core.Utils;
using JalviNo.eShop.CloudVIpService;
using EVMETOR.Core;
using EVMETOR.Core.Data;

namespace DataConverter.Core.Common
{
    public partial class DBOperater
    {
        /// <summary>
        /// Sets IsClose on target branches whose source branch is closed, then sets any blank
        /// IsClose in the target to '0'. It returns early, skipping that fill step, when the source
        /// has the column but no closed branches.
        /// </summary>
        public void UpdatebranchIscloseFlag(ITransHelper transHelper)
        {
            // Copies flags only when the source branch table has an IsClose column; the
            // sys.columns count is cast straight to int.
            if ((int)this.SourceDBHelper.ExecuteQueryAsSingle("select COUNT(1) from sys.columns where OBJECT_NAME(object_id) = 't_bd_branch_info'  and name = 'IsClose'", CommandType.Text, null) > 0)
            {
                DataTable dt = this.SourceDBHelper.ExecuteQueryAsDataTable("select branch_no from t_bd_branch_info where  isclose = '1' ", CommandType.Text, null);
                if (dt.Rows.Count == 0)
                {
                    return;
                }

                string strBranch = "";
                // Builds a quoted, comma-separated list for the IN clause, e.g. rows 01 and 0'2
                // become '01','0''2', before the trailing comma is trimmed.
                dt.Rows.Cast<DataRow>().ToList().ForEach(p => { strBranch = strBranch + "'" + EscapeSql(p["branch_no"].ToString()) + "',"; });
                strBranch = strBranch.TrimEnd(',');
                using (var conn = TargetDBHelper.CreateConnection())
                {

                    DbTransaction transaction = null;
                    // A failure in the update is caught and rolled back here and is not rethrown,
                    // so the method still goes on to the blank-flag fill below.
                    try
                    {

                        conn.Open();

                        transaction = conn.BeginTransaction();
                        // Source branch numbers are mapped to target numbers through
                        // t_sys_branchconversion_record, so the target row whose Now_branchno
                        // matches is the one closed.
                        TargetDBHelper.ExecuteNonQuery(conn, string.Format("update a set IsClose='1' from  t_bd_branch_info a ,t_sys_branchconversion_record b where a.branch_no = b.Now_branchno and  b.Source_branchno in ({0})", strBranch), CommandType.Text, null, transaction);

                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        if (transaction != null) transaction.Rollback();
                    }
                }
            }

            // Runs when the source has no IsClose column, or after the close update. The
            // target-side guard skips the update if the target table lacks the column, and only
            // NULL or empty values become '0'.
            TargetDBHelper.ExecuteNonQuery("if((select COUNT(1) from sys.columns where OBJECT_NAME(object_id) = 't_bd_branch_info'  and name = 'isclose') > 0) update a set a.isclose = '" + "0" + "' from  t_bd_branch_info a  where isnull(a.isclose,'') = '' ", CommandType.Text, null);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the target-ordered column list from CompareColumn, and sets columnKey to the
        /// first source column whose PrimaryKey field reads "True", or "" if none does. The
        /// default-value dictionary built along the way is not used by this method.
        /// </summary>
        private string GetColumns(eShop5TransKLTable t, out string columnKey)
        {
            columnKey = "";
            SqlLiteTransBLL bll = new SqlLiteTransBLL();
            DataTable targetDt = TargetDBHelper.ExecuteQueryAsDataTable(bll.ColumnSQL(t.TargetName), CommandType.Text, null);
            DataTable sourceDt = SourceDBHelper.ExecuteQueryAsDataTable(bll.ColumnSQL(t.SourceName), CommandType.Text, null);

            // Column default definitions of the target table are read here, so CompareColumn can
            // substitute a default for target columns the source lacks.
            DataTable defaultValue = TargetDBHelper.ExecuteQueryAsDataTable(bll.ColumnDefaultValueSQL(t.TargetName), CommandType.Text, null);//目的数据库 的字段默认值

            string sameColumns = "";

            Dictionary<string, string> sameDics = new Dictionary<string, string>();

            CompareColumn(sourceDt, targetDt, defaultValue, out sameDics, out sameColumns);

            foreach (DataRow dr in sourceDt.Rows)
            {
                if (dr["PrimaryKey"].ToString() == "True")
                {
                    columnKey = dr["ColumnName"].ToString();
                    break;
                }
            }
            return sameColumns;
        }


        /// <summary>
        /// Walks the target columns in order and emits one entry per column, so the result keeps
        /// the target's column order. A column the source also has is emitted by name. A missing
        /// column, or time_stamp, gets its default text: "0" when that text contains df_zero,
        /// otherwise the default itself, or NULL when there is none. Each substitute is also
        /// recorded in dic. For example, target columns a, b, time_stamp, with the source having a
        /// and time_stamp and no defaults, give "a,NULL,NULL".
        /// </summary>
        private void CompareColumn(DataTable sourceColumns, DataTable targetColumns, DataTable defaultColumns, out Dictionary<string, string> dic, out string sameParams)
        {
            dic = new Dictionary<string, string>();
            sameParams = string.Empty;
            foreach (DataRow dr in targetColumns.Rows)
            {
                // Matches on the first field of the target row, which holds the column name,
                // against the ColumnName field of the source schema rows.
                DataRow[] sourceRows = sourceColumns.Select("  ColumnName='" + dr[0].ToString() + "'");
                if (sourceRows != null && sourceRows.Length > 0 && dr[0].ToString() != "time_stamp")
                {
                    sameParams = sameParams + dr[0].ToString() + ',';
                }
                else
                {
                    DataRow[] defaultRows = defaultColumns.Select("   name='" + dr[0].ToString() + "'");
                    // The default text is taken from the second field of the first matching
                    // default row; a DBNull there counts as having no default.
                    if (defaultRows != null && !Convert.IsDBNull(defaultRows[0][1]))
                    {
                        var defaultValue = defaultRows[0][1].ToString();
                        if (defaultValue.Contains("df_zero"))
                        {
                            dic.Add(dr[0].ToString(), "0");
                            sameParams += "0,";
                        }
                        else
                        {
                            dic.Add(dr[0].ToString(), defaultValue);
                            sameParams = sameParams + defaultValue + ",";
                        }
                    }
                    else
                    {
                        dic.Add(dr[0].ToString(), "NULL");
                        sameParams = sameParams + "NULL,";
                    }
                }
            }

            // Drops the trailing comma; with no target columns the result stays empty.
            if (sameParams.Length > 0)
                sameParams = sameParams.Substring(0, sameParams.Length - 1);
        }

        #region
        /// <summary>
        /// Lower-cases the source version name and checks it for any of five markers; the non-Latin
        /// markers are unaffected by ToLower.
        /// </summary>
        private bool SourceIsEshop(ITransHelper transhHelper)
        {
            return transhHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("eshop")
                   || transhHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("小牛")
                   || transhHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("小象")
                   || transhHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("考拉")
                   || transhHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("美丽管家");
        }

        /// <summary>
        /// True when the target version name contains either of two markers, using the two-argument
        /// Contains overload.
        /// </summary>
        private bool TargetIsEshop5(ITransHelper transhHelper)
        {
            return transhHelper.UserSettingInfo.TargetDB.VersionName.Contains("eshop", true) || transhHelper.UserSettingInfo.TargetDB.VersionName.Contains("ESXN6", true);
        }

        /// <summary>
        /// Converts PLUS membership purchases when the "PLUS会员" data type is present and flagged
        /// IsTrans. Only source versions whose name contains "专卖10" have a query; others get a
        /// message and no conversion. The flows are bulk-written, then per-card plusinfo and
        /// payment statements run in one batch, followed by coupon and upgrade procedures in a
        /// second batch.
        /// </summary>
        private void TransSpecialPLUS(ITransHelper transHelper)
        {
            if (!(transHelper.TrasDataTypeList.ContainsKey("PLUS会员") && transHelper.TrasDataTypeList["PLUS会员"].IsTrans))
                return;
            transHelper.ReportMessage(string.Format("开始转换PLUS会员......"));
            string sourceSQL = string.Empty;
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10"))
            {
                // Selects purchase flows with sell_way 'A' that have not expired and are not
                // memo-marked as refunded, joined to a PLUS definition for the card type or for
                // ALL. real_amt is reduced by the returned amount, and the operator and salesman
                // are fixed to '1001'.
                sourceSQL = @"
                        select 
                            card_id= A.Card_id,
                            card_no= A.Card_no,
                            card_type= A.Card_type,
                            plus_no= A.Plus_no,
                            branch_no=  A.Branch_no,
                            flow_no= A.Flow_no,
                            sale_amt= A.Sale_amt,
                            real_amt = A.real_amt - A.Return_amt,
                            sell_way = A.Sell_way,
                            oper_id = '1001',
                            oper_date=  A.Oper_date,
                            sale_man = '1001',
                            return_amt=0,
                            memo = '转换工具转PLUS会员',
                            com_flag = 0,
                            valid_days = b.valid_days,
                            begin_date=A.Start_date,
                            end_date=A.End_date,
                            return_flowno = '' ,
                            voucher_no= '' 
                            from t_rm_vip_plusflow  A with(nolock) ,t_rm_vip_plus B with(nolock)
                            where A.sell_way = 'A' and A.end_date > getdate()  and  A.memo <> '已退款'
                            AND  A.plus_no = B.plus_no AND (RTRIM(B.vip_type) = 'ALL' OR B.vip_type = A.card_type)";
            }
            else
            {
                sourceSQL = "";
            }
            if (string.IsNullOrEmpty(sourceSQL))
            {
                transHelper.ReportMessage(string.Format("{0}未完成PLUS会员转换的开发工作......", transHelper.UserSettingInfo.SourceDB.VersionName));
                return;
            }
            DataTable sourceData = null;
            try
            {
                sourceData = SourceDBHelper.ExecuteQueryAsDataTable(sourceSQL, CommandType.Text, null);
            }
            catch (Exception ex)
            {
                transHelper.ReportMessage(string.Format("转换PLUS会员。原因：查询会员信息失败，详细：{0}", ex.Message));
                return;
            }
            // Names the table t_rm_vip_plusflow before the bulk write below.
            sourceData.TableName = "t_rm_vip_plusflow";
            // Rows from sources whose version name lacks "eshop" go through TranTargetBranchNo
            // before being written.
            if (!transHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("eshop"))
            {
                transHelper.TranTargetBranchNo(sourceData, false, false);
            }
            // Writes the raw flows to the target in batches of 300 rows before any per-card
            // statement is composed.
            TargetDBHelper.BulkWriteData(sourceData, sourceData.Rows.Count, 300, SqlBulkCopyOptions.Default);
            string sql = string.Empty;
            Dictionary<string, DbParameter[]> sqlDictionary = new Dictionary<string, DbParameter[]>();
            DateTime? beginSetDate = null;
            DateTime? endSetDate = null;
            var existsPlusCards = new HashSet<string>();             //目标库已有未到期PLUS的卡
            // This map exists because the composed statements run only after the loop. A later row
            // for the same card must see the end date computed for an earlier row, since the
            // target does not have it yet.
            var batchEndDates = new Dictionary<string, object>();     //本批已组合语句的卡及其到期日
            DataTable fullPlusInfoData = null;
            DateTime now = DateTime.Now;
            // Definitions are loaded only when there are flows; with zero rows the loop below
            // never reads the table.
            if (sourceData.Rows.Count > 0)
                fullPlusInfoData = SourceDBHelper.ExecuteQueryAsDataTable("select * from t_rm_vip_plus with(nolock)", CommandType.Text, null);
            using (DbConnection conn = this.TargetDBHelper.CreateConnection())
            {
                DbTransaction transaction = null;
                try
                {
                    transHelper.ReportMessage(string.Format("开始组合PLUS会员和付款流水语句。"));
                    foreach (DataRow dr in sourceData.Rows)
                    {
                        // Rows whose plus_no has no definition are skipped here. They produce no
                        // plusinfo or payment statement, but they still reach the procedure loop
                        // further down.
                        DataRow[] drs = fullPlusInfoData.Select("plus_no='" + dr["plus_no"] + "'");
                        if (drs.Length > 0)
                        {
                            int iValidDays = SIString.TryInt(drs[0]["valid_days"]);

                            // The flow's begin date is used when it parses; otherwise the period
                            // starts now.
                            beginSetDate = SIString.TryDateTime(dr["begin_date"]);

                            DateTime startDate = beginSetDate ?? DateTime.Now;
                            DateTime endDate = startDate.AddDays(iValidDays);

                            // The end is pinned to 23:59:59.997, the last value SQL Server
                            // datetime can hold before midnight. For example, valid_days 30 from
                            // day D ends at D+30, 23:59:59.997.
                            endSetDate = Convert.ToDateTime(endDate.ToString("yyyy-MM-dd") + " 23:59:59.997");
                            sql = "SELECT end_date FROM t_rm_vip_plusinfo WITH(NOLOCK) WHERE card_id = '" + EscapeSql(dr["card_id"].ToString()) + "'";
                            string cardId = SIString.TryStr(dr["card_id"]);
                            object endDateValue;
                            // Takes the end date already computed for this card in the batch, and
                            // queries the target only the first time a card is seen.
                            if (!batchEndDates.TryGetValue(cardId, out endDateValue))
                                endDateValue = TargetDBHelper.ExecuteQueryAsSingle(sql, CommandType.Text, null);
                            // No plusinfo row for the card yet, so a new one is inserted with the
                            // computed period.
                            if (endDateValue == null)
                            {
                                sql = string.Format(@"INSERT INTO t_rm_vip_plusinfo (plus_no, card_id, [start_date], end_date, tip_flag, limit_consume) 
                                    VALUES ('{0}', '{1}','{2}', '{3}', '0', '0')",
                                                            EscapeSql(SIString.TryStr(dr["plus_no"])),
                                                            EscapeSql(SIString.TryStr(dr["card_id"])),
                                                            beginSetDate,
                                                            endSetDate);
                            }
                            else
                            {
                                DateTime? eDate = SIString.TryDateTime(endDateValue);
                                // The existing PLUS has expired before this flow's begin, or its
                                // end does not parse, so plus_no, limit_consume and the end date
                                // are overwritten.
                                if (!eDate.HasValue || eDate.Value < beginSetDate) //到期日不是日期的按已到期处理
                                {
                                    sql = string.Format(@"UPDATE t_rm_vip_plusinfo SET plus_no = '{0}', limit_consume={1}, end_date = '{2}', stop_flag='0' WHERE card_id = '{3}'",
                                       EscapeSql(SIString.TryStr(dr["plus_no"])), 0, endSetDate, EscapeSql(SIString.TryStr(dr["card_id"])));
                                }
                                else
                                {
                                    // The existing PLUS is still running, so the new period is
                                    // added to its current end. For example, a current end E with
                                    // valid_days 30 gives E+30, keeping E's time of day. A card
                                    // counts as pre-existing only when this end came from the
                                    // target rather than from an earlier row in the batch.
                                    if (!batchEndDates.ContainsKey(cardId)) existsPlusCards.Add(cardId);
                                    beginSetDate = eDate;
                                    endSetDate = eDate.Value.AddDays(iValidDays);
                                    sql = string.Format(@"UPDATE t_rm_vip_plusinfo SET end_date = '{0}', stop_flag='0' WHERE card_id = '{1}'",
                                        endSetDate, EscapeSql(SIString.TryStr(dr["card_id"])));
                                }
                            }
                            batchEndDates[cardId] = endSetDate;
                            // Keying by statement text drops identical statements, such as a
                            // second identical update for the same card.
                            sqlDictionary[sql] = null;

                            //生成PLUS会员付款流水
                            transHelper.ReportMessage(string.Format("开始PLUS付款流水。"));

                            // One payment row per flow with flow_id 1 and RMB as pay method.
                            // oper_date is the conversion time, not the purchase time.
                            sql = string.Format(@"INSERT INTO t_rm_payflow(flow_no, flow_id, branch_no, sell_way, sale_amount, pay_amount, pay_way,  pay_card,coin_no, coin_rate, card_id, 
                                        card_no, oper_date, oper_id, sale_man, cashier_no, memo, shift_no, upcert_flag,
                                        pay_flag, com_flag, other1, checkdata)
                                        VALUES ('{0}',1, '{1}', 'A', {2}, {3},'RMB', null,'RMB', 1, null, null,'{4}','1001','1001','1001','{5}',null, '0',
                                            '0', '1', null, null)",
                                EscapeSql(SIString.TryStr(dr["flow_no"])),
                                EscapeSql(SIString.TryStr(dr["branch_no"])),
                                dr["sale_amt"],
                                dr["real_amt"],
                                now,
                                "转换工具转PLUS会员"
                               );
                            // Add throws if an identical payment statement was already composed.
                            // The catch below then reports and returns before anything in this
                            // batch runs.
                            sqlDictionary.Add(sql, null);
                        }
                    }

                    transHelper.ReportMessage(string.Format("结束 组合PLUS会员和付款流水语句。"));
                    transHelper.ReportMessage(string.Format("开始 PLUS会员和付款流水转入数据库。"));
                    // All plusinfo and payment statements go to the target in one call after the
                    // loop, so nothing from the loop is written before this point.
                    TargetDBHelper.ExecuteNonQuery(sqlDictionary, CommandTimeout);
                    transHelper.ReportMessage(string.Format("结束 PLUS会员和付款流水转入数据库。"));

                    //送优惠券和自动升级会员等级。
                    transHelper.ReportMessage(string.Format("开始 组合PLUS会员 送券和自动升级会员等级语句。"));
                    // A fresh dictionary, so the procedure batch does not repeat the statements
                    // already executed.
                    sqlDictionary = new Dictionary<string, DbParameter[]>();
                    foreach (DataRow dr in sourceData.Rows)
                    {
                        // Runs for every source row, including rows skipped above for lacking a
                        // definition.
                        sql = string.Format("EXEC pr_vip_plus_run '{0}', '{1}','{2}'", EscapeSql(SIString.TryStr(dr["plus_no"])), EscapeSql(SIString.TryStr(dr["card_id"])), "1001");
                        sqlDictionary[sql] = null; //同卡同PLUS的续费行只执行一次
                        if (!existsPlusCards.Contains(SIString.TryStr(dr["card_id"]))) //历史有，没必要做升级
                        {
                            sql = string.Format("EXEC pr_plus_upgrade_run '{0}', '{1}'", EscapeSql(SIString.TryStr(dr["card_id"])), EscapeSql(SIString.TryStr(dr["plus_no"])));
                            sqlDictionary[sql] = null;
                        }
                    }
                    transHelper.ReportMessage(string.Format("结束 组合PLUS会员 送券和自动升级会员等级语句。"));
                    transHelper.ReportMessage(string.Format("开始 PLUS会员和付款流水转入数据库。"));
                    TargetDBHelper.ExecuteNonQuery(sqlDictionary, CommandTimeout);
                    transHelper.ReportMessage(string.Format("转换PLUS会员成功。"));
                }
                catch (Exception ex)
                {
                    if (transaction != null) transaction.Rollback();
                    transHelper.ReportMessage(string.Format("转换会员余额与积分失败。原因：生成会员余额与积分流水失败，详细：{0}", ex.Message));

                    return;
                }
            }
        }
        #endregion

        #region 获取数据库版本号

        public string GetSourceVersion()
        {
            return GetVersion(SourceDBHelper);
        }

        public string GetTargetVersion()
        {
            return GetVersion(TargetDBHelper);
        }

        /// <summary>
        /// Reads DataBase_Version and returns the second space-separated token, e.g. "X Y" yields
        /// "Y". A null result or a value with fewer than two tokens throws inside the try and
        /// yields "".
        /// </summary>
        private string GetVersion(IHelper helper)
        {
            string sql = " select sys_var_value from t_sys_system where sys_var_id ='DataBase_Version'";
            object versionValue = helper.ExecuteQueryAsSingle(sql, CommandType.Text, new List<DbParameter>());

            try
            {
                string[] strArr = versionValue.ToString().Split(' ');
                return strArr[1];
            }
            catch
            {
                return "";
            }
        }

        #endregion

        #region 取“系统变量”库里的数据库的值

        /// <summary>
        /// 取源数据库 系统变量 值,找不到的话 就取 “”
        /// </summary>
        public string GetSourceSysValue(string key)
        {
            return GetSystemValue(SourceDBHelper, key);
        }

        /// <summary>
        /// 取目的数据库 系统变量 值，找不到的话 就取 “”
        /// </summary>
        public string GetTargetSysValue(string key)
        {
            return GetSystemValue(TargetDBHelper, key);
        }

        /// <summary>
        /// Looks up a system variable with a parameterized key; a null key is sent as an empty
        /// string. Results that are not strings, such as null or DBNull, and any exception all
        /// yield "". Other values are returned trimmed.
        /// </summary>
        private string GetSystemValue(IHelper helper, string key)
        {
            try
            {
                string sql = " select sys_var_value from t_sys_system where sys_var_id = @key ";
                object sysVarValue = helper.ExecuteQueryAsSingle(sql, CommandType.Text, new List<DbParameter>() { new SqlParameter("@key", key ?? string.Empty) });
                string value = string.Empty;

                if (sysVarValue != null && sysVarValue is String)
                {
                    value = (string)sysVarValue;
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    value = "";
                }
                return value.Trim();
            }
            catch
            {
                return "";
            }
        }

        #endregion

        /// <summary>
        /// Runs one transfer per data type flagged both IsHistoryData and IsTrans, in the
        /// dictionary's enumeration order. Names not listed in the switch are ignored.
        /// </summary>
        public void TransferHistoryData(ITransHelper transHelper)
        {
            var hisList = transHelper.TrasDataTypeList.Values.Where(d => d.IsHistoryData && d.IsTrans).ToList();
            foreach (var his in hisList)
            {
                switch (his.Name)
                {
                    case "历史分店仓库":
                        TransferHistoryBranch(transHelper);
                        break;
                    case "历史收银流水":
                        TransferHistoryCash(transHelper);
                        break;
                    case "历史销售流水":
                        TransferHistorySale(transHelper);
                        break;
                    case "历史供应商/客户":
                        TransferHistorySupplier(transHelper);
                        break;
                    case "历史会员储值流水":
                        TransferHistoryVipAmount(transHelper);
                        break;
                    case "历史会员积分流水":
                        TransferHistoryVipScore(transHelper);
                        break;
                }
            }
        }
        /// <summary>
        /// Bulk-copies member score flows into t_rm_vip_acclist_his. Three groups of source version
        /// names are routed to dedicated methods. Every other version uses the generic copy below,
        /// built from the source table's schema.
        /// </summary>
        private void TransferHistoryVipScore(ITransHelper transHelper)
        {
            transHelper.ReportMessage(string.Format("开始导入历史会员积分流水数据。"));
            var config = Singleton<Config>.Instance;
            var srcTableName = "t_rm_vip_acclist";
            // Cut-off is now minus the configured day count, keeping the current time of day; e.g.
            // 90 days reaches back exactly 90 × 24 hours.
            DateTime limitDay = DateTime.Now.AddDays(-config.TransferMemberScoreHistoryDays);
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商慧7") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposepro"))
            {
                TransferHistoryVipScoreSY(transHelper);
                return;
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8"))
            {
                TransferHistoryVipScoreZM(transHelper);
                return;
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8"))
            {
                TransferHistoryVipScoreBLD8(transHelper);
                return;
            }
            var helper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
            // SingleOrDefault yields null when no table matches the name and throws when more than
            // one matches ignoring case.
            var table = helper.Tables.Where(t => t.TableName.Equals(srcTableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            // String columns are right-trimmed and aliased in lower case, other columns are just
            // bracketed. For example, Card_ID as string and ope_date as datetime give
            // "RTRIM([Card_ID]) AS card_id, [ope_date]".
            var columns = table.Columns.Select(c => c.CSharpType.Equals("string", StringComparison.CurrentCultureIgnoreCase) ? "RTRIM([" + c.ColumnName + "]) AS " + c.ColumnName.ToLower() : "[" + c.ColumnName.ToLower() + "]").Aggregate((s1, s2) => s1 + ", " + s2);
            // The second condition is "1=1" when IsTransferMemberHistoryFlowAll is set, so every
            // row is copied, and "1=0" otherwise, so only rows on or after the cut-off are copied.
            DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(
                string.Format("SELECT {0} FROM {1} WHERE [ope_date] >= @oper_date or {2}", columns, srcTableName, config.IsTransferMemberHistoryFlowAll ? "1=1" : "1=0"), CommandType.Text, new List<DbParameter>()
                {
                    new SqlParameter("@oper_date",limitDay){SqlDbType = SqlDbType.DateTime}
                });
            // Rows are written to the same table name with "_his" appended, after
            // FillMissingColumns has processed the table.
            dt.TableName = string.Format("{0}_his", srcTableName);
            FillMissingColumns(dt);
            // KeepIdentity keeps source identity values, KeepNulls keeps NULLs instead of applying
            // target defaults, and TableLock takes a bulk-update lock for the copy.
            TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 60000, SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Same routing and generic copy as the score transfer, for t_rm_vip_savelist with its own
        /// day setting. Unlike scores, the generic path is always limited to the cut-off.
        /// </summary>
        private void TransferHistoryVipAmount(ITransHelper transHelper)
        {
            transHelper.ReportMessage(string.Format("开始导入历史会员储值流水数据。"));
            var config = Singleton<Config>.Instance;
            var srcTableName = "t_rm_vip_savelist";
            DateTime limitDay = DateTime.Now.AddDays(-config.TransferMemberAmountHistoryDays);
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商慧7") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposepro"))
            {
                TransferHistoryVipAmountSY(transHelper);
                return;
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8"))
            {
                TransferHistoryVipAmountZM(transHelper);
                return;
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8"))
            {
                TransferHistoryVipAmountBLD8(transHelper);
                return;
            }
            var helper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
            var table = helper.Tables.Where(t => t.TableName.Equals(srcTableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            var columns = table.Columns.Select(c => c.CSharpType.Equals("string", StringComparison.CurrentCultureIgnoreCase) ? "RTRIM([" + c.ColumnName + "]) AS " + c.ColumnName.ToLower() : "[" + c.ColumnName.ToLower() + "]").Aggregate((s1, s2) => s1 + ", " + s2);
            DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(
                string.Format("SELECT {0} FROM {1} WHERE [ope_date] >= @oper_date", columns, srcTableName), CommandType.Text, new List<DbParameter>()
                {
                    new SqlParameter("@oper_date",limitDay){SqlDbType = SqlDbType.DateTime}
                });
            dt.TableName = string.Format("{0}_his", srcTableName);
            FillMissingColumns(dt);
            TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 60000, SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Copies receivable and payable flows from t_fm_recpay_flow into its "_his" table with no
        /// version routing. Rows are filtered on oper_date rather than ope_date, against the
        /// customer history day setting.
        /// </summary>
        private void TransferHistorySupplier(ITransHelper transHelper)
        {
            transHelper.ReportMessage(string.Format("开始导入账款数据。"));
            var config = Singleton<Config>.Instance;
            var srcTableName = "t_fm_recpay_flow";
            DateTime limitDay = DateTime.Now.AddDays(-config.TransferCustomerHistoryDays);
            var helper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
            var table = helper.Tables.Where(t => t.TableName.Equals(srcTableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            var columns = table.Columns.Select(c => c.CSharpType.Equals("string", StringComparison.CurrentCultureIgnoreCase) ? "RTRIM([" + c.ColumnName + "]) AS " + c.ColumnName.ToLower() : "[" + c.ColumnName.ToLower() + "]").Aggregate((s1, s2) => s1 + ", " + s2);
            DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(
                string.Format("SELECT {0} FROM {1} WHERE [oper_date] >= @oper_date", columns, srcTableName), CommandType.Text, new List<DbParameter>()
                {
                    new SqlParameter("@oper_date",limitDay){SqlDbType = SqlDbType.DateTime}
                });
            dt.TableName = string.Format("{0}_his", srcTableName);
            FillMissingColumns(dt);
            TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 60000, SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls);
        }

    }
}
