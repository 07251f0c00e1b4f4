/*
 * Normalises an imported DataTable in place before it is written, going by the import type name
 * passed in. The method first adds the bookkeeping columns (oper_date when absent, UUID,
 * ErrorMsg), because later branches write ErrorMsg and the final loop writes UUID. It then
 * switches on the type name to add type-specific columns, fill blanks with defaults, map Chinese
 * option words to stored codes and flag invalid rows. Invalid rows get a message in ErrorMsg and
 * stay in the table; nothing is removed or thrown for business rules. Some branches read reference
 * data through _dbHelper, the only shared state besides the table itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using DataConverter.Core;
using EVMETOR.Core.Data.Schema;
using System.Data.Common;

namespace EVMETOR.DataImportTool.Utils
{
    /// <summary>
    /// 本地数据库工具
    /// </summary>
    /// <title>本地数据库工具</title>
    public partial class DataImportTooler : IDisposable
    {
        #region 公共函数
        /// <summary>
        /// 校正字段
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="data"></param>
        private void PatchDefaultData(string typeName, DataTable data)
        {
            //为Excel添加默认字段（后台调用导入时会直接忽略该数据）
            if (!data.Columns.Contains("oper_date"))
            {
                // DefaultValue = DateTime.Now is evaluated once when the column is built, so every
                // row gets the same timestamp, and AllowDBNull = false keeps it from being
                // cleared. The table must not already hold UUID or ErrorMsg columns, or AddRange
                // throws DuplicateNameException.
                data.Columns.AddRange(new DataColumn[] { new DataColumn("oper_date", typeof(DateTime)) { AllowDBNull = false, DefaultValue = DateTime.Now }, new DataColumn("UUID", typeof(Guid)) { AllowDBNull = true }, new DataColumn("ErrorMsg", typeof(string)) { AllowDBNull = true } });
            }
            else
            {
                // A supplied oper_date column is kept with its values; only the two working
                // columns are added, with the same no-duplicate precondition.
                data.Columns.AddRange(new DataColumn[] { new DataColumn("UUID", typeof(Guid)) { AllowDBNull = true }, new DataColumn("ErrorMsg", typeof(string)) { AllowDBNull = true } });
            }

            // Each case expects the spreadsheet columns it reads to exist; indexing a missing
            // column throws ArgumentException. An unmatched type name gets only the common columns
            // and the UUID loop at the end.
            switch (typeName)
            {
                case "机构仓库数据"://机构仓库货位关系
                    // property is added empty and no step in this branch fills it.
                    data.Columns.AddRange(new DataColumn[] { new DataColumn("property", typeof(string)) });
                    foreach (DataRow row in data.Rows)
                    {
                        // A blank or whitespace-only branch_header becomes "0000"; any other value
                        // is written back trimmed, e.g. " 01 " becomes "01".
                        row["branch_header"] = row["branch_header"].ToString().Trim() == "" ? "0000" : row["branch_header"].ToString().Trim();//用于判断总部
                    }

                    break;
                case "商品类别数据"://类别数据
                    // All existing category codes are read once, so the parent lookup for each row
                    // searches this in-memory table instead of querying again.
                    DataTable dtDB = _dbHelper.ExecuteQueryAsDataTable("select item_clsno from t_bd_item_cls with(nolock) ", CommandType.Text, null);
                    // cls_parent stays DBNull for top-level codes and for rows whose parent cannot
                    // be found.
                    data.Columns.AddRange(new DataColumn[] { new DataColumn("cls_parent", typeof(string)) { AllowDBNull = true } });
                    foreach (DataRow row in data.Rows)
                    {
                        // The trimmed code is written back before the length tests, so surrounding
                        // spaces do not count toward the length.
                        row["item_clsno"] = row["item_clsno"].ToString().Trim();// item_clsno去掉前后空格
                        // A code shorter than two characters is flagged but not removed; a code of
                        // exactly two characters passes both tests and is treated as top level
                        // with no parent.
                        if (row["item_clsno"].ToString().Length < 2)
                        {
                            row["ErrorMsg"] = "异常数据：类别编码必须为两位!";//item_clsno长度限制为2
                        }
                        // Each level adds two characters, so the parent is the code minus its last
                        // two, e.g. "0102" gives parent "01" and "010203" gives "0102".
                        if (row["item_clsno"].ToString().Length > 2)
                        {
                            // Substring(0, Length - 2) is safe here because this block only runs
                            // when Length is over 2.
                            string parentNo = row["item_clsno"].ToString().Substring(0, row["item_clsno"].ToString().Length - 2);

                            //在待导入的数据集中找父级
                            if (data.Rows.OfType<DataRow>().Any(r => r["item_clsno"].ToString().Equals(parentNo)))
                            {
                                // The import batch is searched first, so a parent and its children
                                // can arrive in the same file.
                                row["cls_parent"] = parentNo;
                            }
                            else if (dtDB.Rows.OfType<DataRow>().Any(r => r["item_clsno"].ToString().Equals(parentNo))) //到数据库里面进行查找
                            {
                                // Falls back to the categories already in the database that were
                                // loaded before the loop.
                                row["cls_parent"] = parentNo;
                            }
                            else
                            {
                                // With no parent in the batch or the database, the row is flagged
                                // and cls_parent stays DBNull.
                                row["ErrorMsg"] = "异常数据：对应的上级编码不存在。";
                            }
                        }
                    }
                    break;
                case "品牌信息数据":
                    // The brand_parent column is added as a string only when missing and is not
                    // filled in this branch.
                    if (!data.Columns.Contains("brand_parent"))
                    {
                        data.Columns.Add("brand_parent");
                    }
                    foreach (DataRow row in data.Rows)//品牌
                    {
                        row["item_brand"] = row["item_brand"].ToString().Trim();//品牌编码
                        // The length test runs on the trimmed code, so a seven-character code is
                        // flagged while the row stays in the table.
                        if (row["item_brand"].ToString().Length > 6)
                        {
                            row["ErrorMsg"] = "异常数据：品牌编码不能大于6位。"; /*品牌编码长度是6位，编码太短影响速度*/
                        }
                    }
                    break;
                case "供应商数据"://供应商数据
                    // Adding these columns to a table that already has rows gives each row
                    // supcust_flag "S" and oper_id "1001"; the input must not already contain
                    // either column.
                    data.Columns.AddRange(new DataColumn[] { new DataColumn("supcust_flag", typeof(string)) { AllowDBNull = false, DefaultValue = "S" }, new DataColumn("oper_id", typeof(string)) { AllowDBNull = false, DefaultValue = "1001" } });
                    foreach (DataRow row in data.Rows)
                    {
                        // sale_way is normalised to a single-letter code; the Chinese name and the
                        // letter itself map to the same result.
                        string saleway = row["sale_way"].ToString();//经营方式
                        if (!string.IsNullOrEmpty(saleway))
                        {
                            // Example: "代销" and "B" both become "B"; any other non-empty text,
                            // including "E" itself, falls to the default and becomes "E".
                            switch (saleway)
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
                                default:
                                    row["sale_way"] = "E";
                                    break;

                            }
                        }
                        else
                        {
                            // A blank sale_way defaults to "A", the same code as "购销".
                            row["sale_way"] = "A";
                        }
                    }
                    break;
                case "客户数据"://客户数据
                    // Customer rows get other1 "0000", supcust_flag "C" and oper_id "1001" through
                    // the column defaults; the input must not already contain these columns.
                    data.Columns.AddRange(new DataColumn[] { new DataColumn("other1", typeof(string))
                { AllowDBNull = false, DefaultValue = "0000" },
                        new DataColumn("supcust_flag", typeof(string)) {  AllowDBNull = false, DefaultValue="C" },
                        new DataColumn("oper_id", typeof(string)) { AllowDBNull = false, DefaultValue="1001" } });
                    // CustInfoByImport receives the table only after the three columns exist, so
                    // it can rely on them.
                    CustInfoByImport(data);
                    break;
                case "商品数据":
                    // item_subname is filled later from item_name; build_date uses one timestamp
                    // for the whole batch, and status defaults to '1'.
                    data.Columns.AddRange(new DataColumn[] { 
                      new DataColumn("item_subname", typeof(string)),
                        new DataColumn("build_date", typeof(DateTime)) { AllowDBNull = false, DefaultValue = DateTime.Now }, 
                        new DataColumn("status", typeof(char)) { AllowDBNull = false, DefaultValue = '1' } });

                    // Only the first row of t_bd_item_setup is used; its values become the
                    // defaults for blank tax, combine_sta and stock_type cells.
                    DataTable dtSetUp = _dbHelper.ExecuteQueryAsDataTable("select * from t_bd_item_setup with(nolock) ", CommandType.Text, null);//税率
                    Decimal decPurchTax = Convert.ToDecimal(0d);
                    Decimal decSaleTax = Convert.ToDecimal(0d);
                    string strCombine = "";
                    string strStockType = "";
                    // With no setup row, both taxes stay 0, strCombine stays "" and strStockType
                    // stays "", so the row loop later falls back to 0.13, "0" and "B".
                    if (dtSetUp.Rows.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(dtSetUp.Rows[0]["purchase_tax"].ToString()))
                        {
                            // Convert.ToDecimal throws FormatException if the stored tax text is
                            // not numeric.
                            decPurchTax = Convert.ToDecimal(dtSetUp.Rows[0]["purchase_tax"].ToString());
                        }
                        if (!string.IsNullOrEmpty(dtSetUp.Rows[0]["sale_tax"].ToString()))
                        {
                            decSaleTax = Convert.ToDecimal(dtSetUp.Rows[0]["sale_tax"].ToString());
                        }

                        if (!string.IsNullOrEmpty(dtSetUp.Rows[0]["combine_sta"].ToString()))
                        {
                            strCombine = dtSetUp.Rows[0]["combine_sta"].ToString();
                        }
                        // stock_type is read only when the setup table has that column and the
                        // cell is non-empty; otherwise the default becomes "B".
                        if (dtSetUp.Columns.Contains("stock_type") && dtSetUp.Rows[0]["stock_type"] != null && !string.IsNullOrEmpty(dtSetUp.Rows[0]["stock_type"].ToString()))
                        {
                            strStockType = dtSetUp.Rows[0]["stock_type"].ToString();
                        }
                        else { strStockType = "B"; }

                    }
                    // vip_acc_num is added as a decimal defaulting to 0 only when the import lacks
                    // it, so the later blank check finds a value.
                    if (!data.Columns.Contains("vip_acc_num"))
                    {
                        data.Columns.Add(new DataColumn("vip_acc_num", typeof(decimal)) { DefaultValue = 0m });
                    }
                    if (data.Rows.Count > 0)
                    {
                        for (int i = 0; i < data.Rows.Count; i++)
                        {
                            // Only blank cells are filled; a supplied tax is left as typed. A
                            // setup value of 0.09 fills 0.09, while a setup value of 0 or none
                            // fills 0.13.
                            if (string.IsNullOrEmpty(data.Rows[i]["purchase_tax"].ToString()))
                            {
                                if (decPurchTax > 0)
                                {
                                    data.Rows[i]["purchase_tax"] = decPurchTax;
                                }
                                else
                                {
                                    data.Rows[i]["purchase_tax"] = 0.13m;
                                }
                            }
                            // Same rule as purchase_tax: the setup sale tax when positive, else
                            // 0.13.
                            if (string.IsNullOrEmpty(data.Rows[i]["sale_tax"].ToString()))
                            {
                                if (decSaleTax > 0)
                                {
                                    data.Rows[i]["sale_tax"] = decSaleTax;
                                }
                                else
                                {
                                    data.Rows[i]["sale_tax"] = 0.13m;
                                }
                            }
                            // A blank combine_sta gets the setup value, or "0" when the setup has
                            // none.
                            if (string.IsNullOrEmpty(data.Rows[i]["combine_sta"].ToString()))
                            {
                                if (!string.IsNullOrEmpty(strCombine))
                                {
                                    data.Rows[i]["combine_sta"] = strCombine;
                                }
                                else
                                {
                                    data.Rows[i]["combine_sta"] = "0";
                                }
                            }
                            // A blank stock_type gets the setup value; the "B" here covers the
                            // case where no setup row was read.
                            if (string.IsNullOrEmpty(data.Rows[i]["stock_type"].ToString()))
                            {
                                if (!string.IsNullOrEmpty(strStockType))
                                {
                                    data.Rows[i]["stock_type"] = strStockType;
                                }
                                else
                                {
                                    data.Rows[i]["stock_type"] = "B";
                                }
                            }

                            DataRow dr = data.Rows[i];

                            // The short name is the first ten characters of item_name, e.g. a
                            // twelve-character name is cut to ten and a six-character name is
                            // copied whole.
                            dr["item_subname"] = dr["item_name"].ToString().Length > 10 ? dr["item_name"].ToString().Substring(0, 10) : dr["item_name"].ToString();
                            // The three tests are applied in order: "1", "是" or "可以" gives "1",
                            // "0", "不是" or "不可以" gives "0", and blank gives "1". Any other text,
                            // e.g. "Y", matches none of them and is written back as an empty
                            // string.
                            string en_dis = string.Empty;//商品是否允许打折
                            if (dr["en_dis"].ToString().Trim() == "1" || dr["en_dis"].ToString().Trim() == "是" || dr["en_dis"].ToString().Trim() == "可以")
                            {
                                en_dis = "1";
                            }
                            if (dr["en_dis"].ToString().Trim() == "0" || dr["en_dis"].ToString().Trim() == "不是" || dr["en_dis"].ToString().Trim() == "不可以")
                            {
                                en_dis = "0";
                            }
                            if (string.IsNullOrEmpty(dr["en_dis"].ToString().Trim()))
                            {
                                en_dis = "1";
                            }
                            dr["en_dis"] = en_dis;

                            // change_price uses the same three tests as en_dis: yes words give
                            // "1", no words give "0", blank gives "1", and unrecognised text
                            // becomes empty.
                            string change_price = string.Empty;//商品是否允许改价
                            if (dr["change_price"].ToString().Trim() == "1" || dr["change_price"].ToString().Trim() == "是" || dr["change_price"].ToString().Trim() == "可以")
                            {
                                change_price = "1";
                            }
                            if (dr["change_price"].ToString().Trim() == "0" || dr["change_price"].ToString().Trim() == "不是" || dr["change_price"].ToString().Trim() == "不可以")
                            {
                                change_price = "0";
                            }
                            if (string.IsNullOrEmpty(dr["change_price"].ToString().Trim()))
                            {
                                change_price = "1";
                            }
                            dr["change_price"] = change_price;

                            // en_gift follows the same mapping, so a blank cell allows gifting
                            // with "1".
                            string en_gift = string.Empty;//商品是否允许赠送
                            if (dr["en_gift"].ToString().Trim() == "1" || dr["en_gift"].ToString().Trim() == "是" || dr["en_gift"].ToString().Trim() == "可以")
                            {
                                en_gift = "1";
                            }
                            if (dr["en_gift"].ToString().Trim() == "0" || dr["en_gift"].ToString().Trim() == "不是" || dr["en_gift"].ToString().Trim() == "不可以")
                            {
                                en_gift = "0";
                            }
                            if (string.IsNullOrEmpty(dr["en_gift"].ToString().Trim()))
                            {
                                en_gift = "1";
                            }
                            dr["en_gift"] = en_gift;

                            // branch_price follows the same mapping, so a blank cell is stored as
                            // "1".
                            string branch_price = string.Empty;//是否总部统一定价
                            if (dr["branch_price"].ToString().Trim() == "1" || dr["branch_price"].ToString().Trim() == "是" || dr["branch_price"].ToString().Trim() == "可以")
                            {
                                branch_price = "1";
                            }
                            if (dr["branch_price"].ToString().Trim() == "0" || dr["branch_price"].ToString().Trim() == "不是" || dr["branch_price"].ToString().Trim() == "不可以")
                            {
                                branch_price = "0";
                            }
                            if (string.IsNullOrEmpty(dr["branch_price"].ToString().Trim()))
                            {
                                branch_price = "1";
                            }
                            dr["branch_price"] = branch_price;

                            // Blank or whitespace-only VIP flags and prices become "0"; other
                            // values are written back trimmed.
                            dr["vip_acc_flag"] = dr["vip_acc_flag"].ToString().Trim() == "" ? "0" : dr["vip_acc_flag"].ToString().Trim();
                            dr["vip_price2"] = dr["vip_price2"].ToString().Trim() == "" ? "0" : dr["vip_price2"].ToString().Trim();
                            dr["vip_price3"] = dr["vip_price3"].ToString().Trim() == "" ? "0" : dr["vip_price3"].ToString().Trim();
                            dr["vip_price4"] = dr["vip_price4"].ToString().Trim() == "" ? "0" : dr["vip_price4"].ToString().Trim();
                            dr["vip_price5"] = dr["vip_price5"].ToString().Trim() == "" ? "0" : dr["vip_price5"].ToString().Trim();
                            // The empty test runs before trimming, so a whitespace-only sup_rate
                            // is not replaced and is written back as an empty string.
                            dr["sup_rate"] = string.IsNullOrEmpty(dr["sup_rate"].ToString()) ? "0" : dr["sup_rate"].ToString().Trim();
                            // "按金额" maps to "1" and "按比例" to "0"; blank defaults to "1"; any other
                            // non-empty text, such as an already coded "0", is left unchanged.
                            string dpfm_type = dr["dpfm_type"].ToString();
                            if (!string.IsNullOrEmpty(dpfm_type))
                            {
                                if (dpfm_type == "按金额")
                                {
                                    dr["dpfm_type"] = "1";
                                }
                                if (dpfm_type == "按比例")
                                {
                                    dr["dpfm_type"] = "0";
                                }
                            }
                            else
                            {
                                dr["dpfm_type"] = "1";
                            }
                            // return_rate uses the same empty-before-trim test as sup_rate.
                            dr["return_rate"] = string.IsNullOrEmpty(dr["return_rate"].ToString()) ? "0" : dr["return_rate"].ToString().Trim();
                            // When this branch added vip_acc_num, every row already holds 0 from
                            // the column default, so the "0" here only applies to supplied blank
                            // cells.
                            dr["vip_acc_num"] = string.IsNullOrEmpty(dr["vip_acc_num"].ToString()) ? "0" : dr["vip_acc_num"].ToString().Trim();

                            // A blank measure_flag is stored as "0"; any other value is kept
                            // untrimmed.
                            string measure_flag = dr["measure_flag"].ToString();
                            if (string.IsNullOrEmpty(measure_flag))
                            {
                                measure_flag = "0";
                            }
                            dr["measure_flag"] = measure_flag;

                            // A blank or negative package_ratio becomes "1"; zero and positive
                            // values are kept, e.g. "-2" becomes "1", "0" stays "0" and "6" stays
                            // "6".
                            string package_ratio = dr["package_ratio"].ToString();
                            if (string.IsNullOrEmpty(package_ratio))
                            {
                                package_ratio = "1";
                            }
                            else if (Convert.ToDecimal(package_ratio) < 0)
                            {
                                package_ratio = "1";
                            }
                            dr["package_ratio"] = package_ratio;
                        }
                    }
                    break;
                case "新品商品数据"://商品数据（新品）

                    // New-product rows get the same added columns as the goods branch, plus
                    // sale_flag '0' and item_stock '1' as defaults.
                    data.Columns.AddRange(new DataColumn[] { 
                      new DataColumn("item_subname", typeof(string)),
                        new DataColumn("build_date", typeof(DateTime)) { AllowDBNull = false, DefaultValue = DateTime.Now }, 
                        new DataColumn("status", typeof(char)) { AllowDBNull = false, DefaultValue = '1' } , 
                        new DataColumn("sale_flag", typeof(char)) { AllowDBNull = false, DefaultValue = '0' },
                          new DataColumn("item_stock", typeof(char)) { AllowDBNull = false, DefaultValue = '1' }});
                    //填充app机构号
                    #region 填充app机构号
                    Table tableSchema = _dbHelper.Tables.Where(t => t.TableName.Equals("t_bd_appitem_info", StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                    // app_branch_no is added only when the cached schema for t_bd_appitem_info
                    // lists that column. SingleOrDefault throws if more than one cached table
                    // matches the name ignoring case.
                    if (tableSchema != null && tableSchema.Columns != null && tableSchema.Columns.Count > 0
                        && tableSchema.Columns.Any(p => p.ColumnName == "app_branch_no"))
                    {
                        // A supplied app_branch_no column is kept, but the row loop overwrites its
                        // values.
                        if (!data.Columns.Contains("app_branch_no"))
                        {
                            data.Columns.Add(new DataColumn("app_branch_no", typeof(string)));
                        }
                    }
                    #endregion
                    // Only the two tax defaults are read from the setup row here; combine_sta,
                    // stock_type and package_ratio are not defaulted in this branch.
                    DataTable dtUpSet = _dbHelper.ExecuteQueryAsDataTable("select * from t_bd_item_setup with(nolock) ", CommandType.Text, null);//税率
                    Decimal decPurchTaxa = Convert.ToDecimal(0d);
                    Decimal decSaleTaxa = Convert.ToDecimal(0d);
                    if (dtUpSet.Rows.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(dtUpSet.Rows[0]["purchase_tax"].ToString()))
                        {
                            decPurchTaxa = Convert.ToDecimal(dtUpSet.Rows[0]["purchase_tax"].ToString());
                        }
                        if (!string.IsNullOrEmpty(dtUpSet.Rows[0]["sale_tax"].ToString()))
                        {
                            decSaleTaxa = Convert.ToDecimal(dtUpSet.Rows[0]["sale_tax"].ToString());
                        }
                    }
                    // As in the goods branch, vip_acc_num is added with 0 only when the import
                    // lacks it.
                    if (!data.Columns.Contains("vip_acc_num"))
                    {
                        data.Columns.Add(new DataColumn("vip_acc_num", typeof(decimal)) { DefaultValue = 0m });
                    }
                    if (data.Rows.Count > 0)
                    {
                        for (int i = 0; i < data.Rows.Count; i++)
                        {
                            #region 填充app机构号
                            // Every row gets "0000" in app_branch_no whenever the column exists,
                            // whether it was supplied or added above.
                            if (data.Columns.Contains("app_branch_no"))
                            {
                                data.Rows[i]["app_branch_no"] = "0000";
                            }
                            #endregion
                            // Blank taxes take the positive setup value, else 0.13; supplied
                            // values stay as typed.
                            if (string.IsNullOrEmpty(data.Rows[i]["purchase_tax"].ToString()))
                            {
                                if (decPurchTaxa > 0)
                                {
                                    data.Rows[i]["purchase_tax"] = decPurchTaxa;
                                }
                                else
                                {
                                    data.Rows[i]["purchase_tax"] = 0.13m;
                                }
                            }
                            if (string.IsNullOrEmpty(data.Rows[i]["sale_tax"].ToString()))
                            {
                                if (decSaleTaxa > 0)
                                {
                                    data.Rows[i]["sale_tax"] = decSaleTaxa;
                                }
                                else
                                {
                                    data.Rows[i]["sale_tax"] = 0.13m;
                                }
                            }
                            DataRow dr = data.Rows[i];
                            // The ten-character short name is derived exactly as in the goods
                            // branch.
                            dr["item_subname"] = dr["item_name"].ToString().Length > 10 ? dr["item_name"].ToString().Substring(0, 10) : dr["item_name"].ToString();
                            // The four yes/no flags use the same mapping as in the goods branch:
                            // yes words give "1", no words "0", blank "1", and other text becomes
                            // empty.
                            string en_dis = string.Empty;//商品是否允许打折
                            if (dr["en_dis"].ToString().Trim() == "1" || dr["en_dis"].ToString().Trim() == "是" || dr["en_dis"].ToString().Trim() == "可以")
                            {
                                en_dis = "1";
                            }
                            if (dr["en_dis"].ToString().Trim() == "0" || dr["en_dis"].ToString().Trim() == "不是" || dr["en_dis"].ToString().Trim() == "不可以")
                            {
                                en_dis = "0";
                            }
                            if (string.IsNullOrEmpty(dr["en_dis"].ToString().Trim()))
                            {
                                en_dis = "1";
                            }
                            dr["en_dis"] = en_dis;

                            string change_price = string.Empty;//商品是否允许改价
                            if (dr["change_price"].ToString().Trim() == "1" || dr["change_price"].ToString().Trim() == "是" || dr["change_price"].ToString().Trim() == "可以")
                            {
                                change_price = "1";
                            }
                            if (dr["change_price"].ToString().Trim() == "0" || dr["change_price"].ToString().Trim() == "不是" || dr["change_price"].ToString().Trim() == "不可以")
                            {
                                change_price = "0";
                            }
                            if (string.IsNullOrEmpty(dr["change_price"].ToString().Trim()))
                            {
                                change_price = "1";
                            }
                            dr["change_price"] = change_price;

                            string en_gift = string.Empty;//商品是否允许赠送
                            if (dr["en_gift"].ToString().Trim() == "1" || dr["en_gift"].ToString().Trim() == "是" || dr["en_gift"].ToString().Trim() == "可以")
                            {
                                en_gift = "1";
                            }
                            if (dr["en_gift"].ToString().Trim() == "0" || dr["en_gift"].ToString().Trim() == "不是" || dr["en_gift"].ToString().Trim() == "不可以")
                            {
                                en_gift = "0";
                            }
                            if (string.IsNullOrEmpty(dr["en_gift"].ToString().Trim()))
                            {
                                en_gift = "1";
                            }
                            dr["en_gift"] = en_gift;

                            string branch_price = string.Empty;//是否总部统一定价
                            if (dr["branch_price"].ToString().Trim() == "1" || dr["branch_price"].ToString().Trim() == "是" || dr["branch_price"].ToString().Trim() == "可以")
                            {
                                branch_price = "1";
                            }
                            if (dr["branch_price"].ToString().Trim() == "0" || dr["branch_price"].ToString().Trim() == "不是" || dr["branch_price"].ToString().Trim() == "不可以")
                            {
                                branch_price = "0";
                            }
                            if (string.IsNullOrEmpty(dr["branch_price"].ToString().Trim()))
                            {
                                branch_price = "1";
                            }
                            dr["branch_price"] = branch_price;

                            // Blank VIP flags and prices default to "0", and the other values are
                            // written back trimmed, as for goods.
                            dr["vip_acc_flag"] = dr["vip_acc_flag"].ToString().Trim() == "" ? "0" : dr["vip_acc_flag"].ToString().Trim();
                            dr["vip_price2"] = dr["vip_price2"].ToString().Trim() == "" ? "0" : dr["vip_price2"].ToString().Trim();
                            dr["vip_price3"] = dr["vip_price3"].ToString().Trim() == "" ? "0" : dr["vip_price3"].ToString().Trim();
                            dr["vip_price4"] = dr["vip_price4"].ToString().Trim() == "" ? "0" : dr["vip_price4"].ToString().Trim();
                            dr["vip_price5"] = dr["vip_price5"].ToString().Trim() == "" ? "0" : dr["vip_price5"].ToString().Trim();
                            dr["sup_rate"] = string.IsNullOrEmpty(dr["sup_rate"].ToString()) ? "0" : dr["sup_rate"].ToString().Trim();
                            // dpfm_type maps "按金额" to "1" and "按比例" to "0", defaults blank to "1"
                            // and leaves other text unchanged.
                            string dpfm_type = dr["dpfm_type"].ToString();
                            if (!string.IsNullOrEmpty(dpfm_type))
                            {
                                if (dpfm_type == "按金额")
                                {
                                    dr["dpfm_type"] = "1";
                                }
                                if (dpfm_type == "按比例")
                                {
                                    dr["dpfm_type"] = "0";
                                }
                            }
                            else
                            {
                                dr["dpfm_type"] = "1";
                            }
                            dr["return_rate"] = string.IsNullOrEmpty(dr["return_rate"].ToString()) ? "0" : dr["return_rate"].ToString().Trim();
                            dr["vip_acc_num"] = string.IsNullOrEmpty(dr["vip_acc_num"].ToString()) ? "0" : dr["vip_acc_num"].ToString().Trim();

                            // measure_flag defaults blank to "0"; package_ratio is not checked in
                            // this branch.
                            string measure_flag = dr["measure_flag"].ToString();
                            if (string.IsNullOrEmpty(measure_flag))
                            {
                                measure_flag = "0";
                            }
                            dr["measure_flag"] = measure_flag;
                        }
                    }
                    break;

                case "会员数据"://会员数据
                    // save_amt receives the parsed stored balance below, and oper_id defaults to
                    // "1001" on every row.
                    data.Columns.AddRange(new DataColumn[] { 
                      new DataColumn("oper_id", typeof(string)) { AllowDBNull = false, DefaultValue = "1001" },
                      new DataColumn("save_amt", typeof(decimal)) });
                    Decimal memberAmount = Convert.ToDecimal(0d);
                    foreach (DataRow row in data.Rows)
                    {
                        string residual_amt = row["residual_amt"].ToString();//剩余储值
                        // Decimal.TryParse sets memberAmount to 0 on failure, so an unparseable or
                        // blank residual_amt is stored as 0 rather than flagged.
                        Decimal.TryParse(residual_amt, out memberAmount);
                        row["save_amt"] = memberAmount;
                        memberAmount = new Decimal(0);
                        string vip_tax = row["vip_tax"].ToString();
                        // vip_tax is replaced by its parsed decimal, or 0 when it cannot be
                        // parsed.
                        Decimal.TryParse(vip_tax, out memberAmount);
                        row["vip_tax"] = memberAmount;

                        string vipStart = row["vip_start_date"].ToString().Trim();
                        string vipEnd = row["vip_end_date"].ToString().Trim();
                        string savStart = row["sav_start_date"].ToString().Trim();
                        string savEnd = row["sav_end_date"].ToString().Trim();
                        // The dates are compared only when both are present, thanks to
                        // short-circuit evaluation; non-empty text that DateTime.Parse cannot read
                        // throws FormatException.
                        if (vipStart != "" && vipEnd != "" && DateTime.Parse(vipStart) > DateTime.Parse(vipEnd))
                        {
                            row["ErrorMsg"] = "异常数据：会员开始有效期不能大于会员结束日期";
                        }
                        if (savStart != "" && savEnd != "" && DateTime.Parse(savStart) > DateTime.Parse(savEnd))
                        {
                            row["ErrorMsg"] = "异常数据：储值开始有效期不能大于储值结束日期";
                        }
                        // These checks run after the order checks and overwrite ErrorMsg, so when
                        // several rules fail, the last one in this order is the message kept.
                        if ((vipStart != "") != (vipEnd != ""))
                        {
                            row["ErrorMsg"] = "异常数据：会员有效期必须全部录入或者全部为空";
                        }
                        if ((savStart != "") != (savEnd != ""))
                        {
                            row["ErrorMsg"] = "异常数据：储值有效期必须全部录入或者全部为空";
                        }
                    }
                    break;

                case "PLUS会员":
                    foreach (DataRow row in data.Rows)
                    {
                        // PLUS rows only get the start/end order check; a half-filled pair passes,
                        // and unparseable date text throws.
                        string plusStart = row["start_date"].ToString().Trim();
                        string plusEnd = row["end_date"].ToString().Trim();
                        if (plusStart != "" && plusEnd != "" && DateTime.Parse(plusStart) > DateTime.Parse(plusEnd))
                        {
                            row["ErrorMsg"] = "异常数据：会员开始有效期不能大于会员结束日期";
                        }
                    }
                    break;

                case "寄存数据"://寄存主档
                    // flow_no is filled later from the branch number and a daily sequence. flow_id
                    // is a decimal whose default string "1" is converted when the column is
                    // created.
                    data.Columns.AddRange(new DataColumn[] { 
                      new DataColumn("flow_no", typeof(string)) { AllowDBNull = true },
                      new DataColumn("flow_id", typeof(decimal)) { AllowDBNull = false, DefaultValue = "1" },
                      new DataColumn("sell_way", typeof(string)) { AllowDBNull = false, DefaultValue = "A" },
                      new DataColumn("oper_id", typeof(string)) { AllowDBNull = false, DefaultValue = "1001" },
                      new DataColumn("sale_man", typeof(string)) { AllowDBNull = false, DefaultValue = "9999" },
                      new DataColumn("stock_flag", typeof(string)) { AllowDBNull = false, DefaultValue = "1" },
                      new DataColumn("memo", typeof(string)) { AllowDBNull = false, DefaultValue = "寄存" } });

                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        #region 处理远程仓
                        // One lookup per row reads the item's stock and batch settings; quotes are
                        // doubled so the code can sit inside the SQL string literal.
                        string item_no = Convert.ToString(data.Rows[i]["item_no"]);
                        string sqlItem = "SELECT item_stock,stock_type FROM dbo.t_bd_item_info with(nolock) WHERE item_no='"
                                        + item_no.Replace("'", "''") + "'";
                        DataTable dtItem = _dbHelper.ExecuteQueryAsDataTable(sqlItem, CommandType.Text, null);
                        // When the item is not found, the row keeps the default stock_flag "1" and
                        // its barcode, and no error is set.
                        if (dtItem.Rows.Count > 0)
                        {
                            // An item_stock of "0" on the item changes the row's stock_flag from
                            // the default "1" to "0".
                            if (dtItem.Rows[0]["item_stock"].ToString().Trim() == "0")
                            {
                                data.Rows[i]["stock_flag"] = "0";//1不允许进出库  0 为可进出库
                            }
                            if (dtItem.Rows[0]["stock_type"].ToString().Trim() == "P")
                            {
                                // A batch item ("P") must carry a batch number in item_barcode;
                                // the message is appended so earlier errors on the row are kept.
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
                                // For non-batch items the barcode cell is cleared, so a stray
                                // batch number is not stored.
                                data.Rows[i]["item_barcode"] = "";//防止用户在批次货号有内容，实际为非批次商品
                            }
                        }
                        #endregion
                    }

                    #region 生成寄存单号
                    // strDate is today's yyMMdd, used to find today's highest sequence among
                    // existing numbers ending in p.
                    DateTime dtNow = System.DateTime.Now;
                    string strDate = dtNow.ToString("yyMMdd");
                    // flow_no is laid out as two four-character branch prefixes, six date digits,
                    // five sequence digits and a suffix, so the date sits at characters 9 to 14
                    // and the sequence at 15 to 19 in SQL's 1-based SUBSTRING.
                    string sqlMax = "SELECT MAX(SUBSTRING(flow_no,15,5)) FROM t_rm_tend_luggage_info with(nolock) WHERE flow_no LIKE '%p' AND SUBSTRING(flow_no,9,6)='" + strDate + "'";
                    // Convert.ToString turns a NULL result (no flow numbers today) into an empty
                    // string, which selects the first branch below.
                    string strMax = Convert.ToString(_dbHelper.ExecuteQueryAsSingle(sqlMax, CommandType.Text, null));

                    //生成流水号  4(机构编码)+4（机构号）+YYMMDD+00001+'p'
                    if (string.IsNullOrEmpty(strMax))
                    {
                        dtNow = System.DateTime.Now;
                        string strDate2 = dtNow.ToString("yyMMdd");
                        // With no numbers yet today, numbering starts at 1 and goes up after each
                        // row, so the third row gets "00003".
                        int sequence = 1;
                        foreach (DataRow dataRow in data.Rows)
                        {
                            string zeros = "00000";
                            // The sequence is zero-padded to five digits, e.g. 7 gives "0000" +
                            // "7" = "00007". A sequence of six or more digits makes the Substring
                            // length negative and throws ArgumentOutOfRangeException.
                            string sequenceText = zeros.Substring(0, 5 - sequence.ToString().Length) + sequence.ToString();

                            string branch_no = dataRow["branch_no"].ToString().Trim();
                            // A row whose branch_no is shorter than four characters keeps a null
                            // flow_no but still uses up a sequence number.
                            if (branch_no.Length >= 4)
                            {
                                // Example: branch "0101" with sequence 13 gives "01010101", the
                                // six date digits, "00013" and "P".
                                dataRow["flow_no"] = branch_no.Substring(0, 4) + branch_no.Substring(0, 4) + strDate2 + sequenceText + "P";
                            }
                            sequence = sequence + 1;
                        }
                    }
                    else
                    {
                        // Numbering continues after today's highest stored sequence, e.g. "00012"
                        // becomes 12, so the first row gets 13. Convert.ToInt32 throws if that
                        // substring is not numeric.
                        int sequence = Convert.ToInt32(strMax);
                        dtNow = System.DateTime.Now;
                        string strDate2 = dtNow.ToString("yyMMdd");
                        foreach (DataRow dataRow in data.Rows)
                        {
                            sequence = sequence + 1;
                            string zeros = "00000";
                            string sequenceText = zeros.Substring(0, 5 - sequence.ToString().Length) + sequence.ToString();

                            string branch_no = dataRow["branch_no"].ToString().Trim();
                            // Length > 3 is the same test as >= 4 in the other branch, so
                            // Substring(0, 4) cannot run past the end.
                            if (branch_no.Length > 3)
                            {
                                dataRow["flow_no"] = branch_no.Substring(0, 4) + branch_no.Substring(0, 4) + strDate2 + sequenceText + "P";
                            }

                        }
                    }
                    #endregion
                    break;
                case "计次定义"://计次定义
                    // Counting definitions only receive type_no "JC" through the column default.
                    data.Columns.AddRange(new DataColumn[] { new DataColumn("type_no", typeof(string)) { AllowDBNull = false, DefaultValue = "JC" } });
                    break;
                case "计次方案"://计次方案
                    foreach (DataRow item in data.Rows)
                    {
                        // Flags 1 to 4 zero consum_count and valid_days. The test runs before the
                        // trim below, so a padded value such as " 1 " does not match.
                        if (item["stored_flag"].ToString() == "1" || item["stored_flag"].ToString() == "2" || item["stored_flag"].ToString() == "3" || item["stored_flag"].ToString() == "4")
                        {
                            item["consum_count"] = "0";
                            item["valid_days"] = "0";
                        }
                        // Blank stored_flag and stop_flag default to "0"; other values are written
                        // back trimmed.
                        item["stored_flag"] = item["stored_flag"].ToString().Trim() == "" ? "0" : item["stored_flag"].ToString().Trim();
                        item["stop_flag"] = item["stop_flag"].ToString().Trim() == "" ? "0" : item["stop_flag"].ToString().Trim();
                        // A blank server_id flags the row, which stays in the table.
                        if (item["server_id"].ToString().Trim() == "")
                        {
                            item["ErrorMsg"] = "异常数据：计次类型不能为空";
                        }
                    }
                    break;

                case "计次查询":
                    // These columns are derived per row below; the input must not already contain
                    // any of them.
                    data.Columns.AddRange(new DataColumn[] { 
                      new DataColumn("server_type_code", typeof(string)),
                      new DataColumn("confirm_man", typeof(string)),
                      new DataColumn("flow_id", typeof(int)),
                      new DataColumn("pay_way", typeof(string)) });

                    foreach (DataRow item in data.Rows)
                    {
                        // A blank approve_flag defaults to "1".
                        item["approve_flag"] = item["approve_flag"].ToString().Trim() == "" ? "1" : item["approve_flag"].ToString().Trim();
                        if (item["server_no"].ToString().Trim() == "")
                        {
                            item["ErrorMsg"] = "异常数据：方案编号不能为空";
                        }
                        else
                        {
                            string server_no = item["server_no"].ToString().Trim();
                            // One query per row finds the plan by server_no; quotes are doubled so
                            // the value fits inside the SQL literal.
                            string sqlcmd = "select * from t_rm_vip_storedinfo with(nolock) where server_no='" + server_no.Replace("'", "''") + "' ";
                            DataTable dt = _dbHelper.ExecuteQueryAsDataTable(sqlcmd, CommandType.Text, null);
                            string servertype = string.Empty;
                            // server_type_code takes the plan's server_id, or an empty string when
                            // no plan matches; an unknown plan number is not flagged.
                            servertype = dt.Rows.Count > 0 ? dt.Rows[0]["server_id"].ToString() : "";
                            item["server_type_code"] = servertype;

                        }
                        // confirm_man copies oper_id trimmed, and stays empty when oper_id is
                        // blank.
                        item["confirm_man"] = string.IsNullOrEmpty(item["oper_id"].ToString().Trim()) ? string.Empty : item["oper_id"].ToString().Trim();
                        item["flow_id"] = 1;
                    }
                    break;

                case "专项储值流水"://专项储值
                    // Thirteen fixed-value columns are added; the input must not already contain
                    // any of them (for example item_no or oper_id), or AddRange throws.
                    data.Columns.AddRange(new DataColumn[] { 
                      new DataColumn("db_flag", typeof(int)),
                      new DataColumn("oper_des", typeof(string)),
                      new DataColumn("oper_type", typeof(string)),
                      new DataColumn("oper_id", typeof(string)),
                      new DataColumn("ope_date", typeof(DateTime)),
                      new DataColumn("memo", typeof(string)),
                      new DataColumn("sale_qty", typeof(decimal)),
                      new DataColumn("com_flag", typeof(string)),
                      new DataColumn("pay_num", typeof(decimal)),
                      new DataColumn("specsav_flag", typeof(string)),
                      new DataColumn("inverse_flag", typeof(string)),
                      new DataColumn("item_no", typeof(string)),
                      new DataColumn("remain_amt", typeof(decimal))});

                    foreach (DataRow item in data.Rows)
                    {
                        // Every row gets the same constant bookkeeping values, whatever the
                        // spreadsheet held.
                        item["db_flag"] = 1;
                        item["oper_des"] = "储值卡-专项充值";
                        item["oper_type"] = "4";
                        item["oper_id"] = "1001";
                        item["ope_date"] = DateTime.Now;
                        item["memo"] = "前台充值";
                        item["sale_qty"] = 0;
                        item["com_flag"] = "0";
                        item["pay_num"] = 0;
                        item["specsav_flag"] = "1";
                        item["inverse_flag"] = "0";
                        item["item_no"] = "9999";
                        Decimal consum_amt = new Decimal(0);
                        // remain_amt starts equal to the parsed consum_amt, e.g. "50.5" gives
                        // 50.5. Text that cannot be parsed gives 0 and is not flagged.
                        if (Decimal.TryParse(item["consum_amt"].ToString(), out consum_amt))
                        {
                            item["remain_amt"] = consum_amt;
                        }
                        else
                        {
                            item["remain_amt"] = 0;
                        }
                    }
                    break;
                case "礼券"://礼券
                    data.Columns.AddRange(new DataColumn[] { 
                      new DataColumn("oper_id", typeof(string)),
                      new DataColumn("memo", typeof(string)),
                      new DataColumn("status", typeof(string))
                    });

                    // Each coupon row gets the fixed operator "1001", the memo "工具导入" and status
                    // "1".
                    foreach (DataRow item in data.Rows)
                    {
                        item["oper_id"] = "1001";
                        item["memo"] = "工具导入";
                        item["status"] = "1";

                    }
                    break;
                case "组合商品数据":
                    // relation_px defaults to "0" for every combo row.
                    data.Columns.AddRange(new DataColumn[] { new DataColumn("relation_px", typeof(string)) { AllowDBNull = false, DefaultValue = "0" }, });
                    // "工具导入" is appended to any existing memo, e.g. "A" becomes "A工具导入" and a
                    // blank memo becomes just the suffix. ToList lets List.ForEach run over the
                    // rows.
                    data.Rows.Cast<DataRow>().ToList().ForEach(j => j["memo"] = (string.IsNullOrEmpty(j["memo"].ToString()) ? "" : j["memo"].ToString()) + "工具导入");
                    break;
                default:
                    break;
            }

            // The UUID loop runs after every branch, so each row, including rows flagged in
            // ErrorMsg, gets an identifier.
            foreach (DataRow item in data.Rows)
            {
                // Each value comes from Extensions.SequentialGUID applied to a fresh Guid.
                item["UUID"] = Extensions.SequentialGUID(Guid.NewGuid());
            }
        }


        #endregion
    }
}
