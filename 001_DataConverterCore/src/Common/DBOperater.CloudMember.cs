/*
 * Moves member data from a source database into a cloud member service, and copies recent
 * stored-value history into the target database. CloudMemberImportBefore first creates cloud
 * branches and then member levels, both built from rows already in the target database.
 * TransferCloudMemberPageQuery then reads source members page by page and drops duplicate keys. It
 * maps each row to an upload DTO, which CheckAndFixMemberData cleans. The DTOs are written into
 * copies of an Excel template, and the files are uploaded, confirmed, polled and finally
 * downloaded back locally. Every step updates the caller's stepInfo by ref, so an error message
 * names the last step reached.
 */
using DataConverter.Core.DBHelper;
using System;
using System.Data.Common;
using EVMETOR.Core.Data;
using System.Data;
using DataConverter.Core.Utils;
using DataConverter.Core.Model;
using DataConverter.Core.Common;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Data.SqlClient;
using System.Linq;
using Dicts = System.Collections.Concurrent.ConcurrentDictionary<string, string>;
using HondsDictionary = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>>;

using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using EVMETOR.Core;
using System.Data.SQLite;
using System.Text;
using NPOI.XSSF.UserModel;
using JalviNo.eShop.CloudVIpService;
using JalviNo.eShop.CloudVIpService.models;
namespace DataConverter.Core.Common
{
    /// <summary>
    /// 数据库操作类
    /// </summary>
    public partial class DBOperater
    {
        /// <summary>
        /// 单独处理储值历史流水
        /// </summary>
        private void TransferHistoryVipAmountZM(ITransHelper transHelper)
        {
            // Only flow rows whose ope_date is on or after now minus
            // TransferMemberAmountHistoryDays are read; with 30 configured, that is every row from
            // the last 30 days. The query also rewrites oper_type, oper_des and memo, and derives
            // db_flag as 1 or -1 from oper_type and oper_des. For example, type 4 with the
            // card-return description becomes type 7 with db_flag -1.
            Config config = Singleton<Config>.Instance;
            var oper_date = DateTime.Now.AddDays(-config.TransferMemberAmountHistoryDays);
            var sourceDt = SourceDBHelper.ExecuteQueryAsDataTable(
                "select  card_id,card_no, card_type,oper_id, new_cardno, CONVERT(VARCHAR(8),branch_no) AS branch_no,flow_no,consum_amt,real_amt,(case when oper_type='5' and oper_des='充值卡退款' then '4' when oper_type='5' then '5' when oper_type='2' then '2' when oper_type='4' and (oper_des='充值卡退卡' or oper_des='会员换卡退原卡余额') then '7' else oper_type end)oper_type,  ope_date,   (case when oper_type = '4' and oper_des='充值卡充值(批量)' then '批量制卡(预存金额)' when oper_type = '4' and oper_des='会员换卡新卡充值' then '换卡转入余额' when oper_type = '4' and oper_des='会员换卡退原卡余额' then '换卡余额清零' when oper_type = '4' and oper_des='充值卡退卡' then '充值卡退卡' when oper_type = '4' then '储值卡充值' when oper_type = '5' and oper_des='充值卡退款' then '储值卡金额返还' when oper_type = '5' then '储值卡消费' when oper_type = '6' then '积分转储值' else oper_des end) AS oper_des, CONVERT( VARCHAR(40),(case when len(isnull(memo,''))=0 then oper_des else memo end)) as memo, (case when oper_type = '4' and (oper_des='充值卡充值(批量)' or oper_des='会员换卡新卡充值') then 1 when oper_type = '4' and oper_des='会员换卡退原卡余额' then -1 when oper_type = '4' and oper_des='充值卡退卡' then -1 when oper_type = '4' then 1 when oper_type = '5' and oper_des='充值卡退款' then -1 when oper_type = '5' then 1 when oper_type = '6' then 1 else 1 end ) as db_flag from t_rm_vip_savelist  WHERE ope_date>= @oper_date",
                CommandType.Text, new List<DbParameter>()
                {
                    new SqlParameter("@oper_date", oper_date){SqlDbType = SqlDbType.DateTime},
                });

            // The rows are read from t_rm_vip_savelist but carry the history table name before
            // FillMissingColumns and the bulk write receive the table.
            sourceDt.TableName = "t_rm_vip_savelist_his";
            FillMissingColumns(sourceDt);
            // Rows are written in batches of 600. KeepIdentity keeps source identity values,
            // TableLock takes a table lock for the copy, and KeepNulls writes nulls instead of
            // column defaults.
            TargetDBHelper.BulkWriteData(sourceDt, sourceDt.Rows.Count, 600,
                SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls);
        }

