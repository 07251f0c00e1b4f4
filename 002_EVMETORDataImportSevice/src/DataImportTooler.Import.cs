/*
 * Imports the .txt files in a folder into SQL Server. ImportTableExecute checks the folder, calls
 * Prepare, reads a system setting and the product version, then maps each file name to a Chinese
 * table name and passes the loaded DataTable to ImportTable. ImportTable sends two tables to their
 * own importers and may delete existing data. It runs the patch, control and validation steps,
 * writes the rows (temp table plus stored procedure, pieces, or WriteData), reports counts and
 * repairs relationships. AfterImport adds follow-up rows for a batch keyed by oper_date. Progress
 * goes to WriteUIMessage, ending with "endthisok" or "endthiserror".
 */
using DataConverter.Core.Common;
using log4net;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Schema;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;


namespace EVMETOR.DataImportSevice
{
    public partial class DataImportTooler : IDisposable
    {
        /// <summary>
        /// Set per run by ImportTableExecute. The cell rules and AfterImport pass it to
        /// Gfunc2.CurrentProductIsXN to choose product-specific handling.
        /// </summary>
        public string _ProductCode = string.Empty;
        public string DbConnectionString = string.Empty;
        /// <summary>
        /// Folder that ImportTableExecute scans for *.txt files.
        /// </summary>
        public string ImportFileDictionary = string.Empty;

        /// <summary>
        /// bi_subitem_isnull_set
        /// </summary>
        public bool bi_subitem_isnull_set { get; set; }

        /// <summary>
        /// 5个会员价+临过30天，专属价格2
        /// </summary>
        public bool ProductUsingIsolateVip { get; set; }
        /// <summary>
        /// 当前软件发行日期，(开发版/客户现有版本)Release_07-02-20211214-2(1) (2)
        /// </summary>
        public int CurrentProductVersion { get; set; }

        public DataImportTooler(string dbConnectionString, string importFileDictionary)
        {
            try
            {
                // The exception thrown here is caught by the catch below, like any other failure,
                // so the constructor returns normally. With empty arguments, _dbHelper is never
                // created.
                if (string.IsNullOrEmpty(dbConnectionString) || string.IsNullOrEmpty(importFileDictionary))
                {
                    Logger.Error("非法执行");
                    throw new Exception("非法执行");
                }
                Logger.Info(string.Format("输入参{0}|{1}", dbConnectionString, importFileDictionary));
                this.DbConnectionString = dbConnectionString;
                this.ImportFileDictionary = importFileDictionary;

                // All database work in this class goes through this helper.
                this._dbHelper = new MsSqlHelper(this.DbConnectionString);
                this._dbHelper.CommandTimeout = 60000;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }

        }

        public void ImportTableExecute(string deleteFlag, string notRepairDateItemFalg,string ProductCode)
        {
            // A missing folder ends the run with "endthiserror" before anything else happens.
            if (!Directory.Exists(ImportFileDictionary))
            {
                WriteUIMessage(string.Format("文件不存在{0}", ImportFileDictionary));
                WriteUIMessage("endthiserror");
                return;
            }
            this._ProductCode = ProductCode;
            // If Prepare reports failure, nothing is imported.
            var prepared = this.Prepare();
            if (!prepared)
            {
                WriteUIMessage("endthiserror");
                return;
            }
            // The flag is true when GetSingelValue returns null for this query. t_bd_item_info
            // then leaves blank item_subno values alone.
            this.bi_subitem_isnull_set = GetSingelValue("select sys_var_value from  t_sys_system with(nolock) where sys_var_id = 'bi_sub_have_set' and sys_var_value = '1'") == null;

            CurrentProductVersion = GetCurrentProductVersion();
            // For products where Gfunc2.CurrentProductIsXN is true, a version below the value
            // checked here stops the run before any file is read.
            if (Gfunc2.CurrentProductIsXN(_ProductCode))
            {
                if (CurrentProductVersion < 20211214)
                {
                    WriteUIMessage("当前软件版本低于20211214,，无法使用导入工具，请升级产品后重试。");
                    Logger.Info("当前软件版本低于20211214,，无法使用导入工具，请升级产品后重试。");
                    WriteUIMessage("endthiserror");
                    return;
                }
            }
            // Only .txt files directly in the folder are read. The file name without its extension
            // is the key, and it is passed on as the table name.
            string[] files = Directory.GetFiles(ImportFileDictionary, "*.txt");
            foreach (var file in files)
            {
                var key = Path.GetFileNameWithoutExtension(file);
                var tableNameCnIn = Gfunc2.GetTableNameTrun(key);
                // Files whose key has no Chinese table name, or maps to "no", are reported and
                // skipped.
                if (string.IsNullOrEmpty(tableNameCnIn) || tableNameCnIn == "no")
                {
                    WriteUIMessage(string.Format("{0}不存在对应的中英文名称", key));
                    continue;
                }

                try
                {
                    // True when the Chinese name is contained in "客户数据". The key then loses its
                    // last character, so "abc1" becomes "abc".
                    if ("客户数据".Contains(tableNameCnIn))
                    {
                        key = key.Substring(0, key.Length - 1);
                    }
                    var tab = TXTToDataTable(file, tableNameCnIn);

                    this.ImportTable(deleteFlag, tableNameCnIn, key, tab, notRepairDateItemFalg,ProductCode);
                }
                catch (Exception e)
                {
                    // A failure for one file is reported and the loop moves on. ImportTable
                    // catches its own errors, so this catch mainly covers loading the file.
                    WriteUIMessage(string.Format("导入{0}失败,文件转TABLE时失败了", tableNameCnIn) + e.Message);
                    continue;
                }
            }
            WriteUIMessage("endthisok");
        }

