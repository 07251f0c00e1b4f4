/*
 * Runs one full data conversion. It loads the version settings and configuration, prepares the
 * target database and the branch mapping, and then imports each selected table page by page. After
 * that it runs a fixed sequence of special conversion steps, ending with the custom conversion.
 * Column metadata for each table is built once by running the same structure query on both
 * databases and matching columns by source name. Each page has duplicate source keys removed, then
 * duplicate target keys when the row count allows, then per-table preparation, and finally a bulk
 * write. The cloud-member helpers write members into copies of a spreadsheet template, upload
 * them, confirm them and poll progress.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using DataConverter.Core.Model;
using JalviNo.eShop.CloudVIpService;
using JalviNo.eShop.CloudVIpService.models;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// 数据转换入口
    /// </summary>
    public partial class DBOperater
    {
        /// <summary>
        /// 按转换辅助类中选中的表和数据类型执行一次数据转换
        /// </summary>
        /// <param name="transHelper">转换辅助类</param>
        /// <returns></returns>
        public ResponseInfo TransferData(ITransHelper transHelper)
        {
            // Success starts as true and only the catch block clears it, so any step that finishes
            // without throwing counts as success.
            var response = new ResponseInfo() { Success = true, Message = string.Empty };
            // stepInfo is set before each step and passed by ref into the per-table import
            // methods, so the catch block can name the exact step that threw.
            string stepInfo = string.Empty;
            // tableInfo stays non-null only while a table is being imported; the catch block uses
            // this to choose between a table-specific message and a general one.
            TransTableInfo tableInfo = null;
            try
            {
                stepInfo = "初始化转换参数";
                // This must run before TargetVersionName is read on the next lines, because that
                // value comes from the state it initializes.
                XNVersionConfig.Init(transHelper.UserSettingInfo);
                Config config = Config.LoadConfig();
                // The target version name alone decides whether the member table goes through the
                // cloud import path inside the loop below.
                bool isCloudTarget = XNVersionConfig.TargetVersionName.Contains("小牛");
                if (isCloudTarget)
                {
                    CloudMemberManager.Instance.InitCloudMember(TargetDBHelper.ConnectionString);
                    // The template path is resolved under the application base directory, not the
                    // current working directory.
                    CloudMemberManager.Instance.TemplateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "CloudMemberTemplate.xlsx");
                }
                stepInfo = "准备目标库";
                PrepareTransfer();
                stepInfo = "生成门店对照表";
                IniBranchToBranchRef();

                // Only tables flagged IsTrans are imported. ToList takes a snapshot of the
                // selection before the loop starts.
                foreach (TransTableInfo table in transHelper.TrasTableList.Values.Where(t => t.IsTrans).ToList())
                {
                    //寄存、专项储值由特殊处理导入；购物券除eShop4外也由特殊处理导入
                    if (table.Type == "寄存" || table.Type == "专项储值"
                        || (table.Type == "购物券" && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4")))
                    {
                        // Skipped types are imported by the dedicated steps after the loop, so
                        // importing them here as well would load them twice.
                        continue;
                    }
                    tableInfo = table;
                    if (string.IsNullOrEmpty(tableInfo.SourceName))
                    {
                        // The source table name is resolved from user settings only when it has
                        // not been set already.
                        tableInfo.SetSourceName(transHelper.UserSettingInfo);
                    }
                    stepInfo = "读取表结构";
                    if (tableInfo.ColumnList.Count == 0)
                    {
                        // The column list is built once per table; a list that is already filled
                        // is reused as it is.
                        SetColumnList(transHelper, tableInfo);
                    }
                    transHelper.ReportMessage(string.Format("开始导入“{0}－{1}”表数据......", tableInfo.Name, tableInfo.ZWName));
                    if (tableInfo.Name == "t_pc_branch_price")
                    {
                        TransferBranchPricePageQuery(transHelper, tableInfo, ref stepInfo);
                    }
                    else if (isCloudTarget && tableInfo.Name == TransTableInfo.T_RM_VIP_INFO)
                    {
                        // For a cloud target, the member table runs its preparation step before
                        // the paged cloud import.
                        CloudMemberImportBefore(transHelper, tableInfo, ref stepInfo);
                        TransferCloudMemberPageQuery(transHelper, tableInfo, ref stepInfo);
                    }
                    else
                    {
                        TransferTablePageQuery(transHelper, tableInfo, ref stepInfo);
                    }
                }
                // This reset ensures that a failure in the later steps produces the general
                // message instead of blaming the last imported table.
                tableInfo = null;

                stepInfo = "更新门店停用标志";
                UpdatebranchIscloseFlag(transHelper);
                stepInfo = "转换会员余额与积分";
                // The balance and points step updates and filters against the target member table,
                // so it has to run after the table loop has imported members.
                TransSpecialVipinfo(transHelper);
                stepInfo = "生成库存调整单";
                TransSpecialStock(transHelper);
                stepInfo = "生成成本调价单";
                TransSpecialPrice(transHelper);
                stepInfo = "导入专项储值";
                TransSpecialVipSpecSav(transHelper);
                stepInfo = "导入寄存";
                TransSecialSaleFlowJC(transHelper);
                stepInfo = "导入购物券";
                TransGiftcertificate(transHelper);
                stepInfo = "转换PLUS会员";
                TransSpecialPLUS(transHelper);
                // History data is imported only when the configuration enables it.
                if (config.EnableHistoryDataTransfer)
                {
                    stepInfo = "导入历史数据";
                    TransferHistoryData(transHelper);
                }
                stepInfo = "自定义转换";
                CustomDataConversion.Transmission(transHelper);
                transHelper.ReportMessage("数据转换完成。");
            }
            catch (Exception ex)
            {
                response.Success = false;
                // For example, if the source query throws, the message names the table, its
                // display name, the step "查询原数据" followed by "异常。", and then ex.Message. When
                // stepInfo is empty, the step part is left out.
                response.Message = tableInfo == null
                    ? string.Format("数据转换失败，{0}原因：{1}", string.IsNullOrEmpty(stepInfo) ? "" : stepInfo + "异常。", ex.Message)
                    : string.Format("导入“{0}－{1}”表数据失败，{2}原因：{3}", tableInfo.Name, tableInfo.ZWName, string.IsNullOrEmpty(stepInfo) ? "" : stepInfo + "异常。", ex.Message);
                transHelper.ReportMessage(response.Message);
                transHelper.ReportErr(ex);
            }
            // Exceptions are reported rather than rethrown, so callers must check Success.
            return response;
        }

        /// <summary>
        /// 按目标表和源表的结构生成列信息
        /// </summary>
        private void SetColumnList(ITransHelper transHelper, TransTableInfo tableInfo)
        {
            // The same structure query runs on both sides. It is parameterized with the target
            // table name for the target database and the source table name for the source
            // database.
            DataTable targetColumns = TargetDBHelper.ExecuteQueryAsDataTable(DBSqlConstant.TableStructureSQL, CommandType.Text,
                new List<DbParameter> { TargetDBHelper.CreateParameter("@TableName", tableInfo.Name) });
            DataTable sourceColumns = SourceDBHelper.ExecuteQueryAsDataTable(DBSqlConstant.TableStructureSQL, CommandType.Text,
                new List<DbParameter> { SourceDBHelper.CreateParameter("@TableName", tableInfo.SourceName) });
            SetColumnList(transHelper, tableInfo, targetColumns, sourceColumns);
        }

        /// <summary>
        /// 目标表的每列为一个列信息，源表中有同名列（SourceName）的列需要转换
        /// </summary>
        private void SetColumnList(ITransHelper transHelper, TransTableInfo tableInfo, DataTable targetColumns, DataTable sourceColumns)
        {
            // ColumnList is keyed by column name, so both lists are cleared first to avoid
            // collisions with stale entries when the list is rebuilt.
            tableInfo.ColumnList.Clear();
            tableInfo.KeyColumnList.Clear();
            foreach (DataRow row in targetColumns.Rows)
            {
                var column = new TransColumnInfo();
                column.TableInfo = tableInfo;
                column.Name = SIString.TryStr(row["字段名"]);
                column.IsIdentity = SIString.TryStr(row["标识"]) == "1";
                column.IsKey = SIString.TryStr(row["主键"]) == "1";
                column.ColumnType = SIString.TryStr(row["类型"]);
                column.ColumnLength = SIString.TryInt(row["长度"]);
                column.IsNullable = SIString.TryStr(row["允许空"]) == "1";
                // A blank default value is stored as null, not as an empty string.
                column.DefaultValue = string.IsNullOrEmpty(SIString.TryStr(row["默认值"])) ? null : SIString.TryStr(row["默认值"]);
                // SetSourceName must run before the lookup below, because the lookup matches on
                // column.SourceName.
                column.SetSourceName(transHelper);
                column.SetDefaultValue();
                column.SetColumnLength(transHelper);
                // The match ignores case, and the first source row with that name wins. A target
                // column with no match keeps IsTrans unset here.
                DataRow sourceRow = sourceColumns.Rows.Cast<DataRow>().FirstOrDefault(r => SIString.TryStr(r["字段名"]).Equals(column.SourceName, StringComparison.OrdinalIgnoreCase));
                if (sourceRow != null)
                {
                    column.IsTrans = true;
                    column.SourceColumnType = SIString.TryStr(sourceRow["类型"]);
                    column.SourceColumnLength = SIString.TryInt(sourceRow["长度"]);
                    column.SourceIsKey = SIString.TryStr(sourceRow["主键"]) == "1";
                }
                // SetIsTrans runs after the source match, so it can still change the value set
                // above.
                column.SetIsTrans();
                tableInfo.ColumnList.Add(column.Name, column);
                if (column.IsKey)
                {
                    tableInfo.KeyColumnList.Add(column.Name, column);
                }
            }
        }

        /// <summary>
        /// 分页导入一张表：查询原数据，过滤源库和目标库中重复主键，其他处理后导入目标库
        /// </summary>
        /// <param name="transHelper">转换辅助类</param>
        /// <param name="tableInfo">单表信息</param>
        /// <param name="stepInfo">执行过程中所在的步骤</param>
        private void TransferTablePageQuery(ITransHelper transHelper, TransTableInfo tableInfo, ref string stepInfo)
        {
            StringBuilder selectColumns, keyColumn, whereInfo;
            // Fills the select column list, the key column text and the base WHERE clause. The
            // data source filter then appends further conditions to the same builder.
            GetSelectSQLString(out selectColumns, out keyColumn, out whereInfo, tableInfo, transHelper);
            DataSourceFilter.AppendWhereClause(tableInfo, transHelper, whereInfo);
            stepInfo = "查询原数据";
            // Trim(',') strips stray commas from the ends of the built column list. For example,
            // "a,b," becomes "a,b".
            string sql = string.Format("SELECT {0} FROM {1} {2} ", selectColumns.ToString().Trim(','), tableInfo.SourceName, whereInfo.ToString());
            transHelper.ReportLog(sql);
            // The whole source result is loaded into memory once; the paging below only slices
            // this in-memory table.
            DataTable sourceDt = SourceDBHelper.ExecuteQueryAsDataTable(sql, CommandType.Text, null);
            int allNum = sourceDt.Rows.Count;
            transHelper.ReportMessage(string.Format("将导入{0}，数量{1}，请稍候。", tableInfo.ZWName, allNum));
            // Above 200000 rows, every page skips the target duplicate check and relies on the
            // source data being clean.
            if (allNum > 200000)
            {
                transHelper.ReportMessage(string.Format("导入的数据大于200000，将不检测目标库中重复主键，如果存在重复主键，请先整理源库中数据。"));
            }
            int pageSize = 10000;
            int pageNums = CalcPageNums(pageSize, allNum);
            // Pages are numbered from 1 up to and including pageNums.
            for (int pageIndex = 1; pageIndex <= pageNums; pageIndex++)
            {
                DataTable pagedTable = GetPagedTable(sourceDt, pageIndex, pageSize);
                pagedTable.TableName = tableInfo.Name;
                stepInfo = "过滤源库中重复主键";
                transHelper.ReportLog(stepInfo);
                // The filtering steps can return a different DataTable, so pagedTable is
                // reassigned each time.
                pagedTable = DelSourceRepeatRows(transHelper, pagedTable, tableInfo);
                if (allNum <= 200000)
                {
                    stepInfo = "过滤目标库中重复主键";
                    transHelper.ReportLog(stepInfo);
                    pagedTable = DelTargetRepeatRows(transHelper, pagedTable, keyColumn.ToString(), tableInfo);
                }
                stepInfo = "其他处理";
                transHelper.ReportLog(stepInfo);
                TransSpecialImportBefor(transHelper, pagedTable, tableInfo);
                //重新赋值表名
                stepInfo = "导入目标库";
                transHelper.ReportLog(stepInfo);
                // The name is set again after filtering and preparation, because those steps may
                // have replaced or renamed the table and the bulk write needs the target table
                // name.
                pagedTable.TableName = tableInfo.Name;
                ExportLog(pagedTable);
                TargetDBHelper.BulkWriteData(pagedTable, pagedTable.Rows.Count, 300);
                // The remaining count is clamped at zero. For example, with 25000 rows on page 3:
                // 25000 - 3*10000 = -5000, which is shown as 0.
                transHelper.ReportMessage(string.Format("导入 {0}，数量 {1} -> 总数 {2} 剩余 {3}。", tableInfo.ZWName, pagedTable.Rows.Count, allNum, Math.Max(allNum - pageIndex * pageSize, 0)));
            }
            sourceDt.Dispose();
        }

        /// <summary>
        /// 分页导入寄存信息
        /// </summary>
        /// <param name="transHelper">转换辅助类</param>
        /// <param name="tableInfo">单表信息</param>
        /// <param name="stepInfo">执行过程中所在的步骤</param>
        private void TransferTendLuggagePageQuery(ITransHelper transHelper, TransTableInfo tableInfo, ref string stepInfo)
        {
            // Errors are caught and reported here instead of propagating, so a failure in this
            // table does not abort the caller.
            try
            {
                stepInfo = "读取表结构";
                if (tableInfo.ColumnList.Count == 0)
                {
                    SetColumnList(transHelper, tableInfo);
                }
                TransferTablePageQuery(transHelper, tableInfo, ref stepInfo);
            }
            catch (Exception ex)
            {
                transHelper.ReportMessage(string.Format("导入“{0}－{1}”表数据失败，{2}原因：{3}", tableInfo.Name, tableInfo.ZWName, string.IsNullOrEmpty(stepInfo) ? "" : stepInfo + "异常。", ex.Message));
                transHelper.ReportErr(ex);
            }
        }

        /// <summary>
        /// 每个云会员导入文件最多的会员数
        /// </summary>
        private const int CloudMemberFileMaxRows = 50000;

        /// <summary>
        /// 将会员写入云会员导入文件（模板第二行为字段名），返回下一个写入的行号
        /// </summary>
        /// <param name="startIndex">开始写入的行号</param>
        /// <param name="file">模板的副本</param>
        /// <param name="members">会员</param>
        /// <param name="full">文件是否已写满</param>
        private int SaveIntoExcelFile(int startIndex, string file, List<UploadFileMemberDto> members, out bool full)
        {
            // The template copy is read fully into memory first, so the same path can be
            // overwritten by File.Create below.
            IWorkbook workbook = new XSSFWorkbook(new MemoryStream(File.ReadAllBytes(file)));
            ISheet sheet = workbook.GetSheetAt(0);
            // Row index 1 holds property names. Each data column is filled by reading the
            // UploadFileMemberDto property named in that header cell.
            IRow fieldRow = sheet.GetRow(1);
            foreach (var member in members)
            {
                IRow row = sheet.CreateRow(startIndex);
                for (int i = fieldRow.FirstCellNum; i < fieldRow.LastCellNum; i++)
                {
                    // GetProperty matches case-sensitively, so every header cell must match a
                    // public property name exactly.
                    object value = typeof(UploadFileMemberDto).GetProperty(fieldRow.GetCell(i).StringCellValue).GetValue(member);
                    // Every cell is written as a string, and a null value becomes an empty string.
                    row.CreateCell(i, CellType.String).SetCellValue(value == null ? string.Empty : value.ToString());
                }
                startIndex++;
            }
            using (var fs = File.Create(file))
            {
                workbook.Write(fs);
            }
            // The first two template rows are not members, so 2 is subtracted. For example,
            // starting at 2 and writing 50000 members gives 50002 - 2 = 50000, which marks the
            // file full.
            full = startIndex - 2 >= CloudMemberFileMaxRows;
            return startIndex;
        }

        /// <summary>
        /// 上传云会员导入文件（文件，会员数）
        /// </summary>
        private bool UploadCloudMemberFiles(ITransHelper transHelper, Dictionary<string, int> files)
        {
            // index is a 1-based counter used only in the progress messages.
            int index = 0;
            foreach (var file in files)
            {
                index++;
                string errmsg = string.Empty;
                transHelper.ReportMessage(string.Format("正在上传第 {0} 个数据文件，会员数量 {1}...", index, file.Value));
                // The key is the file path and the value is its member count. The first failed
                // upload returns false, and the remaining files are not uploaded.
                if (!CloudMemberManager.Instance.CloudMain.UploadMemberFile(file.Key, ref errmsg))
                {
                    transHelper.ReportMessage(string.Format("上传第 {0} 个数据文件失败，原因：{1}", index, errmsg));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 确认所上传的云会员资料
        /// </summary>
        private bool EffectMemberData(ITransHelper transHelper)
        {
            string errmsg = string.Empty;
            if (!CloudMemberManager.Instance.CloudMain.EffectMemberData(ref errmsg))
            {
                transHelper.ReportMessage(string.Format("确认云会员资料失败，原因：{0}", errmsg));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询云会员导入进度，直到导入完成
        /// </summary>
        private bool QueryProcessStatus(ITransHelper transHelper)
        {
            int percent = 0;
            string message = string.Empty;
            while (true)
            {
                // percent and message are refreshed through ref on every call.
                if (!CloudMemberManager.Instance.CloudMain.QueryProcessStatus(ref percent, ref message))
                {
                    transHelper.ReportMessage(string.Format("查询云会员导入进度失败，原因：{0}", message));
                    return false;
                }
                transHelper.ReportMessage(string.Format("云会员导入进度 {0}%", percent));
                if (percent >= 100)
                {
                    break;
                }
                // Polls every two seconds. The loop ends only when progress reaches 100 or a query
                // fails.
                System.Threading.Thread.Sleep(2000);
            }
            transHelper.ReportMessage(string.Format("云会员导入完成：{0}", message));
            return true;
        }
    }
}
