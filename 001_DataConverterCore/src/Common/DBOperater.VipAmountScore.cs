/*
 * Creates the opening stored-value and points ledger rows for source members and loads them into
 * the target. It returns early for some source versions, and also when the member table is not
 * selected for transfer. Each member row, read from the source or passed in, yields a balance from
 * residual_amt through one of several decryptions and points from its accumulated and deducted
 * fields. Only positive values produce rows. Both ledgers are truncated and bulk written, and
 * ledger rows whose card is missing from the target member table are removed. Then, with member
 * triggers disabled, member points are recalculated from the points ledger inside a transaction,
 * and the triggers are re-enabled in finally.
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
        /// <summary>
        /// When sDT is supplied, it is used instead of querying the source member table, and its
        /// TableName is left unchanged.
        /// </summary>
        private void TransSpecialVipinfo(ITransHelper transHelper, DataTable sDT = null)
        {

            //佳为 直接 转换 
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("佳为") ||
                transHelper.UserSettingInfo.SourceDB.VersionName.Contains("智百威"))
                return;

            //添加 会员表判断
            if (!transHelper.TrasTableList.Keys.Contains("t_rm_vip_info") ||
                !transHelper.TrasTableList["t_rm_vip_info"].IsTrans) return;

            // Holds member type ids whose balance is forced to zero. It is filled only for certain
            // source versions, and only when the "会员零钱包" data type is selected.
            List<string> types = new List<string>();


            if (XNVersionConfig.SourceVersionName.Contains("商云") || XNVersionConfig.SourceVersionName.Contains("商锐"))
            {

                if (transHelper.TrasDataTypeList["会员零钱包"].IsTrans)
                {
                    // type_id is trimmed in SQL so it can be compared directly with the trimmed
                    // card_type of each member.
                    types = SourceDBHelper.ExecuteQueryAsDataTable("select type_id=ltrim(rtrim(type_id)) from t_rm_vip_type where saving_flag='0'", CommandType.Text, null).Rows.Cast<DataRow>().Select(p => p["type_id"].ToString()).ToList();
                }

            }

            transHelper.ReportMessage($"开始转换会员余额与积分......");

            // with(nolock) reads without taking shared locks, so the read may include uncommitted
            // rows.
            string sql = "select * from t_rm_vip_info  with(nolock) ";
            string residual_amt = string.Empty;
            decimal charge_amt = 0;
            DataTable dt = null;
            if (sDT == null)
            {
                try
                {
                    dt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
                }
                catch (Exception ex)
                {
                    // A failed member query ends the method with a message only; nothing is thrown
                    // to the caller.
                    transHelper.ReportMessage($"转换会员余额与积分失败。原因：查询会员信息失败，详细：{ex.Message}");
                    return;
                }
                dt.TableName = "TransSpecialVipinfo";
            }
            else
            {
                dt = sDT;
            }
            if (!transHelper.UserSettingInfo.SourceDB.VersionName.ToLower().Contains("eshop"))
            {
                // Branch numbers are translated for most source versions; versions whose name
                // contains the marker checked here keep their branch values as they are.
                transHelper.TranTargetBranchNo(dt, false, false);
            }

            //新建 t_rm_vip_savelist
            DataTable savelist = new System.Data.DataTable();
            savelist.TableName = "t_rm_vip_savelist";
            savelist.Columns.Add("card_id", typeof(System.String));
            savelist.Columns.Add("card_no", typeof(System.String));
            savelist.Columns.Add("flow_no", typeof(System.String));
            savelist.Columns.Add("card_type", typeof(System.String));
            savelist.Columns.Add("branch_no", typeof(System.String));
            savelist.Columns.Add("consum_amt", typeof(System.Decimal));
            savelist.Columns.Add("remain_amt", typeof(System.Decimal));
            savelist.Columns.Add("db_flag", typeof(System.String));
            savelist.Columns.Add("oper_type", typeof(System.String));
            savelist.Columns.Add("oper_id", typeof(System.String));
            savelist.Columns.Add("ope_date", typeof(System.DateTime));
            savelist.Columns.Add("oper_des", typeof(System.String));
            savelist.Columns.Add("memo", typeof(System.String));
            savelist.Columns.Add("sale_qty", typeof(System.Decimal));
            savelist.Columns.Add("com_flag", typeof(System.Decimal));



            //新建 t_rm_vip_acclist
            DataTable acclist = new System.Data.DataTable();
            acclist.TableName = "t_rm_vip_acclist";
            acclist.Columns.Add("card_id", typeof(System.String));
            acclist.Columns.Add("card_no", typeof(System.String));
            acclist.Columns.Add("flow_no", typeof(System.String));
            acclist.Columns.Add("card_type", typeof(System.String));
            acclist.Columns.Add("branch_no", typeof(System.String));
            acclist.Columns.Add("remain_acc", typeof(System.Decimal));
            acclist.Columns.Add("acc_num", typeof(System.Decimal));
            acclist.Columns.Add("db_flag", typeof(System.String));
            acclist.Columns.Add("oper_type", typeof(System.String));
            acclist.Columns.Add("oper_id", typeof(System.String));
            acclist.Columns.Add("ope_date", typeof(System.DateTime));
            acclist.Columns.Add("oper_des", typeof(System.String));
            acclist.Columns.Add("memo", typeof(System.String));

            using (DbConnection conn = TargetDBHelper.CreateConnection())
            {
                DbTransaction trans = null;
                bool triggersOff = false;
                try
                {
                    decimal points = 0;
                    // The card number column is chosen once from the table's schema and used for
                    // every row.
                    string cardno = "card_no";

                //如果源数据未含有 card_no 字段，使用 card_flowno 字段
                if (!dt.Columns.Contains("card_no") && dt.Columns.Contains("card_flowno"))
                    {
                        cardno = "card_flowno";
                    }
                    foreach (DataRow item in dt.Rows)
                    {
                        // Indexing a column the source table lacks throws, and the outer catch
                        // turns that into a failure message.
                        residual_amt = item["residual_amt"].ToString().Trim();
                        // Reset for each row so one card's balance never carries over to the next
                        // card.
                        charge_amt = 0;
                        if (!string.IsNullOrEmpty(residual_amt))
                        {
                            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                            {
                                // The decryption call is given the source server as "ip,port"
                                // together with the source database name.
                                residual_amt = IssO2OApi.of_2019decrypt(transHelper.UserSettingInfo.SourceDB.DBIP + "," + transHelper.UserSettingInfo.SourceDB.DBPort, transHelper.UserSettingInfo.SourceDB.DBName, residual_amt);
                                charge_amt = JalviNo.eShop.CloudVIpService.SIString.TryDec(residual_amt);
                            }
                            else if (types.Count > 0 && types.Contains(item["card_type"].ToString().Trim()))
                            {
                                // Members of the listed types get no balance row, and their value
                                // is never decrypted.
                                charge_amt = 0;
                            }
                            else
                            {
                                charge_amt = Utils.Utils.Decrypt(residual_amt);

                            }
                        }
                        // Only a positive balance produces a stored-value row; zero or negative
                        // balances are dropped.
                        if (charge_amt > 0)
                        {
                            DataRow dr = savelist.NewRow();
                            dr["card_id"] = item["card_id"].ToString().Trim();
                            dr["card_no"] = item[cardno] == DBNull.Value ? "" : item[cardno].ToString().Trim();
                            dr["card_type"] = item["card_type"] == DBNull.Value ? "" : item["card_type"].ToString().Trim();
                            dr["branch_no"] = "0000";
                            dr["flow_no"] = "";
                            dr["consum_amt"] = charge_amt;
                            dr["remain_amt"] = charge_amt;
                            dr["oper_des"] = "储值卡充值";
                            // A member with no operator id gets "1001".
                            dr["oper_id"] = item["oper_id"] == DBNull.Value ? "1001" : item["oper_id"].ToString().Trim();
                            dr["ope_date"] = DateTime.Now;
                            dr["sale_qty"] = "0";
                            dr["com_flag"] = "0";
                            dr["db_flag"] = "1";
                            dr["oper_type"] = "2";
                            dr["memo"] = "初始余额导入";
                            savelist.Rows.Add(dr);
                        }

                        //积分转换
                        points = JalviNo.eShop.CloudVIpService.SIString.TryDec(item["acc_num"]) - JalviNo.eShop.CloudVIpService.SIString.TryDec(item["dec_num"]);
                        //定制版有两个积分字段
                        if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4.0") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4"))
                        {
                            // For these versions, now_acc_num replaces the difference completely.
                            points = JalviNo.eShop.CloudVIpService.SIString.TryDec(item["now_acc_num"]);
                        }
                        //爱贝 积分加密
                        else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                        {
                            residual_amt = item["Acc_num_str"].ToString().Trim();
                            // Points start at zero, then the decrypted accumulated value is added
                            // and the decrypted deducted value subtracted. For example, 300 - 50 =
                            // 250.
                            points = 0;
                            if (!string.IsNullOrEmpty(residual_amt))
                            {
                                string decrypted = IssO2OApi.of_2019decrypt(transHelper.UserSettingInfo.SourceDB.DBIP + "," + transHelper.UserSettingInfo.SourceDB.DBPort, transHelper.UserSettingInfo.SourceDB.DBName, residual_amt);
                                transHelper.ReportLog($"Acc_num_str解密前{residual_amt}解密后{decrypted}：");
                                points = JalviNo.eShop.CloudVIpService.SIString.TryDec(decrypted);
                            }
                            residual_amt = item["dec_num_str"].ToString().Trim();
                            if (!string.IsNullOrEmpty(residual_amt))
                            {
                                string decrypted = IssO2OApi.of_2019decrypt(transHelper.UserSettingInfo.SourceDB.DBIP + "," + transHelper.UserSettingInfo.SourceDB.DBPort, transHelper.UserSettingInfo.SourceDB.DBName, residual_amt);
                                transHelper.ReportLog($"dec_num_str解密前{residual_amt}解密后{decrypted}：");
                                points = points - JalviNo.eShop.CloudVIpService.SIString.TryDec(decrypted);
                            }

                        }
                        // Only positive points produce a ledger row.
                        if (points > 0)
                        {
                            DataRow dr = acclist.NewRow();
                            dr["card_id"] = item["card_id"].ToString().Trim();
                            dr["card_no"] = item[cardno] == DBNull.Value ? "" : item[cardno].ToString().Trim();
                            dr["card_type"] = item["card_type"] == DBNull.Value ? "" : item["card_type"].ToString().Trim();
                            dr["branch_no"] = "0000";
                            dr["flow_no"] = "";
                            dr["acc_num"] = points;
                            dr["oper_des"] = "";
                            dr["oper_id"] = item["oper_id"] == DBNull.Value ? "1001" : item["oper_id"].ToString().Trim();
                            dr["ope_date"] = DateTime.Now;
                            dr["db_flag"] = "1";
                            dr["oper_type"] = "4";
                            dr["memo"] = "初始积分导入";
                            acclist.Rows.Add(dr);
                        }

                    }

                    // Truncating first means a rerun replaces the ledger contents instead of
                    // appending to them.
                    TargetDBHelper.ExecuteNonQuery(conn, "truncate table t_rm_vip_savelist", CommandType.Text, null);
                    transHelper.ReportMessage($"删除初始导入余额数据成功");
                    TargetDBHelper.BulkWriteData(savelist, 10000, int.MaxValue, SqlBulkCopyOptions.Default);
                    transHelper.ReportMessage($"初始导入余额数据成功");

                    TargetDBHelper.ExecuteNonQuery(conn, "truncate table t_rm_vip_acclist", CommandType.Text, null);
                    transHelper.ReportMessage($"删除初始导入积分数据成功");
                    TargetDBHelper.BulkWriteData(acclist, 10000, int.MaxValue, SqlBulkCopyOptions.Default);
                    transHelper.ReportMessage($"初始导入积分数据成功。");

                    // trans is still null here, so this cleanup and the next one run outside any
                    // transaction. They remove ledger rows for cards that were never imported into
                    // the target member table.
                    TargetDBHelper.ExecuteNonQuery(conn, "DELETE t_rm_vip_savelist "
                     + " WHERE NOT EXISTS(SELECT 1 FROM t_rm_vip_info "
                     + " WHERE t_rm_vip_info.card_id = t_rm_vip_savelist.card_id)", CommandType.Text, null, trans);

                    TargetDBHelper.ExecuteNonQuery(conn, "DELETE t_rm_vip_acclist "
                     + " WHERE NOT EXISTS(SELECT 1 FROM t_rm_vip_info "
                     + " WHERE t_rm_vip_info.card_id = t_rm_vip_acclist.card_id)", CommandType.Text, null, trans);

                    //禁用触发器
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    TargetDBHelper.ExecuteNonQuery(conn, "alter table t_rm_vip_info disable trigger all", CommandType.Text, null, trans);
                    // Setting the flag right after disabling lets finally re-enable the triggers
                    // even if a later step fails.
                    triggersOff = true;
                    trans = conn.BeginTransaction();

                    transHelper.ReportMessage($"处理会员表积分.....");
                    // Joins each member to the signed sum of its ledger rows. For example, rows of
                    // 100 with db_flag 1 and 30 with another flag give 70, so acc_num and
                    // now_acc_num become 70 and dec_num becomes 0. Members without ledger rows are
                    // left unchanged.
                    TargetDBHelper.ExecuteNonQuery(conn, "UPDATE VIP set acc_num = ACC.acc_num"
                        + ",now_acc_num = ACC.acc_num"
                        + ",dec_num = 0 FROM t_rm_vip_info as VIP,"
                        + "\r\n                    (select card_id,sum(case db_flag "
                        + " when 1 then 1 else -1 end *acc_num) AS acc_num from"
                        + " t_rm_vip_acclist with(nolock) GROUP BY card_id) ACC WHERE VIP.card_id = ACC.card_id",
                        CommandType.Text, null, trans);
                    trans.Commit();
                    // Cleared after commit so the catch block never calls Rollback on a
                    // transaction that has already committed.
                    trans = null;
                    transHelper.ReportMessage($"处理会员表积分完成。");
                }
                catch (Exception ex)
                {
                    if (trans != null)
                        trans.Rollback();
                    // The error is reported and not rethrown, so the conversion continues with its
                    // next step.
                    transHelper.ReportMessage($"转换会员余额与积分失败。原因：生成会员余额与积分流水失败，详细：{ex.Message}");
                }
                finally
                {
                    // Triggers are re-enabled outside the transaction, and only if this method
                    // disabled them.
                    if (triggersOff)
                        TargetDBHelper.ExecuteNonQuery(conn, "alter table t_rm_vip_info enable trigger all",
                            CommandType.Text, null);
                }
            }

        }

    }
}
