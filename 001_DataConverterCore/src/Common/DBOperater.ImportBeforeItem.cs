/*
 * Prepares a batch of rows, held in a DataTable, before it is imported into the target database.
 * It drops rows whose composite key repeats within the batch or already exists in the target, and
 * it rewrites rows of specific tables. TransSpecialImportBefor runs the table-specific steps in a
 * fixed order. Each step shown here returns at once unless tableInfo names its table, so a call
 * only changes rows through the steps that match. The steps change the passed DataTable in place,
 * read lookup data through SourceDBHelper and TargetDBHelper, and report progress or failures
 * through the ITransHelper. The brand step also bulk-writes new brand rows directly into the
 * target.
 */
using DataConverter.Core.DBHelper;
using DataConverter.Core.Model;
using DataConverter.Core.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace DataConverter.Core.Common
{
    public partial class DBOperater
    {
        #region

        /// <summary>
        /// 清除重复的主键的数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="tableInfo"></param>
        /// <returns></returns>
        private DataTable DelTargetRepeatRows(DataTable dt, string keyColumn, TransTableInfo tableInfo)
        {
            // A blank key column name leaves nothing to query in the target, so the batch is
            // returned untouched.
            if (string.IsNullOrWhiteSpace(keyColumn))
            {
                return dt;
            }
            List<DataRow> removeRows = new List<DataRow>();
            // Leading and trailing quote, comma and plus characters are stripped from keyColumn
            // before it goes into the SELECT. Only column 0 of each returned row is collected, so
            // keyColumn is read as a single column.
            string sql = String.Format("SELECT {0} FROM {1}", keyColumn.Trim(new char[] { '\'', ',', '\'', '+' }), tableInfo.Name);
            DataTable targetDT = TargetDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
            List<string> targetKeyList = new List<string>();
            foreach (DataRow row in targetDT.Rows)
            {
                // Target values are kept exactly as returned, while the source keys built below
                // are trimmed before they are compared.
                targetKeyList.Add(row[0].ToString());
            }
            {
                string rowKey = string.Empty;
                foreach (DataRow row in dt.Rows)
                {
                    rowKey = string.Empty;

                    //获取源表主键列
                    foreach (TransColumnInfo columnInfo in tableInfo.KeyColumnList.Values)
                    {
                        // The source key is the trimmed value of every key column joined by
                        // commas. For example, item_no ' 001 ' gives '001', and the keys (A, 1)
                        // give 'A,1'. A row is dropped only when this string equals a target value
                        // exactly.
                        rowKey += String.Format("{0},", row[columnInfo.Name].ToString().Trim());
                    }
                    rowKey = rowKey.TrimEnd(',');
                    if (targetKeyList.Contains(rowKey))
                    {
                        removeRows.Add(row);
                    }
                }
                // Rows are removed after the scan because removing from dt.Rows while enumerating
                // it throws InvalidOperationException.
                foreach (DataRow row in removeRows)
                {
                    dt.Rows.Remove(row);
                }
                return dt;
            }
        }

        /// <summary>
        /// 清除重复的主键的数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="tableInfo"></param>
        /// <returns></returns>
        private DataTable DelSourceRepeatRows(DataTable dt, TransTableInfo tableInfo)
        {
            // Without key columns there is nothing to compare, so all rows are kept.
            if (tableInfo.KeyColumnList.Count == 0)
            {
                return dt;
            }
            List<DataRow> removeRows = new List<DataRow>();
            List<string> keyList = new List<string>();
            string rowKey = string.Empty;
            foreach (DataRow row in dt.Rows)
            {
                rowKey = string.Empty;
                foreach (TransColumnInfo columnInfo in tableInfo.KeyColumnList.Values)
                {
                    rowKey += String.Format("{0},", row[columnInfo.Name].ToString().Trim());
                }
                rowKey = rowKey.TrimEnd(',');
                // The first row with a given key is kept and every later row with the same key is
                // dropped. For example, keys 'A,1', 'B,2', 'A,1' leave only the first two rows.
                if (keyList.Contains(rowKey))
                {
                    removeRows.Add(row);
                }
                else
                {
                    keyList.Add(rowKey);
                }
            }
            // Removal waits until the enumeration of dt.Rows has finished, for the same reason as
            // in the target check.
            foreach (DataRow row in removeRows)
            {
                dt.Rows.Remove(row);
            }
            return dt;
        }

        /// <summary>
        /// 清除重复的主键的数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="tableInfo"></param>
        /// <returns></returns>
        private DataTable DelSourceRepeatRows(ITransHelper transHelper, DataTable dt, TransTableInfo tableInfo)
        {
            // Performs the same in-batch deduplication as the two-argument overload, and also logs
            // one line for each dropped row.
            if (tableInfo.KeyColumnList.Count == 0)
            {
                return dt;
            }
            List<string> repeatRows = new List<string>();
            List<DataRow> removeRows = new List<DataRow>();
            List<string> keyList = new List<string>();
            string rowKey = string.Empty;
            foreach (DataRow row in dt.Rows)
            {
                rowKey = string.Empty;
                foreach (TransColumnInfo columnInfo in tableInfo.KeyColumnList.Values)
                {
                    rowKey += String.Format("{0},", row[columnInfo.Name].ToString().Trim());
                }
                rowKey = rowKey.TrimEnd(',');
                if (keyList.Contains(rowKey))
                {
                    // A key that appears three times is recorded twice here, so it is logged
                    // twice.
                    repeatRows.Add(rowKey);
                    removeRows.Add(row);
                }
                else
                {
                    keyList.Add(rowKey);
                }
            }
            // Each recorded duplicate key is reported through ReportLog before the rows are
            // removed.
            repeatRows.ForEach(a =>
            {
                transHelper.ReportLog(String.Format("清除源库中重复的主键（{0}）", a));
            });
            foreach (DataRow row in removeRows)
            {
                dt.Rows.Remove(row);
            }
            return dt;
        }
        #endregion

        /// <summary>
        /// 导入之前做特殊处理
        /// </summary>
        /// <param name="transHelper"></param>
        /// <param name="dt"></param>
        /// <param name="tableInfo"></param>
        /// <returns></returns>
        private void TransSpecialImportBefor(ITransHelper transHelper, DataTable dt, TransTableInfo tableInfo)
        {
            // For t_bd_item_info the order matters. TransSpecialItem normalizes rows before
            // TransSpecialItemBrand copies parent rows into generated subcode rows, so those
            // copies inherit the normalized flags, cycles and status.
            TransSpecialItem(transHelper, dt, tableInfo);
            TransSpecialItemCls(transHelper, dt, tableInfo);
            TransSpecialItemBrand(transHelper, dt, tableInfo);
            TransSpecialItemCombsplit(transHelper, dt, tableInfo);
            TransSpecialSupcust(transHelper, dt, tableInfo);
            TransSpecialCust(transHelper, dt, tableInfo);
            TransSpecialSupcustItem(transHelper, dt, tableInfo);//供应商往来帐转换往来料号中的关联供应商信息
            #region VIP
            TransSpecialVipInfoImportBefore(transHelper, dt, tableInfo);
            #endregion
            //下店协议特殊处理
            TransSpecialForBranch(transHelper, dt, tableInfo);
        }

        #region 商品特殊处理
        /// <summary>
        /// 供应商标志D、E统一为A，空值设为A；商品图片路径置空；订货、销售周期置0；
        /// 采购规格、包装比例为空或小于0时设为1；状态置为1；
        /// 优惠套餐成分商品的combine_sta和item_stock设置为0
        /// </summary>
        /// <param name="transHelper"></param>
        /// <param name="paradt"></param>
        /// <param name="tableInfo"></param>
        private void TransSpecialItem(ITransHelper transHelper, DataTable paradt, TransTableInfo tableInfo)
        {
            // The table name check ignores case. A table not marked IsTrans is left unchanged.
            if (tableInfo.Name.ToLower() != "t_bd_item_info")
            {
                return;
            }
            if (!tableInfo.IsTrans)
            {
                return;
            }
            // Every column step below shares this try, and its catch is empty. The first
            // exception, such as a value Convert.ToDecimal cannot parse, skips the remaining
            // column steps without any report, while rows already changed keep their changes.
            try
            {
                //供应商标志修改成统一 A -> item_sup_flag
                if (paradt.Columns.Contains("item_sup_flag"))
                {
                    foreach (DataRow dr in paradt.Rows)
                    {
                        // Null or blank flags become A and skip the D/E check.
                        if (dr["item_sup_flag"] == DBNull.Value || string.IsNullOrWhiteSpace(dr["item_sup_flag"].ToString()))
                        {
                            dr["item_sup_flag"] = "A";
                            continue;
                        }
                        string mergedFlags = "D,E";//品牌、属性等标识码
                        // Only flags exactly equal to D or E, without trimming, are folded into A.
                        // Any other value is kept.
                        if (mergedFlags.Split(',').Contains(dr["item_sup_flag"].ToString()))
                        {
                            dr["item_sup_flag"] = "A";
                        }
                    }
                }
                //商品图片路径统一置为空
                if (paradt.Columns.Contains("item_picture"))
                {
                    foreach (DataRow dr in paradt.Rows)
                    {
                        dr["item_picture"] = "";
                    }
                }
                // po_cycle and so_cycle are overwritten with 0 on every row, whatever the source
                // held.
                if (paradt.Columns.Contains("po_cycle"))
                {
                    foreach (DataRow dr in paradt.Rows)
                    {
                        dr["po_cycle"] = 0;
                    }
                }
                if (paradt.Columns.Contains("so_cycle"))
                {
                    foreach (DataRow dr in paradt.Rows)
                    {
                        dr["so_cycle"] = 0;
                    }
                }
                if (paradt.Columns.Contains("purchase_spec"))
                {
                    foreach (DataRow dr in paradt.Rows)
                    {
                        // A null or blank purchase_spec becomes 1, and so does a negative number.
                        // Zero and positive values stay: '-2' gives '1', '0' stays '0', '' gives
                        // '1'.
                        if (dr["purchase_spec"] != DBNull.Value && !string.IsNullOrWhiteSpace(dr["purchase_spec"].ToString()))
                        {
                            if (Convert.ToDecimal(dr["purchase_spec"].ToString().Trim()) < 0)
                            {
                                dr["purchase_spec"] = "1";
                            }
                        }
                        else
                        {
                            dr["purchase_spec"] = "1";
                        }
                    }
                }
                if (paradt.Columns.Contains("package_ratio"))
                {
                    foreach (DataRow dr in paradt.Rows)
                    {
                        // package_ratio follows the same rule as purchase_spec.
                        if (dr["package_ratio"] != DBNull.Value && !string.IsNullOrWhiteSpace(dr["package_ratio"].ToString()))
                        {
                            if (Convert.ToDecimal(dr["package_ratio"].ToString().Trim()) < 0)
                            {
                                dr["package_ratio"] = "1";
                            }
                        }
                        else
                        {
                            dr["package_ratio"] = "1";
                        }
                    }
                }
                // status is forced to 1 on every row.
                if (paradt.Columns.Contains("status"))
                {
                    foreach (DataRow dr in paradt.Rows)
                    {
                        dr["status"] = "1";
                    }
                }

            }
            catch (Exception)
            {
            }
            //优惠套餐成分商品的combine_sta和item_stock设置为0
            {
                string sql = string.Empty;
                try
                {

                    List<string> ItemNoList = new List<string>();
                    // Selects from the source the trimmed item numbers used as components of any
                    // combination whose parent item has combine_sta '6'.
                    sql = "select distinct rtrim(ltrim(item_no)) as item_no from t_bd_item_combsplit where comb_item_no in(\r\n                                     select item_no from t_bd_item_info where combine_sta='6')";
                    DataTable combinfo = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
                    // The component numbers are trimmed by the SQL and the batch value is trimmed
                    // at the check, so padding on either side does not prevent a match.
                    combinfo.Rows.Cast<DataRow>().ToList().ForEach(r => { ItemNoList.Add(r["item_no"].ToString()); });

                    // The item_no, combine_sta and item_stock columns are read and written
                    // directly. Any exception from the query or this loop is caught below and
                    // reported together with the SQL text.
                    foreach (DataRow dr in paradt.Rows)
                    {
                        if (dr["item_no"] != DBNull.Value)
                        {
                            if (ItemNoList.Contains(dr["item_no"].ToString().Trim()))
                            {
                                dr["combine_sta"] = "0";
                                dr["item_stock"] = "0";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("原库执行不了{0}：原因：{1}", sql, ex.Message));
                }
            }
        }

        /// <summary>
        /// 商品类别的父id和完善第三级商品类别
        /// </summary>
        /// <param name="transHelper"></param>
        /// <param name="paradt"></param>
        /// <param name="tableInfo"></param>
        private void TransSpecialItemCls(ITransHelper transHelper, DataTable paradt, TransTableInfo tableInfo)
        {
            if (tableInfo.Name.ToLower() != "t_bd_item_cls")
            {
                return;
            }
            if (!tableInfo.IsTrans)
            {
                return;
            }

            try
            {
                // fullItemCls collects missing ancestor codes, each only once, so one synthetic
                // row is added per code even when several children need it.
                List<string> fullItemCls = new List<string>();
                if (paradt.Columns.Contains("cls_parent"))
                {
                    foreach (DataRow dr in paradt.Rows)
                    {
                        // Only rows with a null or blank cls_parent get a derived parent. Rows
                        // that already have one are left as they are.
                        if (dr["cls_parent"] == DBNull.Value || string.IsNullOrWhiteSpace(dr["cls_parent"].ToString()))
                        {
                            //如果parent为空，4位类别编码的父id为前两位，6位类别编码的父id为前四位
                            if (dr["item_clsno"] != DBNull.Value)
                            {
                                var itemClsno = dr["item_clsno"].ToString();
                                // The parent comes from the trimmed code length. A 4-character
                                // code takes its first 2 characters and a 6-character code takes
                                // its first 4. Codes of any other length keep a blank parent.
                                if (itemClsno.Trim().Length == 4)
                                {
                                    dr["cls_parent"] = itemClsno.Substring(0, 2);
                                    // The check compares against the stored item_clsno values of
                                    // the batch exactly, so a code is queued only when no batch
                                    // row already has it.
                                    if (!paradt.AsEnumerable().Any(e1 => e1.Field<string>("item_clsno") == dr["cls_parent"].ToString()))//第一级
                                    {
                                        if (!fullItemCls.Contains(dr["cls_parent"].ToString()))
                                        {
                                            fullItemCls.Add(dr["cls_parent"].ToString());
                                        }
                                    }
                                }
                                if (itemClsno.Trim().Length == 6)
                                {
                                    dr["cls_parent"] = itemClsno.Substring(0, 4);
                                    // Example: '010203', with neither '0102' nor '01' in the
                                    // batch, gets parent '0102' and queues both '0102' and '01'.
                                    if (!paradt.AsEnumerable().Any(e1 => e1.Field<string>("item_clsno") == dr["cls_parent"].ToString()))//第二级
                                    {
                                        if (!fullItemCls.Contains(dr["cls_parent"].ToString()))
                                        {
                                            fullItemCls.Add(dr["cls_parent"].ToString());
                                        }
                                    }
                                    if (!paradt.AsEnumerable().Any(e1 => e1.Field<string>("item_clsno") == itemClsno.Substring(0, 2)))//第一级
                                    {
                                        if (!fullItemCls.Contains(itemClsno.Substring(0, 2)))
                                        {
                                            fullItemCls.Add(itemClsno.Substring(0, 2));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (fullItemCls.Count > 0)
                    {
                        // The row with the smallest item_clsno greater than '0', in string order,
                        // is the template for every added row. If no row qualifies, the access
                        // below throws and the catch reports it.
                        DataRow row = paradt.Select("item_clsno > '0'", "item_clsno").FirstOrDefault();
                        foreach (string clsno in fullItemCls)
                        {
                            DataRow newRow = paradt.NewRow();
                            // Cloning ItemArray fills the new row with the template's values. Any
                            // column not overwritten next keeps the template's value, including
                            // cls_parent for a 2-character code.
                            newRow.ItemArray = row.ItemArray.Clone() as object[];
                            newRow["item_clsno"] = clsno;
                            newRow["item_clsname"] = "自动添加";
                            // A longer code drops its last two characters to get its parent, so
                            // '0102' gets parent '01'.
                            if (clsno.Length > 2)
                            {
                                newRow["cls_parent"] = clsno.Substring(0, clsno.Length - 2);
                            }
                            // Rows are added only after the scan, so the Any checks above saw only
                            // the original batch, and fullItemCls did the deduplication.
                            paradt.Rows.Add(newRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                transHelper.ReportMessage(string.Format("商品类别特殊处理失败，原因：{0}", ex.Message));
            }
        }

        /// <summary>
        /// 混售商品的成分商品数量设置为1
        /// </summary>
        /// <param name="transHelper"></param>
        /// <param name="paradt"></param>
        /// <param name="tableInfo"></param>
        private void TransSpecialItemCombsplit(ITransHelper transHelper, DataTable paradt, TransTableInfo tableInfo)
        {
            // Applies only to transferable t_bd_item_combsplit rows, and only when the target
            // database version name contains the given marker.
            if (tableInfo.Name.ToLower() != "t_bd_item_combsplit")
            {
                return;
            }
            if (!tableInfo.IsTrans)
            {
                return;
            }
            if (!transHelper.UserSettingInfo.TargetDB.VersionName.Contains("eWeight5"))//存储过程生成数据库版本不一样
            {
                return;
            }
            string sql;
            try
            {
                List<string> ItemNoList = new List<string>();
                // Source items with combine_sta '6' are loaded once. Every batch row whose trimmed
                // comb_item_no is among them gets item_qty 1, and other rows keep their quantity.
                sql = "select distinct rtrim(ltrim(item_no)) as item_no from t_bd_item_info where combine_sta='6'";
                DataTable combinfo = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
                combinfo.Rows.Cast<DataRow>().ToList().ForEach(r => { ItemNoList.Add(r["item_no"].ToString()); });

                foreach (DataRow dr in paradt.Rows)
                {
                    if (dr["comb_item_no"] != DBNull.Value)
                    {
                        if (ItemNoList.Contains(dr["comb_item_no"].ToString().Trim()))
                        {
                            dr["item_qty"] = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                transHelper.ReportMessage(string.Format("混售商品成分特殊处理失败，原因：{0}", ex.Message));
            }
        }

        /// <summary>
        /// 导入编码里的品牌，并处理关联关系
        /// 导入品牌代码长度必须为2位
        /// </summary>
        /// <param name="transHelper"></param>
        /// <param name="paradt"></param>
        /// <param name="tableInfo"></param>
        private void TransSpecialItemBrand(ITransHelper transHelper, DataTable paradt, TransTableInfo tableInfo)
        {
            if (tableInfo.Name.ToLower() != "t_bd_item_info")
            {
                return;
            }
            if (!tableInfo.IsTrans)
            {
                return;
            }
            // Sources whose version name contains any of these markers skip brand import entirely.
            // XNVersionConfig.SourceVersionName is checked in addition to the user settings.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("智百威"))
            {
                return;
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("佳为"))
            {
                return;
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4"))
            {
                return;
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝"))
            {
                return;
            }
            if (XNVersionConfig.SourceVersionName.Contains("孕婴童3") || XNVersionConfig.SourceVersionName.Contains("孕婴童专业版") || XNVersionConfig.SourceVersionName.Contains("专卖10"))
            {
                return;
            }
            transHelper.ReportMessage(string.Format("开始导入编码表中的品牌信息......"));
            string sql = string.Empty;
            try
            {
                sql = string.Empty;
                // The source query depends on the schema. When object_id yields NULL, the brand
                // table is absent and codes come from t_bd_base_code rows of type 'PP'. Otherwise
                // syscolumns decides whether item_brandno or item_brand holds the code. Each query
                // trims and uppercases the code into item_brand.
                if (SourceDBHelper.ExecuteQueryAsSingle(" select object_id('t_bd_item_brand')", CommandType.Text, null) == DBNull.Value)
                {
                    sql = "select  upper(LTRIM(RTRIM(code_id))) as item_brand,code_name as item_brandname from t_bd_base_code with(nolock) where type_no='PP' ";
                }
                else if (SourceDBHelper.ExecuteQueryAsSingle(" select 1 from syscolumns where object_name(id) = 't_bd_item_brand' and name = 'item_brandno' ", CommandType.Text, null) != null)
                {
                    sql = "select upper(LTRIM(RTRIM(item_brandno))) as item_brand,item_brandname as item_brandname from t_bd_item_brand with(nolock) ";
                }
                else
                {
                    sql = "select upper(LTRIM(RTRIM(item_brand))) as item_brand,item_brandname as item_brandname from t_bd_item_brand with(nolock) ";
                }
                DataTable paratable = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                // Target codes are trimmed by the SQL. targetbrand compares them case-sensitively,
                // while the generated-code check below ignores case.
                sql = "select LTRIM(RTRIM(item_brand)) as item_brand from t_bd_item_brand";
                DataTable targettable = TargetDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
                List<string> targetbrand = targettable.Rows.Cast<DataRow>().Select(row => row.Field<string>("item_brand")).ToList();
                List<DataRow> removerow = new List<DataRow>();

                // Maps an old trimmed code, ignoring case, to its generated 2-character code, and
                // item rows are rewritten through it later. Add throws when an old code repeats in
                // the source; the outer catch then reports it and no brand is written.
                Dictionary<string, string> ReplceOldNewList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                #region 如果品牌代码长度不是2，替换成自动生成的2位品牌代码
                // Renumbering runs only when at least one source code is not exactly 2 characters
                // long. Codes of length 2 are kept and every other code gets a new one.
                if (paratable.Rows.OfType<DataRow>().Any(p => p["item_brand"].ToString().Trim().Length != 2))
                {
                    // index is shared across all rows, so candidates are tried in the order 01,
                    // 02, 03, and so on, and a number once passed is never tried again for a later
                    // row.
                    int index = 1;
                    //首先获取商品资料所有的品牌代码
                    paratable.Rows.OfType<DataRow>().ToList().ForEach(row =>
                    {
                        if (row["item_brand"].ToString().Trim().Length == 2) return; //两位的品牌代码不替换
                        while (true)
                        {
                            //生成两位序号当品牌代码
                            string newitembrand = index.ToString("d2");
                            index++;//index 如果所有生成数据都被用过 索引将不在起作用
                            // A candidate is skipped if any target brand or any source brand
                            // already uses it, ignoring case. Because each new code is written
                            // back into paratable, later rows see it as taken. Example: with
                            // source codes 'ABC' and '01' and target code '02', 'ABC' becomes
                            // '03'.
                            if (targettable.Rows.OfType<DataRow>().Any(p => p["item_brand"].ToString().Equals(newitembrand, StringComparison.OrdinalIgnoreCase)))//该品牌已经被使用，直接跳过
                            {
                                continue;
                            }
                            else
                            {
                                if (paratable.Rows.OfType<DataRow>().Any(p => p["item_brand"].ToString().Equals(newitembrand, StringComparison.OrdinalIgnoreCase)))//源库品牌已使用，跳过
                                {
                                    continue;
                                }
                                ReplceOldNewList.Add(row["item_brand"].ToString().Trim(), newitembrand);
                                row["item_brand"] = newitembrand; //品牌表也写新代码
                                break;
                            }
                        }
                    });
                }
                #endregion
                // After renumbering, source brands whose trimmed code already exists in the target
                // are dropped, so only new brands are written.
                foreach (DataRow row in paratable.Rows)
                {
                    if (targetbrand.Contains(row["item_brand"].ToString().Trim()))
                    {
                        removerow.Add(row);
                    }
                }
                foreach (DataRow row in removerow)
                {
                    paratable.Rows.Remove(row);
                }
                #region 部分xn_version会出现子编码中含有母商品没有的颜色和尺码-母商品主商品资料不导入
                {
                    // typeclsno maps each trimmed class code to its row, with the first occurrence
                    // winning, so type_id can be looked up per item class.
                    Dictionary<string, DataRow> typeclsno = new Dictionary<string, DataRow>();
                    DataTable typesubcodetable = null;
                    List<DataRow> subcodelist = new List<DataRow>();
                    {
                        // The lookups are loaded only under the same version-name condition that
                        // guards their use below, so typesubcodetable is filled whenever the
                        // expansion reads it.
                        if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童"))
                        {
                            DataTable clstable = SourceDBHelper.ExecuteQueryAsDataTable("select distinct LTRIM(RTRIM(item_clsno)) as item_clsno,LTRIM(RTRIM(type_id)) as [type_id] from t_bd_item_cls", CommandType.Text, null);
                            foreach (DataRow row in clstable.Rows)
                            {
                                if (row["item_clsno"] != DBNull.Value)
                                {
                                    if (!typeclsno.ContainsKey(row["item_clsno"].ToString()))
                                    {
                                        typeclsno.Add(row["item_clsno"].ToString(), row);
                                    }
                                }
                            }
                            typesubcodetable = SourceDBHelper.ExecuteQueryAsDataTable("select distinct LTRIM(RTRIM(item_barcode)) as item_barcode,LTRIM(RTRIM(item_no)) as item_no,LTRIM(RTRIM(color_code)) as color_code,LTRIM(RTRIM(size_code)) as size_code from t_bd_item_subcode", CommandType.Text, null);
                            // Base codes of types 'CO' and 'SI' supply the color and size names
                            // used to build the subcode item names.
                            DataTable typesubnametable = SourceDBHelper.ExecuteQueryAsDataTable("select distinct LTRIM(RTRIM(type_no)) as type_no,LTRIM(RTRIM(code_id)) as code_id,LTRIM(RTRIM(code_name)) as code_name from t_bd_base_code where type_no in('CO','SI')", CommandType.Text, null);
                            subcodelist = typesubnametable.Rows.Cast<DataRow>().ToList();
                        }
                        // The loop walks a snapshot list of the batch, because rows are appended
                        // to and removed from paradt inside it.
                        List<DataRow> orginalItemlist = paradt.Rows.Cast<DataRow>().ToList();
                        foreach (DataRow row in orginalItemlist)
                        {
                            //1）母商品资料(新品牌代码)
                            if (ReplceOldNewList.ContainsKey(row["item_brand"].ToString().Trim())) //如果该品牌品牌在原品牌资料中不存在
                            {
                                row["item_brand"] = ReplceOldNewList[row["item_brand"].ToString().Trim()]; //更换为新替换后的新品牌代码
                            }
                            //2）渠道库存标志(A -> B)
                            if (row["combine_sta"] != DBNull.Value && row["combine_sta"].ToString().Trim() == "A")
                            {
                                if (paradt.Columns.Contains("item_stock"))
                                {
                                    row["item_stock"] = "0";
                                }
                                if (paradt.Columns.Contains("stock_type"))
                                {
                                    row["stock_type"] = "B";
                                }
                            }
                            //3）母商品的是否存在子编码
                            {
                                //孕乐童的基本操作
                                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童"))
                                {
                                    // For the narrower version name, stock_type is replaced by the
                                    // class's type_id when the item's trimmed class code is known.
                                    if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童3") && row["item_clsno"] != DBNull.Value && typeclsno.ContainsKey(row["item_clsno"].ToString().Trim()))
                                    {
                                        row["stock_type"] = typeclsno[row["item_clsno"].ToString().Trim()]["type_id"];//更新库存类型
                                    }
                                    // A stock_type 'F' parent that has subcode rows is replaced by
                                    // one item row per subcode. A parent without subcodes is
                                    // imported unchanged.
                                    if (row["stock_type"] != DBNull.Value && row["stock_type"].ToString().Trim() == "F")//组合商品
                                    {
                                        IEnumerable<DataRow> itemsubrows = typesubcodetable.Rows.Cast<DataRow>().Where(p => p["item_no"].ToString().Trim() == row["item_no"].ToString().Trim());
                                        if (itemsubrows.Count() > 0)//如果子编码中有该母商品的数据 就开始特殊处理
                                        {
                                            foreach (DataRow itemSubRow in itemsubrows)
                                            {
                                                //①生成新的商品资料
                                                string subname = row["item_Name"] == DBNull.Value ? "" : row["item_Name"].ToString().Trim();
                                                // Each generated row is appended as a copy of the
                                                // parent's values. The last row is then given the
                                                // subcode barcode as item_no, the parent number as
                                                // item_subno, the color and size codes, and
                                                // stock_type B.
                                                paradt.Rows.Add(row.ItemArray);
                                                //商品条码 子编码 颜色 尺码
                                                paradt.Rows[paradt.Rows.Count - 1]["item_no"] = itemSubRow["item_barcode"];
                                                paradt.Rows[paradt.Rows.Count - 1]["item_subno"] = itemSubRow["item_no"];
                                                paradt.Rows[paradt.Rows.Count - 1]["pro_code5"] = itemSubRow["color_code"];
                                                paradt.Rows[paradt.Rows.Count - 1]["pro_code6"] = itemSubRow["size_code"];
                                                //渠道库存标识(A -> B)
                                                paradt.Rows[paradt.Rows.Count - 1]["stock_type"] = "B";
                                                //③生成商品资料名称(母商品资料+颜色名称+尺寸名称)
                                                List<DataRow> codeRows = subcodelist.Where(m => m["type_no"].ToString() == "CO" && m["code_id"].ToString() == itemSubRow["color_code"].ToString()).ToList();//颜色
                                                // subname starts again from the parent name for each
                                                // subcode and adds the first matching color name and
                                                // size name. For example, 'Tee' + 'Red' + 'XL' gives
                                                // 'TeeRedXL'; a code without a match adds nothing.
                                                if (codeRows.Count() > 0)
                                                {
                                                    subname += codeRows[0]["code_name"].ToString();
                                                }
                                                codeRows = subcodelist.Where(m => m["type_no"].ToString() == "SI" && m["code_id"].ToString() == itemSubRow["size_code"].ToString()).ToList();//尺码
                                                if (codeRows.Count() > 0)
                                                {
                                                    subname += codeRows[0]["code_name"].ToString();
                                                }
                                                // The name is cut to 60 characters before it is
                                                // written to both item_name and item_subname.
                                                if (subname.Length > 60)
                                                {
                                                    subname = subname.Substring(0, 60);
                                                }
                                                //商品名称
                                                paradt.Rows[paradt.Rows.Count - 1]["item_name"] = subname;
                                                paradt.Rows[paradt.Rows.Count - 1]["item_subname"] = subname;
                                            }
                                            // The parent is removed only after all its subcode
                                            // rows exist. Removing it from paradt does not disturb
                                            // the snapshot list being iterated.
                                            paradt.Rows.Remove(row);

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
                #region 编码表导入
                // The remaining brand rows are bulk-written to the target only after the item rows
                // have been adjusted. If anything above threw, no brand is written and the catch
                // reports the error.
                paratable.TableName = "t_bd_item_brand";
                TargetDBHelper.BulkWriteData(paratable, paratable.Rows.Count, 300, SqlBulkCopyOptions.Default);
                #endregion

                transHelper.ReportMessage(string.Format("导入编码表中的品牌信息成功。"));
            }
            catch (Exception ex)
            {
                transHelper.ReportMessage(string.Format("导入编码表中的品牌信息失败，原因：{0}", ex.Message));
                transHelper.ReportErr(ex);
            }
        }

        #endregion

        #region 往来单位资料

        /// <summary>
        /// 客户的会员等级(acc_level)转换
        /// </summary>
        /// <param name="dt"></param>
        private void TransSpecialCust(ITransHelper transHelper, DataTable dt, TransTableInfo tableInfo)
        {
            // Here the table name is compared case-sensitively, and IsTrans is not checked.
            if (tableInfo.Name != "t_bd_supcust_info")
            {
                return;
            }
            // Only sources whose version name contains one of these markers get level conversion.
            // For all other sources acc_level passes through unchanged.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8"))
            {
                string accLevel = string.Empty;
                foreach (DataRow row in dt.Rows)
                {
                    // A row is converted only when both columns exist, acc_level is not null, and
                    // supcust_flag trims to 'C'.
                    if (dt.Columns.Contains("acc_level") && row["acc_level"] != DBNull.Value
                        && dt.Columns.Contains("supcust_flag") && row["supcust_flag"] != DBNull.Value && row["supcust_flag"].ToString().Trim() == "C"
                        )
                    {
                        accLevel = Utils.Utils.GetAccLevelForCust(row["acc_level"].ToString().Trim());
                        // An empty mapping result leaves the original acc_level in place.
                        if (!string.IsNullOrEmpty(accLevel))
                        {
                            row["acc_level"] = accLevel;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
