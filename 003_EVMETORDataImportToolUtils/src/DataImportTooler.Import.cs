/*
 * Imports one DataTable into the database and runs follow-up writes some tables need. ImportTable
 * checks preparation, reads a system setting and the product version into shared fields, and hands
 * two named datasets to dedicated importers. Other data is optionally deleted first, then patched,
 * corrected and validated before being written by one of three routes. The t_bd_item_combsplit
 * route bulk-copies into a temp table, runs pr_import_transferdata, counts results and calls
 * AfterImport, whose handlers touch only error-free rows of the batch's oper_date. Progress goes
 * through WriteUIMessage.
 */
namespace EVMETOR.DataImportTool.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using EVMETOR.Core;
    using EVMETOR.Core.Data;
    using DataConverter.Core.Common;

    public partial class DataImportTooler : IDisposable
    {
		//用来确认set_to_null配置是否打开的开关 
		public bool bi_subitem_isnull_set { get; set; }

        /// <summary>
        /// 判断是否正使用隔离的会员
        /// </summary>
        public bool ProductUsingIsolateVip { get; set; }

        /// <summary>
        /// Product version as a number, set by ImportTable from GetCurrentProductVersion and
        /// compared with 20211214 both there and in temp_t_rm_vip_info.
        /// </summary>
        public int _CurrentProductVersion { get; set; }
        /// <summary>
        /// Set on every ImportTable call and read by the cell checks through
        /// Gfunc2.CurrentProductIsXN.
        /// </summary>
        public string _ProductCode = string.Empty;
        public string _DbConnectionString = string.Empty;

        // 常规数字类型
        string[] numberTypes = new[] { "int", "decimal", "smallint", "real",
            "float", "numeric", "tinyint", "bigint", "money" };

        string[] dateTypes = new[] { "datetime", "date", "time", "real", "datetime2", "smalldatetime" };
        string[] stringTypes = new[] { "char", "varchar", "nchar", "nvarchar" };

        /// <summary>
        /// A null argument selects a built-in connection string. In either case one MsSqlHelper is
        /// created here and reused by the queries in this class.
        /// </summary>
        public DataImportTooler(string DbConnectionString = null)
        {
            if (DbConnectionString == null)
            {
                _DbConnectionString = "Persist Security Info=False;Data Source=203.0.113.2,1434;database=ShopDb;User ID=demo_user;Password=YOUR_PASSWORD;Packet Size=4096;Pooling=true;Max Pool Size=100;Min Pool Size=1";
            }
            else
            {
                _DbConnectionString = DbConnectionString;
            }

            _dbHelper = new MsSqlHelper(_DbConnectionString);
			_dbHelper.CommandTimeout = 60000;
        }

        /// <summary>
        /// 将价格等级名称转换为对应代码
        /// </summary>
        /// <param name="data"></param>
        public void CustInfoByImport(DataTable data)
        {
            // Translates each row's acc_level label to its price-level code in place. Blank or
            // whitespace becomes "1". A label with surrounding spaces still matches after
            // trimming, while labels not listed keep their original, untrimmed text.
            foreach (DataRow row in data.Rows)
            {
                string acclvl = row["acc_level"].ToString().Trim();
                if (string.IsNullOrEmpty(acclvl))
                {
                    row["acc_level"] = "1";
                    continue;
                }
                switch (acclvl)
                {
                    case "进货价":
                        row["acc_level"] = "0";
                        break;
                    case "批发价":
                        row["acc_level"] = "1";
                        break;
                    case "零售价":
                        row["acc_level"] = "2";
                        break;
                    case "当前成本价":
                        row["acc_level"] = "3";
                        break;
                    case "最近售价":
                        row["acc_level"] = "5";
                        break;
                    case "价格为零":
                        row["acc_level"] = "8";
                        break;
                    case "会员价":
                        row["acc_level"] = "9";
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
                        break;
                }
            }
        }


        /// <summary>
        /// 导入后处理
        /// </summary>
        /// <param name="batchTime">导入时间</param>
        /// <param name="data"></param>
        public void AfterImport(DateTime batchTime, DataTable data)
        {
            // Dispatches on the DataTable's current name, so callers must already have renamed it
            // to the temp table name. Unlisted names do nothing, and so does the luggage table.
            switch (data.TableName)
            {
                case "temp_t_rm_vip_info":
                    temp_t_rm_vip_info(batchTime, data);
                    break;
                case "temp_t_bd_item_info":
                    temp_t_bd_item_info(batchTime, data);
                    break;
                case "temp_t_rm_tend_luggage_info":
                    temp_t_rm_tend_luggage_info(batchTime, data);
                    break;
                case "temp_t_bd_item_combsplit":
                    // Sets t_bd_item_info.combine_sta from the batch's temp labels, matched by
                    // comb_item_no. Unknown labels keep the existing code, and blank labels or
                    // rows with an ErrorMsg are skipped. Style 120 renders both dates as
                    // yyyy-mm-dd hh:mi:ss, so the batch is matched to the second.
                    _dbHelper.ExecuteNonQuery(@"update t_bd_item_info set combine_sta = case temp_t_bd_item_combsplit.combine_sta when '捆绑商品' then '1' when '制单拆分' then '2' when '制单组合' then '3' when '自动转货' then '4'  when '自动加工' then 'P' else t_bd_item_info.combine_sta end 
                FROM dbo.temp_t_bd_item_combsplit 
                WHERE t_bd_item_info.item_no = temp_t_bd_item_combsplit.comb_item_no and rtrim(temp_t_bd_item_combsplit.combine_sta) <> '' and REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = REPLACE(CONVERT(VARCHAR(20), @oper_date, 120), '/', '-') AND ISNULL(ErrorMsg, '') = ''",
                        CommandType.Text, new SqlParameter("@oper_date", batchTime) { SqlDbType = SqlDbType.DateTime });
                    break;
                default:
                    break;
            }
        }

        private void temp_t_rm_tend_luggage_info(DateTime batchTime, DataTable data)
        {
        }

        private void temp_t_rm_vip_info(DateTime batchTime, DataTable data)
        {
            // 导入会员卡金额后，生成对应条数的会员卡金额记录        
            Dictionary<string, DbParameter[]> sqlDic = new Dictionary<string, DbParameter[]>();
            // Loads the batch's error-free member rows. Rows are matched by oper_date rendered to
            // whole seconds, so every row of one import must carry the same batchTime.
            DataTable dt = _dbHelper.ExecuteQueryAsDataTable(@"SELECT card_id,card_no, acc_num, now_acc_num  FROM dbo.temp_t_rm_vip_info 
                WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = REPLACE(CONVERT(VARCHAR(20), @oper_date, 120), '/', '-') AND ISNULL(ErrorMsg, '') = ''",
                CommandType.Text, new SqlParameter("@oper_date", batchTime) { SqlDbType = SqlDbType.DateTime });

            // i suffixes the card_id parameter and therefore the SQL text, keeping each statement
            // a distinct dictionary key. Without it, Add would throw on the second card.
            int i = 0;
            foreach (DataRow dr in dt.Rows)
            {
                // Points to write off: e.g. acc_num 100 and now_acc_num 30 give 70.
                decimal reduceScore = dr["acc_num"].TryDecimal() - dr["now_acc_num"].TryDecimal();

                // 会员积分清零
                sqlDic.Add(string.Format(@"UPDATE t_rm_vip_info SET [now_acc_num] = 0, [acc_num] = 0, [dec_num] = 0 WHERE [card_id] = @card_id_{0}", i.ToString()),
                    new DbParameter[] {
                    new SqlParameter("@card_id_" + i.ToString(), dr["card_id"].ToString()) {SqlDbType = SqlDbType.VarChar,Size = 20}});

                // 奖励当前积分(会员的当前积分大于0则生成一条当前积分大于0的消费记录)
                if (dr["acc_num"].TryDecimal() > 0)
                {
                    // Reward entry with db_flag 1 for the full acc_num, with acc_num also as
                    // remaining balance; for acc_num 100 this records 100, remaining 100.
                    // card_type and card_no are read from the card's t_rm_vip_info row when the
                    // statement runs.
                    sqlDic.Add(
                        string.Format(@"insert into t_rm_vip_acclist (card_id, card_no, card_type, branch_no,db_flag, acc_num, remain_acc, oper_des,oper_type, oper_id, ope_date,memo) 
                    select card_id, card_no, card_type,'0000',1, @addscore,  @now_acc_num, '积分奖励','2', '1001' , getdate(),@memo from t_rm_vip_info with(nolock) where card_id = @card_id_{0}", i.ToString()),
                        new DbParameter[] {
                        new SqlParameter("@card_id_" + i.ToString(), dr["card_id"].ToString()) {SqlDbType = SqlDbType.VarChar,Size = 20},
                        new SqlParameter("@addscore", dr["acc_num"].TryDecimal()) {SqlDbType = SqlDbType.Decimal,Size = 20},
                        new SqlParameter("@now_acc_num", dr["acc_num"].TryDecimal()) {SqlDbType = SqlDbType.Decimal,Size = 20},
                        new SqlParameter("@memo", "系统初始化导入") {SqlDbType = SqlDbType.VarChar,Size = 40}
                        });
                }

                // 冲减上次当前积分(上次当前积分大于0则生成一条当前积分小于0的消费记录)
                if (reduceScore > 0)
                {
                    // Write-off entry with db_flag -1 for reduceScore, with remaining balance
                    // acc_num - reduceScore, which equals now_acc_num. For 100 and 30 it records
                    // 70, remaining 30.
                    sqlDic.Add(
                        string.Format(@"insert into t_rm_vip_acclist (card_id, card_no, card_type, branch_no,db_flag, acc_num, remain_acc, oper_des,oper_type, oper_id, ope_date,memo) 
                    select card_id, card_no, card_type,'0000',-1, @addscore,  @now_acc_num, '积分冲减','1','1001', getdate(),@memo from t_rm_vip_info with(nolock) where card_id = @card_id_{0}", i.ToString()),
                        new DbParameter[] {
                        new SqlParameter("@card_id_" + i.ToString(), dr["card_id"].ToString()) {SqlDbType = SqlDbType.VarChar,Size = 20},
                        new SqlParameter("@addscore", reduceScore) {SqlDbType = SqlDbType.Decimal,Size = 20},
                        new SqlParameter("@now_acc_num", (dr["acc_num"].TryDecimal() - reduceScore)) {SqlDbType = SqlDbType.Decimal,Size = 20},
                        new SqlParameter("@memo", "系统初始化导入") {SqlDbType = SqlDbType.VarChar,Size = 40}
                        });
                }

                //会员储值账目
                sqlDic.Add(
                        string.Format(@"if( (select 1 from t_rm_vip_info with(nolock) where card_id = @card_id_{0} and save_amt > 0) > 0 )
begin
insert INTO t_rm_vip_savelist(card_id,card_no,card_type,branch_no,flow_no,consum_amt,remain_amt,oper_des,oper_id,ope_date,sale_qty,com_flag,db_flag,oper_type,memo
)select card_id,card_no,card_type,branch_no,'',save_amt,save_amt,'储值卡充值',oper_id,getdate(),'0','0','1','2','初始余额导入' from t_rm_vip_info  where card_id = @card_id_{0}
end", i.ToString()),
                        new DbParameter[] {
                        new SqlParameter("@card_id_" + i.ToString(), dr["card_id"].ToString()) {SqlDbType = SqlDbType.VarChar,Size = 20}
                        });

                // The stored-value insert above adds a savelist entry only when the card's
                // save_amt is above zero. Incrementing i keeps the next card's SQL text distinct.
                i++;
            }

            // After the loop, members of this batch get vip_date moved into oper_date where
            // present, and vip_date is cleared.
            sqlDic.Add("UPDATE t_rm_vip_info SET [oper_date] = isnull(vip_date,oper_date),vip_date = '' WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = REPLACE(CONVERT(VARCHAR(20), @oper_date, 120), '/', '-')",
                       new DbParameter[] {
                            new SqlParameter("@oper_date", batchTime) {SqlDbType = SqlDbType.DateTime}
        });

            // All collected statements go to ExecuteNonQuery in a single call, with 60 as its
            // second argument.
            _dbHelper.ExecuteNonQuery(sqlDic, 60);

            // 云会员初始化相关
            if (Gfunc2.CurrentProductIsXN(_ProductCode) && _CurrentProductVersion < 20211214)
            {
                WriteUIMessage("开始云会员上传");
                JalviNo.eShop.CloudVIpService.Main cloudVipService = new JalviNo.eShop.CloudVIpService.Main();
                cloudVipService.Init("2", _DbConnectionString);
                string ErrorBook = string.Empty;
                if (!cloudVipService.VipInfoUpload(ref ErrorBook))
                {
                    WriteUIMessage("云会员上传异常：" + ErrorBook);
                    return;
                }
                WriteUIMessage("云会员上传完成");
            }
        }

        private void temp_t_bd_item_info(DateTime batchTime, DataTable data)
        {
            // Reads the batch's error-free item rows together with the extra barcodes and
            // composition text each may carry.
            DataTable ItemDT = _dbHelper.ExecuteQueryAsDataTable(@"SELECT item_no,combine_sta,memo,item_barcode,composition_item  FROM dbo.temp_t_bd_item_info with(nolock)  
                WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = REPLACE(CONVERT(VARCHAR(20), @oper_date, 120), '/', '-') AND ISNULL(ErrorMsg, '') = ''",
                CommandType.Text, new SqlParameter("@oper_date", batchTime) { SqlDbType = SqlDbType.DateTime });

            //添加附加条码
            Dictionary<string, DbParameter[]> dic_barcode = new Dictionary<string, DbParameter[]>();
            Dictionary<string, DbParameter[]> dic = new Dictionary<string, DbParameter[]>();
            foreach (DataRow dr in ItemDT.Rows)
            {
                // Rows with a blank item_no get neither barcode nor combination inserts.
                if (dr["item_no"] != null && !string.IsNullOrEmpty(dr["item_no"].ToString().Trim()))
                {
                    PushBarcodeSqlIntoDic(dic_barcode, dr);

                    //捆绑商品出错直接返回会导致当前批次后续正常导入的的导入中正常数据无法继续导入
                    t_bd_item_combsplit_handle(dic, dr);
                }
            }
            string msg = string.Empty;
            // Each dictionary runs in its own try, so a barcode failure does not stop the
            // combination inserts. Messages are gathered and thrown afterwards as one exception,
            // which propagates to the caller of AfterImport.
            if (dic_barcode.Count > 0)
            {
                try
                {
                    _dbHelper.ExecuteNonQuery(dic_barcode, 60);
                }
                catch (Exception ex)
                {
                    msg = "附加条码导入出错！" + ex.Message;
                }
            }
            if (dic.Count > 0)
            {
                try
                {
                    _dbHelper.ExecuteNonQuery(dic, 60);
                }
                catch (Exception ex)
                {
                    // When a barcode failure already left text in msg, the "; " separator joins
                    // both messages. Otherwise it simply leads the text.
                    msg += "; 捆绑商品出错导入出错！" + ex.Message;
                }
            }
            if (msg != string.Empty)
            {
                throw new Exception(msg);
            }
        }


        private void PushBarcodeSqlIntoDic(Dictionary<string, DbParameter[]> dic, DataRow row)
        {
            if (row["item_barcode"] == null || string.IsNullOrEmpty(row["item_barcode"].ToString().Trim()))
            {
                return;
            }
            string item_no = row["item_no"].ToString().Trim();
            string item_barcode = row["item_barcode"].ToString().Trim();
            string[] barcodearr = item_barcode.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in barcodearr)
            {
                int seq = dic.Keys.Count + 1;
                DateTime now = DateTime.Now;
                string sql = string.Format(@"INSERT INTO dbo.t_bd_item_barcode ( item_no ,  item_barcode , modify_date) values ( @item_no_{0},  @item_barcode , @modify_date)", seq);

                dic.Add(sql, new DbParameter[] {
                    new SqlParameter(string.Format("@item_no_{0}", seq), item_no) { SqlDbType = SqlDbType.VarChar, Size = 40 },
                    new SqlParameter("@item_barcode", item.Trim()) { SqlDbType = SqlDbType.VarChar, Size = 40 },
                    new SqlParameter("@modify_date", now) {SqlDbType = SqlDbType.DateTime}
                });
            }
        }

        private void t_bd_item_combsplit_handle(Dictionary<string, DbParameter[]> dic, DataRow row)
        {
            // Only items with combine_sta "1" and a non-empty composition_item produce rows.
            // Anything else returns without adding statements.
            if (row["combine_sta"] == null
                 || row["combine_sta"] == null || row["composition_item"] == null
                 || row["combine_sta"].ToString().Trim() != "1"
                 || string.IsNullOrEmpty(row["composition_item"].ToString().Trim()))
            {
                return;
            }
            string item_no = row["item_no"].ToString().Trim();
            //格式1：21242014|6920907106012,1,p|6909553100148,1,p|6909553100049,1,p|6916593503149,1,p|6906169002357,1,p|6924743913227,1,p
            //格式2：2124201406920,1,p
            string item_info = row["composition_item"].ToString().Trim();
            // Full-width commas are normalised so both comma styles split the same way.
            item_info = item_info.Replace("，", ",");
            string[] item_infoArr = item_info.Split(new string[1] { "|" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in item_infoArr)
            {
                // seq keeps each SQL text a distinct key across all items collected in dic.
                int seq = dic.Keys.Count + 1;
                //items ={对应商品编号，对应的关系数量，对应的比例}
                string[] items = item.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // A segment made only of commas splits to nothing and is skipped.
                if (items.Length == 0) continue;
                string sub_item_no = items[0].Trim();
                float relation_qty = 1;
                char? relation_px = null;
                // The quantity is 1 when the second field is missing or not a float. E.g.
                // "6901,2,p" gives quantity 2 and flag 'p', while "6901" gives quantity 1.
                relation_qty = (items.Length < 2) ? 1 : (float.TryParse(items[1], out relation_qty) ? relation_qty : 1);
                // A missing third field makes items[2] throw. The catch leaves relation_px null,
                // and it is written as DBNull.
                try
                {
                    relation_px = Convert.ToChar(items[2][0]);
                }
                catch (Exception) { }
                //t_bd_item_combsplit表memo字段禁止有值
                string sql = string.Format(@"INSERT INTO dbo.t_bd_item_combsplit (comb_item_no,item_no,item_qty,memo,relation_px) values (@comb_item_no_{0}, @item_no ,@item_qty ,'', @relation_px) ", seq);

                dic.Add(sql, new DbParameter[] {
                    new SqlParameter(string.Format("@comb_item_no_{0}", seq), item_no) { SqlDbType = SqlDbType.VarChar, Size = 40 },
                    new SqlParameter("@item_no", sub_item_no) { SqlDbType = SqlDbType.VarChar, Size = 40} ,
                    new SqlParameter("@item_qty", relation_qty) { SqlDbType = SqlDbType.Decimal},
                    new SqlParameter("@relation_px", relation_px==null?(object)DBNull.Value:relation_px ) {SqlDbType = SqlDbType.Char, Size = 1}
                });
            }
        }

        /// <summary>
        /// Returns "end" for completed, skipped or caught-failure runs, "end" plus a message when
        /// the version gate refuses, and "error" when a WriteData call reports failure. deleteFlag
        /// and notRepairDateItemFalg count as set only when they equal "1".
        /// </summary>
        public string ImportTable(string deleteFlag, string tableNameCn, string tableName, DataTable DataTableFile, string notRepairDateItemFalg, string ProductCode)
        {
            bool isDeleteFlag = deleteFlag == "1";
            bool isNotRepairDateItemFalg = notRepairDateItemFalg == "1";
            _ProductCode = ProductCode;

            // Nothing is imported when Prepare reports false. The block after it sets
            // bi_subitem_isnull_set true when the bi_sub_have_set = '1' query returns null. That
            // stops t_bd_item_info from copying item_no into a blank item_subno.
            bool prepared = Prepare();
            if (!prepared) return "end";
            {
                //判断配置中是否有开启成分分拆必须校验数量是否为空，否则充许相关带入空值
                bi_subitem_isnull_set = GetSingelValue(@"select sys_var_value from  t_sys_system with(nolock) where sys_var_id = 'bi_sub_have_set' and sys_var_value = '1'") == null;
            }

            // XN products older than 20211214 are refused here, before any data is touched.
            _CurrentProductVersion = GetCurrentProductVersion();
            if (Gfunc2.CurrentProductIsXN(_ProductCode) && _CurrentProductVersion < 20211214)
                return "end" + "当前软件版本低于20211214,，无法使用导入工具，请升级产品后重试。";

            Stopwatch sw = new Stopwatch();//计时器(数据导入耗时统计)
            sw.Start();

            // data and DataTableFile are the same object, so renaming also renames the caller's
            // table. The combsplit route later renames it again to the temp table.
            DataTableFile.TableName = tableName;

            DataTable data = DataTableFile;
            data.TableName = tableName;
            int total = 0, success = 0;

            try
            {
                // These two datasets go to dedicated importers and return "end" directly, skipping
                // the completion message and RepairDataRelationship.
                if (tableNameCn == "零钱包")
                {
                    Importvipcoinpurse(tableNameCn, data);//导入零钱包处理方法
                    return "end";
                }
                else if (tableNameCn == "PLUS购买记录")
                {
                    Importrmvipplusflow(tableNameCn, data, isDeleteFlag);//导入PLUS购买记录处理方法
                    return "end";
                }
                WriteUIMessage(string.Format("开始导入：{0}", tableNameCn));

                #region Delete Imported Data

                // Earlier data is deleted only on request, and a failed Delete ends the import
                // before any row is prepared.
                if (isDeleteFlag)//是否删除相同的信息
                {
                    bool deleted = Delete(data.TableName, tableNameCn);

                    if (!deleted)
                    {
                        return "end";
                    }
                }

                #endregion

                //补全默认属性列
                PatchDefaultData(tableNameCn, data);

                //控制写入数据的正确性
                ControlDataBySysParam(tableNameCn, data);

                //验证
                Validation(tableNameCn, data);

                #region Data Insert

                // Combination rows are loaded through a temp table and the pr_import_transferdata
                // procedure instead of WriteData.
                if (data.TableName.ToLower() == "t_bd_item_combsplit")
                {
                    var DestTableName = data.TableName;//表名

                    Dictionary<string, DbParameter[]> sqlDic = new Dictionary<string, DbParameter[]>();

                    #region gernerate sql

                    string tableNameTemp = DataConverter.Core.Common.Gfunc2.GetTempTableName(tableNameCn);//临时表名

                    var srcTable = _dbHelper.Tables.Where(t => t.TableName.Equals(data.TableName, StringComparison.CurrentCultureIgnoreCase))
                        .SingleOrDefault();

                    CheckTempTableSchema(data, tableNameTemp);

                    #region CREATE TABLE

                    // Temp table columns mirror the DataTable. oper_date is datetime, columns
                    // flagged as primary key in the target schema get varchar(100), and the rest
                    // get varchar(MAX_TEXT_LENGTH). ErrorMsg and UUID are skipped in the loop and
                    // appended with fixed types.
                    StringBuilder sb = new StringBuilder();
                    foreach (DataColumn column in data.Columns)
                    {
                        if (column.ColumnName.Equals("ErrorMsg") || column.ColumnName.Equals("UUID")) continue;

                        var dstColumn = srcTable.Columns.Where(c => c.ColumnName.Equals(column.ColumnName, StringComparison.CurrentCultureIgnoreCase))
                            .SingleOrDefault();

                        sb.Append(string.Format("{0} {1},", column.ColumnName,
                            column.ColumnName.Equals("oper_date", StringComparison.CurrentCultureIgnoreCase) ?
                            "datetime" : string.Format("varchar({0})", (dstColumn != null && dstColumn.IsPrimaryKey) ? "100" : MAX_TEXT_LENGTH.ToString())));
                    }

                    sb.Append(string.Format(" {0} NVARCHAR(2000) NULL, UUID UNIQUEIDENTIFIER NOT NULL", "ErrorMsg"));

                    string createSql = sb.ToString();
                    createSql = string.Format("CREATE TABLE {0} ({1})", tableNameTemp, createSql);

                    // The CREATE runs only when the temp table does not exist yet, so an existing
                    // table keeps its current layout.
                    sqlDic.Add(string.Format("if object_id('{0}', 'U') is null begin {1} end", tableNameTemp, createSql), null);
                    _dbHelper.ExecuteNonQuery(sqlDic, 60);

                    // From here on, data carries the temp name, which BulkWriteData uses as its
                    // target and AfterImport as its dispatch key.
                    data.TableName = tableNameTemp;

                    #endregion

                    WriteUIMessage(string.Format("{0}：数据上传中...", tableNameCn));
                    // Rows are sent in batches of 300 with KeepNulls, so null cells stay null
                    // instead of taking column defaults.
                    _dbHelper.BulkWriteData(data, data.Rows.Count, 300, SqlBulkCopyOptions.KeepNulls);


                    CreateIndexOnSrcTable(tableNameTemp, DestTableName);

                    // The batch is identified by the first row's oper_date. An empty table fails
                    // here and lands in the catch below.
                    var batchTime = Convert.ToDateTime(data.Rows[0]["oper_date"]);

                    CheckTempTable(tableNameTemp, batchTime.ToString("yyyy-MM-dd HH:mm:ss"));

                    #endregion

                    #region WRITE DATA

                    WriteUIMessage(string.Format("{0}：数据写入中...", tableNameCn));

                    DbParameter[] pars = new[] {
                new SqlParameter("@srcTable", tableNameTemp){SqlDbType = SqlDbType.VarChar,Size = MAX_TEXT_LENGTH},
                new SqlParameter("@destTable", DestTableName){SqlDbType = SqlDbType.VarChar,Size = MAX_TEXT_LENGTH},
                new SqlParameter("@oper_date", batchTime.ToString("yyyy-MM-dd HH:mm:ss")){SqlDbType = SqlDbType.VarChar,Size = 20},
                new SqlParameter("@msg", string.Empty) {SqlDbType = SqlDbType.NVarChar,Size = MAX_TEXT_LENGTH , Direction= ParameterDirection.InputOutput}
            };

                    // The procedure receives source and target names plus the batch time as text
                    // to the second, the same format the filters in this class compare against.
                    _dbHelper.ExecuteQueryAsSingle("pr_import_transferdata", CommandType.StoredProcedure, pars);

                    // Two counts come back as two rows: first all batch rows, then batch rows with
                    // an empty ErrorMsg. Their difference is reported as failures.
                    var dt = _dbHelper.ExecuteQueryAsDataTable(string.Format("SELECT ISNULL(COUNT(0), 0) FROM dbo.{0} WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = '{1}' UNION ALL SELECT ISNULL(COUNT(0),0) FROM dbo.{0} WHERE ISNULL({2}, '') = '' AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), '/', '-') = '{1}'",
                    tableNameTemp, batchTime.ToString("yyyy-MM-dd HH:mm:ss"), "ErrorMsg"), CommandType.Text);

                    AfterImport(batchTime, data);//导入后处理

                    total = Convert.ToInt32(dt.Rows[0][0]);
                    success = Convert.ToInt32(dt.Rows[1][0]);

                    #endregion
                }
                else if (data.TableName.ToLower() == "t_bd_item_info")
                {
                    var isok = false;
                    // Item data is split into pieces, each written by WriteData as a lower-cased
                    // copy, and the counts accumulate. The first failing piece returns "error"
                    // after earlier pieces have already been written. With no pieces, isok stays
                    // false and the result is also "error".
                    var pieces = SplitDataTable(data, MAX_TEXT_LENGTH);

                    foreach (DataTable d in pieces.Tables)
                    {
                        var dt = d.Copy();
                        dt.TableName = data.TableName.ToLower();

                        var result = WriteData(tableNameCn, dt);

                        dt.Dispose();

                        isok = result.Item1;

                        if (!isok)
                        {
                            return "error";
                        }

                        total += result.Item2;
                        success += result.Item3;
                    }

                    if (!isok)
                    {
                        return "error";
                    }
                }
                else
                {
                    // Other tables are written in one WriteData call, whose tuple gives the
                    // success flag, the total count and the success count.
                    var result = WriteData(tableNameCn, data);

                    if (!result.Item1)
                    {
                        return "error";
                    }

                    total = result.Item2;
                    success = result.Item3;
                }

                sw.Stop();
                // Failures are total minus success. The elapsed time covers everything since the
                // stopwatch started, including delete and validation.
                WriteUIMessage(string.Format("{0} 导入完成。成功：{1}条，失败：{2}条。耗时：{3}毫秒。", tableNameCn, success.ToString(), (total - success).ToString(), sw.ElapsedMilliseconds.ToString()));

                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions are reported with full detail and swallowed, so the caller still gets
                // "end" and RepairDataRelationship still runs.
                WriteUIMessage(string.Format("{0} 导入失败：{1} 将继续导入其它数据。", tableNameCn, ex.ToString()));
            }
            RepairDataRelationship(tableNameCn, isNotRepairDateItemFalg);

            return "end";
        }
    }
}