        /// <summary>
        /// Builds one BranchVODTO per qualifying target-database branch and sends them all in a
        /// single BranchCreate call. Failures returned through errmsg are reported, not thrown.
        /// </summary>
        private void CreateCloudBranch(ITransHelper transHelper, ref string stepInfo)
        {
            stepInfo = "查询门店数据"; //此步骤可能存在大量的数据，造成导入时间过长，因此独立计算导入时间，但一起错误抛出
            // Only branches whose branch_no is four characters long are sent; SQL Server len
            // ignores trailing spaces when counting.
            var branchSourceDt = TargetDBHelper.ExecuteQueryAsDataTable(
                "select * from t_bd_branch_info where len(branch_no) = 4", CommandType.Text, (List<DbParameter>) null);
            //主档数据

            List<BranchVODTO> branchs = new List<BranchVODTO>();
            stepInfo = "导入云会员门店数据"; //此步骤可能存在大量的数据，造成导入时间过长，因此独立计算导入时间，但一起错误抛出

            foreach (DataRow branchSourceRow in branchSourceDt.Rows)
            {
                var branch = new BranchVODTO();
                branch.address = SIString.TryStr(branchSourceRow["address"]); //详细地址
                branch.areaCode = SIString.TryStr(branchSourceRow["branch_clsno"]); //所属区域编码
                branch.branchName = SIString.TryStr(branchSourceRow["branch_name"]); //门店名称
                branch.branchNo = SIString.TryStr(branchSourceRow["branch_no"]); //门店编码
                branch.branchStatus = 1; //门店状态，0:关闭，1:启用
                // A trade_type of "8" maps to branch type 2; any other value, including empty,
                // maps to 1.
                branch.branchType =
                    SIString.TryStr(branchSourceRow["trade_type"]) == "8" ? (int?) 2 : 1; //默认传1，批发传 2
                branch.contact = SIString.TryStr(branchSourceRow["branch_man"]); //联系人
                // contactPhone is assigned only when the branch has a phone, so empty phones keep
                // the DTO's default value.
                if (!string.IsNullOrEmpty(SIString.TryStr(branchSourceRow["branch_tel"])))
                {
                    branch.contactPhone = SIString.TryStr(branchSourceRow["branch_tel"]); //联系方式
                }
                branch.createdTime = Tools.GetTimeStamp(null); //创建时间
                branch.manageModel =
                    CloudMemberService.GetManageModel(SIString.TryInt(SIString.TryStr(branchSourceRow["trade_type"]))); //经营模式
                branch.remark = SIString.TryStr(branchSourceRow["memo"]); //备注
                branch.merchantId = SIString.TryLong(Global.MerchantId); //商户ID
                if (!string.IsNullOrEmpty(SIString.TryStr(branchSourceRow["geocode"])))
                {
                    // geocode is read as "latitude,longitude": "30.25,120.16" gives latitude 30.25
                    // and longitude 120.16. A value without a comma leaves both unset.
                    string[] latLng = SIString.TryStr(branchSourceRow["geocode"]).Split(',');
                    if (latLng.Length > 1)
                    {
                        branch.latitude = SIString.TryDec(latLng[0]); //纬度
                        branch.longitude = SIString.TryDec(latLng[1]); //经度
                    }
                }

                branchs.Add(branch);
            }
            string errmsg = String.Empty;
            // The whole list goes in one call, and errmsg comes back by ref. A non-empty errmsg is
            // reported as-is instead of the success message, and no exception is raised for it.
            CloudMemberManager.Instance.CloudMain.BranchCreate(branchs, ref errmsg);
            stepInfo = "导入云会员门店完成";
            if (!string.IsNullOrEmpty(errmsg))
            {
                transHelper.ReportMessage(errmsg);
            }
            else
            {
                transHelper.ReportMessage(string.Format("云会员门店创建成功"));
            }
        }

        /// <summary>
        /// Branches are created before member levels. An exception from either call propagates to
        /// the caller without being caught here.
        /// </summary>
        private void CloudMemberImportBefore(ITransHelper transHelper, TransTableInfo tableInfo, ref string stepInfo)
        {
            CreateCloudBranch(transHelper, ref stepInfo);
            CreateCloudMemberLevel(transHelper, ref stepInfo);
        }

      

