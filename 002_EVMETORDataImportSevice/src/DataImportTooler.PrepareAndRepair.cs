/*
 * Validates and repairs retail master data around an import run. ControlDataBySysParam works on an
 * in-memory DataTable before it is written. Depending on the import type and on a system setting
 * read from t_sys_system or from the schema, it adds a column, fills brand parents and UUIDs, or
 * appends messages to each row's ErrorMsg. Prepare runs a fixed set of pr_addDF calls on the
 * target tables. RepairDataRelationship runs ordered SQL batches that create default reference
 * rows, normalise out-of-range values and fill per-branch price rows. Both batch methods share
 * _dbHelper, report progress through WriteUIMessage and return false instead of throwing.
 */
using log4net;
using JalviNo.eShop.CloudVIpService;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.DataImportSevice
{
    public partial class DataImportTooler : IDisposable
    {
        /// <summary>
        /// 根据系统参数对数据做必要的控制
        /// </summary>
        void ControlDataBySysParam(string typeName, DataTable data)
        {
            // Each case expects typeName to be the Chinese import type name, and any other value
            // leaves data untouched. The brand and product cases read and write item_brand,
            // brand_parent, ErrorMsg, UUID and item_subno, so these columns must already exist in
            // data or the row indexers throw.
            switch (typeName)
            {
                case "会员数据":
                    {
                        // This checks the schema rather than the data: the count is "1" only when
                        // t_rm_vip_info has a mobile_mantissa column. The same column is then
                        // added to the import table so it can carry a value, starting as DBNull in
                        // every row. If data already has a column of that name, Columns.Add
                        // throws.
                        string sql = "SELECT count(1) FROM syscolumns with(nolock) WHERE id = object_id('t_rm_vip_info') and name = 'mobile_mantissa'";
                        object temp = _dbHelper.ExecuteQueryAsSingle(sql, CommandType.Text, null);
                        if (temp == null) return;
                        if (temp.ToString() == "0") return;
                        data.Columns.Add(new DataColumn("mobile_mantissa", typeof(string)));
                    }
                    break;
                case "品牌信息数据":
                    {
                        // When brand_one_level_6bit is missing, empty or anything other than "1",
                        // codes are treated as levels of two characters each and the block below
                        // runs. With "1" the rows are left as they are, and no UUID is assigned
                        // either.
                        DataTable dt = _dbHelper.ExecuteQueryAsDataTable("SELECT sys_var_value FROM dbo.t_sys_system with(nolock) WHERE sys_var_id='brand_one_level_6bit'", CommandType.Text, null);
                        bool is6Bit = false;
                        if (dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0]["sys_var_value"].ToString()))
                        {
                            is6Bit = Convert.ToString(dt.Rows[0]["sys_var_value"]) == "1" ? true : false;
                        }
                        if (!is6Bit)
                        {
                            foreach (DataRow row in data.Rows)
                            {
                                string brandno = row["item_brand"].ToString().Trim();
                                // A 4- or 6-character code is a child whose parent is the code
                                // minus its last two characters, e.g. "010203" gives parent "0102"
                                // and "0102" gives "01". 2-character codes are top level and need
                                // no parent, and every other length is an error.
                                if (brandno.Length == 4 || brandno.Length == 6)
                                {
                                    string parentNo = brandno.Substring(0, brandno.Length - 2);
                                    // The parent is looked for first among the rows of the same
                                    // import, so a parent and its children can arrive together.
                                    // The database is queried only when the parent is absent
                                    // there, with one query per such row.
                                    bool isIn = data.Rows.OfType<DataRow>().Any(r => r["item_brand"].ToString().Equals(parentNo));
                                    if (isIn)
                                    {
                                        row["brand_parent"] = parentNo;
                                    }
                                    else
                                    {
                                        object ret = _dbHelper.ExecuteQueryAsSingle("SELECT item_brand FROM t_bd_item_brand with(nolock) WHERE item_brand=@item_brand", CommandType.Text, new SqlParameter[] { new SqlParameter("@item_brand", parentNo) });
                                        // A null result (no such brand) converts to an empty
                                        // string, so this test also covers the not-found case.
                                        if (string.IsNullOrEmpty(Convert.ToString(ret)))
                                        {
                                            // Messages accumulate on the row: the first one
                                            // carries the 异常数据 prefix and later ones follow after
                                            // a comma, so one row can report several problems.
                                            if (string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                                            {
                                                row["ErrorMsg"] = string.Format("异常数据：品牌编码[{0}]的父类品牌不存在", brandno);
                                            }
                                            else
                                            {
                                                row["ErrorMsg"] += string.Format(",品牌编码[{0}]的父类品牌不存在", brandno);
                                            }
                                        }
                                        else
                                        {
                                            row["brand_parent"] = ret.ToString().Trim();
                                        }
                                    }
                                }
                                else if (brandno.Length != 2)
                                {
                                    if (string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                                    {
                                        row["ErrorMsg"] = string.Format("异常数据：品牌编码[{0}]长度非法，长度为2或者4或者6位！", brandno);
                                    }
                                    else
                                    {
                                        row["ErrorMsg"] += string.Format(",品牌编码[{0}]长度非法，长度为2或者4或者6位！", brandno);
                                    }
                                }
                                // Every row gets a new UUID, including rows that were just marked
                                // with an error.
                                row["UUID"] = EVMETOR.Core.Extensions.SequentialGUID(Guid.NewGuid());
                            }
                        }
                    }
                    break;
                case "商品数据":
                    {
                        // With bi_code_repeatabili set to "1", duplicate item_subno values are
                        // allowed and nothing is checked; otherwise each row is checked below.
                        DataTable diDt = _dbHelper.ExecuteQueryAsDataTable("SELECT sys_var_value FROM dbo.t_sys_system with(nolock) WHERE sys_var_id='bi_code_repeatabili'", CommandType.Text, null);
                        bool isDiDup = false;
                        if (diDt.Rows.Count > 0 && !string.IsNullOrEmpty(diDt.Rows[0]["sys_var_value"].ToString()))
                        {
                            isDiDup = Convert.ToString(diDt.Rows[0]["sys_var_value"]) == "1" ? true : false;
                        }
                        if (!isDiDup)
                        {
                            foreach (DataRow row in data.Rows)
                            {
                                //检测自编是否重复
                                var itemSubno = row["item_subno"].ToString().Trim();
                                // Blank self-codes are skipped, so any number of rows may leave
                                // item_subno empty without an error.
                                if (itemSubno == null || itemSubno.TrimEnd() == "")
                                    continue;
                                else {
                                    // Only codes already stored in t_bd_item_info count as
                                    // duplicates; two rows of the same import with the same code
                                    // are not compared with each other here. One query runs per
                                    // non-blank row.
                                    var ret = _dbHelper.ExecuteQueryAsSingle("SELECT count(1) FROM t_bd_item_info with(nolock) WHERE item_subno=@item_subno", CommandType.Text, new SqlParameter[] { new SqlParameter("@item_subno", itemSubno) });
                                    if (Convert.ToInt32(ret) > 0)
                                    {
                                        if (string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                                        {
                                            row["ErrorMsg"] = string.Format("异常数据：自编码[{0}]重复", itemSubno);
                                        }
                                        else
                                        {
                                            row["ErrorMsg"] += string.Format(",自编码[{0}]重复", itemSubno);
                                        }
                                    }
                                }
                               
                            }
                        }
                        
                        break;
                    }
                default:
                    break;
            }
        }



        /// <summary>
        /// Runs before the import writes anything. Each dictionary key is a pr_addDF call naming a
        /// table, a column and a value, and all of them are sent in one ExecuteNonQuery call with
        /// the helper's timeout. The keys must stay distinct, because Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        bool Prepare()
        {
            try
            {
                WriteUIMessage(string.Format("导入前准备..."));
                Dictionary<string, DbParameter[]> dicCmds = new Dictionary<string, DbParameter[]>();
                dicCmds.Add("pr_addDF 't_bd_branch_info', 'branch_clsno', '00'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'vip_price2', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'vip_price3', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'vip_price4', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'vip_price5', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'base_price1', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'base_price2', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'base_price3', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'base_price4', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'base_price5', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'base_price6', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'base_price7', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'base_price8', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'item_sup_flag', 'A'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'purchase_spec', '1'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'vip_acc_flag', '1'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'vip_acc_num', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'return_rate', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'item_stock', '1'", null);
                dicCmds.Add("pr_addDF 't_bd_item_info', 'package_ratio', '1'", null);
                dicCmds.Add("pr_addDF 't_rm_vip_info', 'now_acc_num', '0'", null);
                dicCmds.Add("pr_addDF 't_rm_vip_info', 'use_num', '99999'", null);
                dicCmds.Add("pr_addDF 't_rm_vip_info', 'branch_no', '0000'", null);
                dicCmds.Add("pr_addDF 't_rm_vip_info', 'vip_zjm', ''", null);
                dicCmds.Add("pr_addDF 't_rm_vip_info', 'vip_sex', '女'", null);
                dicCmds.Add("pr_addDF 't_bd_item_cls', 'comp_rate', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_brand', 'comp_rate', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_item_brand', 'brand_parent', ''", null);
                dicCmds.Add("pr_addDF 't_bd_branch_area', 'branch_cls_parent', ''", null);
                dicCmds.Add("pr_addDF 't_bd_supcust_info', 'region_no', 'QY'", null);
                dicCmds.Add("pr_addDF 't_bd_supcust_cls', 'supcust_cls_parent', ''", null);
                dicCmds.Add("pr_addDF 't_bd_supcust_cls', 'supcust_comp_rate', '0'", null);
                dicCmds.Add("pr_addDF 't_bd_payment_info', 'jf_flag', '1'", null);
                _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                return true;
            }
            catch (Exception exp)
            {
                // Any exception, whether from building the list or from the database, is shown in
                // the UI, logged at Info level and turned into false, so the caller decides
                // whether to go on.
                WriteUIMessage(string.Format("准备失败：{0}", exp.Message));
                Logger.Info(string.Format("准备失败：{0}", exp.Message));
                return false;
            }
        }
        /// <summary>
        /// Runs after an import. tableNameCn selects the type-specific repairs, and setting
        /// notRepairDateItem to true skips the product spec and branch price repairs. Commands go
        /// in several ExecuteNonQuery batches, and dicCmds is replaced after each batch so that no
        /// command runs twice.
        /// </summary>
        bool RepairDataRelationship(string tableNameCn, bool notRepairDateItem)
        {
            try
            {
                WriteUIMessage(string.Format("正在修复数据完整性..."));
                Dictionary<string, DbParameter[]> dicCmds = new Dictionary<string, DbParameter[]>();

                // The fallback rows are created first. Area '00', class 'LB' and brand 'PP' are
                // each inserted only when absent, so running the repair again adds nothing.
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_branch_area with(nolock) WHERE branch_clsno = '00' AND branch_flag = 'B') BEGIN INSERT INTO t_bd_branch_area(branch_clsno, branch_clsname, branch_flag, branch_cls_parent, branch_display_flag) VALUES('00','默认区域','B','','1') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_item_cls with(nolock) WHERE item_clsno = 'LB') BEGIN INSERT INTO t_bd_item_cls(item_clsno, item_clsname, item_flag, cls_parent) VALUES('LB','其它类别','0','') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_item_brand with(nolock) WHERE item_brand = 'PP') BEGIN INSERT INTO t_bd_item_brand(item_brand, item_brandname, item_flag, brand_parent) VALUES('PP','其它品牌','0','') END", null);
                _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                dicCmds = new Dictionary<string, DbParameter[]>();
                // The classes '00' (flag C) and 'QY' (flag S) are created in this batch before the
                // next statements point empty region_no values at those codes, so the codes they
                // refer to exist. 'QY' is also the value Prepare passes to pr_addDF for
                // t_bd_supcust_info.region_no.
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_supcust_cls with(nolock) WHERE supcust_clsno = '00' and supcust_flag = 'C') BEGIN INSERT INTO t_bd_supcust_cls(supcust_clsno, supcust_clsname, supcust_flag) VALUES('00','客户默认区域','C') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_supcust_cls with(nolock) WHERE supcust_clsno = 'QY' and supcust_flag = 'S') BEGIN INSERT INTO t_bd_supcust_cls(supcust_clsno, supcust_clsname, supcust_flag) VALUES('QY','其它区域','S') END", null);
                dicCmds.Add("UPDATE t_bd_supcust_info SET region_no = '00' WHERE (region_no = '' OR region_no is NULL) AND supcust_flag = 'C'", null);
                _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                dicCmds = new Dictionary<string, DbParameter[]>();
                dicCmds.Add("UPDATE t_bd_supcust_info SET region_no = 'QY' WHERE (region_no = '' OR region_no is NULL) AND supcust_flag = 'S'", null);
                // comp_rate is kept between 0 and just under 1. Values of 1 or more, negatives and
                // NULLs all become 0, e.g. 1.2 and -0.1 both end as 0.
                dicCmds.Add("UPDATE t_bd_item_cls SET comp_rate = 0 WHERE comp_rate >= 1 OR comp_rate < 0 OR comp_rate is NULL", null);
                dicCmds.Add("UPDATE t_bd_item_brand SET comp_rate = 0 WHERE comp_rate >= 1 OR comp_rate < 0 OR comp_rate is NULL", null);
                _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                dicCmds = new Dictionary<string, DbParameter[]>();
                // For product imports with repairs enabled, pack sizes and ratios that are zero,
                // negative or NULL become 1.
                if (tableNameCn == "商品数据" && notRepairDateItem == false)
                {
                    //第二批数据
                    dicCmds.Add("UPDATE t_bd_item_info SET purchase_spec = 1 WHERE purchase_spec <= 0 OR purchase_spec is NULL", null);
                    dicCmds.Add("UPDATE t_bd_item_info SET shipment_spec = 1 WHERE shipment_spec <= 0 OR shipment_spec is NULL", null);
                    dicCmds.Add("UPDATE t_bd_item_info SET package_ratio = 1 WHERE package_ratio <=0 OR package_ratio IS NULL", null);
                    _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                    dicCmds = new Dictionary<string, DbParameter[]>();
                }
                if (tableNameCn == "商品数据" && notRepairDateItem == false)
                {
                    //第一批数据
                    dicCmds.Add("UPDATE t_bd_item_info SET return_rate = 0 WHERE return_rate is NULL OR return_rate < 0", null);
                    dicCmds.Add("UPDATE t_bd_item_info SET return_rate = 0 WHERE return_rate >= 1 AND dpfm_type = 0", null);
                    dicCmds.Add("UPDATE t_bd_item_info SET purchase_tax = 0.13 WHERE purchase_tax IS NULL OR purchase_tax < 0", null);
                    dicCmds.Add("UPDATE t_bd_item_info SET sale_tax = 0.13 WHERE sale_tax IS NULL OR sale_tax < 0", null);
                    _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                    dicCmds = new Dictionary<string, DbParameter[]>();
                }
                if (tableNameCn == "商品数据" && notRepairDateItem == false)
                {
                    //第三批数据
                    dicCmds.Add(@"UPDATE dbo.t_bd_item_info SET pro_code1 = ISNULL(pro_code1, ''), pro_code2 = ISNULL(pro_code2, ''), pro_code3 = ISNULL(pro_code3, ''), pro_code4 = ISNULL(pro_code4, ''), pro_code5 = ISNULL(pro_code5, ''), pro_code6 = ISNULL(pro_code6, ''), pro_code7 = ISNULL(pro_code7, ''), pro_code8 = ISNULL(pro_code8, ''), pro_code9 = ISNULL(pro_code9, '') 
			    where ( ( pro_code1 is null ) or ( pro_code2 is null ) or ( pro_code3 is null ) or ( pro_code4 is null ) or ( pro_code5 is null ) or ( pro_code6 is null ) or ( pro_code7 is null ) or ( pro_code8 is null ) or ( pro_code9 is null ) ) 
		    ", null);
                    dicCmds.Add("UPDATE t_bd_item_info SET item_stock = '0' WHERE (item_sup_flag = 'C' OR combine_sta = '1') and (item_stock is null or item_stock != '0') ", null);
                    if (_ProductCode == "eWeight5")
                    {
                        dicCmds.Add("UPDATE t_bd_item_info SET item_stock = '0',stock_type='B' WHERE  combine_sta = 'A'", null);
                    }
                }
                else if (tableNameCn == "商品数据" || tableNameCn == "供应商数据")
                {
                    // In this chain, reached for 供应商数据 imports, and for 商品数据 only when
                    // notRepairDateItem is true. item_sup_flag is taken from the main supplier's
                    // sale_way, with 'D', 'E', empty and NULL mapped to 'A', e.g. sale_way 'B'
                    // gives 'B'.
                    dicCmds.Add("UPDATE t_bd_item_info SET item_sup_flag  = case ISNULL(sup.sale_way,'') when 'D' then 'A' when 'E' then 'A' WHEN '' THEN 'A' ELSE sup.sale_way END FROM t_bd_supcust_info sup WHERE main_supcust = sup.supcust_no AND sup.supcust_flag = 'S' AND ( item_sup_flag IS NULL OR item_sup_flag <> sup.sale_way )", null);
                    // Products whose main supplier has sale_way 'c' get item_stock 1.
                    dicCmds.Add(@"UPDATE t_bd_item_info SET item_stock = 1 FROM t_bd_supcust_info sup WHERE main_supcust = sup.supcust_no AND sup.supcust_flag = 'S' AND sup.sale_way = 'c' AND item_stock <> 1", null);
                }
                // Flushes whatever the branch chain added. When no branch added anything the list
                // is empty and no call is made, so the price step starts with an empty dictionary.
                if (dicCmds.Count > 0)
                {
                    _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                    dicCmds = new Dictionary<string, DbParameter[]>();
                }
                if (tableNameCn == "商品数据" || tableNameCn == "机构仓库数据")
                {
                    if (notRepairDateItem == false)
                    {
                        DataTable dtbranchprice = new DataTable();
                        // Lists each branch that already has price rows, with its row count.
                        // Branches with no rows in t_pc_branch_price do not appear here and get
                        // nothing from this step.
                        dtbranchprice = _dbHelper.ExecuteQueryAsDataTable(" select count(1),branch_no from t_pc_branch_price with(nolock) group by  branch_no",CommandType.Text, null);
                        DataTable dtitem = new DataTable();
                        dtitem = _dbHelper.ExecuteQueryAsDataTable(" select count(1) from t_bd_item_info with(nolock)", CommandType.Text, null);
                        if (dtbranchprice.Rows.Count > 0 && dtitem.Rows.Count > 0)
                        {
                            foreach (DataRow row in dtbranchprice.Rows)
                            {
                                // A branch is topped up only when it has fewer price rows than
                                // there are items. For example, 480 rows against 500 items adds
                                // the 20 missing items, and the NOT EXISTS clause keeps existing
                                // rows from being inserted again.
                                if(Convert.ToInt32(row[0].ToString()) < Convert.ToInt32(dtitem.Rows[0][0].ToString())){
                                    // The parameter name carries the current command count
                                    // (@branch_no0, @branch_no1, ...). This also makes each SQL
                                    // text, which serves as the dictionary key, unique per branch.
                                    string branchParam = "@branch_no" + dicCmds.Count;
                                    // Prices are copied from t_bd_item_info. Branches with
                                    // trade_type '8' take scheme_price as price and the others
                                    // take price. Only trade types 0, 1, 2, 3 and 8 are filled,
                                    // and price_list is always '111111111'.
                                    dicCmds.Add(@"INSERT INTO t_pc_branch_price (branch_no,item_no,price, base_price,sale_price,vip_price,scheme_price,vip_price2,vip_price3,
		                   vip_price4,vip_price5,price_list,sale_flag,base_price1, base_price2, base_price3, base_price4, base_price5, base_price6, base_price7, base_price8)
	                 SELECT b.branch_no ,a.item_no, price = (CASE b.trade_type WHEN '8' THEN a.scheme_price ELSE a.price END),
	                       a.base_price,a.sale_price,a.vip_price,a.scheme_price,a.vip_price2,a.vip_price3,
		                   a.vip_price4,a.vip_price5,'111111111',a.sale_flag,base_price1, base_price2, base_price3, base_price4, base_price5, base_price6, base_price7, base_price8
	                 FROM t_bd_item_info a, t_bd_branch_info b 
	                 WHERE b.trade_type in ('0','1', '2', '3', '8') and b.branch_no=" + branchParam + " and not exists (select 1 from t_pc_branch_price c where c.branch_no = b.branch_no and c.item_no = a.item_no)", new DbParameter[] { new SqlParameter(branchParam, row[1].ToString()) });
                                }
                            }
                        }
                        if (dicCmds.Count > 0)
                        {
                            _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                            dicCmds = new Dictionary<string, DbParameter[]>();
                        }
                    }
                }
                // Payment methods are keyed by pay_way and pay_flag. Each default is inserted only
                // if that pair is missing, so existing rows keep their own names and flags. NULL
                // jf_flag values are set to '0' first.
                dicCmds.Add("UPDATE t_bd_payment_info SET jf_flag = '0' WHERE jf_flag is NULL", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'WXF' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo)  VALUES('WXF', '0', '微支付', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'WZF' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('WZF', '0', '微支付', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'ZFB' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('ZFB', '0', '支付宝', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CFP' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CFP', '0', '项目储值付款', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CHG' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CHG', '0', '抹零', 1, 0, '0', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CHQ' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CHQ', '0', '人民币支票', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CRD' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CRD', '0', '人民币信用卡', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'GZH' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('GZH', '0', '挂帐', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'SHC' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('SHC', '0', '购物券(找)', 1, 0, '0', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'SHP' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('SHP', '0', '购物券', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'VIP' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('VIP', '0', '会员积分', 1, 0, '0', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'DJF' AND pay_flag = '0') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('DJF', '0', '订金付款', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'YF' AND pay_flag = '4') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('YF', '4', '预付款', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'YS' AND pay_flag = '4') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('YS', '4', '预收款', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'ORD' AND pay_flag = '6') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('ORD', '6', '订货订金', 1, 0, '1', '系统默认') END", null);
                dicCmds.Add("IF NOT EXISTS(SELECT 1 FROM t_bd_payment_info with(nolock) WHERE pay_way = 'CZ' AND pay_flag = '6') BEGIN INSERT INTO t_bd_payment_info(pay_way,pay_flag,pay_name,rate,default_amt,jf_flag,pay_memo) VALUES('CZ', '6', '储值卡充值', 1, 0, '1', '系统默认') END", null);
                // Operator branch codes that are not exactly 4 characters long are reset to
                // '0000'. len of NULL is NULL, so rows with a NULL branch_no do not match.
                dicCmds.Add("UPDATE t_sys_operator SET branch_no = '0000' WHERE len(branch_no) <> '4'", null);
                _dbHelper.ExecuteNonQuery(dicCmds, _dbHelper.CommandTimeout);
                WriteUIMessage(string.Format("数据完整性修复完成."));
                WriteUIMessage(string.Format("..."));
                WriteUIMessage(string.Format("..."));
                return true;
            }
            catch (Exception exp)
            {
                // On failure the message is shown but not logged, and batches that already ran are
                // not undone here.
                WriteUIMessage(string.Format("数据完整性修复失败：{0}", exp.Message));
                return false;
            }
        }
        /// <summary>
        /// Scales a decimal amount by 10000, reverses its characters and shifts each one by a
        /// position-dependent offset. Example "12": 120000 reverses to "000021", the offsets
        /// (length - i - 3) * 2 are 6, 4, 2, 0, -2 and -4, and the result is "64200-". Empty or
        /// whitespace input and text that Decimal.TryParse rejects return "". source must not be
        /// null, because Trim runs first.
        /// </summary>
        public string EncryptAmount(string source)
        {
            decimal result = 0.00M;
            source = source.Trim();
            if (string.IsNullOrEmpty(source)) return "";
            if (Decimal.TryParse(source, out result))
            {
                // Multiplying keeps the decimal scale of the input, so "1.5" becomes 15000.0. Its
                // ToString output, with a separator that follows the current culture, goes through
                // the steps below.
                result = result * 10000;
                source = result.ToString().Trim();
                char[] charArray = source.ToCharArray();
                for (int i = 0; i < charArray.Length; i++)
                {
                    // Only the first half swaps with its mirror, which reverses the array once;
                    // for odd lengths the middle character stays in place.
                    if (i <= charArray.Length / 2 - 1)
                    {
                        char temp = charArray[i];
                        charArray[i] = charArray[charArray.Length - 1 - i];
                        charArray[charArray.Length - 1 - i] = temp;
                    }
                }

                StringBuilder res = new StringBuilder();
                for (int i = 0; i < charArray.Length; i++)
                {
                    // The last two characters shift down by 2 and 4. Every earlier character
                    // shifts up by 2 for each position after the second-to-last.
                    char si = Convert.ToChar(Convert.ToInt16(charArray[i]) + (charArray.Length - (i + 1) - 2) * 2);
                    res.Append(si);
                }
                return res.ToString();
            }

            return "";
        }

        public bool IsHasChinese(string str)
        {
            // Matches any character in U+4E00–U+9FA5, the common CJK ideograph block, anywhere in
            // str, and a single such character is enough for true. A null str makes IsMatch throw.
            Regex regex = new Regex("[\u4e00-\u9fa5]+");
            if (regex.IsMatch(str))
            {
                return true;
            }
            return false;
        }
    }
}
