/*
 * Normalizes an imported DataTable in place before it is written to the store database. The single
 * routine below adds bookkeeping columns, then branches on an import-kind label. Each branch fills
 * blank cells with defaults, turns Chinese yes/no and mode labels into the codes the tables
 * expect, and writes a reason into ErrorMsg for rows that fail a check. Some branches read the
 * database through _dbHelper for store-wide defaults, existing category codes, per-item stock
 * settings or the highest deposit flow number used today. The caller's table object carries every
 * change and nothing is returned; row IDs are stamped last, after all kind-specific work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using EVMETOR.Core.Data;
using EVMETOR.Core;
using System.Dynamic;
using EVMETOR.Core.Data.Schema;
using System.Data.SqlClient;
using log4net;

namespace EVMETOR.DataImportSevice
{
    public partial class DataImportTooler : IDisposable
    {
        #region 工具修改的数据，例如填充默认值。矫正提交值

        /// <summary>
        /// Changes data in place according to typeName; a label no case matches only gets the
        /// common columns and row IDs. Each branch reads fixed column names, so the table must
        /// already carry the columns for its kind, or the DataRow indexer throws ArgumentException.
        /// </summary>
        private void PatchDefaultData(string typeName, DataTable data)
        {
            // A column added with a DefaultValue fills rows already in the table with that value.
            // DateTime.Now is read once here, so every row gets the same oper_date. UUID and
            // ErrorMsg are added in both branches, so the incoming table must not already hold
            // either name, or AddRange throws DuplicateNameException.
            if (!data.Columns.Contains("oper_date"))
            {
                data.Columns.AddRange(new DataColumn[] { 
                  new DataColumn("oper_date",typeof (DateTime)){AllowDBNull=false,DefaultValue=DateTime.Now},
                  new DataColumn("UUID",typeof(Guid)){AllowDBNull=true},
                  new DataColumn("ErrorMsg",typeof(String)){AllowDBNull=true}
              });
            }
            else
            {
                // The sheet already supplies oper_date, so only the two bookkeeping columns are
                // added. ErrorMsg starts as DBNull and stays so for rows that pass every check.
                data.Columns.AddRange(new DataColumn[] { 
                  new DataColumn("UUID",typeof(Guid)){AllowDBNull=true},
                  new DataColumn("ErrorMsg",typeof(String)){AllowDBNull=true}
              });
            }

            // Rows are never removed here; a failing row only gets a message in ErrorMsg, and
            // later messages in the same case usually replace earlier ones.
            switch (typeName)
            {
                case "机构仓库数据":
                    // property is added empty and nothing in this case fills it.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("property",typeof(string))
                    });
                    foreach (DataRow row in data.Rows)
                    {
                        // A blank or whitespace-only branch_header becomes the fixed code "0000";
                        // any other value is stored trimmed.
                        row["branch_header"] = row["branch_header"].ToString().Trim() == "" ? "0000" : row["branch_header"].ToString().Trim();
                    }
                    break;

                case "商品类别数据":
                    // Existing category codes are read once up front, so parent lookups in the
                    // loop do not query the database per row.
                    var dbItemClass = this._dbHelper.ExecuteQueryAsDataTable("select item_clsno from t_bd_item_cls with(nolock) ", CommandType.Text);
                    // cls_parent stays DBNull for two-character codes, which have no parent, and
                    // for rows whose parent cannot be found.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("cls_parent",typeof(string)){AllowDBNull=true}
                    });
                    foreach (DataRow row in data.Rows)
                    {
                        // The code is trimmed before the length checks, so padding in the sheet
                        // does not change its level.
                        row["item_clsno"] = row["item_clsno"].ToString().Trim();
                        // Codes shorter than two characters are flagged. A code of exactly two
                        // characters passes both checks and gets no parent.
                        if (row["item_clsno"].ToString().Length < 2)
                        {
                            row["ErrorMsg"] = "异常数据：类别编码必须为两位!";
                        }
                        if (row["item_clsno"].ToString().Length > 2)
                        {
                            // Each level adds two characters, so the parent is the code minus its
                            // last two: "010203" gives "0102", and "0102" gives "01".
                            var parentNo = row["item_clsno"].ToString().Substring(0, row["item_clsno"].ToString().Length - 2);
                            // The current batch is searched first, so a parent and child imported
                            // together both pass. The search scans every row for each row.
                            if (data.Rows.OfType<DataRow>().Any(r => r["item_clsno"].ToString().Equals(parentNo)))
                            {
                                row["cls_parent"] = parentNo;
                            }
                            else if (dbItemClass.Rows.OfType<DataRow>().Any(r => r["item_clsno"].ToString().Equals(parentNo)))
                            {
                                // Otherwise the parent must already exist in t_bd_item_cls, as
                                // read before the loop.
                                row["cls_parent"] = parentNo;
                            }
                            else
                            {
                                // Neither the batch nor the database has the parent, so cls_parent
                                // stays empty and the row is flagged.
                                row["ErrorMsg"] = "异常数据：对应的上级编码不存在。";
                            }
                        }
                    }
                    break;

                case "品牌信息数据":
                    // Unlike most added columns, brand_parent is only added when missing, so a
                    // sheet may supply it, and its values are left as given.
                    if (!data.Columns.Contains("brand_parent"))
                    {
                        data.Columns.Add("brand_parent");
                    }
                    foreach (DataRow row in data.Rows)
                    {
                        row["item_brand"] = row["item_brand"].ToString().Trim();
                        // A code longer than six characters after trimming flags the row, but the
                        // trimmed value is still kept.
                        if (row["item_brand"].ToString().Length > 6)
                        {
                            row["ErrorMsg"] = "异常数据：品牌编码不能大于6位。";
                        }
                    }
                    break;

                case "供应商数据":
                    // Every existing row takes supcust_flag "S" and oper_id "1001" from these
                    // defaults.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("supcust_flag",typeof(string)){AllowDBNull=false,DefaultValue="S"},
                     new DataColumn("oper_id",typeof(string)){AllowDBNull=false,DefaultValue="1001"}
                    });
                    foreach (DataRow row in data.Rows)
                    {
                        // sale_way is compared untrimmed and case-sensitively, so "a" or " B" fall
                        // through to the default branch.
                        var saleWay = row["sale_way"].ToString();
                        if (!string.IsNullOrEmpty(saleWay))
                        {
                            // Each mode accepts either its Chinese label or the letter code
                            // itself, so data that is already coded keeps its code.
                            switch (saleWay)
                            {
                                case "购销":
                                case "A":
                                    row["sale_way"] = "A";
                                    break;

                                case "代销":
                                case "B":
                                    row["sale_way"] = "B";
                                    break;

                                case "联营":
                                case "C":
                                    row["sale_way"] = "C";
                                    break;

                                case "租赁":
                                case "D":
                                    row["sale_way"] = "D";
                                    break;

                                case "扣率代销":
                                case "F":
                                    row["sale_way"] = "F";
                                    break;

                                // Any other non-empty text, including the letter E itself, is
                                // stored as "E".
                                default:
                                    row["sale_way"] = "E";
                                    break;
                            }
                        }
                        else
                        {
                            // An empty or DBNull sale_way becomes "A", the same code as 购销.
                            row["sale_way"] = "A";
                        }
                    }
                    break;

                case "客户数据":
                    // All rows get other1 "0000", supcust_flag "C" and oper_id "1001"; customers
                    // carry "C" where suppliers carry "S".
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("other1",typeof(string)){AllowDBNull=false,DefaultValue="0000"},
                     new DataColumn("supcust_flag",typeof(string)){AllowDBNull=false,DefaultValue="C"},
                     new DataColumn("oper_id",typeof(string)){AllowDBNull=false,DefaultValue="1001"}
                    });
                    // Called only after the three columns exist, so it can read or overwrite them;
                    // no other customer handling happens in this case.
                    CustInfoByImport(data);
                    break;

                case "商品数据":
                    // build_date and status are fixed for every row through their defaults;
                    // item_subname is filled per row below.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("item_subname",typeof(string)){AllowDBNull=true},
                     new DataColumn("build_date",typeof(DateTime)){AllowDBNull=false,DefaultValue=DateTime.Now},
                          new DataColumn("status",typeof(char)){AllowDBNull=false,DefaultValue='1'}
                    });
                    // Only the first row of t_bd_item_setup is used, as store-wide fallback values
                    // for cells the sheet leaves blank.
                    var taxData = this._dbHelper.ExecuteQueryAsDataTable("select * from t_bd_item_setup with(nolock) ", CommandType.Text);
                    // Zero means no setup value. A setup rate of zero or below is treated as
                    // missing, and the row gets 0.13 instead.
                    decimal purchaseTax = Convert.ToDecimal(0.0000);
                    decimal saleTax = Convert.ToDecimal(0.0000);
                    string combineSta = "";
                    string balanceMode = "";
                    // With no setup row, combineSta and balanceMode stay empty, and the per-row
                    // fallbacks "0" and "B" apply instead.
                    if (taxData.Rows.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(taxData.Rows[0]["purchase_tax"].ToString()))
                        {
                            purchaseTax = Convert.ToDecimal(taxData.Rows[0]["purchase_tax"].ToString());
                        }
                        if (!string.IsNullOrEmpty(taxData.Rows[0]["sale_tax"].ToString()))
                        {
                            saleTax = Convert.ToDecimal(taxData.Rows[0]["sale_tax"].ToString());
                        }
                        if (!string.IsNullOrEmpty(taxData.Rows[0]["combine_sta"].ToString()))
                        {
                            combineSta = taxData.Rows[0]["combine_sta"].ToString();
                        }
                        // The setup table may lack a stock_type column. When it is absent or
                        // blank, balanceMode becomes "B".
                        if (taxData.Columns.Contains("stock_type") && taxData.Rows[0]["stock_type"] != null && !string.IsNullOrEmpty(taxData.Rows[0]["stock_type"].ToString()))
                        {
                            balanceMode = taxData.Rows[0]["stock_type"].ToString();
                        }
                        else
                        {
                            balanceMode = "B";
                        }
                    }
                    // Adds vip_acc_num with a default of 0 when the sheet lacks it, before the rows fill it,
                    // so the table always carries the column after this case.
                    if (data.Columns.Contains("vip_acc_num") == false)
                    {
                        data.Columns.Add(new DataColumn("vip_acc_num", typeof(decimal)) { DefaultValue = 0 });
                    }
                    if (data.Rows.Count > 0)
                    {
                        for (int i = 0; i < data.Rows.Count; i++)
                        {
                            // Example: a blank purchase_tax with a setup value of 0.09 becomes
                            // 0.09, and with a setup value of 0 it becomes 0.13. A value already
                            // in the sheet is kept, even if it is zero.
                            if (string.IsNullOrEmpty(data.Rows[i]["purchase_tax"].ToString()))
                            {
                                if (purchaseTax > 0)
                                {
                                    data.Rows[i]["purchase_tax"] = purchaseTax;
                                }
                                else
                                {
                                    data.Rows[i]["purchase_tax"] = 0.13;
                                }
                            }
                            if (string.IsNullOrEmpty(data.Rows[i]["sale_tax"].ToString()))
                            {
                                if (saleTax > 0)
                                {
                                    data.Rows[i]["sale_tax"] = saleTax;
                                }
                                else
                                {
                                    data.Rows[i]["sale_tax"] = 0.13;
                                }
                            }
                            // A blank combine_sta takes the setup value, or "0" when there is
                            // none; a blank stock_type does the same with the "B" fallback.
                            if (string.IsNullOrEmpty(data.Rows[i]["combine_sta"].ToString()))
                            {
                                if (!string.IsNullOrEmpty(combineSta))
                                {
                                    data.Rows[i]["combine_sta"] = combineSta;
                                }
                                else
                                {
                                    data.Rows[i]["combine_sta"] = "0";
                                }
                            }
                            if (string.IsNullOrEmpty(data.Rows[i]["stock_type"].ToString()))
                            {
                                if (!string.IsNullOrEmpty(balanceMode))
                                {
                                    data.Rows[i]["stock_type"] = balanceMode;
                                }
                                else
                                {
                                    data.Rows[i]["stock_type"] = "B";
                                }
                            }
                            var dataRow = data.Rows[i];
                            // item_subname is the first ten characters of item_name: "Orange juice
                            // 1L bottle" gives "Orange jui". Shorter names are copied whole.
                            dataRow["item_subname"] = dataRow["item_name"].ToString().Length > 10 ? dataRow["item_name"].ToString().Substring(0, 10) : dataRow["item_name"].ToString();
                            // The four yes/no flags share one rule. "1", "是" or "可以" gives "1";
                            // "0", "不是" or "不可以" gives "0"; blank gives "1". Any other text gives
                            // an empty string, because the local starts empty.
                            string enDisStr = string.Empty;
                            if (dataRow["en_dis"].ToString().Trim() == "1" || dataRow["en_dis"].ToString().Trim() == "是" || dataRow["en_dis"].ToString().Trim() == "可以")
                            {
                                enDisStr = "1";
                            }
                            if (dataRow["en_dis"].ToString().Trim() == "0" || dataRow["en_dis"].ToString().Trim() == "不是" || dataRow["en_dis"].ToString().Trim() == "不可以")
                            {
                                enDisStr = "0";
                            }
                            if (string.IsNullOrEmpty(dataRow["en_dis"].ToString().Trim()))
                            {
                                enDisStr = "1";
                            }
                            dataRow["en_dis"] = enDisStr;
                            // change_price follows the same yes/no rule as en_dis.
                            string changePrice = string.Empty;
                            if (dataRow["change_price"].ToString().Trim() == "1" || dataRow["change_price"].ToString().Trim() == "是" || dataRow["change_price"].ToString().Trim() == "可以")
                            {
                                changePrice = "1";
                            }
                            if (dataRow["change_price"].ToString().Trim() == "0" || dataRow["change_price"].ToString().Trim() == "不是" || dataRow["change_price"].ToString().Trim() == "不可以")
                            {
                                changePrice = "0";
                            }
                            if (string.IsNullOrEmpty(dataRow["change_price"].ToString().Trim()))
                            {
                                changePrice = "1";
                            }
                            dataRow["change_price"] = changePrice;
                            // en_gift follows the same yes/no rule as en_dis.
                            string entGift = string.Empty;
                            if (dataRow["en_gift"].ToString().Trim() == "1" || dataRow["en_gift"].ToString().Trim() == "是" || dataRow["en_gift"].ToString().Trim() == "可以")
                            {
                                entGift = "1";
                            }
                            if (dataRow["en_gift"].ToString().Trim() == "0" || dataRow["en_gift"].ToString().Trim() == "不是" || dataRow["en_gift"].ToString().Trim() == "不可以")
                            {
                                entGift = "0";
                            }
                            if (string.IsNullOrEmpty(dataRow["en_gift"].ToString().Trim()))
                            {
                                entGift = "1";
                            }
                            dataRow["en_gift"] = entGift;
                            // branch_price follows the same yes/no rule as en_dis.
                            string branchPrice = string.Empty;
                            if (dataRow["branch_price"].ToString().Trim() == "1" || dataRow["branch_price"].ToString().Trim() == "是" || dataRow["branch_price"].ToString().Trim() == "可以")
                            {
                                branchPrice = "1";
                            }
                            if (dataRow["branch_price"].ToString().Trim() == "0" || dataRow["branch_price"].ToString().Trim() == "不是" || dataRow["branch_price"].ToString().Trim() == "不可以")
                            {
                                branchPrice = "0";
                            }
                            if (string.IsNullOrEmpty(dataRow["branch_price"].ToString().Trim()))
                            {
                                branchPrice = "1";
                            }
                            dataRow["branch_price"] = branchPrice;
                            // Blank VIP flag and price cells become "0". Non-blank values are
                            // trimmed but not checked for being numeric.
                            dataRow["vip_acc_flag"] = dataRow["vip_acc_flag"].ToString().Trim() == "" ? "0" : dataRow["vip_acc_flag"].ToString().Trim();
                            dataRow["vip_price2"] = dataRow["vip_price2"].ToString().Trim() == "" ? "0" : dataRow["vip_price2"].ToString().Trim();
                            dataRow["vip_price3"] = dataRow["vip_price3"].ToString().Trim() == "" ? "0" : dataRow["vip_price3"].ToString().Trim();
                            dataRow["vip_price4"] = dataRow["vip_price4"].ToString().Trim() == "" ? "0" : dataRow["vip_price4"].ToString().Trim();
                            dataRow["vip_price5"] = dataRow["vip_price5"].ToString().Trim() == "" ? "0" : dataRow["vip_price5"].ToString().Trim();
                            // sup_rate, return_rate and vip_acc_num test for empty before
                            // trimming. A whitespace-only cell therefore ends up as an empty
                            // string, not "0".
                            dataRow["sup_rate"] = string.IsNullOrEmpty(dataRow["sup_rate"].ToString()) ? "0" : dataRow["sup_rate"].ToString().Trim();
                            // "按金额" becomes "1", "按比例" becomes "0" and blank becomes "1". Any
                            // other non-empty text is left unchanged.
                            var dpfm_type = dataRow["dpfm_type"].ToString();
                            if (!string.IsNullOrEmpty(dpfm_type))
                            {
                                if (dpfm_type == "按金额")
                                {
                                    dataRow["dpfm_type"] = "1";
                                }
                                if (dpfm_type == "按比例")
                                {
                                    dataRow["dpfm_type"] = "0";
                                }
                            }
                            else
                            {
                                dataRow["dpfm_type"] = "1";
                            }
                            dataRow["return_rate"] = string.IsNullOrEmpty(dataRow["return_rate"].ToString()) ? "0" : dataRow["return_rate"].ToString().Trim();
                            dataRow["vip_acc_num"] = string.IsNullOrEmpty(dataRow["vip_acc_num"].ToString()) ? "0" : dataRow["vip_acc_num"].ToString().Trim();
                            // A blank measure_flag becomes "0"; a non-blank value is copied back
                            // untrimmed.
                            var measure_flag = dataRow["measure_flag"].ToString();
                            if (string.IsNullOrEmpty(measure_flag))
                            {
                                measure_flag = "0";
                            }
                            dataRow["measure_flag"] = measure_flag;
                            // A blank or negative package_ratio becomes "1", and zero is kept.
                            // Non-numeric text makes Convert.ToDecimal throw FormatException,
                            // which stops the whole call.
                            var package_ratio = dataRow["package_ratio"].ToString();//包装换算率默认维1
                            if (string.IsNullOrEmpty(package_ratio))
                            {
                                package_ratio = "1";
                            }
                            else if (Convert.ToDecimal(package_ratio) < 0)
                            {
                                package_ratio = "1";
                            }
                            dataRow["package_ratio"] = package_ratio;
                        }
                    }
                    break;
                case "新品商品数据":
                    // Same fixed defaults as the product case, plus sale_flag '0' and item_stock
                    // '1'. This case has no setup fallback for combine_sta or stock_type and no
                    // package_ratio handling.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("item_subname",typeof(string)){AllowDBNull=true},
                     new DataColumn("build_date",typeof(DateTime)){AllowDBNull=false,DefaultValue=DateTime.Now},
                          new DataColumn("status",typeof(char)){AllowDBNull=false,DefaultValue='1'},
                           new DataColumn("sale_flag",typeof(char)){AllowDBNull=false,DefaultValue='0'},
                           new DataColumn("item_stock",typeof(char)){AllowDBNull=false,DefaultValue='1'}
                    });
                    // app_branch_no is added only when the table list held by _dbHelper shows that
                    // column in t_bd_appitem_info. The import therefore works whether or not the
                    // column exists.
                    var tableAppyInfo = _dbHelper.Tables.Where(t => t.TableName.Equals("t_bd_appitem_info", StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                    if (tableAppyInfo != null && tableAppyInfo.Columns != null && tableAppyInfo.Columns.Count > 0)
                    {
                        if (tableAppyInfo.Columns.Any(p => p.ColumnName == "app_branch_no"))
                        {
                            if (!data.Columns.Contains("app_branch_no"))
                            {
                                data.Columns.Add(new DataColumn("app_branch_no", typeof(string)));
                            }
                        }
                    }
                    // Same tax fallbacks as the product case: the first setup row if its value is
                    // positive, otherwise 0.13.
                    var taxData1 = this._dbHelper.ExecuteQueryAsDataTable("select * from t_bd_item_setup with(nolock) ", CommandType.Text);
                    decimal purchaseTax1 = Convert.ToDecimal(0.0000);
                    decimal saleTax1 = Convert.ToDecimal(0.0000);
                    if (taxData1.Rows.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(taxData1.Rows[0]["purchase_tax"].ToString()))
                        {
                            purchaseTax1 = Convert.ToDecimal(taxData1.Rows[0]["purchase_tax"].ToString());
                        }
                        if (!string.IsNullOrEmpty(taxData1.Rows[0]["sale_tax"].ToString()))
                        {
                            saleTax1 = Convert.ToDecimal(taxData1.Rows[0]["sale_tax"].ToString());
                        }
                    }
                    // As in the product case, the column is guaranteed to exist afterwards, with a
                    // default of 0.
                    if (data.Columns.Contains("vip_acc_num") == false)
                    {
                        data.Columns.Add(new DataColumn("vip_acc_num", typeof(decimal)) { DefaultValue = 0 });
                    }
                    if (data.Rows.Count > 0)
                    {
                        for (int i = 0; i < data.Rows.Count; i++)
                        {
                            // When the column exists, every row gets the fixed "0000", replacing
                            // any value from the sheet.
                            if (data.Columns.Contains("app_branch_no"))
                            {
                                data.Rows[i]["app_branch_no"] = "0000";
                            }
                            if (string.IsNullOrEmpty(data.Rows[i]["purchase_tax"].ToString()))
                            {
                                if (purchaseTax1 > 0)
                                {
                                    data.Rows[i]["purchase_tax"] = purchaseTax1;
                                }
                                else
                                {
                                    data.Rows[i]["purchase_tax"] = 0.13;
                                }
                            }
                            if (string.IsNullOrEmpty(data.Rows[i]["sale_tax"].ToString()))
                            {
                                if (saleTax1 > 0)
                                {
                                    data.Rows[i]["sale_tax"] = saleTax1;
                                }
                                else
                                {
                                    data.Rows[i]["sale_tax"] = 0.13;
                                }
                            }
                            // From here the row follows the product rules: ten-character subname,
                            // the four yes/no flags, blank VIP and rate cells set to "0", and the
                            // dpfm_type and measure_flag defaults.
                            var dataR = data.Rows[i];
                            dataR["item_subname"] = dataR["item_name"].ToString().Length > 10 ? dataR["item_name"].ToString().Substring(0, 10) : dataR["item_name"].ToString();
                            string enDisStr = string.Empty;
                            if (dataR["en_dis"].ToString().Trim() == "1" || dataR["en_dis"].ToString().Trim() == "是" || dataR["en_dis"].ToString().Trim() == "可以")
                            {
                                enDisStr = "1";
                            }
                            if (dataR["en_dis"].ToString().Trim() == "0" || dataR["en_dis"].ToString().Trim() == "不是" || dataR["en_dis"].ToString().Trim() == "不可以")
                            {
                                enDisStr = "0";
                            }
                            if (string.IsNullOrEmpty(dataR["en_dis"].ToString().Trim()))
                            {
                                enDisStr = "1";
                            }
                            dataR["en_dis"] = enDisStr;
                            string changePrice = string.Empty;
                            if (dataR["change_price"].ToString().Trim() == "1" || dataR["change_price"].ToString().Trim() == "是" || dataR["change_price"].ToString().Trim() == "可以")
                            {
                                changePrice = "1";
                            }
                            if (dataR["change_price"].ToString().Trim() == "0" || dataR["change_price"].ToString().Trim() == "不是" || dataR["change_price"].ToString().Trim() == "不可以")
                            {
                                changePrice = "0";
                            }
                            if (string.IsNullOrEmpty(dataR["change_price"].ToString().Trim()))
                            {
                                changePrice = "1";
                            }
                            dataR["change_price"] = changePrice;
                            string entGift = string.Empty;
                            if (dataR["en_gift"].ToString().Trim() == "1" || dataR["en_gift"].ToString().Trim() == "是" || dataR["en_gift"].ToString().Trim() == "可以")
                            {
                                entGift = "1";
                            }
                            if (dataR["en_gift"].ToString().Trim() == "0" || dataR["en_gift"].ToString().Trim() == "不是" || dataR["en_gift"].ToString().Trim() == "不可以")
                            {
                                entGift = "0";
                            }
                            if (string.IsNullOrEmpty(dataR["en_gift"].ToString().Trim()))
                            {
                                entGift = "1";
                            }
                            dataR["en_gift"] = entGift;
                            string branchPrice = string.Empty;
                            if (dataR["branch_price"].ToString().Trim() == "1" || dataR["branch_price"].ToString().Trim() == "是" || dataR["branch_price"].ToString().Trim() == "可以")
                            {
                                branchPrice = "1";
                            }
                            if (dataR["branch_price"].ToString().Trim() == "0" || dataR["branch_price"].ToString().Trim() == "不是" || dataR["branch_price"].ToString().Trim() == "不可以")
                            {
                                branchPrice = "0";
                            }
                            if (string.IsNullOrEmpty(dataR["branch_price"].ToString().Trim()))
                            {
                                branchPrice = "1";
                            }
                            dataR["branch_price"] = branchPrice;
                            dataR["vip_acc_flag"] = dataR["vip_acc_flag"].ToString().Trim() == "" ? "0" : dataR["vip_acc_flag"].ToString().Trim();
                            dataR["vip_price2"] = dataR["vip_price2"].ToString().Trim() == "" ? "0" : dataR["vip_price2"].ToString().Trim();
                            dataR["vip_price3"] = dataR["vip_price3"].ToString().Trim() == "" ? "0" : dataR["vip_price3"].ToString().Trim();
                            dataR["vip_price4"] = dataR["vip_price4"].ToString().Trim() == "" ? "0" : dataR["vip_price4"].ToString().Trim();
                            dataR["vip_price5"] = dataR["vip_price5"].ToString().Trim() == "" ? "0" : dataR["vip_price5"].ToString().Trim();
                            dataR["sup_rate"] = string.IsNullOrEmpty(dataR["sup_rate"].ToString()) ? "0" : dataR["sup_rate"].ToString().Trim();
                            var dpfm_type = dataR["dpfm_type"].ToString();
                            if (!string.IsNullOrEmpty(dpfm_type))
                            {
                                if (dpfm_type == "按金额")
                                {
                                    dataR["dpfm_type"] = "1";
                                }
                                if (dpfm_type == "按比例")
                                {
                                    dataR["dpfm_type"] = "0";
                                }
                            }
                            else
                            {
                                dataR["dpfm_type"] = "1";
                            }
                            dataR["return_rate"] = string.IsNullOrEmpty(dataR["return_rate"].ToString()) ? "0" : dataR["return_rate"].ToString().Trim();
                            dataR["vip_acc_num"] = string.IsNullOrEmpty(dataR["vip_acc_num"].ToString()) ? "0" : dataR["vip_acc_num"].ToString().Trim();
                            var measure_flag = dataR["measure_flag"].ToString();
                            if (string.IsNullOrEmpty(measure_flag))
                            {
                                measure_flag = "0";
                            }
                            dataR["measure_flag"] = measure_flag;
                        }
                    }
                    break;
                case "会员数据":
                    // save_amt is new and is filled from residual_amt; oper_id "1001" is set on
                    // every row through its default.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("oper_id",typeof(string)){AllowDBNull=false,DefaultValue="1001"}
                     ,new DataColumn("save_amt",typeof(decimal))
                    });
                    decimal memberAmount = Convert.ToDecimal(0);
                    foreach (DataRow row in data.Rows)
                    {
                        var residual_amt = row["residual_amt"].ToString();
                        // decimal.TryParse sets its out value to 0 on failure, so a blank or
                        // non-numeric residual_amt becomes 0 in save_amt instead of throwing.
                        decimal.TryParse(residual_amt, out memberAmount);
                        row["save_amt"] = memberAmount;

                        memberAmount = Convert.ToDecimal(0);
                        var vipTax = row["vip_tax"].ToString();
                        // vip_tax is written back as a decimal, and non-numeric text becomes 0.
                        decimal.TryParse(vipTax, out memberAmount);
                        row["vip_tax"] = memberAmount;

                        // Later checks overwrite ErrorMsg, so a row failing several date rules
                        // keeps only the last message; stored-value messages win over membership
                        // ones. DateTime.Parse throws on text it cannot read.
                        if (row["vip_start_date"].ToString().Trim() != "" && row["vip_end_date"].ToString().Trim() != "" && DateTime.Parse(row["vip_start_date"].ToString().Trim()) > DateTime.Parse(row["vip_end_date"].ToString().Trim()))
                        {
                            row["ErrorMsg"] = "异常数据：会员开始有效期不能大于会员结束日期";
                        }
                        if (row["sav_start_date"].ToString().Trim() != "" && row["sav_end_date"].ToString().Trim() != "" && DateTime.Parse(row["sav_start_date"].ToString().Trim()) > DateTime.Parse(row["sav_end_date"].ToString().Trim()))
                        {
                            row["ErrorMsg"] = "异常数据：储值开始有效期不能大于储值结束日期";
                        }
                        // && binds tighter than ||, so this reads as (start set and end blank) or
                        // (start blank and end set). Both blank is allowed.
                        if (row["vip_start_date"].ToString().Trim() != "" && row["vip_end_date"].ToString().Trim() == "" || (row["vip_start_date"].ToString().Trim() == "" && row["vip_end_date"].ToString().Trim() != ""))
                        {
                            row["ErrorMsg"] = "异常数据：会员有效期必须全部录入或者全部为空";
                        }
                        if (row["sav_start_date"].ToString().Trim() != "" && row["sav_end_date"].ToString().Trim() == "" || (row["sav_start_date"].ToString().Trim() == "" && row["sav_end_date"].ToString().Trim() != ""))
                        {
                            row["ErrorMsg"] = "异常数据：储值有效期必须全部录入或者全部为空";
                        }
                    }
                    break;
                case "PLUS会员":
                    foreach (DataRow row in data.Rows)
                    {
                        // Only a start date after the end date is flagged here; a row with only
                        // one of the two dates passes.
                        if (row["start_date"].ToString().Trim() != "" && row["end_date"].ToString().Trim() != "" && DateTime.Parse(row["start_date"].ToString().Trim()) > DateTime.Parse(row["end_date"].ToString().Trim()))
                        {
                            row["ErrorMsg"] = "异常数据：会员开始有效期不能大于会员结束日期";
                        }
                    }
                    break;
                case "寄存数据":
                    // flow_no starts null and is built below; the other columns take fixed
                    // defaults in every row.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("flow_no",typeof(string)){AllowDBNull=true}
                     ,new DataColumn("flow_id",typeof(decimal)){AllowDBNull=false,DefaultValue=1}
                     ,new DataColumn("sell_way",typeof(string)){AllowDBNull=false,DefaultValue="A"}
                     ,new DataColumn("oper_id",typeof(string)){AllowDBNull=false,DefaultValue="1001"}
                     ,new DataColumn("sale_man",typeof(string)){AllowDBNull=false,DefaultValue="9999"}
                     ,new DataColumn("stock_flag",typeof(string)){AllowDBNull=false,DefaultValue="1"}
                     ,new DataColumn("memo",typeof(string)){AllowDBNull=false,DefaultValue="寄存"}
                    });
                    // One query runs per row. Rows for items not found are left as they are, and
                    // items whose item_stock is 0 get stock_flag "0".
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        var itemNO = Convert.ToString(data.Rows[i]["item_no"]);
                        var sqlStock = "SELECT item_stock,stock_type FROM dbo.t_bd_item_info with(nolock) WHERE item_no=@item_no";
                        DataTable dt = _dbHelper.ExecuteQueryAsDataTable(sqlStock, CommandType.Text, new DbParameter[] { new SqlParameter("@item_no", itemNO ?? string.Empty) });
                        if (dt.Rows.Count > 0)
                        {
                            if (dt.Rows[0]["item_stock"].ToString().Trim() == "0")
                            {
                                data.Rows[i]["stock_flag"] = "0";
                            }
                            // Items with stock_type "P" must carry a batch number in item_barcode.
                            // A blank one appends this message to any message already there
                            // instead of replacing it.
                            if (dt.Rows[0]["stock_type"].ToString().Trim() == "P")
                            {
                                if (string.IsNullOrEmpty(data.Rows[i]["item_barcode"].ToString().Trim()))
                                {
                                    if (string.IsNullOrEmpty(data.Rows[i]["ErrorMsg"].ToString()))
                                    {
                                        data.Rows[i]["ErrorMsg"] = "异常数据：寄存中的商品为批次商品，缺失批次号";
                                    }
                                    else
                                    {
                                        data.Rows[i]["ErrorMsg"] = data.Rows[i]["ErrorMsg"] + "异常数据：寄存中的商品为批次商品，缺失批次号";
                                    }
                                }
                            }
                            else
                            {
                                // For items of any other stock_type, item_barcode is cleared, so a
                                // value from the sheet is dropped.
                                data.Rows[i]["item_barcode"] = "";
                            }
                        }
                    }
                    var sysDate = DateTime.Now;
                    var branchNoDate = sysDate.ToString("yyMMdd");
                    // flow_no has 20 characters: the first four branch characters twice, yyMMdd at
                    // positions 9 to 14, a five-digit sequence at 15 to 19, then P. This reads the
                    // highest sequence stored for today across all branches.
                    var cSql = "SELECT MAX(SUBSTRING(flow_no,15,5)) FROM t_rm_tend_luggage_info with(nolock) WHERE flow_no LIKE '%p' AND SUBSTRING(flow_no,9,6)='" + branchNoDate + "'";
                    var maxSequence = Convert.ToString(_dbHelper.ExecuteQueryAsSingle(cSql, CommandType.Text));
                    // An empty result means no stored flow number for today matches, so numbering
                    // starts at 1.
                    if (string.IsNullOrEmpty(maxSequence))
                    {
                        sysDate = DateTime.Now;
                        var dateStr = sysDate.ToString("yyMMdd");
                        int sequence = 1;
                        foreach (DataRow row in data.Rows)
                        {
                            var zeros = "00000";
                            // Left-pads the counter to five digits: for 7, "00000".Substring(0, 4)
                            // + "7" gives "00007".
                            var sequenceText = zeros.Substring(0, 5 - sequence.ToString().Length) + sequence.ToString();
                            var branchNo = row["branch_no"].ToString().Trim();
                            // Rows whose branch_no is shorter than four characters get no flow_no,
                            // but the counter still advances, leaving that number unused.
                            if (branchNo.Length >= 4)
                            {
                                // Example: branch "0105" with counter 7 gives "01050105" + yyMMdd
                                // + "00007" + "P".
                                row["flow_no"] = branchNo.Substring(0, 4) + branchNo.Substring(0, 4) + dateStr + sequenceText + "P";
                            }
                            sequence++;
                        }
                    }
                    else
                    {
                        // Numbering continues from the stored maximum: if it is "00042", the first
                        // new row gets 43.
                        int sequence = Convert.ToInt32(maxSequence);
                        sysDate = DateTime.Now;
                        var dateStr = sysDate.ToString("yyMMdd");
                        foreach (DataRow row in data.Rows)
                        {
                            // The counter is incremented before formatting, so no new number
                            // repeats the stored maximum.
                            sequence++;
                            var zeros = "00000";
                            var sequenceText = zeros.Substring(0, 5 - sequence.ToString().Length) + sequence.ToString();
                            var branchNo = row["branch_no"].ToString().Trim();
                            // Length > 3 is the same four-character rule as in the first branch,
                            // and the counter advances for short rows here too.
                            if (branchNo.Length > 3)
                            {
                                row["flow_no"] = branchNo.Substring(0, 4) + branchNo.Substring(0, 4) + dateStr + sequenceText + "P";
                            }
                        }
                    }
                    break;

                case "计次定义":
                    // Every row gets type_no "JC" through the column default.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("type_no",typeof(string)){AllowDBNull=false,DefaultValue="JC"}
                    });
                    break;

                case "计次方案":
                    foreach (DataRow row in data.Rows)
                    {
                        //如果为储值计次   则次数设置为0   有效期设置为0
                        if (row["stored_flag"].ToString() == "1" || row["stored_flag"].ToString() == "2" || row["stored_flag"].ToString() == "3" || row["stored_flag"].ToString() == "4")
                        {
                            row["consum_count"] = "0";
                            row["valid_days"] = "0";
                        }
                        // Defaulting runs after the stored-count check above, so that check sees
                        // the raw value. " 1" with a space is not treated as stored count, but it
                        // is saved trimmed as "1".
                        row["stored_flag"] = row["stored_flag"].ToString().Trim() == "" ? "0" : row["stored_flag"].ToString().Trim();
                        row["stop_flag"] = row["stop_flag"].ToString().Trim() == "" ? "0" : row["stop_flag"].ToString().Trim();
                        // A blank server_id flags the row, though its other values are still
                        // rewritten.
                        if (row["server_id"].ToString().Trim() == "")
                        {
                            row["ErrorMsg"] = "异常数据：计次类型不能为空";
                        }
                    }
                    break;

                case "计次查询":
                    // The four new columns start empty and are filled per row below;
                    // server_type_code can stay empty.
                    data.Columns.AddRange(new DataColumn[] {
                         new DataColumn("server_type_code",typeof(string)),
                         new DataColumn("confirm_man",typeof(string)),
                         new DataColumn("flow_id",typeof(int)),
                         new DataColumn("pay_way",typeof(string))
                    });
                    foreach (DataRow row in data.Rows)
                    {
                        // A blank approve_flag becomes "1"; any other value is stored trimmed.
                        row["approve_flag"] = row["approve_flag"].ToString().Trim() == "" ? "1" : row["approve_flag"].ToString().Trim();
                        if (row["server_no"].ToString().Trim() == "")
                        {
                            row["ErrorMsg"] = "异常数据：方案编号不能为空";
                        }
                        else
                        {
                            var server_no = row["server_no"].ToString().Trim();
                            // Looks up the plan by server_no and copies the first match's
                            // server_id into server_type_code. An unknown plan leaves it empty
                            // without flagging the row.
                            DataTable dt = this._dbHelper.ExecuteQueryAsDataTable("select * from t_rm_vip_storedinfo with(nolock) where server_no=@server_no ", CommandType.Text, new DbParameter[] { new SqlParameter("@server_no", server_no) });
                            string server_id = string.Empty;
                            if (dt.Rows.Count > 0)
                            {
                                server_id = dt.Rows[0]["server_id"].ToString();
                            }
                            else
                            {
                                server_id = "";
                            }
                            row["server_type_code"] = server_id;
                        }
                        // confirm_man copies the trimmed oper_id, or an empty string when oper_id
                        // is blank.
                        row["confirm_man"] = string.IsNullOrEmpty(row["oper_id"].ToString().Trim()) ? string.Empty : row["oper_id"].ToString().Trim();
                        // flow_id is always 1 for these rows.
                        row["flow_id"] = 1;
                    }
                    break;

                case "专项储值流水":
                    data.Columns.AddRange(new DataColumn[] {
                         new DataColumn("db_flag",typeof(int)),
                         new DataColumn("oper_des",typeof(string)),
                         new DataColumn("oper_type",typeof(string)),
                         new DataColumn("oper_id",typeof(string)),
                         new DataColumn("ope_date",typeof(DateTime)),
                         new DataColumn("memo",typeof(string)),
                         new DataColumn("sale_qty",typeof(decimal)),
                         new DataColumn("com_flag",typeof(string)),
                         new DataColumn("pay_num",typeof(decimal)),
                         new DataColumn("specsav_flag",typeof(string)),
                         new DataColumn("inverse_flag",typeof(string)),
                         new DataColumn("item_no",typeof(string)),
                         new DataColumn("remain_amt",typeof(decimal))
                    });
                    // Every row gets the same fixed values. Because these columns are newly added,
                    // the sheet cannot supply or override them.
                    foreach (DataRow row in data.Rows)
                    {
                        row["db_flag"] = 1;
                        row["oper_des"] = "储值卡-专项充值";
                        row["oper_type"] = "4";
                        row["oper_id"] = "1001";
                        row["ope_date"] = DateTime.Now;
                        row["memo"] = "前台充值";
                        row["sale_qty"] = 0;
                        row["com_flag"] = "0";
                        row["pay_num"] = 0;
                        row["specsav_flag"] = "1";
                        row["inverse_flag"] = "0";
                        row["item_no"] = "9999";
                        decimal remain_amt = 0;
                        // remain_amt copies consum_amt as a decimal; blank or non-numeric text
                        // becomes 0.
                        if (decimal.TryParse(row["consum_amt"].ToString(), out remain_amt))
                        {
                            row["remain_amt"] = remain_amt;
                        }
                        else
                        {
                            row["remain_amt"] = 0;
                        }

                    }
                    break;
                case "礼券":
                    data.Columns.AddRange(new DataColumn[] {
                         new DataColumn("oper_id",typeof(string)),
                         new DataColumn("memo",typeof(string)),
                         new DataColumn("status",typeof(string))
                    });
                    foreach (DataRow row in data.Rows)
                    {
                        // oper_id, memo and status are fixed for every voucher, whatever the sheet
                        // held.
                        row["oper_id"] = "1001";
                        row["memo"] = "工具导入";
                        row["status"] = "1";
                        // An end_date of at least ten characters keeps its first ten and gets "
                        // 23:59:59.997" appended, so the voucher lasts through that whole day.
                        // Shorter values are left unchanged.
                        row["end_date"] = row["end_date"].ToString().Length >= 10 ? row["end_date"].ToString().Substring(0, 10) + " 23:59:59.997" : row["end_date"];
                    }

                    break;

                case "组合商品数据":
                    // relation_px defaults to "0" in every row.
                    data.Columns.AddRange(new DataColumn[] {  
                     new DataColumn("relation_px",typeof(string)){AllowDBNull=false,DefaultValue="0"}
                    });
                    data.Rows.Cast<DataRow>().ToList()
                        .ForEach(j =>
                        {
                            // Appends "工具导入" to memo, and a blank memo becomes just that text.
                            // Running this twice on the same table appends it twice.
                            j["memo"] = (string.IsNullOrEmpty(j["memo"].ToString()) ? "" : j["memo"].ToString()) + "工具导入";
                        });
                    break;
            }

            // Runs for every import kind, including labels no case matches. Each row gets its own
            // value from SequentialGUID applied to a new Guid.
            foreach (DataRow row in data.Rows)
            {
                row["UUID"] = Guid.NewGuid().SequentialGUID();
            }
        }

        #endregion
    }
}