        /// <summary>
        /// 导入表：
        /// 1.插入A临时表
        /// 2.更新A数据基础项/默认值/验证/最后修改人
        /// 3.写入对应表中
        /// </summary>
        /// <returns></returns>
        public string ImportTable(string deleteFlag, string tableNameCn, string tableName, DataTable DataTableFile, string notRepairDateItemFalg,string ProductCode)
        {
            // Only the exact string "1" turns either flag on.
            bool isDeleteFlag = (deleteFlag == "1");
            bool isNotRepairDateItemFalg = (notRepairDateItemFalg == "1");
            var sw = new Stopwatch();
            sw.Start();
            var dataSource = DataTableFile;
            // The caller's DataTable is renamed too, because it is the same object.
            dataSource.TableName = tableName;
            try
            {
                // These two tables return right after their own importer, skipping delete,
                // validation, the summary and RepairDataRelationship.
                if (tableNameCn == "零钱包")
                {
                    this.Importvipcoinpurse(tableNameCn, dataSource);
                    return "";
                }
                if (tableNameCn == "PLUS购买记录")
                {
                    this.Importrmvipplusflow(tableNameCn, dataSource, isDeleteFlag);
                    return "";
                }

                WriteUIMessage(string.Format("开始导入：{0}", tableNameCn));

                #region 删除已有数据
                // If Delete reports failure, this table's import stops, again without
                // RepairDataRelationship.
                if (isDeleteFlag)
                {
                    var deleted = this.Delete(dataSource.TableName, tableNameCn);
                    if (!deleted)
                    {
                        return "";
                    }
                }
                #endregion

                #region 处理导入的数据
                // The three steps run in this order on the in-memory table, before anything is
                // written.
                PatchDefaultData(tableNameCn, dataSource);
                ControlDataBySysParam(tableNameCn, dataSource);
                Validation(tableNameCn, dataSource);
                #endregion

                #region 写入数据
                int totalRecord = 0;
                int success = 0;
                Tuple<bool, int, int> ret;
                if (dataSource.TableName.ToLower() == "t_bd_item_combsplit")
                {
                    var destTable = dataSource.TableName;
                    var dic = new Dictionary<string, DbParameter[]>();
                    var tempTableName = Gfunc2.GetTempTableName(tableNameCn);
                    // Destination schema from the cached Tables list. The table must be present
                    // there, because its columns are read below.
                    Table srcTableDesc = _dbHelper.Tables.Where(t => t.TableName.Equals(dataSource.TableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                    // 首先检查temp表的结构是否存在，不存在则创建
                    CheckTempTableSchema(dataSource, tempTableName);

                    var temp_t_bd_item_combsplit_row_sql = new StringBuilder();

                    #region  拼装sql，预先创建临时表后，

                    // Builds the CREATE TABLE column list: oper_date is datetime, primary-key
                    // columns are varchar(100) and all others varchar(MAX_TEXT_LENGTH). ErrorMsg
                    // and UUID are skipped here and added after the loop with fixed types. The
                    // trailing comma of the last column is followed by those definitions, so the
                    // list stays well formed.
                    foreach (DataColumn col in dataSource.Columns)
                    {
                        if (col.ColumnName.Equals("ErrorMsg") || col.ColumnName.Equals("UUID")) continue;
                        var dicCol = srcTableDesc.Columns.Where(c => c.ColumnName.Equals(col.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                        temp_t_bd_item_combsplit_row_sql.Append(string.Format("{0} {1},",
                            col.ColumnName,
                            !col.ColumnName.Equals("oper_date", StringComparison.CurrentCultureIgnoreCase) ? string.Format("varchar({0})", dicCol != null && dicCol.IsPrimaryKey ? "100" : MAX_TEXT_LENGTH.ToString()) : "datetime"));
                    }

                    // ErrorMsg 保存的是错误消息，UUID 保存的是当前行的UUID
                    temp_t_bd_item_combsplit_row_sql.Append(string.Format(" {0} NVARCHAR(2000) NULL, UUID UNIQUEIDENTIFIER NOT NULL", "ErrorMsg"));

                    var temp_t_bd_item_combsplit_row = temp_t_bd_item_combsplit_row_sql.ToString();
                    temp_t_bd_item_combsplit_row = string.Format("CREATE TABLE {0} ({1})", tempTableName, temp_t_bd_item_combsplit_row);
                    // The object_id guard makes the statement do nothing when the temp table
                    // already exists. The dictionary key is the SQL text and the value is its
                    // parameters, none here.
                    dic.Add(string.Format("if object_id('{0}', 'U') is null begin {1} end", tempTableName, temp_t_bd_item_combsplit_row), null);
                    #endregion

                    // Runs before the bulk copy, so the temp table exists when rows are written.
                    _dbHelper.ExecuteNonQuery(dic, 60);

                    // From here the DataTable carries the temp table name, which is also the name
                    // AfterImport dispatches on.
                    dataSource.TableName = tempTableName;
                    WriteUIMessage(string.Format("{0}：数据上传中...", tableNameCn));
                    // KeepNulls makes the bulk copy store nulls instead of applying column
                    // defaults.
                    this._dbHelper.BulkWriteData(dataSource, dataSource.Rows.Count, 300, SqlBulkCopyOptions.KeepNulls);

                    CreateIndexOnSrcTable(tempTableName, destTable);

                    #region 管理临时表数据，保持每批导入的批次只有最近一次

                    // The batch is identified by the first row's oper_date, so the table needs at
                    // least one row with a convertible date. Later queries match rows by this
                    // value to the second.
                    var batchTime = Convert.ToDateTime(dataSource.Rows[0]["oper_date"]);
                    // The batch time is passed as yyyy-MM-dd HH:mm:ss text, the same form the
                    // queries below compare against.
                    CheckTempTable(tempTableName, batchTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    #endregion

                    WriteUIMessage(string.Format("{0}：数据写入中...", tableNameCn));
                    var @params = new[] {
                        new SqlParameter("@srcTable", tempTableName){ SqlDbType= SqlDbType.VarChar, Size= MAX_TEXT_LENGTH },
                        new SqlParameter("@destTable", destTable){ SqlDbType= SqlDbType.VarChar, Size= MAX_TEXT_LENGTH },
                        new SqlParameter("@oper_date", batchTime.ToString("yyyy-MM-dd HH:mm:ss")){ SqlDbType= SqlDbType.VarChar, Size= 20 },
                        new SqlParameter("@msg", string.Empty) { SqlDbType= SqlDbType.NVarChar, Size= MAX_TEXT_LENGTH, Direction= ParameterDirection.InputOutput },
                    };
                    _dbHelper.ExecuteQueryAsSingle("pr_import_transferdata", CommandType.StoredProcedure, @params);
                    // Two counts for this batch: all rows, then rows whose ErrorMsg is empty.
                    // Example: 100 rows with 3 errors give 100 and 97, reported as 97 succeeded
                    // and 3 failed.
                    var ds = _dbHelper.ExecuteQueryAsDataTable(
                        string.Format("SELECT ISNULL(COUNT(0), 0) FROM dbo.{0} WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = '{1}' UNION ALL SELECT ISNULL(COUNT(0),0) FROM dbo.{0} WHERE ISNULL({2}, '') = '' AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = '{1}'",
                        tempTableName, batchTime.ToString("yyyy-MM-dd HH:mm:ss"), "ErrorMsg"), CommandType.Text);

                    // Follow-up writes for the batch. An exception here goes to the outer catch,
                    // and no summary is shown.
                    AfterImport(batchTime, dataSource);
                    totalRecord = Convert.ToInt32(ds.Rows[0][0]);
                    success = Convert.ToInt32(ds.Rows[1][0]);
                }
                else if (dataSource.TableName.ToLower() == "t_bd_item_info")
                {
                    var isok = false;
                    // The item table is written in the pieces SplitDataTable returns. Each piece
                    // is written separately and the counts are added up.
                    var pieces = SplitDataTable(dataSource, MAX_TEXT_LENGTH);
                    foreach (DataTable item in pieces.Tables)
                    {
                        // Each piece is copied, renamed to the lower-case table name and disposed
                        // after writing, so the DataSet's own tables stay unchanged.
                        var newitem = item.Copy();
                        newitem.TableName = dataSource.TableName.ToLower();
                        ret = WriteData(tableNameCn, newitem);
                        newitem.Dispose();
                        isok = ret.Item1;
                        // The first failing piece ends the import with "error", skipping the
                        // summary and RepairDataRelationship.
                        if (!isok)
                        {
                            return "error";
                        }
                        totalRecord += ret.Item2;
                        success += ret.Item3;
                    }
                    // With no pieces at all, isok stays false, so an empty split also returns
                    // "error".
                    if (!isok)
                    {
                        return "error";
                    }
                }
                else
                {
                    // Other tables go through WriteData in one call: Item1 is success, Item2 the
                    // total rows and Item3 the successful rows.
                    ret = WriteData(tableNameCn, dataSource);
                    if (!ret.Item1)
                    {
                        return "error";
                    }
                    totalRecord = ret.Item2;
                    success = ret.Item3;
                }
                #endregion

                sw.Stop();

                // Failures are total minus successes.
                WriteUIMessage(string.Format("{0} 导入完成。成功：{1}条，失败：{2}条。耗时：{3}毫秒。", tableNameCn, success.ToString(), (totalRecord - success).ToString(),sw.ElapsedMilliseconds.ToString()));
            }
            catch (Exception e)
            {
                // Any exception in the steps above is reported with its full text, and the caller
                // continues with the next file.
                WriteUIMessage(string.Format("{0} 导入失败：{1} 将继续导入其它数据。", tableNameCn, e.ToString()));
            }
            // Runs after both success and a caught exception, but not after the early returns
            // above.
            RepairDataRelationship(tableNameCn, isNotRepairDateItemFalg);
            return "";
        }

        /// <summary>
        /// Replaces the Chinese price-level label in acc_level with its code. For example, " 批发价3 "
        /// becomes "C" and "零售价" becomes "2". A blank value becomes "1". A non-blank label not in
        /// the list keeps its original, untrimmed text.
        /// </summary>
        public void CustInfoByImport(DataTable data)
        {
            // (新加)顾客资料初始化导入中,价格体系的导入数据与基础资料作未对应处理
            foreach (DataRow row in data.Rows)
            {
                var item_acc_level = row["acc_level"].ToString().Trim();
                if (!string.IsNullOrEmpty(item_acc_level))
                {
                    switch (item_acc_level)
                    {
                        case "进货价":
                            row["acc_level"] = "0";
                            break;
                        case "批发价":
                            row["acc_level"] = "1";//默认批发价格类型
                            break;
                        case "零售价":
                            row["acc_level"] = "2";//默认零售价
                            break;
                        case "当前成本价":
                            row["acc_level"] = "3";//默认当前成本价
                            break;
                        case "最近售价":
                            row["acc_level"] = "5";//默认最近售价
                            break;
                        case "价格为零":
                            row["acc_level"] = "8";//默认价格为零
                            break;
                        case "会员价":
                            row["acc_level"] = "9";//默认会员价
                            break;
                        case "批发价1":
                            row["acc_level"] = "A";
                            break;
                        case "批发价2":
                            row["acc_level"] = "B";
                            break;
                        case "批发价3":
                            row["acc_level"] = "C";
                            break;
                        case "批发价4":
                            row["acc_level"] = "D";
                            break;
                        case "批发价5":
                            row["acc_level"] = "E";
                            break;
                        case "批发价6":
                            row["acc_level"] = "F";
                            break;
                        case "批发价7":
                            row["acc_level"] = "G";
                            break;
                        case "批发价8":
                            row["acc_level"] = "H";
                            break;
                        case "会员价2":
                            row["acc_level"] = "I";
                            break;
                        case "会员价3":
                            row["acc_level"] = "J";
                            break;
                        case "会员价4":
                            row["acc_level"] = "K";
                            break;
                        case "会员价5":
                            row["acc_level"] = "L";
                            break;
                        case "配送价":
                            row["acc_level"] = "X";
                            break;
                        case "约定价格":
                            row["acc_level"] = "Y";
                            break;
                        default:
                            // Unknown labels skip the assignment below.
                            continue;
                    }
                    continue;
                }
                // Reached only for a blank value.
                row["acc_level"] = "1";
            }
        }

        /// <summary>
        /// 导入后操作，如写其它依赖表
        /// </summary>
        /// <param name="batchTime"></param>
        /// <param name="data"></param>
        public void AfterImport(DateTime batchTime, DataTable data)
        {
            // Dispatch uses the exact, case-sensitive name. ImportTable sets it to the temp table
            // name before calling, and other names do nothing.
            switch (data.TableName)
            {
                case "temp_t_rm_vip_info":
                    temp_t_rm_vip_info(batchTime, data);
                    break;// 初始化会员数据
                case "temp_t_bd_item_info":
                    temp_t_bd_item_info(batchTime, data);
                    break;
                case "temp_t_rm_tend_luggage_info":
                    temp_t_rm_tend_luggage_info(batchTime, data);
                    break;
                // For error-free rows of this batch with a non-blank combine_sta, the label is
                // turned into a code on the matching item, so "制单拆分" gives '2'. An unknown label
                // keeps the item's current value.
                case "temp_t_bd_item_combsplit":
                    // 更改商品类型
                    _dbHelper.ExecuteNonQuery(@"update t_bd_item_info set combine_sta = case temp_t_bd_item_combsplit.combine_sta when '捆绑商品' then '1' when '制单拆分' then '2' when '制单组合' then '3' when '自动转货' then '4'  when '自动加工' then 'P' else t_bd_item_info.combine_sta end 
                FROM dbo.temp_t_bd_item_combsplit 
                WHERE t_bd_item_info.item_no = temp_t_bd_item_combsplit.comb_item_no and rtrim(temp_t_bd_item_combsplit.combine_sta) <> '' and REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = REPLACE(CONVERT(VARCHAR(20), @oper_date, 120), '/', '-') AND ISNULL(ErrorMsg, '') = ''",
                    CommandType.Text,
                    new SqlParameter("@oper_date", batchTime) { SqlDbType = SqlDbType.DateTime });

                    break;
                default:
                    break;
            }
        }

        void temp_t_rm_tend_luggage_info(DateTime batchTime, DataTable data)
        {
            return;
        }

        /// <summary>
        /// 初始化会员数据,创建会员账户调整完以后,要调用会员积分重新计算，月积分，QC发现创建积分流水没写上月积分
        /// </summary>
        /// <param name="batchTime"></param>
        /// <param name="data"></param>
        void temp_t_rm_vip_info(DateTime batchTime, DataTable data)
        {
            var dic = new Dictionary<string, DbParameter[]>();
            // Reads only this batch's error-free rows from the temp table.
            var vipdata = _dbHelper.ExecuteQueryAsDataTable(@"SELECT card_id,card_no, acc_num, now_acc_num  FROM dbo.temp_t_rm_vip_info 
                WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = REPLACE(CONVERT(VARCHAR(20), @oper_date, 120), '/', '-') AND ISNULL(ErrorMsg, '') = ''",
                CommandType.Text,
                new SqlParameter("@oper_date", batchTime) { SqlDbType = SqlDbType.DateTime });
            int i = 0;
            foreach (DataRow item in vipdata.Rows)
            {
                // 新增会员时初始化没有操作，原因是软件里面多个商品零售单上打同一张会员卡，账户积分会因为累加变多
                decimal reduceScore = item["acc_num"].TryDecimal() - item["now_acc_num"].TryDecimal();
                // Each row first zeroes the member's points, and the ledger rows below rebuild
                // them. The index i in parameter names makes every SQL key unique; Dictionary.Add
                // would throw on a repeated key.
                dic.Add(string.Format(@"UPDATE t_rm_vip_info SET [now_acc_num] = 0, [acc_num] = 0, [dec_num] = 0 WHERE [card_id] = @card_id_{0}", i.ToString()), new[] {
                    new SqlParameter("@card_id_" + i.ToString(), item["card_id"].ToString()){ SqlDbType = SqlDbType.VarChar, Size = 20 },
                });
                // Example: acc_num 500 and now_acc_num 320 give a reward of 500 with 500
                // remaining, then a deduction of 180 with 320 remaining.
                if (item["acc_num"].TryDecimal() > 0)
                {
                    dic.Add(string.Format(@"insert into t_rm_vip_acclist (card_id, card_no, card_type, branch_no,db_flag, acc_num, remain_acc, oper_des,oper_type, oper_id, ope_date,memo) 
                    select card_id, card_no, card_type,'0000',1, @addscore,  @now_acc_num, '积分奖励','2', '1001' , getdate(),@memo from t_rm_vip_info with(nolock) where card_id = @card_id_{0}", i.ToString()),
                    new[] {
                    new SqlParameter("@card_id_" + i.ToString(), item["card_id"].ToString()){ SqlDbType = SqlDbType.VarChar, Size = 20 },
                    new SqlParameter("@addscore",item["acc_num"].TryDecimal()){ SqlDbType=SqlDbType.Decimal, Size=20 },
                    new SqlParameter("@now_acc_num",item["acc_num"].TryDecimal()){ SqlDbType=SqlDbType.Decimal, Size=20 },
                    new SqlParameter("@memo","系统初始化导入"){ SqlDbType=SqlDbType.VarChar, Size=40 }
                });
                }
                // reduceScore是否大于0最终还是需要验证，叠加的会员导致多扣除了积分
                if (reduceScore > 0)
                {
                    // The remaining value is acc_num minus reduceScore, which equals now_acc_num.
                    dic.Add(string.Format(@"insert into t_rm_vip_acclist (card_id, card_no, card_type, branch_no,db_flag, acc_num, remain_acc, oper_des,oper_type, oper_id, ope_date,memo) 
                    select card_id, card_no, card_type,'0000',-1, @addscore,  @now_acc_num, '积分冲减','1','1001', getdate(),@memo from t_rm_vip_info with(nolock) where card_id = @card_id_{0}", i.ToString()),
                     new[] {
                    new SqlParameter("@card_id_" + i.ToString(), item["card_id"].ToString()){ SqlDbType = SqlDbType.VarChar, Size = 20 },
                    new SqlParameter("@addscore",reduceScore){ SqlDbType=SqlDbType.Decimal, Size=20 },
                    new SqlParameter("@now_acc_num",item["acc_num"].TryDecimal() - reduceScore){ SqlDbType=SqlDbType.Decimal, Size=20 },
                    new SqlParameter("@memo","系统初始化导入"){ SqlDbType=SqlDbType.VarChar, Size=40 }
                });
                }
                // A stored-value ledger row is added only when save_amt is above 0. save_amt is
                // used as both the amount and the remaining balance.
                dic.Add(string.Format(@"if( (select 1 from t_rm_vip_info with(nolock) where card_id = @card_id_{0} and save_amt > 0) > 0 )
begin
insert INTO t_rm_vip_savelist(card_id,card_no,card_type,branch_no,flow_no,consum_amt,remain_amt,oper_des,oper_id,ope_date,sale_qty,com_flag,db_flag,oper_type,memo
)select card_id,card_no,card_type,branch_no,'',save_amt,save_amt,'储值卡充值',oper_id,getdate(),'0','0','1','2','初始余额导入' from t_rm_vip_info  where card_id = @card_id_{0}
end", i.ToString()),
                     new[] {
                    new SqlParameter("@card_id_" + i.ToString(), item["card_id"].ToString()){ SqlDbType = SqlDbType.VarChar, Size = 20 }
                });
                i++;
            }
            // Added once, after all rows. Members of this batch take vip_date as oper_date when it
            // is not null, and vip_date is cleared.
            dic.Add(@"UPDATE t_rm_vip_info SET [oper_date] = isnull(vip_date,oper_date),vip_date = '' WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = REPLACE(CONVERT(VARCHAR(20), @oper_date, 120), '/', '-')",
                new[] {
                new SqlParameter("@oper_date", batchTime) { SqlDbType = SqlDbType.DateTime }
            });
            _dbHelper.ExecuteNonQuery(dic, 60);

            // 导入完会员初始化资料，上传会员服务器
            if (Gfunc2.CurrentProductIsXN(_ProductCode))
            {
                if (CurrentProductVersion < 20211214)
                {
                    WriteUIMessage("开始云会员上传");
                    var vipInfoUploadObj = new JalviNo.eShop.CloudVIpService.Main();
                    vipInfoUploadObj.Init("2", this.DbConnectionString);//2表示盘店导入
                    var uploadMsg = string.Empty;
                    // On failure, uploadMsg holds the reason, which is reported before returning.
                    if (!vipInfoUploadObj.VipInfoUpload(ref uploadMsg))
                    {
                        WriteUIMessage("云会员上传异常：" + uploadMsg);
                        return;
                    }
                    WriteUIMessage("云会员上传完成");
                }
            }
        }

        /// <summary>
        /// Reads this batch's error-free item rows and turns each into extra-barcode inserts and
        /// combination-item inserts, collected in two dictionaries.
        /// </summary>
        void temp_t_bd_item_info(DateTime batchTime, DataTable data)
        {
            var itemdata = this._dbHelper.ExecuteQueryAsDataTable(@"SELECT item_no,combine_sta,memo,item_barcode,composition_item  FROM dbo.temp_t_bd_item_info with(nolock)  
                WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = REPLACE(CONVERT(VARCHAR(20), @oper_date, 120), '/', '-') AND ISNULL(ErrorMsg, '') = ''",
                CommandType.Text,
                new SqlParameter("@oper_date", batchTime) { SqlDbType = SqlDbType.DateTime });

            var dic = new Dictionary<string, DbParameter[]>();                 //t_bd_item_barcode
            var dic2 = new Dictionary<string, DbParameter[]>();               //t_bd_item_combsplit

            foreach (DataRow item in itemdata.Rows)
            {
                // Rows with a blank item_no are skipped.
                if (item["item_no"] != null && !string.IsNullOrEmpty(item["item_no"].ToString().Trim()))
                {
                    this.PushBarcodeSqlIntoDic(dic, item);        // 多条码导入
                    this.t_bd_item_combsplit_handle(dic2, item);           // 捆绑商品
                }
            }
            var importBarCodeErr = string.Empty;
            // The two sets run in separate try blocks, so a barcode failure does not prevent the
            // combination inserts. Both messages are joined and thrown together afterwards.
            if (dic.Count > 0)
            {
                try
                {
                    _dbHelper.ExecuteNonQuery(dic, 60);
                }
                catch (Exception e)
                {
                    importBarCodeErr = "附加条码导入出错！" + e.Message;
                }
            }
            if (dic2.Count > 0)
            {
                try
                {
                    _dbHelper.ExecuteNonQuery(dic2, 60);
                }
                catch (Exception e)
                {
                    importBarCodeErr += "; 捆绑商品出错导入出错！" + e.Message;
                }
            }

            // The exception reaches AfterImport's caller. In ImportTable, that is the outer catch.
            if (!string.IsNullOrEmpty(importBarCodeErr))
                throw new Exception(importBarCodeErr);

            return;
        }

        /// <summary>
        /// 将行转化为附加条码的语句装入字典中
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="row"></param>
        void PushBarcodeSqlIntoDic(Dictionary<string, DbParameter[]> dic, DataRow row)
        {
            // A blank barcode adds nothing.
            if (row["item_barcode"] == null
                || string.IsNullOrEmpty(row["item_barcode"].ToString().Trim()))
            {
                return;
            }

            var itemno = row["item_no"].ToString().Trim();
            var barcode = row["item_barcode"].ToString().Trim();
            // Example: "690001|690002||" gives two barcodes, and the empty parts are dropped.
            var barlist = barcode.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var bar in barlist)
            {
                // Using the dictionary size as a suffix keeps each SQL key unique across all rows
                // added to the same dictionary.
                var count = dic.Keys.Count + 1;
                var now = DateTime.Now;
                var sql = string.Format(@"INSERT INTO dbo.t_bd_item_barcode ( item_no ,  item_barcode , modify_date) values ( @item_no_{0},  @item_barcode , @modify_date)", count);

                dic.Add(sql, new[] {
                        new SqlParameter(string.Format("@item_no_{0}", count), itemno ){ SqlDbType=SqlDbType.VarChar, Size=40 },
                        new SqlParameter("@item_barcode", bar.Trim()){ SqlDbType=SqlDbType.VarChar, Size=40 },
                        new SqlParameter("@modify_date", now){ SqlDbType=SqlDbType.DateTime} 
                    });
            }
        }

        /// <summary>
        /// 将行转化为捆绑商品的语句装入字典中
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="row"></param>
        void t_bd_item_combsplit_handle(Dictionary<string, DbParameter[]> dic, DataRow row)
        {
            // Only rows with combine_sta "1" and a non-blank composition_item produce entries.
            if (row["combine_sta"] == null
                || row["combine_sta"] == null
                || row["composition_item"] == null
                || row["combine_sta"].ToString().Trim() != "1"
                || string.IsNullOrEmpty(row["composition_item"].ToString().Trim()))
            {
                return;
            }

            var itemno = row["item_no"].ToString().Trim();
            var composition_item = row["composition_item"].ToString().Trim();
            // Full-width commas are normalised, so "A001，2" splits the same way as "A001,2".
            composition_item = composition_item.Replace("，", ",");
            // Each "|" part holds an item number, an optional quantity and an optional relation
            // flag. Example: "A001,2,1|B002" gives (A001, 2, '1') and (B002, 1, null).
            var complist = composition_item.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var item in complist)
            {
                var count = dic.Keys.Count + 1;
                var itemf = item.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // A part such as "," has no fields after splitting and is skipped.
                if (itemf.Length == 0)
                    continue;
                var item_no_att = itemf[0].Trim();
                float item_qty = 1;
                char? relation_px = null;
                // A missing or unparsable quantity gives 1, because a failed TryParse leaves 0.
                // Parsing uses the current culture.
                item_qty = itemf.Length < 2 ? 1 : (float.TryParse(itemf[1], out item_qty) ? item_qty : 1);

                try
                {
                    // A missing third field throws and the exception is swallowed, so relation_px
                    // stays null and is written as DBNull.
                    relation_px = Convert.ToChar(itemf[2][0]);
                }
                catch (Exception)
                {
                }
                
                var now = DateTime.Now;
                // The count suffix on @comb_item_no keeps each key unique, like the barcode keys.
                var sql = string.Format($@"INSERT INTO dbo.t_bd_item_combsplit (comb_item_no,item_no,item_qty,memo,relation_px) values (@comb_item_no_{count}, @item_no ,@item_qty ,'', @relation_px) ");

                dic.Add(sql, new[] {
                        new SqlParameter(string.Format("@comb_item_no_{0}", count), itemno ){ SqlDbType=SqlDbType.VarChar, Size=40 },
                        new SqlParameter("@item_no", item_no_att ){ SqlDbType=SqlDbType.VarChar, Size=40 },
                        new SqlParameter("@item_qty", item_qty){ SqlDbType=SqlDbType.Decimal },
                        new SqlParameter("@relation_px", relation_px == null ? (object)DBNull.Value : relation_px){ SqlDbType=SqlDbType.Char, Size=1},
                    });
            }
        }

        string[] numberTypes = new string[] { "int", "decimal", "smallint", "real", "float", "numeric", "tinyint", "bigint", "money" };
        string[] dateTypes = new string[] { "datetime", "date", "time", "real", "datetime2", "smalldatetime" };
        string[] stringTypes = new string[] { "char", "varchar", "nchar", "nvarchar" };
    }
}
