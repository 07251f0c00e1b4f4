/*
 * Validates, enriches and repairs imported data against a SQL Server database through the shared
 * `_dbHelper`, reporting progress through `WriteUIMessage`. `ControlDataBySysParam` changes an
 * in-memory DataTable before it is written: it adds a column, checks brand codes against their
 * parents, or checks item codes for duplicates, depending on the import type and system settings
 * in `t_sys_system`. `Prepare` and `RepairDataRelationship` each send batches of fixed SQL
 * statements through `ExecuteNonQuery`. They catch any exception, report it and return false
 * rather than throwing. `EncryptAmount` and `IsHasChinese` are standalone string helpers that use
 * no shared state.
 */
using EVMETOR.Core;
using EVMETOR.Core.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.DataImportTool.Utils
{
    /// <summary>
    /// 数据导入处理工具
    /// </summary>
    public partial class DataImportTooler : IDisposable
    {
        #region 扩展方法
        /// <summary>
        /// 根据配置处理数据
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="data"></param>
        private void ControlDataBySysParam(string typeName, DataTable data)
        {
            // Only the three import type names below are handled; any other name reaches the
            // default branch and returns with the table unchanged.
            switch (typeName)
            {
                case "会员数据":
                    {
                        // Counts the columns named mobile_mantissa on t_rm_vip_info in the
                        // database's syscolumns catalog, so the result is 0 when the target table
                        // lacks that column.
                        string sql = "SELECT count(1) FROM syscolumns with(nolock) WHERE id = object_id('t_rm_vip_info') and name = 'mobile_mantissa'";
                        object ret = this._dbHelper.ExecuteQueryAsSingle(sql, CommandType.Text, null);
                        // A null or "0" result means the database has no such column, so the
                        // import table is left without it and nothing is written to that field.
                        if (ret == null || ret.ToString() == "0")
                        {
                            break;
                        }
                        // DataColumnCollection.Add throws DuplicateNameException if the table
                        // already has a mobile_mantissa column, so the caller must pass a table
                        // without one.
                        data.Columns.Add(new DataColumn("mobile_mantissa", typeof(string)));
                        break;
                    }
                case "品牌信息数据":
                    {
                        // Reads the brand_one_level_6bit setting; a missing row or an empty value
                        // leaves is6Bit false below, and only the exact value "1" sets it true.
                        DataTable dt = this._dbHelper.ExecuteQueryAsDataTable("SELECT sys_var_value FROM dbo.t_sys_system with(nolock) WHERE sys_var_id='brand_one_level_6bit'", CommandType.Text, null);
                        bool is6Bit = false;
                        if (dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0]["sys_var_value"].ToString()))
                        {
                            is6Bit = Convert.ToString(dt.Rows[0]["sys_var_value"]) == "1";
                        }
                        // When the setting is "1", no parent linking, length check or UUID
                        // assignment happens for any row in this import.
                        if (is6Bit)
                        {
                            break;
                        }
                        // Each row of the import table is visited once. Rows are updated in place
                        // in the brand_parent, ErrorMsg and UUID columns, so the table must
                        // already contain those columns and item_brand.
                        using (IEnumerator<DataRow> enumerator = data.Rows.OfType<DataRow>().GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                DataRow item = enumerator.Current;
                                // The brand code is trimmed before its length is checked, so
                                // surrounding spaces do not count toward the 2/4/6 rule.
                                string brandNo = item["item_brand"].ToString().Trim();
                                // Codes of 4 or 6 characters are child brands whose parent is the
                                // code without its last two characters: "0102" gives parent "01",
                                // and "010203" gives parent "0102".
                                if (brandNo.Length == 4 || brandNo.Length == 6)
                                {
                                    string parentNo = brandNo.Substring(0, brandNo.Length - 2);
                                    // The parent is first looked for among the rows being
                                    // imported, so a parent and child arriving in the same batch
                                    // link to each other without a database lookup.
                                    if (data.Rows.OfType<DataRow>().Any((DataRow r) => r["item_brand"].ToString().Equals(parentNo)))
                                    {
                                        item["brand_parent"] = parentNo;
                                    }
                                    else
                                    {
                                        // Otherwise the parent is looked up in the existing brand
                                        // table with a parameterized query. A null or empty result
                                        // counts as "not found" on the next line.
                                        object parentBrand = this._dbHelper.ExecuteQueryAsSingle("SELECT item_brand FROM t_bd_item_brand with(nolock) WHERE item_brand=@item_brand", CommandType.Text, new DbParameter[] { new SqlParameter("@item_brand", parentNo) });
                                        // A missing parent leaves brand_parent untouched and
                                        // records an error on the row instead, so the row is
                                        // flagged rather than dropped.
                                        if (string.IsNullOrEmpty(Convert.ToString(parentBrand)))
                                        {
                                            // The first error on a row gets the "异常数据：" prefix;
                                            // later errors are appended after a comma, so one
                                            // ErrorMsg can collect several problems from different
                                            // checks.
                                            if (string.IsNullOrEmpty(item["ErrorMsg"].ToString()))
                                            {
                                                item["ErrorMsg"] = string.Format("异常数据：品牌编码[{0}]的父类品牌不存在", brandNo);
                                            }
                                            else
                                            {
                                                item["ErrorMsg"] = item["ErrorMsg"] + string.Format(",品牌编码[{0}]的父类品牌不存在", brandNo);
                                            }
                                        }
                                        else
                                        {
                                            item["brand_parent"] = parentBrand.ToString().Trim();
                                        }
                                    }
                                }
                                else if (brandNo.Length != 2)
                                {
                                    // Length 2 is a top-level brand and passes without a parent.
                                    // Any other length, including 0 for a blank code, records the
                                    // length error here.
                                    if (string.IsNullOrEmpty(item["ErrorMsg"].ToString()))
                                    {
                                        item["ErrorMsg"] = string.Format("异常数据：品牌编码[{0}]长度非法，长度为2或者4或者6位！", brandNo);
                                    }
                                    else
                                    {
                                        item["ErrorMsg"] = item["ErrorMsg"] + string.Format(",品牌编码[{0}]长度非法，长度为2或者4或者6位！", brandNo);
                                    }
                                }
                                // Every visited row gets a new UUID from
                                // Extensions.SequentialGUID, whether it passed or failed the
                                // checks above.
                                item["UUID"] = Extensions.SequentialGUID(Guid.NewGuid());
                            }
                            // This break leaves the switch after the loop; the using block
                            // disposes the enumerator first.
                            break;
                        }
                    }
                case "商品数据":
                    {
                        // Reads the bi_code_repeatabili setting. The value "1" means repeated item
                        // sub-codes are allowed, and the duplicate check below is skipped.
                        DataTable icrtable = this._dbHelper.ExecuteQueryAsDataTable("SELECT sys_var_value FROM dbo.t_sys_system with(nolock) WHERE sys_var_id='bi_code_repeatabili'", CommandType.Text, null);
                        bool isDiDup = false;
                        if (icrtable.Rows.Count > 0 && !string.IsNullOrEmpty(icrtable.Rows[0]["sys_var_value"].ToString()))
                        {
                            isDiDup = (Convert.ToString(icrtable.Rows[0]["sys_var_value"]) == "1");
                        }
                        if (isDiDup)
                        {
                            break;
                        }
                        using (IEnumerator<DataRow> enumerator = data.Rows.OfType<DataRow>().GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                DataRow item = enumerator.Current;
                                // item_subno is trimmed, so rows whose sub-code is empty or only
                                // whitespace skip the database check.
                                string itemSubNo = item["item_subno"].ToString().Trim();
                                if (itemSubNo != null && itemSubNo.TrimEnd(new char[0]) != "")
                                {
                                    // Counts existing items that already use this sub-code. Only
                                    // rows already in t_bd_item_info are checked; two rows in the
                                    // same import table with the same sub-code are not compared
                                    // with each other.
                                    object recordCount = this._dbHelper.ExecuteQueryAsSingle("SELECT count(1) FROM t_bd_item_info with(nolock) WHERE item_subno=@item_subno", CommandType.Text, new DbParameter[] { new SqlParameter("@item_subno", itemSubNo) });
                                    // Any count above zero marks the row with a duplicate sub-code
                                    // error, using the same prefix-or-append rule as the brand
                                    // errors.
                                    if (Convert.ToInt32(recordCount) > 0)
                                    {
                                        if (string.IsNullOrEmpty(item["ErrorMsg"].ToString()))
                                        {
                                            item["ErrorMsg"] = string.Format("异常数据：自编码[{0}]重复", itemSubNo);
                                        }
                                        else
                                        {
                                            item["ErrorMsg"] = item["ErrorMsg"] + string.Format(",自编码[{0}]重复", itemSubNo);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    }
                // Unhandled import types make no changes to the data or to the database.
                default:
                    return;
            }
        }
        /// <summary>
        /// 执行语句准备
        /// </summary>
        /// <returns></returns>
        private bool Prepare()
        {
            // Any exception from the batch is caught and reported with its message; the method
            // then returns false instead of throwing.
            try
            {
                this.WriteUIMessage("导入前准备...");
                // Each key is a call to the pr_addDF procedure with a table name, a column name
                // and a value; the values are all null because none of the statements use
                // parameters. The keys must be unique, or the dictionary initializer throws
                // ArgumentException before any SQL runs.
                Dictionary<string, DbParameter[]> queryDict = new Dictionary<string, DbParameter[]>
                {
                    {
                        "pr_addDF 't_bd_branch_info', 'branch_clsno', '00'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'vip_price2', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'vip_price3', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'vip_price4', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'vip_price5', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'base_price1', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'base_price2', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'base_price3', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'base_price4', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'base_price5', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'base_price6', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'base_price7', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'base_price8', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'item_sup_flag', 'A'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'purchase_spec', '1'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'vip_acc_flag', '1'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'vip_acc_num', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'return_rate', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'item_stock', '1'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_info', 'package_ratio', '1'",
                        null
                    },
                    {
                        "pr_addDF 't_rm_vip_info', 'now_acc_num', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_rm_vip_info', 'use_num', '99999'",
                        null
                    },
                    {
                        "pr_addDF 't_rm_vip_info', 'branch_no', '0000'",
                        null
                    },
                    {
                        "pr_addDF 't_rm_vip_info', 'vip_zjm', ''",
                        null
                    },
                    {
                        "pr_addDF 't_rm_vip_info', 'vip_sex', '女'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_cls', 'comp_rate', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_brand', 'comp_rate', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_item_brand', 'brand_parent', ''",
                        null
                    },
                    {
                        "pr_addDF 't_bd_branch_area', 'branch_cls_parent', ''",
                        null
                    },
                    {
                        "pr_addDF 't_bd_supcust_info', 'region_no', 'QY'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_supcust_cls', 'supcust_cls_parent', ''",
                        null
                    },
                    {
                        "pr_addDF 't_bd_supcust_cls', 'supcust_comp_rate', '0'",
                        null
                    },
                    {
                        "pr_addDF 't_bd_payment_info', 'jf_flag', '1'",
                        null
                    }
                };
                // The whole set of statements is sent in one ExecuteNonQuery call using the
                // helper's configured CommandTimeout.
                this._dbHelper.ExecuteNonQuery(queryDict, this._dbHelper.CommandTimeout);
                return true;
            }
            catch (Exception e)
            {
                // The UI gets the exception text, and the false return lets the caller stop before
                // importing.
                this.WriteUIMessage(string.Format("准备失败：{0}", e.Message));
                return false;
            }
        }
        /// <summary>
        /// 修复数据完整性
        /// </summary>
        /// <returns></returns>
        private bool RepairDataRelationship(string tableNameCn, bool notRepairDateItem)
        {
            // Set in both the success path and the catch block, and returned once after them.
            bool result;
            try
            {
                this.WriteUIMessage("正在修复数据完整性...");
                // The first batch makes sure the fallback rows exist: branch area '00' with flag
                // 'B', item class 'LB' and brand 'PP'. Each insert is guarded by IF NOT EXISTS, so
                // running the repair again adds no duplicates.
                Dictionary<string, DbParameter[]> queryDict = new Dictionary<string, DbParameter[]>
                {
                    {
                        "IF NOT EXISTS(SELECT 1 FROM t_bd_branch_area with(nolock) WHERE branch_clsno = '00' AND branch_flag = 'B') BEGIN INSERT INTO t_bd_branch_area(branch_clsno, branch_clsname, branch_flag, branch_cls_parent, branch_display_flag) VALUES('00','默认区域','B','','1') END",
                        null
                    },
                    {
                        "IF NOT EXISTS(SELECT 1 FROM t_bd_item_cls with(nolock) WHERE item_clsno = 'LB') BEGIN INSERT INTO t_bd_item_cls(item_clsno, item_clsname, item_flag, cls_parent) VALUES('LB','其它类别','0','') END",
                        null
                    },
                    {
                        "IF NOT EXISTS(SELECT 1 FROM t_bd_item_brand with(nolock) WHERE item_brand = 'PP') BEGIN INSERT INTO t_bd_item_brand(item_brand, item_brandname, item_flag, brand_parent) VALUES('PP','其它品牌','0','') END",
                        null
                    }
                };
                // Batches run in separate ExecuteNonQuery calls in this order, so the default rows
                // inserted here exist before later batches rely on them. This method does not roll
                // back earlier batches when a later one fails.
                this._dbHelper.ExecuteNonQuery(queryDict, this._dbHelper.CommandTimeout);
                // Makes sure the customer class '00' (flag 'C') and supplier class 'QY' (flag 'S')
                // exist, then points customers with a blank or null region to '00'.
                queryDict = new Dictionary<string, DbParameter[]>
                {
                    {
                        "IF NOT EXISTS(SELECT 1 FROM t_bd_supcust_cls with(nolock) WHERE supcust_clsno = '00' and supcust_flag = 'C') BEGIN INSERT INTO t_bd_supcust_cls(supcust_clsno, supcust_clsname, supcust_flag) VALUES('00','客户默认区域','C') END",
                        null
                    },
                    {
                        "IF NOT EXISTS(SELECT 1 FROM t_bd_supcust_cls with(nolock) WHERE supcust_clsno = 'QY' and supcust_flag = 'S') BEGIN INSERT INTO t_bd_supcust_cls(supcust_clsno, supcust_clsname, supcust_flag) VALUES('QY','其它区域','S') END",
                        null
                    },
                    {
                        "UPDATE t_bd_supcust_info SET region_no = '00' WHERE (region_no = '' OR region_no is NULL) AND supcust_flag = 'C'",
                        null
                    }
                };
                this._dbHelper.ExecuteNonQuery(queryDict, this._dbHelper.CommandTimeout);
                // Suppliers with a blank region go to 'QY', which the previous batch made sure
                // exists. Class and brand comp_rate values outside the range 0 (inclusive) to 1
                // (exclusive), or null, are reset to 0; for example, 1.2 and -0.1 both become 0,
                // while 0.5 stays.
                queryDict = new Dictionary<string, DbParameter[]>
                {
                    {
                        "UPDATE t_bd_supcust_info SET region_no = 'QY' WHERE (region_no = '' OR region_no is NULL) AND supcust_flag = 'S'",
                        null
                    },
                    {
                        "UPDATE t_bd_item_cls SET comp_rate = 0 WHERE comp_rate >= 1 OR comp_rate < 0 OR comp_rate is NULL",
                        null
                    },
                    {
                        "UPDATE t_bd_item_brand SET comp_rate = 0 WHERE comp_rate >= 1 OR comp_rate < 0 OR comp_rate is NULL",
                        null
                    }
                };
                this._dbHelper.ExecuteNonQuery(queryDict, this._dbHelper.CommandTimeout);
                // Starts an empty dictionary so the Count check further down can tell whether
                // either branch below added statements.
                queryDict = new Dictionary<string, DbParameter[]>();
                // For an item import with date-item repair enabled, purchase_spec, shipment_spec
                // and package_ratio values that are zero, negative or null are set to 1. The batch
                // runs here, and the dictionary is emptied so the Count check below does nothing.
                if (tableNameCn == "商品数据" && !notRepairDateItem)
                {
                    queryDict.Add("UPDATE t_bd_item_info SET purchase_spec = 1 WHERE purchase_spec <= 0 OR purchase_spec is NULL", null);
                    queryDict.Add("UPDATE t_bd_item_info SET shipment_spec = 1 WHERE shipment_spec <= 0 OR shipment_spec is NULL", null);
                    queryDict.Add("UPDATE t_bd_item_info SET package_ratio = 1 WHERE package_ratio <=0 OR package_ratio IS NULL", null);
                    this._dbHelper.ExecuteNonQuery(queryDict, this._dbHelper.CommandTimeout);
                    queryDict = new Dictionary<string, DbParameter[]>();
                }
                else if (tableNameCn == "商品数据" || tableNameCn == "供应商数据")
                {
                    // Reached only for a supplier import, or for an item import with
                    // notRepairDateItem true. It sets each item's item_sup_flag from its main
                    // supplier's sale_way: 'D', 'E' or blank become 'A', and any other value is
                    // copied as is.
                    queryDict.Add("UPDATE t_bd_item_info SET item_sup_flag  = case ISNULL(sup.sale_way,'') when 'D' then 'A' when 'E' then 'A' WHEN '' THEN 'A' ELSE sup.sale_way END FROM t_bd_supcust_info sup WHERE main_supcust = sup.supcust_no AND sup.supcust_flag = 'S' AND ( item_sup_flag IS NULL OR item_sup_flag <> sup.sale_way )", null);
                    // Items whose main supplier has sale_way 'c' get item_stock forced to 1 when
                    // it differs.
                    queryDict.Add("UPDATE t_bd_item_info SET item_stock = 1 FROM t_bd_supcust_info sup WHERE main_supcust = sup.supcust_no AND sup.supcust_flag = 'S' AND sup.sale_way = 'c' AND item_stock <> 1", null);
                }
                // Runs the supplier-flag statements only when the branch above added them.
                if (queryDict.Count > 0)
                {
                    this._dbHelper.ExecuteNonQuery(queryDict, this._dbHelper.CommandTimeout);
                    queryDict = new Dictionary<string, DbParameter[]>();
                }
                // Branch price backfill runs only for item or branch/warehouse imports with
                // date-item repair enabled.
                if ((tableNameCn == "商品数据" || tableNameCn == "机构仓库数据") && !notRepairDateItem)
                {
                    DataTable dtbranchprice = new DataTable();
                    // Counts existing price rows per branch. Branches with no rows in
                    // t_pc_branch_price do not appear in this result, so they get no backfill
                    // here.
                    dtbranchprice = this._dbHelper.ExecuteQueryAsDataTable(" select count(1),branch_no from t_pc_branch_price with(nolock) group by  branch_no");
                    DataTable dtitem = new DataTable();
                    // One row with the total item count, compared below against each branch's
                    // price-row count.
                    dtitem = this._dbHelper.ExecuteQueryAsDataTable(" select count(1) from t_bd_item_info with(nolock)");
                    if (dtbranchprice.Rows.Count > 0 && dtitem.Rows.Count > 0)
                    {
                        foreach (DataRow row in dtbranchprice.Rows)
                        {
                            // A branch with fewer price rows than there are items has at least one
                            // item without a price. For example, 950 rows against 1000 items
                            // queues an insert for that branch; 1000 against 1000 does not.
                            if (Convert.ToInt32(row[0].ToString()) < Convert.ToInt32(dtitem.Rows[0][0].ToString()))
                            {
                                // Copies every item's prices into the branch's price table where
                                // that branch/item pair is missing. Branches with trade_type '8'
                                // get scheme_price as price, and the others get price. The
                                // branch_no is inlined with single quotes doubled, and each key
                                // differs by branch, so the dictionary gets no duplicate keys.
                                queryDict.Add("INSERT INTO t_pc_branch_price (branch_no,item_no,price, base_price,sale_price,vip_price,scheme_price,vip_price2,vip_price3,\r\n\t\t                   vip_price4,vip_price5,price_list,sale_flag,base_price1, base_price2, base_price3, base_price4, base_price5, base_price6, base_price7, base_price8)\r\n\t                 SELECT b.branch_no ,a.item_no, price = (CASE b.trade_type WHEN '8' THEN a.scheme_price ELSE a.price END),\r\n\t                       a.base_price,a.sale_price,a.vip_price,a.scheme_price,a.vip_price2,a.vip_price3,\r\n\t\t                   a.vip_price4,a.vip_price5,'111111111',a.sale_flag,base_price1, base_price2, base_price3, base_price4, base_price5, base_price6, base_price7, base_price8\r\n\t                 FROM t_bd_item_info a, t_bd_branch_info b \r\n\t                 WHERE b.trade_type in ('0','1', '2', '3', '8') and b.branch_no='" + row[1].ToString().Replace("'", "''") + "' and not exists (select 1 from t_pc_branch_price c where c.branch_no = b.branch_no and c.item_no = a.item_no)", null);

                            }
                        }
                    }
                    // Nothing runs if no branch was short of items, or if either count query
                    // returned no rows.
                    if (queryDict.Count > 0)
                    {
                        this._dbHelper.ExecuteNonQuery(queryDict, this._dbHelper.CommandTimeout);
                        queryDict = new Dictionary<string, DbParameter[]>();
                    }
                }

                // Null loyalty-point flags on payment methods become '0'. The statements after it
                // make sure each built-in payment way and pay_flag pair exists, each guarded by IF
                // NOT EXISTS.
                queryDict.Add("UPDATE t_bd_payment_info SET jf_flag = '0' WHERE jf_flag is NULL", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'WXF' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo)  VALUES('WXF', '0', '微支付', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'WZF' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('WZF', '0', '微支付', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'ZFB' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('ZFB', '0', '支付宝', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CFP' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CFP', '0', '项目储值付款', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CHG' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CHG', '0', '抹零', 1, 0, '0', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CHQ' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CHQ', '0', '人民币支票', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CRD' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CRD', '0', '人民币信用卡', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'GZH' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('GZH', '0', '挂帐', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'SHC' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('SHC', '0', '购物券(找)', 1, 0, '0', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'SHP' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('SHP', '0', '购物券', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'VIP' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('VIP', '0', '会员积分', 1, 0, '0', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'DJF' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('DJF', '0', '订金付款', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'YF' AND pay_flag = '4') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('YF', '4', '预付款', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'YS' AND pay_flag = '4') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('YS', '4', '预收款', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'ORD' AND pay_flag = '6') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('ORD', '6', '订货订金', 1, 0, '1', '系统默认') END", null);
                queryDict.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CZ' AND pay_flag = '6') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CZ', '6', '储值卡充值', 1, 0, '1', '系统默认') END", null);
                // Operator records whose branch_no is not exactly four characters long are moved
                // to branch '0000'.
                queryDict.Add("UPDATE t_sys_operator SET branch_no = '0000' WHERE len(branch_no) <> '4'", null);
                // This final batch runs for every import type, whatever tableNameCn is.
                this._dbHelper.ExecuteNonQuery(queryDict, this._dbHelper.CommandTimeout);
                this.WriteUIMessage("数据完整性修复完成.");
                this.WriteUIMessage("...");
                this.WriteUIMessage("...");
                result = true;
            }
            catch (Exception e)
            {
                // The message reports which statement batch failed only through the exception
                // text; statements in batches that already ran are left as they are.
                this.WriteUIMessage(string.Format("数据完整性修复失败：{0}", e.Message));
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 加密数字
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string EncryptAmount(string source)
        {
            // Blank input or input that does not parse as a decimal returns an empty string rather
            // than throwing. A null source throws on Trim, because nothing checks for null first.
            decimal result = 0m;
            source = source.Trim();
            if (string.IsNullOrEmpty(source))
            {
                return "";
            }
            // decimal.TryParse and ToString below both use the current culture, so the decimal
            // separator in the output depends on the machine's settings.
            if (!decimal.TryParse(source, out result))
            {
                return "";
            }
            // Scaling by 10000 turns amounts with up to four decimal places into whole numbers.
            // For example, "12" becomes 120000, but "1.5" becomes 15000.0, which keeps a separator
            // character that is then transformed like the digits.
            result *= 10000m;
            source = result.ToString().Trim();
            char[] charArray = source.ToCharArray();
            // Reverses the characters in place by swapping position i with its mirror for the
            // first half only. With an odd length, the middle character stays where it is; for
            // example, "120000" becomes "000021".
            for (int i = 0; i < charArray.Length; i++)
            {
                if (i <= charArray.Length / 2 - 1)
                {
                    char c = charArray[i];
                    charArray[i] = charArray[charArray.Length - 1 - i];
                    charArray[charArray.Length - 1 - i] = c;
                }
            }
            StringBuilder sb = new StringBuilder();
            for (int j = 0; j < charArray.Length; j++)
            {
                // Each character code is shifted by (length - j - 3) * 2. For a length of 6 the
                // shifts are +6, +4, +2, 0, -2 and -4, so "000021" becomes "64200-". The last
                // positions get negative shifts and can turn digits into punctuation.
                char value = Convert.ToChar(Convert.ToInt16(charArray[j]) + (charArray.Length - (j + 1) - 2) * 2);
                sb.Append(value);
            }
            return sb.ToString();
        }
        /// <summary>
        ///判断字符串中是否包含中文
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool IsHasChinese(string str)
        {
            // The class [一-龥] covers U+4E00 through U+9FA5, the basic CJK Unified Ideographs
            // block. Chinese punctuation and ideographs outside that block do not match.
            System.Text.RegularExpressions.Regex regCh = new System.Text.RegularExpressions.Regex("[一-龥]+");
            // A single matching character is enough to return true. A null str makes Regex.IsMatch
            // throw ArgumentNullException.
            if (regCh.IsMatch(str))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
