/*
 * Prepares the target database for an import and helps correct branch numbers after one. ClearDB
 * empties or trims the target tables for each data type whose TrasDataTypeList entry is set to
 * transfer. GetRecoveryItemList lists rows by branch number from one of three tables, and
 * UpateRecoveryItem rewrites every value of one column that matches a given old value.
 * CheckSourceDBVersion tests the source server's version text against a key;
 * TransferBranchPricePageQuery uses its result to choose between row-number paging in SQL and
 * paging in memory. All target work goes through TargetDBHelper, and errors come back in a
 * ResponseInfo or as false instead of being thrown.
 */
using DataConverter.Core.DBHelper;
using DataConverter.Core.Model;
using JalviNo.eShop.CloudVIpService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// 数据库操作
    /// </summary>
    public partial class DBOperater
    {
        /// <summary>
        /// Each block below runs only when TrasDataTypeList is not null, contains the key, and that
        /// entry has IsTrans set. The statements run one after another. If one throws, the ones
        /// after it are skipped, the ones before it stay done, and the catch marks the response as
        /// failed.
        /// </summary>
        public ResponseInfo ClearDB(ITransHelper transHelper)
        {
            // Success starts as true and only the catch sets it to false. So a null or empty
            // TrasDataTypeList runs no statement, yet still reports success.
            ResponseInfo resp = new ResponseInfo { Success = true, Message = string.Empty };
            // Sql is reused for every statement. When an exception is caught, it still holds the
            // statement that was running.
            string Sql = string.Empty;

            try
            {
                // Every statement in this method is passed this one connection. The using block
                // disposes it when the method leaves, whether or not an exception was thrown.
                using (DbConnection conn= TargetDBHelper.CreateConnection())
                {
                    // ContainsKey is tested before the indexer, so a data type missing from the
                    // list is skipped instead of raising KeyNotFoundException.
                    if (transHelper.TrasDataTypeList != null
                               && transHelper.TrasDataTypeList.ContainsKey("寄存") && transHelper.TrasDataTypeList["寄存"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "寄存"));
                        Sql = "truncate table t_rm_tend_luggage_info";
                        TargetDBHelper.ExecuteNonQuery(conn,Sql, CommandType.Text, null, null);

                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("专项储值") && transHelper.TrasDataTypeList["专项储值"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "专项储值"));

                        Sql = "truncate table t_rm_vip_specsav";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("项目储值") && transHelper.TrasDataTypeList["项目储值"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "项目储值"));

                        Sql = "truncate table t_rm_tend_vip_info";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = "truncate table t_rm_tend_vip_item_info";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    // This block is entered when either price type is selected. Each type then
                    // clears only its own flow sheets: trans_no 'PC' for "成本价" and 'PX' for
                    // "门店价格".
                    if (transHelper.TrasDataTypeList != null
                        && (transHelper.TrasDataTypeList.ContainsKey("成本价") && transHelper.TrasDataTypeList["成本价"].IsTrans ||
                             transHelper.TrasDataTypeList.ContainsKey("门店价格") && transHelper.TrasDataTypeList["门店价格"].IsTrans))
                    {
                        if (transHelper.TrasDataTypeList.ContainsKey("成本价") && transHelper.TrasDataTypeList["成本价"].IsTrans)
                        {
                            transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "成本价"));

                            // Detail rows are found through their sheet_no in the master table.
                            // They must be deleted before the master rows; once the masters are
                            // gone, the subquery matches nothing and the details would stay.
                            Sql = "delete from t_pc_price_flow_detail where sheet_no in (select sheet_no from t_pc_price_flow_master where trans_no = 'PC')";
                            TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                            Sql = "delete from t_pc_price_flow_master where trans_no = 'PC'";
                            TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        }
                        if (transHelper.TrasDataTypeList.ContainsKey("门店价格") && transHelper.TrasDataTypeList["门店价格"].IsTrans)
                        {
                            transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "门店价格"));

                            Sql = "delete from t_pc_price_flow_detail where sheet_no in (select sheet_no from t_pc_price_flow_master where trans_no = 'PX')";
                            TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                            Sql = "delete from t_pc_price_flow_master where trans_no = 'PX'";
                            TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        }

                        // Adds the import_flag column only when syscolumns shows it is missing, so
                        // running this again does nothing. WITH VALUES fills existing rows with
                        // '0' instead of leaving them null.
                        Sql = @"if not exists(select 1 from syscolumns WHERE name = 'import_flag' AND id = OBJECT_ID('t_pc_price_flow_master'))
	                              ALTER TABLE t_pc_price_flow_master ADD import_flag char(1) DEFAULT '0' WITH VALUES";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    // The member block clears the save and account lists and the mom-baby detail
                    // table before the member info and member type tables.
                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("会员") && transHelper.TrasDataTypeList["会员"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "会员"));

                        Sql = "truncate table t_rm_vip_savelist";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = "truncate table t_rm_vip_acclist";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                        
                        Sql = @"truncate table t_rm_vip_info_spec_mombaby";
                        TargetDBHelper.ExecuteNonQuery(conn,Sql, CommandType.Text, null, null);
                     
                        Sql = "truncate table t_rm_vip_info";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = "truncate table t_rm_vip_type";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                        
                        //当为小牛，初始化清空商户数据
                        if(XNVersionConfig.TargetVersionName.Contains("小牛"))
                        {
                            string dbHost = XNVersionConfig.userSetting.TargetDB.DBIP;
                            string dbPort = XNVersionConfig.userSetting.TargetDB.DBPort;
                            string dbName = XNVersionConfig.userSetting.TargetDB.DBName;
                            string dbUser = XNVersionConfig.userSetting.TargetDB.DBAccount;
                            string dbPass = XNVersionConfig.userSetting.TargetDB.DBPassWord;
                          
                            // The login address is written to the log before the merchant data is
                            // removed through CloudMemberService.
                            string loginUrl = CloudMemberService.GetUrl("", DomainUrl.Login);
                            LogDal.WriteLine("清除商户地址：" + loginUrl);

                            string sError = string.Empty;
                            // A failed merchant delete is only logged with its error text. It does
                            // not change resp and does not stop the remaining blocks.
                            if (!CloudMemberService.DeleteMerchantData(ref sError))
                            {
                                LogDal.WriteLine("清除商户数据失败：" + sError);
                            }                          
                        }      
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("营业员") && transHelper.TrasDataTypeList["营业员"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "营业员"));

                        // Deletes every salesperson except the one whose sale_name is the default
                        // name, so that row survives a clear.
                        Sql = @"DELETE FROM t_rm_saleman where sale_name !='默认营业员'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("操作员") && transHelper.TrasDataTypeList["操作员"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "操作员"));

                        // Operator '1001' and role '00' are kept. Role links are deleted before
                        // operators, and operators before roles.
                        Sql = "DELETE FROM t_sys_oper_roles where oper_id !='1001'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        // The existence check against sysobjects, for user tables ('U'), lets this
                        // run on a target that has no grant tables.
                        Sql = @"if exists(select id from sysobjects where name='t_sys_oper_data_grant' and xtype='U') DELETE FROM t_sys_oper_data_grant";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"if exists(select id from sysobjects where name='t_sys_data_grant' and xtype='U') DELETE FROM t_sys_data_grant";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"DELETE FROM t_sys_operator where oper_id !='1001'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"DELETE FROM t_sys_role where role_id !='00'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("供应商商品关系") && transHelper.TrasDataTypeList["供应商商品关系"].IsTrans)
                    {
                        // This block truncates without a progress message, unlike the others.
                        Sql = @"truncate table t_bd_supcust_item";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("购物券") && transHelper.TrasDataTypeList["购物券"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "购物券"));

                        Sql = @"truncate table t_rm_giftcert_baseinfo";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"truncate table t_rm_giftcert_sendbranch";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"truncate table t_rm_giftcert_usebranch";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"truncate table t_rm_giftcert_limitgoods";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = "truncate table t_rm_gift_certificate";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    // The first "商品" block also truncates t_pc_branch_price, the table
                    // TransferBranchPricePageQuery fills one store at a time.
                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("商品") && transHelper.TrasDataTypeList["商品"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "商品"));

                        // Each truncate is guarded by an existence check, so a target missing any
                        // of these tables still clears the rest.
                        Sql = @"if exists(select id from sysobjects where name='t_bd_item_element' and xtype='U') truncate table t_bd_item_element";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                      

                        Sql = @"if exists(select id from sysobjects where name='t_bd_item_combsplit' and xtype='U') truncate table t_bd_item_combsplit";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    

                        Sql = @"if exists(select id from sysobjects where name='t_bd_item_barcode' and xtype='U') truncate table t_bd_item_barcode";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"if exists(select id from sysobjects where name='t_bd_item_info' and xtype='U') truncate table t_bd_item_info";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"if exists(select id from sysobjects where name='t_pc_branch_price' and xtype='U') truncate table t_pc_branch_price";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("供应商和客户") && transHelper.TrasDataTypeList["供应商和客户"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "供应商和客户"));

                        // Keeps the supplier/customer rows numbered '0' and 'special', and only
                        // when the table exists.
                        Sql = "if exists(select id from sysobjects where name='t_bd_supcust_info' and xtype='U') DELETE FROM t_bd_supcust_info where supcust_no !='0' and supcust_no!='special'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        // Deletes every class except QY, QY01 and QY0101, so class '00' is removed
                        // here if it exists.
                        Sql = @"DELETE FROM t_bd_supcust_cls where supcust_clsno !='QY' and supcust_clsno!='QY01' and supcust_clsno!='QY0101'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        // Re-adds the default customer class '00' with flag 'C' unless a row with
                        // that number, name and flag already exists. After the delete above, this
                        // always leaves exactly that default class in place.
                        Sql = "IF NOT EXISTS(SELECT 1 FROM t_bd_supcust_cls WHERE supcust_clsno = '00' AND supcust_clsname = '客户默认区域' AND supcust_flag='C') INSERT INTO t_bd_supcust_cls(supcust_clsno, supcust_clsname, supcust_flag,supcust_cls_parent) VALUES('00','客户默认区域','C','')";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                    }



                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("分店") && transHelper.TrasDataTypeList["分店"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "分店"));

                        // Branches '0000' and '000001' are kept. Their price rows are kept too,
                        // and the price rows of every other branch are removed with those
                        // branches.
                        Sql = @"DELETE FROM t_bd_branch_info where branch_no != '0000' and branch_no !='000001'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"DELETE FROM t_pc_branch_price where  branch_no != '0000' and branch_no !='000001'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("分店区域") && transHelper.TrasDataTypeList["分店区域"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "分店区域"));

                        // Only branch area '00' survives.
                        Sql = @"DELETE FROM t_bd_branch_area where branch_clsno!='00'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("品牌") && transHelper.TrasDataTypeList["品牌"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "品牌"));

                        // Only brand 'PP' survives.
                        Sql = @"DELETE FROM t_bd_item_brand where item_brand !='PP'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("类别") && transHelper.TrasDataTypeList["类别"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "类别"));

                        // Only item class 'LB' survives.
                        Sql = @"DELETE FROM t_bd_item_cls where item_clsno !='LB'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    // A second "商品" block. It deletes base codes of type S5 or S6 that carry the
                    // tool-import flag; isnull turns a null flag into an empty string, so such
                    // rows are kept.
                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("商品") && transHelper.TrasDataTypeList["商品"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "商品"));

                        Sql = @"DELETE FROM t_bd_base_code where (type_no='S5' OR type_no='S6') and  isnull(import_flag,'') = '工具导入'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }
                    if (transHelper.TrasDataTypeList != null
                        && transHelper.TrasDataTypeList.ContainsKey("基础代码") && transHelper.TrasDataTypeList["基础代码"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "基础代码"));

                        // Removes base codes of every type that carry the tool-import flag. Codes
                        // entered by other means are left alone.
                        Sql = @"DELETE FROM t_bd_base_code where isnull(import_flag,'') = '工具导入'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    #region 新增历史数据   

                    // Each history type empties its own history table with a truncate and keeps no
                    // rows.
                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("历史分店仓库") && transHelper.TrasDataTypeList["历史分店仓库"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "历史分店仓库"));

                        Sql = @"truncate table t_bd_branch_info_his";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("历史收银流水") && transHelper.TrasDataTypeList["历史收银流水"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "历史收银流水"));

                        Sql = @"truncate table t_rm_payflow_his";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("历史销售流水") && transHelper.TrasDataTypeList["历史销售流水"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "历史销售流水"));

                        Sql = @"truncate table t_rm_saleflow_his";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("历史供应商/客户") && transHelper.TrasDataTypeList["历史供应商/客户"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "历史供应商/客户"));

                        Sql = @"truncate table t_fm_recpay_flow_his";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                    }

                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("历史会员储值流水") && transHelper.TrasDataTypeList["历史会员储值流水"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "历史会员储值流水"));

                        Sql = @"truncate table t_rm_vip_savelist_his";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("历史会员积分流水") && transHelper.TrasDataTypeList["历史会员积分流水"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "历史会员积分流水"));

                        Sql = @"truncate table t_rm_vip_acclist_his";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    #endregion

                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("会员计次") && transHelper.TrasDataTypeList["会员计次"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "会员计次"));

                        Sql = @"truncate table t_rm_vip_stored";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = @"truncate table t_rm_vip_storedinfo";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    //购物券
                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("购物券") && transHelper.TrasDataTypeList["购物券"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "购物券"));

                        // Several statements are sent as one batch in a single ExecuteNonQuery
                        // call.
                        Sql = "truncate table t_rm_gift_certificate; truncate table t_rm_giftcert_baseinfo;  truncate table t_rm_giftcert_genset; truncate table t_vip_certbags_set; delete t_rm_cert_cls WHERE cert_clsno <> '00'; truncate table t_vip_certbags_set_detail;";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    //定金
                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("定金") && transHelper.TrasDataTypeList["定金"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "定金"));

                        // Pay flow rows are picked by flow_no from t_rm_salespe_info rows with
                        // pay_flag '0'. They must be deleted before those rows, or the subquery
                        // would find nothing.
                        Sql = "delete t_rm_payflow where flow_no in(select flow_no from t_rm_salespe_info where pay_flag = '0'); delete t_rm_salespe_info where pay_flag = '0';";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }

                    //PLUS卡
                    if (transHelper.TrasDataTypeList != null
                    && transHelper.TrasDataTypeList.ContainsKey("PLUS会员") && transHelper.TrasDataTypeList["PLUS会员"].IsTrans)
                    {
                        transHelper.ReportMessage(string.Format("开始初始化清空【{0}】。", "PLUS会员"));

                        Sql = "truncate table t_rm_vip_plusinfo";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        // Only plus flow and pay flow rows whose memo starts with the tool's
                        // prefix are deleted. A null memo becomes an empty string and is kept.
                        Sql = "delete t_rm_vip_plusflow where isnull(memo,'') like '转换工具转PLUS会员%'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);

                        Sql = "delete t_rm_payflow where isnull(memo,'') like '转换工具转PLUS会员%'";
                        TargetDBHelper.ExecuteNonQuery(conn, Sql, CommandType.Text, null, null);
                    }
                    // Reached only when no statement in the using block threw.
                    transHelper.ReportMessage(string.Format("初始化清空目标库成功。"));
                }
               
               
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. The caller sees it only through Success and
                // Message, and the message is also reported through transHelper.
                resp.Success = false;
                resp.Message = string.Format("初始化清空目标库失败，原因{0}", ex.Message);
                transHelper.ReportMessage(resp.Message);
            }
            return resp;
        }

        public ResponseInfo GetRecoveryItemList(string ItemTableName, bool IsShowErrorData, string SelectValue)
        {
            ResponseInfo resp = new ResponseInfo { Success = true, Message = string.Empty };
            string sql = string.Empty;
            string sqlWhere = string.Empty;

            if (IsShowErrorData)
            {
                // Selects rows whose branch number is unknown to t_bd_branch_info or is not
                // exactly four characters long.
                sqlWhere = sqlWhere + " and (branch_no not in(select branch_no from t_bd_branch_info) or LEN(branch_no)!=4) ";
            }
            // A blank or all-space SelectValue adds no branch filter and no parameter.
            if (!string.IsNullOrEmpty(SelectValue.Trim()))
            {
                sqlWhere = sqlWhere + " and branch_no = @branch_no ";
            }
            // Only the member table and the luggage table are matched by name. Any other
            // ItemTableName reads t_bd_item_element. Column aliases give the grid its headings.
            if (ItemTableName == "t_rm_vip_info")
            {
                sql = string.Format(@"select card_id as 会员ID, card_no as 会员卡号, branch_no as 机构编号
                              from t_rm_vip_info  where 1=1 {0} order by branch_no,card_id,card_no", sqlWhere);
            }
            else if (ItemTableName == "t_rm_tend_luggage_info")
            {
                sql = string.Format(@"select com_no as ID,branch_no as 机构编号, item_no as 商品编号 
                                from t_rm_tend_luggage_info where 1=1 {0} order by branch_no,item_no,com_no", sqlWhere);
            }
            else
            {
                sql = string.Format(@"select branch_no as 机构编号,comb_item_no as 商品编号,item_no as 成份商品编号 from t_bd_item_element
                 where 1=1 {0} order by branch_no,comb_item_no,item_no", sqlWhere);
            }
            try
            {
                List<DbParameter> paramList = new List<DbParameter>();

                if (!string.IsNullOrEmpty(SelectValue.Trim()))
                {
                    // The trimmed value is passed as a parameter, matching the @branch_no
                    // placeholder added above.
                    paramList.Add(TargetDBHelper.CreateParameter("@branch_no", SelectValue.Trim(), ParameterDirection.Input));

                }

                DataTable dt = TargetDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, paramList);
                // On failure Data is not set and Success is false.
                resp.Data = dt;
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = string.Format(" 获取列表信息失败，原因：{0}", ex.Message);

            }

            return resp;
        }

        /// <summary>
        /// Replaces the value in every row of the given table whose column equals OldValue, not
        /// just one row. The table and column names are written into the SQL text, while both
        /// values are passed as parameters.
        /// </summary>
        public ResponseInfo UpateRecoveryItem(DataRecoveryInfo item)
        {
            ResponseInfo resp = new ResponseInfo { Success = true, Message = string.Empty };
            string sql;
            try
            {
                //更新
                sql = string.Format("UPDATE {0} SET {1} = @newValue WHERE {1} = @oldValue", item.TableName, item.ColumnName);
                // Data receives the result of ExecuteNonQuery for this update.
                resp.Data = TargetDBHelper.ExecuteNonQuery(sql, CommandType.Text, new List<DbParameter> {
                TargetDBHelper.CreateParameter("@newValue", item.NewValue, ParameterDirection.Input),
                TargetDBHelper.CreateParameter("@oldValue", item.OldValue, ParameterDirection.Input)
                });
            }
            catch (Exception ex)
            {
                resp.Success = false;
                resp.Message = string.Format("更新修正项失败，原因：{0}", ex.Message);
            }

            return resp;
        }

        private static void ExportLog(DataTable dt)
        {
        }
      

        /// <summary>
        /// 检查源数据库版本
        /// </summary>
        /// <param name="versionKey"></param>
        /// <param name="transHelper"></param>
        /// <returns></returns>
        public bool CheckSourceDBVersion(string versionKey, ITransHelper transHelper)
        {
            // Starts as false, so a null result or any error means "not the checked version".
            bool resultflag = false;
            try
            {
                using (DbConnection conn = SourceDBHelper.CreateConnection())
                {
                    // @@version returns the SQL Server product and build text in one value.
                    string SqlScriptText = @"select @@version;";
                    object resultValue = SourceDBHelper.ExecuteQueryAsSingle(SqlScriptText, CommandType.Text, null);
                    if (resultValue != null)
                    {
                        // Spaces are removed and the text is lowercased before matching, so
                        // versionKey only matches if written lowercase and without spaces. For
                        // example, "Microsoft SQL Server 2012" becomes "microsoftsqlserver2012".
                        string retVersion = resultValue.ToString().Trim().Replace(" ", "").ToLower();
                        if (retVersion.Contains(versionKey))
                        {
                            resultflag = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An error is reported and returns false, which sends TransferBranchPricePageQuery
                // down the row-number paging path.
                resultflag = false;
                transHelper.ReportErr(e);
            }
            return resultflag;
        }

      
      
    }
}