        /// <summary>
        /// Builds one VipMemberLevel for every row of the target's t_rm_vip_type and sends them
        /// together through CreateMemberLevel. The result is reported the same way as for branches.
        /// </summary>
        private void CreateCloudMemberLevel(ITransHelper transHelper, ref string stepInfo)
        {
            stepInfo = "查询会员类别数据"; //此步骤可能存在大量的数据，造成导入时间过长，因此独立计算导入时间，但一起错误抛出
            var vipTypeSourceDt = TargetDBHelper.ExecuteQueryAsDataTable(
                "select * from t_rm_vip_type ", CommandType.Text, (List<DbParameter>) null);
            //主档数据

            List<VipMemberLevel> vipLevels = new List<VipMemberLevel>();
            stepInfo = "导入云会员类别数据"; //此步骤可能存在大量的数据，造成导入时间过长，因此独立计算导入时间，但一起错误抛出

            foreach (DataRow vipTypeSourceRow in vipTypeSourceDt.Rows)
            {
                var vipLevel = new VipMemberLevel();
                vipLevel.levelNo = SIString.TryStr(vipTypeSourceRow["type_id"]).Trim(); //等级编码
                vipLevel.levelName = SIString.TryStr(vipTypeSourceRow["type_name"]).Trim(); //等级名称
                vipLevel.effectiveWay = 1; //积分有效方式 1 没有有效期 3按年有效期
                vipLevel.financeAbility = 1; //储值能力 1有储值能力 2 无储值能力
                vipLevel.financeItemAbility = 1; //储值消费项目 1 全部项目 2 限定项目
                //积分能力
                if (XNVersionConfig.SourceVersionName.Contains("商云") || XNVersionConfig.SourceVersionName.Contains("e店通10"))
                {
                    vipLevel.scoredAbility = SIString.TryStr(vipTypeSourceRow["acc_flag"]).Trim() == "0" ? 1 : 2;
                }
                else
                {
                    vipLevel.scoredAbility = SIString.TryStr(vipTypeSourceRow["acc_flag"]).Trim() == "0" ? 2 : 1;
                }

                vipLevel.scoredPay = 2; //积分抵现具备能力 1具备 2不具备
                vipLevel.status = 1; //启用状态： 1 启用 0 关闭
                vipLevel.limitQuantity = 99999; //限制数量
                vipLevel.preferentialWay = Tools.PreferentialWay(SIString.TryStr(vipTypeSourceRow["sale_way"]).Trim()); //优惠方式 1组合优惠2折扣优惠3积分优惠
                vipLevel.applyFlag = 1; //appflag 0禁用 1启用
                // The stored discount rate is scaled to an integer percentage, so 0.85 becomes 85.
                vipLevel.preferentialDiscount =
                    SIString.TryInt(SIString.TryDec(vipTypeSourceRow["discount"]) * 100); //折扣
                vipLevel.@operator = SIString.TryStr(vipTypeSourceRow["oper_id"]).Trim(); //操作人
                vipLevel.preferentialItem = Tools.PriceTypeToOnline(SIString.TryInt(vipTypeSourceRow["price_type"])); //优惠适用范围 1 折扣类，2 促销类
                vipLevels.Add(vipLevel);
            }
            string errmsg = String.Empty;
            // errmsg comes back by ref; when it is not empty it replaces the success message.
            CloudMemberManager.Instance.CloudMain.CreateMemberLevel(vipLevels, ref errmsg);
            stepInfo = "导入云会员类别完成";
            if (!string.IsNullOrEmpty(errmsg))
            {
                transHelper.ReportMessage(errmsg);
            }
            else
            {
                transHelper.ReportMessage(string.Format("会员等级创建成功"));
            }
        }
 
