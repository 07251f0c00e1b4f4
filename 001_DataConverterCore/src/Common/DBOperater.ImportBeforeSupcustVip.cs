/*
 * Prepares supplier/customer, supplier-item, member and branch DataTables in memory before they
 * are written to the target database. Each method returns at once unless the table name it handles
 * matches. The supplier method also writes class rows of its own: it reads region codes, area
 * classes and customer types from the source and inserts class rows into the target. It keeps the
 * old-to-new class numbers in two dictionaries, which it then uses to rewrite each row's class,
 * discount and price level. Most branches depend on substrings of the source or target version
 * name. The member method decrypts and re-encrypts stored balances, and the branch method adds a
 * warehouse row for each mapped branch that has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using DataConverter.Core.Model;
using DataConverter.Core.Utils;
using System.Data.Common;
using System.Data.SqlClient;
using DataConverter.Core.DBHelper;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using JalviNo.eShop.CloudVIpService;
using NPOI.XSSF.UserModel;

namespace DataConverter.Core.Common
{
    public partial class DBOperater
    {
        #region 特色转换表的处理（提前将datatable代码写好）
        /// <summary>
        /// Runs only for t_bd_supcust_info. The order is fixed: placeholder rows are dropped first,
        /// class rows are written to the target next, and only then are the rows in dt rewritten
        /// with the new class numbers. region_no and supcust_clsno are read and written without
        /// checking that the columns exist.
        /// </summary>
        private void TransSpecialSupcust(ITransHelper transHelper, DataTable dt, TransTableInfo tableInfo)
        {
            if (tableInfo.Name != "t_bd_supcust_info") return;
            // Rows are gathered first and removed in a second loop, because removing from dt.Rows
            // while a foreach is enumerating it would throw.
            List<DataRow> listDeleteRow = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                // Marks the placeholder rows whose number is "0" or "special" in any letter case.
                if (SIString.TryStr(dr["supcust_no"]) == "0" || SIString.TryStr(dr["supcust_no"]).ToLower() == "special")
                {
                    listDeleteRow.Add(dr);
                }
                continue;
            }
            foreach (DataRow dr in listDeleteRow)
            {
                dt.Rows.Remove(dr);
            }
            // Everything below runs only for the listed source versions; other versions keep the
            // rows as filtered above. "专卖" alone matches every 专卖 name, so the 专卖8/9/10 checks
            // further down pick a subset of these.
            if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv") &&
                !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy") &&
                !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3") &&
                !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通10") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eStore10") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商慧7") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposepro")
                ) return;
            // Region codes of type RG become supplier ('S') classes, numbered from 01 in code_id
            // order.
            string sql_select_sysRange = "select code_id,code_name from t_bd_base_code where type_no='RG' ORDER BY code_id";

            string sql_select_area = "select * from t_bd_supcust_area";
            // Reshapes source area classes into the target supplier class layout, trimming the
            // keys and marking every row as a customer class with flag 'C'.
            string sql_select_cls = "select LTRIM(RTRIM(area_clsno)) as supcust_clsno,LTRIM(RTRIM(area_clsname)) as supcust_clsname,supcust_flag='C',LTRIM(RTRIM(cls_parent)) as supcust_cls_parent, display_flag as supcust_display_flag from t_bd_area_cls";


            Dictionary<string, string> dic_sRang = new Dictionary<string, string>();
            Dictionary<string, string> dic_supcustNo_oldclsno = new Dictionary<string, string>();
            // Shared counter for new class numbers. RG codes take 01, 02, … and area classes
            // continue from the next free number, so both sets share one number space. Example:
            // three RG codes get 01–03, so the first area class gets 04. Past 99 the padded value
            // has three digits, because PadLeft never truncates.
            int i_sRange = 1;
            string key = string.Empty;
            DataTable dt_S = SourceDBHelper.ExecuteQueryAsDataTable(sql_select_sysRange, CommandType.Text, null);
            DataTable dt_S_DIC = null;
            // Area classes from t_bd_supcust_area are read only for these versions. For the others
            // dt_S_DIC stays null, so the area-class inserts and that mapping step are skipped.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖8") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv8") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3"))
            {
                dt_S_DIC = SourceDBHelper.ExecuteQueryAsDataTable(sql_select_area, CommandType.Text, null);
            }
            DataTable dt_TargetV21 = null;
            // Returns the name when a user table of that name exists and null otherwise, so a
            // non-null result means the table exists; the check runs on the source database.
            var sql_CheckTableExit = "SELECT [name] from [sysobjects] where [TYPE] = 'U' AND [NAME] = @TableName";

            var tableCountV21 = SourceDBHelper.ExecuteQueryAsSingle(sql_CheckTableExit, CommandType.Text, new List<DbParameter>()
                    {
                        TargetDBHelper.CreateParameter("@TableName",
                            "t_bd_area_cls",
                            ParameterDirection.Input)
                    });

            // When t_bd_area_cls exists, its rows are bulk-written straight into the target
            // t_bd_supcust_cls under their own numbers, without the renumbering used below.
            if (tableCountV21 != null)
            {
                dt_TargetV21 = SourceDBHelper.ExecuteQueryAsDataTable(sql_select_cls, CommandType.Text, null);
                dt_TargetV21.TableName = "t_bd_supcust_cls";

                // The top class '00' is taken out before writing; only the first matching row is
                // removed.
                DataRow[] dr_topcls = dt_TargetV21.Select("supcust_clsno='00'");
                if (dr_topcls.Length > 0) dt_TargetV21.Rows.Remove(dr_topcls[0]);
                TargetDBHelper.BulkWriteData(dt_TargetV21, dt_TargetV21.Rows.Count, 300);
            }

            // Maps each customer number, upper-cased and trimmed by the query, to its customer
            // type row holding price_type and discount. For a duplicate number the first row wins.
            Dictionary<string, DataRow> dicType2Price = new Dictionary<string, DataRow>();
            string sql_select_sys = @"select upper(LTRIM(RTRIM(s.supcust_no))) as supcust_no, LTRIM(RTRIM(y.[price_type])) as price_type,discount
                                 from t_bd_cust_type y inner join t_bd_supcust_info s on y.[type_id]=s.cust_clsno where s.supcust_flag='C'";

            var tableCount = SourceDBHelper.ExecuteQueryAsSingle(sql_CheckTableExit, CommandType.Text, new List<DbParameter>()
                    {
                        TargetDBHelper.CreateParameter("@TableName",
                            "t_bd_cust_type",
                            ParameterDirection.Input)

                    });

            if (tableCount != null)
            {
                DataTable dt_sys = SourceDBHelper.ExecuteQueryAsDataTable(sql_select_sys, CommandType.Text, null);
                foreach (DataRow dr_sys in dt_sys.Rows)
                {
                    if (!dicType2Price.ContainsKey(dr_sys["supcust_no"].ToString()))
                        dicType2Price.Add(dr_sys["supcust_no"].ToString(), dr_sys);
                }

            }

            // One target connection serves all class inserts. It is disposed in finally even when
            // an insert throws, and the exception still reaches the caller.
            var conn = TargetDBHelper.CreateConnection();
            try
            {
                foreach (DataRow dr in dt_S.Rows)
                {
                    key = dr["code_id"].ToString().Trim();
                    // A repeated code_id is inserted only once and does not use up a number.
                    if (!dic_sRang.ContainsKey(key))
                    {
                        TargetDBHelper.ExecuteNonQuery(conn, @"insert into t_bd_supcust_cls(supcust_clsno,supcust_clsname,supcust_flag,supcust_cls_parent,supcust_display_flag)
                                        values(@supcust_clsno,@supcust_clsname,'S','','1')", CommandType.Text,
                        new List<DbParameter>() 
                        {
                           TargetDBHelper.CreateParameter("@supcust_clsno",i_sRange.ToString().PadLeft(2,'0'),ParameterDirection.Input),
                           TargetDBHelper.CreateParameter("@supcust_clsname",dr["code_name"].ToString().Trim(),ParameterDirection.Input)
                        }
                                        );
                        // Maps the source code_id to its new two-digit class number; region_no
                        // values in dt are looked up here later.
                        dic_sRang.Add(key, i_sRange.ToString().PadLeft(2, '0'));
                        i_sRange++;
                    }
                }

                if (dt_S_DIC != null)
                {
                    // The first pass only assigns numbers. This lets the second pass resolve a
                    // parent class whether the parent row comes before or after its child.
                    foreach (DataRow dr in dt_S_DIC.Rows)
                    {
                        key = dr["supcust_clsno"].ToString().Trim();
                        if (!dic_supcustNo_oldclsno.ContainsKey(key))
                        {
                            dic_supcustNo_oldclsno.Add(dr["supcust_clsno"].ToString().Trim(), i_sRange.ToString().PadLeft(2, '0'));
                            i_sRange++;
                        }
                    }
                    string supcustclsno = string.Empty;
                    foreach (DataRow dr in dt_S_DIC.Rows)
                    {
                        // Every clsno got a number in the first pass, so this indexer lookup finds
                        // it. A parent that is not among the area rows becomes "", which makes the
                        // class top level.
                        key = dic_supcustNo_oldclsno[dr["supcust_clsno"].ToString().Trim()];
                        supcustclsno = dic_supcustNo_oldclsno.ContainsKey(dr["supcust_cls_parent"].ToString().Trim()) ?
                            dic_supcustNo_oldclsno[dr["supcust_cls_parent"].ToString().Trim()] : "";
                        TargetDBHelper.ExecuteNonQuery(conn, @"insert into t_bd_supcust_cls(supcust_clsno,supcust_clsname,supcust_flag,supcust_cls_parent,supcust_display_flag)
                                        values(@supcust_clsno,@supcust_clsname,'C',@supcust_cls_parent,'1')", CommandType.Text,
                            new List<DbParameter>() 
                        {
                           TargetDBHelper.CreateParameter("@supcust_clsno",key,ParameterDirection.Input),
                            TargetDBHelper.CreateParameter("@supcust_clsname",dr["supcust_clsname"].ToString().Trim(),ParameterDirection.Input),
                             TargetDBHelper.CreateParameter("@supcust_cls_parent",supcustclsno,ParameterDirection.Input)
                        }
                                        );
                    }
                }
            }
            finally
            {
                if (conn != null) conn.Dispose();
            }
            // From here on only the rows in dt are changed; nothing below writes to the database.
            string acclevel = string.Empty;
            foreach (DataRow dr in dt.Rows)
            {
                // other1 values of at most three characters are left-padded with zeros to four:
                // "7" becomes "0007" and "12" becomes "0012". Longer values are kept as they are.
                if (dt.Columns.Contains("other1") &&
                    dr["other1"] != DBNull.Value &&
                    dr["other1"].ToString().Trim().Length <= 3)
                {
                    dr["other1"] = dr["other1"].ToString().Trim().PadLeft(4, '0');
                }

                // Customer rows whose number is in the customer type map take their discount and
                // price level from that type. acc_level is replaced only when GetAccLevel returns
                // a non-empty value.
                if (dicType2Price.Keys.Count > 0 && dr["supcust_flag"] != DBNull.Value &&
                   dr["supcust_flag"].ToString().Trim() == "C" && dr["supcust_no"] != DBNull.Value &&
                   dicType2Price.ContainsKey(dr["supcust_no"].ToString().Trim()))
                {
                    dr["discount"] = dicType2Price[dr["supcust_no"].ToString().Trim()]["discount"];
                    acclevel = Utils.Utils.GetAccLevel(dicType2Price[dr["supcust_no"].ToString().Trim()]["price_type"].ToString().Trim());
                    if (!string.IsNullOrEmpty(acclevel)) dr["acc_level"] = acclevel;
                }
                else if (dt.Columns.Contains("acc_level") && dr["acc_level"] != DBNull.Value)
                {
                    acclevel = Utils.Utils.GetAccLevel(transHelper, dr["acc_level"].ToString().Trim());
                    if (!string.IsNullOrEmpty(acclevel)) dr["acc_level"] = acclevel;
                    //继续判断
                }

                // The class is chosen from region_no in this order: the RG code map, then the area
                // class map, then the raw region_no if it has at most six characters. A DBNull
                // region_no converts to "", so it takes the last case and the class becomes "". A
                // longer value that matches neither map leaves supcust_clsno unchanged.
                if (dr["region_no"] != DBNull.Value && dic_sRang.ContainsKey(dr["region_no"].ToString().Trim()))
                {
                    dr["supcust_clsno"] = dic_sRang[dr["region_no"].ToString().Trim()];
                    continue;
                }
                else if (dr["region_no"] != DBNull.Value && dic_supcustNo_oldclsno.ContainsKey(dr["region_no"].ToString().Trim()))
                {
                    dr["supcust_clsno"] = dic_supcustNo_oldclsno[dr["region_no"].ToString().Trim()];
                    continue;
                }
                else if (dr["region_no"].ToString().Trim().Length <= 6)
                {
                    dr["supcust_clsno"] = dr["region_no"].ToString().Trim();
                    continue;
                }
            }
        }


        /// <summary>
        /// Runs only for t_bd_supcust_item and the listed source versions. It copies each
        /// supplier's sale_way from the source t_bd_supcust_info onto that supplier's item rows.
        /// </summary>
        private void TransSpecialSupcustItem(ITransHelper transHelper, DataTable dt, TransTableInfo tableInfo)
        {
            if (tableInfo.Name != "t_bd_supcust_item") return;
            if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖") &&
             !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") &&
               !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8")) return;
            // The CASE keeps A, C and F and turns every other value, NULL included, into A.
            string sql_select_supcust_item = "select distinct upper(supcust_no) as supcust_no,CASE [sale_way] WHEN 'A' THEN 'A' WHEN 'C' THEN 'C' WHEN 'F' THEN 'F' ELSE 'A' END as [sale_way] from t_bd_supcust_info";
            Dictionary<string, string> dic_supcustno_saleway = new Dictionary<string, string>();
            DataTable dt_supcust_item = SourceDBHelper.ExecuteQueryAsDataTable(sql_select_supcust_item, CommandType.Text, null);
            foreach (DataRow dr in dt_supcust_item.Rows)
            {
                // DISTINCT works on the number and sale_way pair, so a number with several ways
                // keeps the first row seen.
                if (dr["supcust_no"] != DBNull.Value && !dic_supcustno_saleway.ContainsKey(dr["supcust_no"].ToString().Trim()))
                {
                    dic_supcustno_saleway.Add(dr["supcust_no"].ToString().Trim(), dr["sale_way"] == DBNull.Value ? tableInfo.ColumnList["sale_way"].DefaultValue : dr["sale_way"].ToString().Trim());
                }
            }

            foreach (DataRow dr in dt.Rows)
            {
                // Item rows whose number has no entry keep their own sale_way.
                if (dr["supcust_no"] != DBNull.Value && dic_supcustno_saleway.ContainsKey(dr["supcust_no"].ToString().Trim()))
                {
                    dr["sale_way"] = dic_supcustno_saleway[dr["supcust_no"].ToString().Trim()];
                }
            }
        }

        /// <summary>
        /// Runs the text query on the target database with an empty parameter list and returns the
        /// single value that TargetDBHelper.ExecuteQueryAsSingle gives back.
        /// </summary>
        private object ExecuteSingle(string sql)
        {
            return TargetDBHelper.ExecuteQueryAsSingle(sql, CommandType.Text, new List<DbParameter>());
        }

        /// <summary>
        /// 特色：会员信息转换导入前
        /// 1.卡类型、卡号去除空格
        /// 2.储值金额解密后重新加密，零钱包卡类型转入change_amt
        /// 3.修改操作员、卡号、生日处理
        /// </summary>
        /// <param name="transHelper"></param>
        /// <param name="dt"></param>
        /// <param name="tableInfo"></param>
        private void TransSpecialVipInfoImportBefore(ITransHelper transHelper, DataTable dt, TransTableInfo tableInfo)
        {
            if (tableInfo.Name != ("t_rm_vip_info")) return;

            List<string> modifyOpers = new List<string>();
            string strEncryResidualAmt = string.Empty;
            decimal residualAmt = 0;
            List<string> cardTypes = new List<string>();
            // For 商云/商锐 sources with the member wallet data type selected, collects the vip type
            // ids that have saving_flag '0'. Balances on cards of these types are moved into
            // change_amt below. This check uses XNVersionConfig.SourceVersionName, not the
            // UserSettingInfo name used elsewhere in the method.
            if (DataConverter.Core.Model.XNVersionConfig.SourceVersionName.Contains("商云") || DataConverter.Core.Model.XNVersionConfig.SourceVersionName.Contains("商锐"))
            {
                if (transHelper.TrasDataTypeList["会员零钱包"].IsTrans)
                {
                    cardTypes = this.SourceDBHelper.ExecuteQueryAsDataTable("select type_id=ltrim(rtrim(type_id)) from t_rm_vip_type where saving_flag='0'", System.Data.CommandType.Text, null).Rows.Cast<System.Data.DataRow>().Select<System.Data.DataRow, string>(p => p["type_id"].ToString()).ToList<string>();
                }
            }
            // For these versions the operator ids are loaded, so that modify_oper values can be
            // matched by suffix further down.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10"))
            {
                DataTable dt_Source = SourceDBHelper.ExecuteQueryAsDataTable("select oper_id from t_sys_operator", CommandType.Text, null);
                modifyOpers = dt_Source.Rows.Cast<DataRow>().Select<DataRow, string>(p => p["oper_id"].ToString()).ToList<string>();
            }
            //1.设置标志，那边还原
            if (XNVersionConfig.TargetVersionName.Contains("小牛") && !XNVersionConfig.TargetDBIsIsolate)
            {
                // For a 小牛 target that is not isolated only, the target parameter vip_upload_pos
                // is set to 0 through a new helper built from the target connection string.
                var upsql = "update t_sys_parameters set Sys_var_value=0 where Sys_var_id='vip_upload_pos'";
                IHelper targetHelper = DBFactory.GetNewDataBaseHelper(transHelper.UserSettingInfo.TargetDB.GetDBConnectString());
                targetHelper.ExecuteNonQuery(upsql, CommandType.Text, new List<DbParameter>());
            }
            dt.TableName = tableInfo.Name;
            transHelper.TranTargetBranchNo(dt, false, false);


            // change_amt is added when missing, so that wallet balances have a column to go into.
            if (!dt.Columns.Contains("change_amt")) dt.Columns.Add("change_amt", typeof(decimal));

            foreach (DataRow dr in dt.Rows)
            {
                #region 卡信息去除空格
                foreach (DataColumn dc in dt.Columns)
                {
                    // Only card_type, card_id and card_no are trimmed, and DBNull values are left
                    // alone.
                    var cardColumns = new List<string> { "card_type", "card_id", "card_no", };
                    if (cardColumns.Contains(dc.ColumnName))
                    {
                        var dcStr = dc.ColumnName;
                        if (dr[dcStr] != DBNull.Value) dr[dcStr] = dr[dcStr].ToString().Trim();
                    }
                }

                #endregion
                // residual_amt holds an encrypted balance. An empty value leaves the column
                // untouched.
                strEncryResidualAmt = dr["residual_amt"].ToString().Trim();
                residualAmt = 0;
                if (!string.IsNullOrEmpty(strEncryResidualAmt))
                {
                    // For a 小牛 source no decryption runs, so residualAmt is still 0 when it is
                    // re-encrypted below.
                    if (!XNVersionConfig.SourceVersionName.Contains("小牛"))
                    {
                        if (DataConverter.Core.Model.XNVersionConfig.SourceVersionName.Contains("爱贝"))
                        {
                            // 爱贝 balances are decrypted by IssO2OApi using "ip,port" and the
                            // database name. If the result does not parse as a decimal, TryParse
                            // leaves residualAmt at 0.
                            var decrypted = IssO2OApi.of_2019decrypt(transHelper.UserSettingInfo.SourceDB.DBIP + "," + transHelper.UserSettingInfo.SourceDB.DBPort, transHelper.UserSettingInfo.SourceDB.DBName, strEncryResidualAmt);
                            decimal.TryParse(decrypted, out residualAmt);
                        }
                        else
                        {
                            residualAmt = Utils.Utils.Decrypt(strEncryResidualAmt);
                            // A card whose type is in cardTypes gets its whole balance in
                            // change_amt and a zero balance in residual_amt. Example: a decrypted
                            // 50 on such a card gives change_amt 50 and residual_amt set to the
                            // encryption of "0".
                            if (cardTypes.Count > 0 && cardTypes.Contains(dr["card_type"].ToString().Trim()))
                            {
                                dr["change_amt"] = residualAmt;
                                residualAmt = 0;
                            }
                        }
                    }
                    // eShop4 sources keep the original encrypted text. Every other source gets the
                    // decimal re-encrypted: KLEncrypt for a 考拉 target and Encrypt for any other
                    // target.
                    if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4"))
                    {
                        if (XNVersionConfig.TargetVersionName.Contains("考拉"))
                        {
                            dr["residual_amt"] = Utils.Utils.KLEncrypt(residualAmt.ToString());
                        }
                        else
                        {
                            dr["residual_amt"] = Utils.Utils.Encrypt(residualAmt.ToString());
                        }
                    }
                }
                //处理手机号
                var strEncryPhone = dr["mobile"].ToString().Trim();
                // The trimmed mobile is written back only when it is non-empty.
                if (!string.IsNullOrEmpty(strEncryPhone))
                {
                    dr["mobile"] = strEncryPhone;
                }

                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") ||
                    transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8") ||
                    transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") ||
                    transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10"))
                {
                    // modify_oper is replaced by the first operator id, in query order, that it
                    // ends with. For example, "0011001" becomes "1001" when 1001 is the first
                    // listed id it ends with. A value still longer than six characters afterwards
                    // is cleared to "".
                    foreach (string operCot in modifyOpers)
                    {
                        if (dr["modify_oper"].ToString().Trim().EndsWith(operCot))
                        {
                            dr["modify_oper"] = operCot;
                            break;
                        }
                    }
                    if (dr["modify_oper"].ToString().Trim().Length > 6) dr["modify_oper"] = "";
                }
                else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖") ||
                   transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv") ||
                   transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") ||
                   transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3") ||
                 transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") ||
               transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy") ||
                  transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") ||
                 transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3") ||
                  transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") ||
                 transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8"))
                {
                    // For these versions an empty card_id takes the card_no value, and a birthday
                    // in the year 1900 is cleared to DBNull.
                    if (dr["card_id"] == DBNull.Value || string.IsNullOrWhiteSpace(dr["card_id"].ToString()))
                    {
                        dr["card_id"] = dr["card_no"];
                    }
                    if (dr["birthday"] != DBNull.Value)
                    {
                        if (((DateTime)dr["birthday"]).Year == 1900) dr["birthday"] = DBNull.Value;
                    }
                }
            }
            // ExportLog gets the table only after every row has been changed.
            ExportLog(dt);
        }

        /// <summary>
        /// 商业之星：会员赠送门店转仓库：添加仓库
        /// </summary>
        /// <param name="transHelper"></param>
        /// <param name="dt"></param>
        /// <param name="tableInfo"></param>
        private void TransSpecialForBranch(ITransHelper transHelper, DataTable dt, TransTableInfo tableInfo)
        {
            // Runs only for t_bd_branch_info. Branch numbers are mapped to the target first, so
            // the lookups below work on target numbers.
            if (tableInfo.Name != "t_bd_branch_info") return;
            dt.TableName = tableInfo.Name;
            transHelper.TranTargetBranchNo(dt, false, false);
            // Each map value is split on "dmc", and the part before it is the target branch
            // number; a value without "dmc" is used whole.
            foreach (var kv in XNVersionConfig.DicBranOri2BranTo)
            {
                string[] parts = kv.Value.Split(new string[] { "dmc" }, StringSplitOptions.None);
                var branchTo = parts[0];
                // A warehouse is a six-character branch_no that starts with the branch number.
                // This query is lazy and runs again each time it is used, so a warehouse added for
                // an earlier entry with the same target is seen and not added twice.
                var branchWareHouse = dt.Rows.Cast<DataRow>().Where(row =>
                row["branch_no"].ToString().Trim().StartsWith(branchTo) && row["branch_no"].ToString().Trim().Length == 6);
                // The branch row is found by its exact branch_no. If there is none, nothing is
                // added or changed for this entry.
                var branchRow = dt.Select("branch_no='" + branchTo + "'").FirstOrDefault();
                if (branchRow != null)
                {
                    if (branchWareHouse.Count() == 0)
                    {
                        // The warehouse copies every column of the branch and then overrides its
                        // own fields. Example: branch 0003 named "A" gives warehouse 000301 named
                        // "A仓库". property is 1 only when the branch is 0000 and 0 otherwise, and
                        // trade_type is always 5.
                        var warehouseRow = dt.NewRow();
                        warehouseRow.ItemArray = (branchRow.ItemArray).Clone() as object[];
                        warehouseRow["property"] = (branchTo == "0000" ? "1" : "0");
                        warehouseRow["branch_no"] = string.Format("{0}01", branchTo.Trim());
                        warehouseRow["branch_name"] = string.Format("{0}仓库", warehouseRow["branch_name"].ToString().Trim());
                        warehouseRow["property"] = (branchTo == "0000" ? "1" : "0");
                        warehouseRow["branch_clsno"] = branchRow["branch_clsno"].ToString().Trim();
                        warehouseRow["display_flag"] = branchRow["display_flag"].ToString().Trim();
                        warehouseRow["price_ratio"] = Convert.ToDecimal(branchRow["price_ratio"].ToString().Trim());
                        warehouseRow["trade_type"] = "5";
                        warehouseRow["branch_header"] = branchRow["branch_header"].ToString().Trim();
                        if (dt.Columns.Contains("price_option"))
                        {
                            // Only when the column exists: a branch with trade_type 8 gives its
                            // warehouse price_option 3, and any other branch passes on its own
                            // price_option.
                            if (branchRow["trade_type"].ToString().Trim() == "8")
                            {
                                warehouseRow["price_option"] = "3";
                            }
                            else
                            {
                                warehouseRow["price_option"] = branchRow["price_option"];
                            }
                        }
                        dt.Rows.Add(warehouseRow);
                        continue;
                    }

                    // Existing warehouses of a trade_type 8 branch are set to price_option 3.
                    if (branchRow["trade_type"].ToString().Trim() == "8" && dt.Columns.Contains("price_option"))
                    {
                        foreach (DataRow dr in branchWareHouse)
                        {
                            dr["price_option"] = "3";
                        }
                    }

                }
            }
        }

        #endregion
    }
}
