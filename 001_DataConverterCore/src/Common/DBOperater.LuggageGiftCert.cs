/*
 * Imports two optional data sets, deposited goods and gift certificates, from the source database
 * into the target. Each method does nothing unless its data type is present and selected in
 * transHelper.TrasDataTypeList. Both reshape source rows into target column layouts with SQL, name
 * the DataTable after the target table and bulk-write it, and the queries that run depend on
 * substrings of the source version name. Progress and failures are reported through
 * transHelper.ReportMessage, and in most steps a failure ends the method so later steps do not
 * run. Certificate types must be written before their generation settings, because those settings
 * are read back from the target.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using DataConverter.Core.DBHelper;
using DataConverter.Core.Model;
using System.Data.SqlClient;
using System.Security.Cryptography;
using EVMETOR.Core;

namespace DataConverter.Core.Common
{
    public partial class DBOperater
    {
        /// <summary>
        /// 寄存信息
        /// </summary>
        /// <param name="transHelper">转换参数</param>
        private void TransSecialSaleFlowJC(ITransHelper transHelper)
        {
            string sql = string.Empty;

            // Returns unless a 寄存 entry exists and is selected.
            if (!transHelper.TrasDataTypeList.ContainsKey("寄存")
                || !transHelper.TrasDataTypeList["寄存"].IsTrans) return;

            //声明消息变量
            string resultString = string.Empty;

            // These sources take a separate paged route through TransferTendLuggagePageQuery,
            // using a table description built here, and skip the rest of the method.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("eshop")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("考拉")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("小牛")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("小象")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("服装")
                )
            {
                TransTableInfo table = new TransTableInfo();

                table.Name = "t_rm_tend_luggage_info";

                table.ZWName = "寄存";

                table.SourceName = "t_rm_tend_luggage_info";

                table.Type = "寄存";

                TransferTendLuggagePageQuery(transHelper, table, ref resultString);

                return;
            }

            // OBJECT_ID gives NULL for a missing table, which ISNULL turns into -1, so a value
            // above 0 means the table exists. t_rm_tend_luggage_info is checked first and
            // preferred over the jc master table.
            if (Convert.ToInt32(SourceDBHelper.ExecuteQueryAsSingle("select ISNULL(OBJECT_ID('t_rm_tend_luggage_info'),-1)", CommandType.Text, null)) > 0)
            {
                // Copies the deposit rows as they are and adds the member name and mobile by card
                // number; for a card with no member these stay NULL.
                sql = @"select A.com_no,A.flow_no,A.card_no,A.flow_id,A.branch_no,A.item_no,A.limit_qty,A.real_qty,A.oper_date,A.sell_way,A.oper_id,cust_name=B.vip_name,cust_tel=B.mobile,
                                A.memo,A.other1,A.other2,A.com_flag,A.sale_man,A.stock_flag,A.item_barcode,A.sale_price
                                from t_rm_tend_luggage_info A with(nolock) left join t_rm_vip_info B with(nolock) ON (A.card_no = B.card_id)";

            }
            else if (Convert.ToInt32(SourceDBHelper.ExecuteQueryAsSingle("select ISNULL(OBJECT_ID('t_rm_saleflow_jc_master'),-1)", CommandType.Text, null)) > 0)
            {
                // Builds deposit rows from the jc master table. Only lines with more deposited
                // than taken are kept, and they are grouped so that limit_qty is the total
                // deposited and real_qty the total taken. Example: lines (deposited 5, taken 2)
                // and (deposited 3, taken 3) in one group keep only the first, giving limit_qty 5
                // and real_qty 2. A missing member name or mobile becomes ''.
                sql = @";WITH A AS(
                                 SELECT 0 as com_no,flow_no,card_id as card_no,flow_id,branch_no,item_no,sum(jc_qnty) as limit_qty,sum(isnull(take_qnty,0)) as real_qty,'寄存' memo,
                                 min(oper_date) as oper_date,'A' as sell_way,oper_id,isnull(sale_price,0) as sale_price,'1' as stock_flag,'' as cust_name,'' as cust_tel
                                 FROM t_rm_saleflow_jc_master a WITH(NOLOCK)
                                 WHERE isnull(a.jc_qnty, 0) > isnull(a.take_qnty, 0) 
                                 GROUP BY flow_no,card_id,flow_id,branch_no,item_no,oper_id,sale_price)
								 SELECT A.com_no,A.flow_no,A.card_no,A.flow_id,A.branch_no,A.item_no,limit_qty= A.limit_qty,A.real_qty,A.memo,---devuser 230921-1436784 limit_qty= A.limit_qty - A.real_qty  
                                 A.oper_date,A.sell_way,A.oper_id,A.sale_price,A.stock_flag,cust_name=ISNULL(B.vip_name,''),cust_tel=ISNULL(B.mobile,'')
								 FROM A left join t_rm_vip_info B with(nolock) ON (A.card_no = B.card_id) ";
            }
            else
            {
                // Neither deposit table exists in the source, so the message is reported and
                // nothing is imported.
                transHelper.ReportMessage(string.Format("未找到寄存表（t_rm_tend_luggage_info或t_rm_saleflow_jc_master）......"));
                return;
            }

            transHelper.ReportMessage(string.Format("开始导入寄存信息......"));

            try
            {
                DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                dt.TableName = "t_rm_tend_luggage_info";

                // The query result is bulk-written under the target table name.
                TargetDBHelper.BulkWriteData(dt, 1000, 300, SqlBulkCopyOptions.Default);

                if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop")
                    && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("考拉")
                    && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("小象")
                    && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("服装")
                    )
                {
                    // Maps deposit branch numbers through t_sys_branchconversion_record. A new
                    // number longer than four characters is used as it is; otherwise its first
                    // four characters plus '01' are used, so "0002" becomes "000201", the same
                    // warehouse numbering used for branches. Rows with no record keep their
                    // number.
                    TargetDBHelper.ExecuteNonQuery($@"update a
                                                    set  a.branch_no = case SIGN(len(b.Now_branchno)-4) when 1 then b.Now_branchno else substring(b.Now_branchno,1,4)+'01' end
                                                    from t_rm_tend_luggage_info a,t_sys_branchconversion_record b
                                                    where a.branch_no = b.Source_branchno ", CommandType.Text, null);
                }
            }
            catch (Exception ex)
            {
                // A failure in the read, the write or the branch update is reported and ends the
                // method before the success message.
                transHelper.ReportMessage(string.Format("导入寄存信息失败，详细：{0}", ex.Message));
                return;
            }

            transHelper.ReportMessage(string.Format("导入寄存信息成功。"));
        }

        /// <summary>
        /// 转换购物券信息
        /// </summary>
        /// <param name="transHelper">转换参数</param>
        private void TransGiftcertificate(ITransHelper transHelper)
        {
            // Returns unless a 购物券 entry exists and is selected.
            if (!transHelper.TrasDataTypeList.ContainsKey("购物券")
                || !transHelper.TrasDataTypeList["购物券"].IsTrans) return;


            string sql = string.Empty;

            // Three independent version blocks are checked in turn. 孕婴童专业版 is left out of this
            // first block and handled by the last one.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10")
                || (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童专业版")) //专业版由下方单独导入
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                )
            {
                // A class number is the last two characters of the trimmed class id, so "0105"
                // becomes "05"; ids ending in "00" are left out.
                sql = @"SELECT right(RTRIM(LTRIM(gift_class_id)),2) as cert_clsno,cert_clsname = gift_class_name,
cert_flag='0',cert_parent=NULL,display_flag='1',return_rate='0',comp_rate='0',trans_flag='0' 
FROM  t_rm_gift_class with(nolock) where right(RTRIM(LTRIM(gift_class_id)),2) <> '00'";

                transHelper.ReportMessage(string.Format("开始导入券类别信息......"));

                try
                {
                    DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
                    dt.TableName = @"t_rm_cert_cls";
                    // Classes are written before types. A failed class import ends the method
                    // before any type or certificate is imported.
                    TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("导入券类别信息，详细：{0}", ex.Message));
                    return;
                }

                // Each gift type becomes a certificate base row with code '0' plus the type id and
                // fixed settings. It is valid from the start of today to the end of the day 900
                // days ahead, with Gift_sum as consume_amt.
                sql = @"SELECT ('0'+gift_type_id) as cert_code,'0' as send_status,gift_type_name as memo,
'0' as cert_type,'10' as cert_amt,'0' as pre_nums,'2' as validity_type,
begin_date = convert(char(10),getdate(),120)+' 00:00:00.000',end_date=convert(char(10),dateadd(day,900,getdate()),120)+' 23:59:59.000',
start_day = '0',validity_day='900',week='1111111',limituse_day='0',limitget_day='1',
limitget_all= '0',consume_amt=Gift_sum,limit_sendbranch='0',limit_usebranch='0',limit_goods='0',limit_goodstype='1',
oper_id='1001',oper_date=GETDATE(),limit_use_num='0',cert_clsno=right(RTRIM(LTRIM(ISNULL(gift_class_id,'00'))),2) ,share_type='0' 
                                FROM  t_rm_gift_type with(nolock)";

                transHelper.ReportMessage(string.Format("开始导入券类型信息......"));

                try
                {
                    DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                    dt.TableName = @"t_rm_giftcert_baseinfo";

                    TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("导入券类型信息，详细：{0}", ex.Message));
                    return;
                }

                sql = @"SELECT cert_code=cert_code,gen_type='1',random_num='6',prefix='',suffiex='',prefix_type='0',start_no='',step='6' 
                                FROM t_rm_giftcert_baseinfo  with(nolock) 
                                WHERE cert_code NOT IN (SELECT cert_code FROM dbo.t_rm_giftcert_genset  with(nolock)) ";

                transHelper.ReportMessage(string.Format("导入券类型信息......"));

                try
                {
                    // This reads the target, not the source, so it sees the base rows just written
                    // and picks only codes that have no generation setting yet; it must run after
                    // the base import.
                    DataTable dt = TargetDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                    dt.TableName = @"t_rm_giftcert_genset";

                    TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("导入券类型信息，详细：{0}", ex.Message));
                    return;
                }


                // Only certificates with status '1' and an end_date not yet passed are imported.
                // cert_code is right('0'+gift_type,4), which equals the base code '0'+gift_type_id
                // when the type id has at most three characters: "12" gives "012". send_branch
                // keeps its last four characters.
                sql = @"SELECT giftcert_no,gift_type='0',gift_money=gift_money,oper_id='1001',oper_date,status,begin_date,end_date,
send_branch=right(RTRIM(LTRIM(send_branch)),4),flow_no=NULL,pay_oper=NULL,pay_date=NULL,pay_branch=NULL,branchlist=NULL,datatype=NULL,
datalist=NULL,cert_code=right('0'+gift_type,4),card_id,usecard_id=NULL,send_flowno=NULL,plan_no='',used_type='0',memo='工具导入',certbags_id=NULL,visit_flowno=NULL
FROM  t_rm_gift_certificate  with(nolock)  
WHERE status='1' AND end_date>=GETDATE()";

                transHelper.ReportMessage(string.Format("导入券信息......"));

                try
                {
                    DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                    dt.TableName = @"t_rm_gift_certificate";

                    TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("导入券信息，详细：{0}", ex.Message));
                    return;
                }

                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝"))
                {
                    // For 爱贝, items in class 'QB' are imported as certificate bags. The bag id is
                    // the first four characters of item_no, and status is 1 when sale_flag is 2
                    // and 0 otherwise.
                    sql = @"SELECT left(item_no,4) as certbags_id,item_name as certbags_name,memo,sale_price as certbags_price, 
                                    case sale_flag when '2' then '1' else '0' end as status, build_date as oper_date, new_oper_id as oper_id,limited_num as vip_limit_qty, 
                                    vip_acc_flag as acc_flag, vip_acc_num as accpoint
                                    FROM  t_bd_item_info  with(nolock)  
                                    WHERE item_clsno = 'QB'";

                    transHelper.ReportMessage(string.Format("导入券包定义......"));

                    try
                    {
                        DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                        dt.TableName = @"t_vip_certbags_set";

                        TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                    }
                    catch (Exception ex)
                    {
                        transHelper.ReportMessage(string.Format("导入券包定义，详细：{0}", ex.Message));
                        return;
                    }

                    // Bag details link bag_no to the same '0' plus type id certificate code used
                    // for the base rows.
                    sql = @"SELECT bag_no as certbags_id,('0' + gift_type_id) as cert_code,gift_num as cert_num FROM  t_rm_gift_bag_detail  with(nolock)  ";

                    transHelper.ReportMessage(string.Format("导入券包明细......"));

                    try
                    {
                        DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                        dt.TableName = @"t_vip_certbags_set_detail";

                        TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                    }
                    catch (Exception ex)
                    {
                        transHelper.ReportMessage(string.Format("导入券包明细，详细：{0}", ex.Message));
                        // A failure in either bag step also ends the method, so the 专卖9/称心8 and
                        // 孕婴童专业版 blocks do not run.
                        return;
                    }

                }
            }

            // These versions import only the certificates, with card_id set to ''. No classes,
            // types or generation settings are written here.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8"))
            {
                sql = @"SELECT giftcert_no,gift_type='0',gift_money=gift_money,oper_id='1001',oper_date,status,begin_date,end_date,
send_branch=right(RTRIM(LTRIM(send_branch)),4),flow_no=NULL,pay_oper=NULL,pay_date=NULL,pay_branch=NULL,branchlist=NULL,datatype=NULL,
datalist=NULL,cert_code=right('0'+gift_type,4),card_id='',usecard_id=NULL,send_flowno=NULL,plan_no='',used_type='0',memo='工具导入',certbags_id=NULL--,visit_flowno=NULL
FROM  t_rm_gift_certificate  with(nolock)  
WHERE status='1' AND end_date>=GETDATE()";

                transHelper.ReportMessage(string.Format("导入券信息......"));

                try
                {
                    DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                    dt.TableName = @"t_rm_gift_certificate";

                    TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("导入券信息，详细：{0}", ex.Message));
                    return;
                }
            }


            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童专业版"))
            {
                // The same base import as in the first block, except that cert_clsno comes from
                // gift_type instead of gift_class_id, and no class rows are written before it.
                sql = @"SELECT ('0'+gift_type_id) as cert_code,'0' as send_status,gift_type_name as memo,
'0' as cert_type,'10' as cert_amt,'0' as pre_nums,'2' as validity_type,
begin_date = convert(char(10),getdate(),120)+' 00:00:00.000',end_date=convert(char(10),dateadd(day,900,getdate()),120)+' 23:59:59.000',
start_day = '0',validity_day='900',week='1111111',limituse_day='0',limitget_day='1',
limitget_all= '0',consume_amt=Gift_sum,limit_sendbranch='0',limit_usebranch='0',limit_goods='0',limit_goodstype='1',
oper_id='1001',oper_date=GETDATE(),limit_use_num='0',cert_clsno=right(RTRIM(LTRIM(ISNULL(gift_type,'00'))),2) ,share_type='0' 
                                FROM  t_rm_gift_type with(nolock)";

                transHelper.ReportMessage(string.Format("开始导入券类型信息......"));

                try
                {
                    DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                    dt.TableName = @"t_rm_giftcert_baseinfo";

                    TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("导入券类型信息，详细：{0}", ex.Message));
                    return;
                }

                sql = @"SELECT cert_code=cert_code,gen_type='1',random_num='6',prefix='',suffiex='',prefix_type='0',start_no='',step='6' 
FROM t_rm_giftcert_baseinfo  with(nolock) 
WHERE cert_code NOT IN (SELECT cert_code FROM dbo.t_rm_giftcert_genset  with(nolock)) ";

                transHelper.ReportMessage(string.Format("导入券类型信息......"));

                try
                {
                    // This again reads the target after the base write, so only codes without a
                    // setting get one.
                    DataTable dt = TargetDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                    dt.TableName = @"t_rm_giftcert_genset";

                    TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("导入券类型信息，详细：{0}", ex.Message));
                    return;
                }


                // Uses the same certificate filter and code mapping as the first block. A failure
                // here is reported, and the method ends anyway because this is the last step.
                sql = @"SELECT giftcert_no,gift_type='0',gift_money=gift_money,oper_id='1001',oper_date,status,begin_date,end_date,
send_branch=right(RTRIM(LTRIM(send_branch)),4),flow_no=NULL,pay_oper=NULL,pay_date=NULL,pay_branch=NULL,branchlist=NULL,datatype=NULL,
datalist=NULL,cert_code=right('0'+gift_type,4),card_id,usecard_id=NULL,send_flowno=NULL,plan_no='',used_type='0',memo='工具导入',certbags_id=NULL,
visit_flowno=NULL
FROM  t_rm_gift_certificate  with(nolock)  
WHERE status='1' AND end_date>=GETDATE()";

                transHelper.ReportMessage(string.Format("导入券信息......"));

                try
                {
                    DataTable dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);

                    dt.TableName = @"t_rm_gift_certificate";

                    TargetDBHelper.BulkWriteData(dt, dt.Rows.Count, 300, SqlBulkCopyOptions.Default);
                }
                catch (Exception ex)
                {
                    transHelper.ReportMessage(string.Format("导入券信息，详细：{0}", ex.Message));
                }
            }
        }
    }
}