        /// <summary>
        /// Reads source members, turns them into Excel upload files of at most one file's capacity
        /// each, then uploads, confirms, polls and downloads. Any exception is caught and reported
        /// along with the current stepInfo. A CheckSourceDBVersion result picks between two paging
        /// strategies, which share the file-rollover logic.
        /// </summary>
        private void TransferCloudMemberPageQuery(ITransHelper transHelper, TransTableInfo tableInfo, ref string stepInfo)
        {
            try
            {
                // The helper is also kept in the shared field _transHelper for use outside this
                // method's parameters.
                _transHelper = transHelper;
                // A separate helper is built on the same source connection string so this method's
                // queries use the configured CommandTimeout.
                EVMETOR.Core.Data.MsSqlHelper sourceDBHelper = new EVMETOR.Core.Data.MsSqlHelper(SourceDBHelper.ConnectionString);
                sourceDBHelper.CommandTimeout = CommandTimeout;
                StringBuilder selectColumns, keyColumn, whereString;
               GetSelectSQLString(out selectColumns, out keyColumn, out whereString, tableInfo, transHelper);
                stepInfo = "查询原数据";
                // row_key is the key-column expression with leading and trailing commas, quotes
                // and plus signs trimmed. LTRIM( and RTRIM( are replaced by "(", so
                // "LTRIM(card_id)+" becomes "(card_id)". The paging query orders and joins on this
                // row_key.
                string sql = string.Format("SELECT row_key = ({0}), {1} FROM {2} {3} ",
                    keyColumn.ToString().Trim(new char[] {',', '\'', '+'}).Replace("LTRIM(", "(").Replace("RTRIM(", "("),
                    selectColumns.ToString().Trim(','), tableInfo.SourceName, whereString.ToString());
                //导入到云端需要的SQl
                string sqlCloud = string.Format(@"
								with w1 as ( 
									{0} 
								), 
								w2 as (SELECT top (@pageIndex*@pageSize) row_number() OVER (ORDER BY row_key ASC) row_num,row_key FROM w1),
								w3 as ( 
									select w2.row_num,w1.* 
									from w1 inner join w2 on w2.row_key = w1.row_key 
									WHERE w2.row_num > ((@pageIndex-1)*@pageSize) 	
								),
								w4 as (select max(row_num) as max_num from w3),
								w5 as (select count(1) as row_cnt,@pageIndex as page_index from w1)
								select w5.row_cnt,w4.max_num,w3.* from w5,w4,w3 ORDER BY row_num ASC ;",
                    sql);
                // Only the plain query is logged, not the paging wrapper in sqlCloud.
                transHelper.ReportLog(sql);

                decimal allNum = 0;
                // The total uses the same source table and where clause as the data query. It
                // drives the page count, the progress message and the 200000 threshold.
                allNum = Convert.ToDecimal(sourceDBHelper.ExecuteQueryAsSingle(
                    string.Format("select count(1) as cnt from {0} {1}", tableInfo.SourceName, whereString.ToString()),
                    CommandType.Text, (DbParameter[]) null));

                transHelper.ReportMessage(string.Format("将导入{0}，数量{1}，请稍候。", tableInfo.ZWName, allNum));
                // Above 200000 rows, DelTargetRepeatRows is skipped on every page of both paths,
                // so only duplicates within each page are removed.
                if (allNum > 200000)
                {
                    transHelper.ReportMessage(string.Format("导入的数据大于200000，将不检测目标库中重复主键，如果存在重复主键，请先整理源库中数据。"));
                }

                // pageNums is 1-based. rowCnt and maxNum are reset for each SQL page and decide
                // whether that path reads another page.
                Int32 pageSize = 10000;
                Int32 pageNums = 1;
                double rowCnt = 0; // 数据库数据总
                double maxNum = 0; // 数据库数据当前最大行号
                // dataFiles maps each finished file path to the number of member rows written into
                // it.
                Dictionary<string, int> dataFiles=new Dictionary<string, int>();
                string templateDir = Path.GetDirectoryName(CloudMemberManager.Instance.TemplateFile);
                // Each data file is a fresh copy of the template, named by a GUID and placed in
                // the template's directory.
                var tempFile = Path.Combine(templateDir, Guid.NewGuid().ToString("N") + ".xlsx");
                File.Copy(CloudMemberManager.Instance.TemplateFile, tempFile, true);
                // startIndex is the next sheet row to write, so the rows written to the current
                // file equal startIndex - 2.
                int startIndex = 2;
                bool full = false;
                transHelper.ReportMessage(string.Format("正在准备第 {0} 个数据文件...", dataFiles.Count + 1));

                // This table gathers, across all pages, each card number whose data was changed
                // together with the joined change notes.
                DataTable dt = new DataTable("异常和修复数据");
                dt.Columns.AddRange(new DataColumn[]
                     {
                        new DataColumn("cardNo", typeof (string)),
                        new DataColumn("error", typeof (string)),
                     });
                //云端逻辑,查询会员信息
                bool bVipSaveList = CheckSourceDBVersion(VersionInfoCls.Check_DB_Version, transHelper);
                // When the version check passes, the whole result is loaded once and split into
                // pages in memory. Otherwise each page is fetched with the sqlCloud paging query.
                if (bVipSaveList)
                {
                    DataTable datableQuery=new DataTable();
                    datableQuery=sourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, (DbParameter[]) null);
                    // An empty source result ends the method before any file is recorded or
                    // uploaded.
                    if (datableQuery==null||datableQuery.Rows.Count<1)
                    {
                        return;
                    }
                    //计算分页页数
                    Int32 intPageCnt = CalcPageNums(pageSize, allNum);
                    do
                    {
                        //获取分页后的表
                        DataTable dtSource = GetPagedTable(datableQuery, pageNums, pageSize);
                        dtSource.TableName = string.Format("{0}", tableInfo.Name);

                        stepInfo = "过滤源库中重复主键";
                        transHelper.ReportLog(stepInfo);
                        dtSource = DelSourceRepeatRows(transHelper, dtSource, tableInfo);
                        if (allNum <= 200000)
                        {
                            stepInfo = "过滤目标库中重复主键";
                            transHelper.ReportLog(stepInfo);
                            dtSource = DelTargetRepeatRows(transHelper, dtSource, keyColumn.ToString(), tableInfo);
                        }

                        stepInfo = "其他处理";
                        transHelper.ReportLog(stepInfo);
                        // The table name is removed from XNVersionConfig.AlreadyTransTable before
                        // TransSpecialImportBefor processes each page.
                        XNVersionConfig.AlreadyTransTable.Remove(dtSource.TableName);
                        TransSpecialImportBefor(transHelper, dtSource, tableInfo);
                        //重新赋值表名
                        stepInfo = "导入目标库";
                        transHelper.ReportLog(stepInfo);
                        dtSource.TableName = tableInfo.Name;
                        ExportLog(dtSource);
                        // Fix notes from this page are appended to dt by ref, so the final
                        // workbook covers every page.
                        var listMember = CreateUploadMemberDtos(transHelper, dtSource,ref dt);
                        // SaveIntoExcelFile returns the next free row and reports through full
                        // whether the current file has reached capacity.
                        startIndex = SaveIntoExcelFile(startIndex, tempFile, listMember, out full);
                        pageNums++;
                        // A new file is opened only when the current one is full and pages remain.
                        // A file that fills on the last page is recorded once, after the loop, and
                        // no empty file is created for it.
                        if (full && pageNums <=intPageCnt)
                        {
                            dataFiles.Add(tempFile, startIndex - 2);
                            tempFile = Path.Combine(Path.GetDirectoryName(CloudMemberManager.Instance.TemplateFile),
                                 Guid.NewGuid().ToString("N") + ".xlsx");
                            File.Copy(CloudMemberManager.Instance.TemplateFile, tempFile, true);
                            startIndex = 2;
                            transHelper.ReportMessage(string.Format("正在准备第 {0} 个数据文件...", dataFiles.Count + 1));
                        }
                    } while (pageNums <= intPageCnt);
                    datableQuery.Dispose();
                }
                else
                {
                    do
                    {
                        rowCnt  = 0;
                        maxNum = 0;
                        // sqlCloud returns rows (pageIndex-1)*pageSize+1 through
                        // pageIndex*pageSize in row_key order; page 3 of 10000 gives rows 20001 to
                        // 30000. Each row also carries the total row_cnt and the page's max_num.
                        var sourceDt = sourceDBHelper.ExecuteQueryAsDataTable(sqlCloud, CommandType.Text,
                            new List<DbParameter>()
                            {
                            new SqlParameter("@pageIndex", pageNums){SqlDbType = SqlDbType.Int},
                            new SqlParameter("@pageSize", pageSize){SqlDbType = SqlDbType.Int},
                            }.ToArray());
                        sourceDt.TableName = string.Format("{0}", tableInfo.Name);

                        // An empty page ends the loop, and the file in progress is still recorded
                        // after it.
                        if (sourceDt == null || sourceDt.Rows.Count <= 0)
                        {
                            break;
                        }
                        // row_cnt and max_num are the same on every row, so the first row supplies
                        // them. The four helper columns are then removed, leaving only source
                        // columns for the later steps.
                        DataRow row = sourceDt.Rows[0];
                        rowCnt = Convert.ToDouble(row["row_cnt"]);
                        maxNum = Convert.ToDouble(row["max_num"]);
                        sourceDt.Columns.Remove("row_cnt");
                        sourceDt.Columns.Remove("max_num");
                        sourceDt.Columns.Remove("row_num");
                        sourceDt.Columns.Remove("row_key");
                        stepInfo = "过滤源库中重复主键";
                        transHelper.ReportLog(stepInfo);
                        sourceDt = DelSourceRepeatRows(transHelper, sourceDt, tableInfo);
                        if (allNum <= 200000)
                        {
                            stepInfo = "过滤目标库中重复主键";
                            transHelper.ReportLog(stepInfo);
                            sourceDt = DelTargetRepeatRows(transHelper, sourceDt, keyColumn.ToString(), tableInfo);
                        }

                        stepInfo = "其他处理";
                        transHelper.ReportLog(stepInfo);
                        XNVersionConfig.AlreadyTransTable.Remove(sourceDt.TableName);
                        TransSpecialImportBefor(transHelper, sourceDt, tableInfo);
                        //重新赋值表名
                        stepInfo = "导入目标库";
                        transHelper.ReportLog(stepInfo);
                        sourceDt.TableName = tableInfo.Name;
                        var listMember = CreateUploadMemberDtos(transHelper, sourceDt, ref dt);
                        startIndex = SaveIntoExcelFile(startIndex, tempFile, listMember, out full);
                        pageNums++;
                        // More pages exist while the total exceeds the highest row number read.
                        // With 25000 rows the pages end at 10000, 20000 and 25000, and the loop
                        // stops after the third.
                        if (full && rowCnt > maxNum)
                        {
                            dataFiles.Add(tempFile, startIndex - 2);
                            tempFile = Path.Combine(Path.GetDirectoryName(CloudMemberManager.Instance.TemplateFile),
                                 Guid.NewGuid().ToString("N") + ".xlsx");
                            File.Copy(CloudMemberManager.Instance.TemplateFile, tempFile, true);
                            startIndex = 2;
                            transHelper.ReportMessage(string.Format("正在准备第 {0} 个数据文件...", dataFiles.Count + 1));
                        }
                    } while (rowCnt > maxNum);
                }

                // The file in progress is always recorded, even when startIndex is still 2 and it
                // holds no rows.
                dataFiles.Add(tempFile, startIndex - 2);

                transHelper.ReportMessage(string.Format("数据文件准备完成，共 {0} 个文件", dataFiles.Count));
                if (dataFiles.Count == 0)
                {
                    return;
                }

                // Upload, confirmation, progress polling and the local download run in order. The
                // first step that returns false ends the method, and the fix workbook is not
                // written.
                if (!UploadCloudMemberFiles(transHelper, dataFiles))
                {
                    return;
                }


                transHelper.ReportMessage("确认所上传云会员资料！");
                if (!EffectMemberData(transHelper))
                {
                    return;
                }
                transHelper.ReportMessage("查询所云会员导入进度！");
                if (!QueryProcessStatus(transHelper))
                {
                    return;
                }
                transHelper.ReportMessage("同步云会员至本地！");
                // The local download runs only after the cloud has reported the import's progress
                // through QueryProcessStatus.
                CloudMemberManager.Instance.CloudMain.DownloadVipInfo();
                transHelper.ReportMessage("同步云会员至本地成功！");
                // 写修复后的数据文件
                if (dt.Rows.Count > 0)
                {
                    // The fix workbook has a fixed name in the template directory, so any earlier
                    // one is deleted and replaced on each run.
                    string fileFixData = Path.Combine(Path.GetDirectoryName(CloudMemberManager.Instance.TemplateFile), "异常和修复数据.xlsx");
                    transHelper.ReportMessage(string.Format("生成异常和修复数据,异常和修复数据文件地址：{0}", fileFixData));
                    if (File.Exists(fileFixData))
                    {
                        File.Delete(fileFixData);
                    }
                    ExcelHelper.ExportExcel(fileFixData, dt);
                }
            }
            catch (Exception ex)
            {
                // The message names the table and appends the last stepInfo followed by "异常。" when
                // one was set.
                transHelper.ReportMessage(string.Format("导入“{0}－{1}”表数据失败，{2}原因：{3}", tableInfo.Name, tableInfo.ZWName
                    , string.IsNullOrEmpty(stepInfo) ? "" : stepInfo + "异常。", ex.Message));
                transHelper.ReportErr(ex);
            }
            finally
            {
                transHelper = null;
            }
        }

        /// <summary>
        /// Maps each source member row to an UploadFileMemberDto and adds it to the returned list.
        /// Any notes from CheckAndFixMemberData are appended to fixDt together with the cleaned
        /// card number.
        /// </summary>
        private List<UploadFileMemberDto> CreateUploadMemberDtos(ITransHelper transHelper, DataTable dt,ref DataTable fixDt)
        {
            List<UploadFileMemberDto> list = new List<UploadFileMemberDto>();
            if (dt.Rows.Count == 0)
            {
                return list;
            }
            foreach (DataRow row in dt.Rows)
            {
                // Every member's raw score columns are logged before conversion, so the derived
                // score can be traced later.
                LogDal.WriteLine($"会员{SIString.TryStr(row["card_id"])}，acc_num：{SIString.TryDec(row["acc_num"])}，dec_num：{SIString.TryDec(row["dec_num"])}，now_acc_num：{SIString.TryDec(row["now_acc_num"])}");
                var item = new UploadFileMemberDto();
                item.cardNo = SIString.TryStr(row["card_id"]).Trim();
                item.cardFaceNo = SIString.TryStr(row["card_no"]).Trim();
                item.levelNo = SIString.TryStr(row["card_type"]).Trim();//等级编码
                item.branchNo = SIString.TryStr(row["branch_no"]);
                item.status = Tools.VipStatus2Map(SIString.TryStr(row["card_status"]), true); //会员状态  卡面状态 0作废、1正常
                item.issuedDate = SIString.TryStr(row["oper_date"]);
                //积分
                item.accountScore = SIString.TryDec(row["acc_num"]) - SIString.TryDec(row["dec_num"]);
                // residual_amt is passed through Utils.Utils.Decrypt before it becomes the account
                // balance.
                item.accountBalance = Utils.Utils.Decrypt(SIString.TryStr(row["residual_amt"]));
                // The petty amount is filled only for the two matching source versions and only
                // when the 会员零钱包 data type is selected for transfer. Otherwise it stays null and
                // CheckAndFixMemberData sets it to 0.
                if (XNVersionConfig.SourceVersionName.Contains("商云") || XNVersionConfig.SourceVersionName.Contains("商锐"))
                {
                    //迁移零钱包
                    if (transHelper.TrasDataTypeList["会员零钱包"].IsTrans)
                    {
                        item.pettyAmount = SIString.TryDec(row["change_amt"]); //零钱包
                    }
                }
                item.memberMobile = SIString.TryStr(row["mobile"]);
                item.memberName = SIString.TryStr(row["vip_name"]);
                item.startDate = SIString.TryStr(row["sav_start_date"]);
                item.endDate = SIString.TryStr(row["sav_end_date"]);
                item.limitQuantity = 999999;
                item.certNo = SIString.TryStr(row["social_id"]).Trim();
                // Only the value "女" maps to 1; any other value, including an empty one, maps to
                // 2.
                item.memberSex = SIString.TryStr(row["vip_sex"]) == "女" ? 1 : 2;
                item.memberBirthday = SIString.TryStr(row["birthday"]);
                item.birthFlag = 1;
                // telephone repeats the mobile value, so in CheckAndFixMemberData the fallback
                // from telephone to mobile finds the same text.
                item.telephone = SIString.TryStr(row["mobile"]);
                string strFixDesc;
                // CheckAndFixMemberData returns true in every case, so every row is added. Only
                // non-empty notes produce a row in fixDt.
                bool result = CheckAndFixMemberData(item, out strFixDesc);//检查修复数据
                if (result)
                {
                    list.Add(item);
                }
                //写异常和修复数据
                if (!string.IsNullOrEmpty(strFixDesc))
                {
                    fixDt.Rows.Add(item.cardNo, strFixDesc);
                }
            }
            return list;
        }

        /// <summary>
        /// Normalizes the DTO in place. It strips tabs and line breaks, fills defaults, clamps
        /// negative amounts and replaces unparsable dates. Every change that is noted adds a text
        /// ending in "|" to err, and the method returns true.
        /// </summary>
        private bool CheckAndFixMemberData(UploadFileMemberDto item, out string err)
        {
            bool result = true;
            err = string.Empty;
            StringBuilder sb = new StringBuilder();

            // A mobile number passes phoneReg only when it is exactly 11 characters long and
            // starts with 1 followed by a listed second character.
            Regex phoneReg = new Regex("^1[3|4|5|6|7|8|9][0-9]{9}$");
            Regex numberReg = new Regex("^[0-9]*$");
            var now = DateTime.Now;
            var today = now.Date;
            ///////////////////////////////数据修正
            //去除会员卡号的空格            
            if (!string.IsNullOrEmpty(item.cardNo))
            {
                // Card numbers go through SIString.ToDBC before tabs and Environment.NewLine
                // sequences are removed; other text fields only have those characters removed.
                item.cardNo = SIString.ToDBC(item.cardNo).Replace("\t", "").Replace(Environment.NewLine, "");
            }
            //去除实卡面号的空格            
            if (!string.IsNullOrEmpty(item.cardFaceNo))
            {
                item.cardFaceNo = SIString.ToDBC(item.cardFaceNo).Replace("\t", "").Replace(Environment.NewLine, "");
            }
            //去除会员姓名的空格
            if (!string.IsNullOrEmpty(item.memberName))
            {
                item.memberName = item.memberName.Replace("\t", "").Replace(Environment.NewLine, "");
            }
            if (!string.IsNullOrEmpty(item.memberMobile))
            {
                item.memberMobile = item.memberMobile.Replace("\t", "").Replace(Environment.NewLine, "");
            }
            if (!string.IsNullOrEmpty(item.address))
            {
                item.address = item.address.Replace("\t", "").Replace(Environment.NewLine, "");
            }
            if (!string.IsNullOrEmpty(item.email))
            {
                item.email = item.email.Replace("\t", "").Replace(Environment.NewLine, "");
            }
            if (!string.IsNullOrEmpty(item.telephone))
            {
                item.telephone = item.telephone.Replace("\t", "").Replace(Environment.NewLine, "");
            }
            if (!string.IsNullOrEmpty(item.openId))
            {
                item.openId = item.openId.Replace("\t", "").Replace(Environment.NewLine, "");
            }
            if (!string.IsNullOrEmpty(item.levelNo))
            {
                item.levelNo = item.levelNo.Replace("\t", "").Replace(Environment.NewLine, "");
            }

            // An empty branch number defaults to "0000" and is then cleaned like the other fields.
            if (string.IsNullOrEmpty(item.branchNo))
            {
                item.branchNo = "0000";
            }
            if (!string.IsNullOrEmpty(item.branchNo))
            {
                item.branchNo = item.branchNo.Replace("\t", "").Replace(Environment.NewLine, "");
            }

            DateTime birthday = DateTime.MinValue;
            // A parsable birthday is rewritten as yyyy-MM-dd. An unparsable one is blanked without
            // adding a note.
            if (DateTime.TryParse(item.memberBirthday, out birthday))
            {
                item.memberBirthday = birthday.ToString("yyyy-MM-dd");
            }
            else
            {
                item.memberBirthday = "";
            }
            // Null amounts become 0 first, so the negative checks below compare real values.
            if (item.accountScore == null)
            {
                item.accountScore = 0;
            }
            if (item.accountBalance == null)
            {
                item.accountBalance = 0;
            }
            if (item.pettyAmount == null)
            {
                item.pettyAmount = 0;
            }
            //修正负数余额
            if (item.accountBalance < 0 && item.accountBalance != null)
            {
                item.accountBalance = 0;
                sb.Append("负数余额已置为0|");
            }
            //修正负数积分
            if (item.accountScore < 0 && item.accountScore != null)
            {
                item.accountScore = 0;
                sb.Append("负数积分已置为0|");
            }
            //修正负数零钱
            if (item.pettyAmount < 0 && item.pettyAmount != null)
            {
                item.pettyAmount = 0;
                sb.Append("负数零钱已置为0|");
            }

            //检查修补手机号与固定电话
            if (string.IsNullOrEmpty(item.memberMobile) && !string.IsNullOrEmpty(item.telephone))
            {
                //手机号为空，固定电话有值，赋值
                item.memberMobile = item.telephone;
            }
            // A mobile number that fails phoneReg is cleared with a note, including one taken from
            // telephone.
            if (!string.IsNullOrEmpty(item.memberMobile) && !phoneReg.IsMatch(item.memberMobile))
            {
                //手机号只允许为13-19开头的11位数，格式不符的脏数据置成空
                sb.Append("手机号格式错误，导入时已清空|");
                item.memberMobile = "";
            }
            if (!string.IsNullOrEmpty(item.memberMobile))
            {
                if (!numberReg.IsMatch(item.memberMobile))
                {
                    //手机号只能为数字
                    sb.Append("手机号只能由数字组成，导入时已清空|");
                    item.memberMobile = "";
                }
                if (item.memberMobile.Length > 20)
                {
                    //手机号长度不能超过20
                    sb.Append("手机号长度不能超过20个字符，导入时已清空|");
                    item.memberMobile = "";
                }
            }

             DateTime startDate = DateTime.MinValue;
             DateTime endDate = DateTime.MinValue;
             // An unparsable start date becomes today and adds a note. An unparsable end date is
             // set silently to 50 years after the start date, so a bad start date gives today plus
             // 50 years.
             if (!DateTime.TryParse(item.startDate, out startDate))
            {
                sb.Append("开始有效期格式错误，已修改为当天|");
                startDate = today;
            }
            item.startDate = startDate.ToString("yyyy-MM-dd");
            if (!DateTime.TryParse(item.endDate, out endDate))
            {
                //结束有效期不要求，设置成开始有效期的五十年后
                endDate = startDate.AddYears(50);
            }           
            item.endDate = endDate.ToString("yyyy-MM-dd");
            //发卡日期
            DateTime issuedDate = DateTime.MinValue;
            // An unparsable issue date becomes today and adds a note; every date is output as
            // yyyy-MM-dd.
            if (!DateTime.TryParse(item.issuedDate, out issuedDate))
            {
                sb.Append("发卡日期格式错误，已修改为当天|");
                issuedDate = today;
            }
            item.issuedDate = issuedDate.ToString("yyyy-MM-dd");
            // err joins the notes in order, for example "负数余额已置为0|负数积分已置为0|", and is empty when
            // nothing needed noting.
            err = sb.ToString();

            return result;
        }
    }
}
