/*
 * Prepares a target SQL Server database for a data conversion and builds the branch-number mapping
 * that the conversion relies on. The constructor creates one helper for the source database and
 * one for the target, both from the user's settings. CheckDBConnect probes both helpers, and
 * PrepareTransfer adds a column and creates history tables on the target when they are absent.
 * IniBranchToBranchRef fills the shared static XNVersionConfig.DicBranOri2BranTo. When the
 * target's t_sys_branchconversion_record table already has rows, that mapping is loaded from it;
 * otherwise it is computed from the source branch table by rules chosen from
 * XNVersionConfig.SourceVersionName and written back, so later runs reuse the first result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using DataConverter.Core.Model;
using DataConverter.Core.DBHelper;
using EVMETOR.Core.Data;
using System.Windows.Forms;
using EVMETOR.Core.Data.Schema;
using JalviNo.eShop.CloudVIpService;
using System.Linq.Expressions;

namespace DataConverter.Core.Common
{
    public partial class DBOperater
    {
        /// <summary>
        /// 源数据操作句柄（只读）
        /// </summary>
        public IHelper SourceDBHelper { get; set; }

        /// <summary>
        /// 目标数据操作句柄（读写）
        /// </summary>
        public IHelper TargetDBHelper { get; set; }

        private DataTable DtUpdateSql = null;
        private DataRow[] Rows = null;
        private ITransHelper _transHelper = null;

        /// <summary>
        /// 执行SQLServer命令的超时时间
        /// </summary>
        public int CommandTimeout = 600;

        /// <summary>
        /// Both helpers come from DBFactory, built from the connection strings of the source and
        /// target settings; CheckDBConnect is the place that finds out whether they actually work.
        /// </summary>
        public DBOperater(UserSetting userSetting)
        {
            SourceDBHelper = DBFactory.GetNewDataBaseHelper(userSetting.SourceDB.GetDBConnectString());
            TargetDBHelper = DBFactory.GetNewDataBaseHelper(userSetting.TargetDB.GetDBConnectString());
        }

        /// <summary>
        /// 检查与源数据库和目标数据库的连接状态
        /// </summary>
        /// <param name="userSetting"></param>
        /// <returns></returns>
        public ResponseInfo CheckDBConnect(UserSetting userSetting)
        {
            // The response starts as a success, and only a failing probe below changes it.
            var response = new ResponseInfo() { Success = true, Message = string.Empty };

            try
            {
                // A one-row query against the system object table serves as a connection probe;
                // its result is ignored, and only whether it throws matters.
                SourceDBHelper.ExecuteQueryAsSingle("SELECT top 1 [name] from [sysobjects]", CommandType.Text, null);
            }
            catch (Exception)
            {
                // The exception detail is discarded. The message instead names the IP, port,
                // database and account from the source settings so the user can check them.
                response.Success = false;
                response.Message = string.Format("连接失败，无法打开数据库IP为“{0}”端口为“{1}”所请求的源数据库“{2}”，用户“{3}”登陆失败，请确认网络连接是否畅通，数据库设置是否正确。",
                    userSetting.SourceDB.DBIP, userSetting.SourceDB.DBPort, userSetting.SourceDB.DBName, userSetting.SourceDB.DBAccount);
                // Returning here means the target is never probed while the source is unreachable.
                return response;
            }

            try
            {
                // The same probe runs for the target, and it is reached only after the source
                // probe succeeded.
                TargetDBHelper.ExecuteQueryAsSingle("SELECT top 1 [name] from [sysobjects]", CommandType.Text, null);
            }
            catch (Exception)
            {
                response.Success = false;
                response.Message = string.Format("连接失败，无法打开数据库IP为“{0}”端口为“{1}”所请求的目标数据库“{2}”，用户“{3}”登陆失败，请确认网络连接是否畅通，数据库设置是否正确。",
                  userSetting.TargetDB.DBIP, userSetting.TargetDB.DBPort, userSetting.TargetDB.DBName, userSetting.TargetDB.DBAccount);
                return response;
            }

            return response;
        }

        /// <summary>
        /// 初始化目标数据库
        /// </summary>
        /// <param name="userSetting"></param>
        /// <returns></returns>
        public ResponseInfo InitDB(UserSetting userSetting)
        {
            // Returns a success response with an empty message and does no database work.
            var response = new ResponseInfo() { Success = true, Message = string.Empty };

            return response;
        }

        /// <summary>
        /// Creates the target-side structures the transfer writes into. Every statement is guarded
        /// by an existence check, so calling this again on a prepared database changes nothing. A
        /// table that already exists is kept as it is, even if its columns differ from the
        /// definition here.
        /// </summary>
        public void PrepareTransfer()
        {
            // Adds import_flag varchar(10) to t_bd_base_code only when syscolumns shows the column
            // missing, so a repeated call does not fail on an existing column.
            var alterCodeFlagSql = @"if Not exists(select 1 from syscolumns where object_name(id) = 't_bd_base_code' and name='import_flag') Alter table t_bd_base_code	add  import_flag varchar(10)";
            TargetDBHelper.ExecuteNonQuery(alterCodeFlagSql, CommandType.Text, null);

            // OBJECT_ID with type 'U' finds only user tables. The CREATE runs just when the branch
            // history table is absent, and branch_no serves as its primary key.
            var createbranchhissql = "IF OBJECT_ID('t_bd_branch_info_his', 'U') IS NULL BEGIN CREATE TABLE t_bd_branch_info_his(branch_no VARCHAR(8) NOT NULL PRIMARY KEY, branch_name VARCHAR(30) NOT NULL) END";
            TargetDBHelper.ExecuteNonQuery(createbranchhissql, CommandType.Text, null);

            // Receipt and payment flow history table; flow_id is an identity key, so inserted rows
            // get their numbers from the database.
            var createpayflowalternativetablesql = @"IF OBJECT_ID('t_fm_recpay_flow_his', 'U') IS NULL BEGIN CREATE TABLE [t_fm_recpay_flow_his]
            (
            [flow_id] [numeric] (18, 0) NOT NULL IDENTITY(1, 1) PRIMARY KEY,
            [pay_type] [int] NOT NULL DEFAULT ((1)),
            [voucher_no] [varchar] (18) NULL,
            [trans_no] [char] (2) NULL,
            [coin_no] [varchar] (3) NULL DEFAULT ('RMB'),
            [discount] [numeric] (5, 4) NULL,
            [sheet_amt] [numeric] (16, 4) NULL DEFAULT (0),
            [should_amt] [numeric] (16, 4) NULL DEFAULT (0),
            [already_amt] [numeric] (16, 4) NULL DEFAULT (0),
            [paid_sheetno] [varchar] (18) NULL,
            [tax_amt] [numeric] (16, 4) NULL DEFAULT (0),
            [pay_way] [varchar] (3) NULL,
            [sale_way] [char] (1) NULL DEFAULT ('A'),
            [pay_percent] [numeric] (5, 4) NULL,
            [oper_date] [datetime] NULL,
            [acc_date] [datetime] NULL,
            [pay_date] [datetime] NULL,
            [settle_flag] [char] (1) NULL DEFAULT ('0'),
            [supcust_no] [varchar] (8) NULL,
            [memo] [varchar] (255) NULL,
            [com_flag] [char] (1) DEFAULT ('0'),
            [branch_no] [varchar] (8) NULL,
            [acc_type] [char] (1) NULL,
            [other_amt] [numeric] (16, 4) NULL DEFAULT (0),
            [should_amt2] [numeric] (16, 4) NULL,
            [already_amt2] [numeric] (16, 4) NULL,
            [check_flag] [varchar] (1) NOT NULL DEFAULT ('0'),
            [other3] [varchar] (18) NULL
            ) END";
            TargetDBHelper.ExecuteNonQuery(createpayflowalternativetablesql, CommandType.Text, null);

            // Sale flow history table, keyed by the identity column com_no rather than by flow_no
            // or flow_id.
            var createsaleflowhisesql = @"IF OBJECT_ID('t_rm_saleflow_his', 'U') IS NULL BEGIN 
            CREATE TABLE [t_rm_saleflow_his]
            (
            [com_no] [numeric] (16, 0) NOT NULL IDENTITY(1, 1) PRIMARY KEY,
            [flow_no] [varchar] (20)NOT NULL,
            [flow_id] [numeric] (3, 0) NOT NULL,
            [branch_no] [varchar] (8)NOT NULL,
            [item_no] [varchar] (40)NULL,
            [sale_qnty] [numeric] (16, 4) NULL DEFAULT (0),
            [source_price] [numeric] (16, 4) NULL DEFAULT (0),
            [sale_price] [numeric] (16, 4) NULL DEFAULT (0),
            [discount] [numeric] (8, 4) NULL DEFAULT (0),
            [sale_money] [numeric] (16, 4) NULL DEFAULT (0),
            [sell_way] [char] (1)NULL DEFAULT ('A'),
            [oper_id] [varchar] (6)NULL,
            [sale_man] [varchar] (6)NULL,
            [sale_rate] [numeric] (8, 4) NULL DEFAULT (0),
            [oper_date] [datetime] NULL,
            [shift_no] [varchar] (9)NULL,
            [item_flag] [char] (1)NULL DEFAULT ('0'),
            [spec_flag] [varchar] (10)NULL,
            [pref_amt] [numeric] (16, 4) NULL DEFAULT (0),
            [vip_price] [numeric] (16, 4) NULL,
            [in_price] [numeric] (16, 4) NULL DEFAULT (0),
            [cost_price] [numeric] (16, 4) NULL DEFAULT (0),
            [acc_num] [numeric] (16, 4) NULL,
            [dec_rate] [numeric] (8, 4) NULL,
            [card_id] [varchar] (20)NULL,
            [card_no] [varchar] (20)NULL,
            [pro_id] [int] NULL,
            [com_flag] [char] (1)NULL,
            [memo] [varchar] (40)NULL,
            [plan_no] [varchar] (20)NULL,
            [item_sn] [varchar] (50)NULL,
            [vip_acc] [numeric] (16, 4) NULL DEFAULT (0),
            [item_barcode] [varchar] (40)NULL DEFAULT (''),
            [produce_date] [datetime] NULL,
            [valid_date] [datetime] NULL,
            [item_rate] [numeric] (16, 4) NULL DEFAULT (0),
            [cls_rate] [numeric] (16, 4) NULL DEFAULT (0),
            [brand_rate] [numeric] (16, 4) NULL DEFAULT (0),
            [dpfm_type] [varchar] (40)NULL DEFAULT ('0'),
            [irate_branch] [varchar] (1)NULL DEFAULT ('0'),
            [brate_branch] [varchar] (1)NULL DEFAULT ('0'),
            [crate_branch] [varchar] (1)NULL DEFAULT ('0'),
            [giftcert_no] [varchar] (20)NULL DEFAULT (NULL)
            ) END";

            TargetDBHelper.ExecuteNonQuery(createsaleflowhisesql, CommandType.Text, null);

            // Payment flow history table, also keyed by an identity com_no.
            var createpayflowhisesql = @"IF OBJECT_ID('t_rm_payflow_his', 'U') IS NULL BEGIN CREATE TABLE [t_rm_payflow_his]
            (
            [com_no] [numeric] (16, 0) NOT NULL IDENTITY(1, 1) PRIMARY KEY,
            [flow_no] [varchar] (20)NOT NULL,
            [flow_id] [numeric] (3, 0) NOT NULL,
            [branch_no] [varchar] (8)NOT NULL,
            [sell_way] [char] (1)NOT NULL DEFAULT ('A'),
            [sale_amount] [numeric] (16, 4) NULL DEFAULT (0),
            [pay_way] [varchar] (3)NULL,
            [pay_card] [varchar] (20)NULL,
            [coin_no] [varchar] (3)NOT NULL DEFAULT ('RMB'),
            [coin_rate] [numeric] (10, 4) NULL,
            [pay_amount] [numeric] (16, 4) NULL DEFAULT (0),
            [card_id] [varchar] (20)NULL,
            [card_no] [varchar] (20)NULL,
            [oper_date] [datetime] NULL,
            [oper_id] [varchar] (6)NOT NULL,
            [counter_no] [varchar] (4)NULL,
            [sale_man] [varchar] (6)NULL,
            [cashier_no] [varchar] (4)NULL,
            [memo] [varchar] (40)NULL,
            [voucher_no] [varchar] (30)NULL,
            [shift_no] [varchar] (9)NULL,
            [pay_flag] [char] (1)NULL DEFAULT ('0'),
            [com_flag] [char] (1)NULL DEFAULT ('0'),
            [upcert_flag] [char] (1)NULL DEFAULT ('1')
            ) END";

            TargetDBHelper.ExecuteNonQuery(createpayflowhisesql, CommandType.Text, null);

            // Account list history table with an identity flow_id, created only if missing.
            var createvipacclisthisesql = @"IF OBJECT_ID('t_rm_vip_acclist_his', 'U') IS NULL BEGIN CREATE TABLE [t_rm_vip_acclist_his]
            (
            [flow_id] [numeric] (18, 0) NOT NULL IDENTITY(1, 1) PRIMARY KEY,
            [card_id] [varchar] (20)NULL,
            [card_no] [varchar] (20)NULL,
            [card_type] [varchar] (2)NULL,
            [branch_no] [varchar] (10)NULL,
            [flow_no] [varchar] (20)NULL,
            [new_cardno] [varchar] (20)NULL,
            [db_flag] [smallint] NOT NULL DEFAULT (0),
            [acc_num] [numeric] (10, 2) NULL DEFAULT (0),
            [remain_acc] [numeric] (16, 2) NULL,
            [oper_des] [nvarchar] (100)NULL,
            [oper_type] [char] (1)NULL,
            [oper_id] [varchar] (6)NULL,
            [ope_date] [datetime] NULL,
            [memo] [nvarchar] (100)NULL,
            [vip_acc] [numeric] (16, 4) NULL DEFAULT (0),
            [sale_amount] [numeric] (16, 4) NULL DEFAULT (0),
            [child_saleamt] [numeric] (16, 4) NULL DEFAULT (0)
            ) END";

            TargetDBHelper.ExecuteNonQuery(createvipacclisthisesql, CommandType.Text, null);

            // Save list history table with an identity flow_id, created only if missing.
            var createvipsavelisthisesql = @"IF OBJECT_ID('t_rm_vip_savelist_his', 'U') IS NULL BEGIN CREATE TABLE [t_rm_vip_savelist_his]
            (
            [flow_id] [numeric] (18, 0) NOT NULL IDENTITY(1, 1) PRIMARY KEY,
            [card_id] [varchar] (20)NULL,
            [card_no] [varchar] (20)NULL,
            [card_type] [varchar] (2)NULL,
            [branch_no] [varchar] (10)NULL,
            [flow_no] [varchar] (20)NULL,
            [new_cardno] [varchar] (20)NULL,
            [db_flag] [smallint] NOT NULL DEFAULT (0),
            [consum_amt] [numeric] (16, 4) NULL DEFAULT (0),
            [remain_amt] [numeric] (16, 2) NULL DEFAULT (0),
            [oper_des] [varchar] (60)NULL,
            [oper_type] [char] (1)NULL,
            [oper_id] [varchar] (6)NULL,
            [ope_date] [datetime] NULL,
            [memo] [nvarchar] (100)NULL,
            [sale_qty] [numeric] (16, 4) NULL DEFAULT (0),
            [item_no] [varchar] (20)NULL,
            [real_amt] [numeric] (16, 4) NULL DEFAULT (0),
            [com_flag] [char] (1)NULL DEFAULT ('0'),
            [pay_num] [numeric] (3, 0) NULL DEFAULT (0)
            )  END";

            TargetDBHelper.ExecuteNonQuery(createvipsavelisthisesql, CommandType.Text, null);
        }

        /// <summary>
        /// Builds XNVersionConfig.DicBranOri2BranTo, which maps each source branch number to the
        /// target branch number plus "dmc" plus the target trade type. For example, "001002" maps
        /// to "1002dmc3".
        /// </summary>
        public void IniBranchToBranchRef()
        {
            //判断对照表是否已经存在
            var datatable = TargetDBHelper.ExecuteQueryAsDataTable("select Source_branchno,Now_branchno,trade_type from t_sys_branchconversion_record with(nolock)", CommandType.Text, null);
            //源门店 -> 目标门店dmc经营类型
            XNVersionConfig.DicBranOri2BranTo = new Dictionary<string, string>();
            if (datatable.Rows.Count > 0)
            {
                foreach (DataRow row in datatable.Rows)
                {
                    XNVersionConfig.DicBranOri2BranTo[row["Source_branchno"].ToString().Trim()] = row["Now_branchno"].ToString().Trim() + "dmc" + row["trade_type"].ToString().Trim();
                }
                return;
            }

            var sqlbuilder = new StringBuilder();
            var index = 0;
            // One timestamp is taken for the whole run, so every inserted record shares the same
            // Oper_date.
            var operDate = DateTime.Now;
            // Each key is the SQL text of one insert. The keys stay distinct because every
            // statement carries its own index suffix.
            var insertparameterdic = new Dictionary<string, DbParameter[]>();
            //读取源数据
            datatable = new DataTable();
            datatable = SourceDBHelper.ExecuteQueryAsDataTable("select branch_no,branch_name,trade_type from t_bd_branch_info ", CommandType.Text, null);
            var branchnocontian = new Dictionary<string, string>();
            foreach (DataRow row in datatable.Rows)
            {
                var sourcebranchno = row["branch_no"].ToString().Trim();
                // The target number defaults to the source number. When the version name contains
                // "eshop" in any case, no branch below applies, so the number and trade type pass
                // through unchanged.
                var tobebranchno = sourcebranchno;

                var branchname = row["branch_name"].ToString().Trim();
                var tradetype = row["trade_type"].ToString();
                if (branchnocontian.ContainsKey(sourcebranchno)) { continue; }
                // For the first version marker, a three-character number gets a trailing zero, and
                // every such number except "000" becomes trade type 3. For example, "123" becomes
                // "1230".
                if (XNVersionConfig.SourceVersionName.Contains("专卖"))
                {
                    if (sourcebranchno.Trim().Length == 3)
                    {
                        if (sourcebranchno.Trim() != "000")
                        {
                            tradetype = "3";
                        }
                        tobebranchno = sourcebranchno.Trim().PadRight(4, '0');
                    }
                    else
                    {
                        // Numbers that are neither three nor six characters long are dropped
                        // entirely. They get no record row and no mapping entry.
                        if (row["branch_no"].ToString().Trim().Length != 6) { continue; }
                        // For six-character numbers that are not trade type 5, the target keeps
                        // the third character plus the last three. For example, "001002" becomes
                        // "1"+"002" = "1002". Trade type 5 keeps all six characters.
                        if (row["trade_type"].ToString().Trim() != "5")
                        {
                            var n1 = sourcebranchno.Substring(0, 1);
                            var n2 = sourcebranchno.Substring(1, 1);
                            var n3 = sourcebranchno.Substring(2, 1);
                            var n4 = sourcebranchno.Substring(sourcebranchno.Length - 3, 3);
                            tobebranchno = n3 + n4;
                        }
                    }
                    //专卖特殊情况
                    if (tradetype.Trim() == "7")
                    {
                        // The source trade types 7 and 6 become 3, and 4 becomes 8. These remaps
                        // run after the length rules.
                        tradetype = "3";
                    }
                    if (tradetype.Trim() == "6")
                    {
                        tradetype = "3";
                    }
                    if (tradetype.Trim() == "4")
                    {
                        tradetype = "8";
                    }
                }
                else if (XNVersionConfig.SourceVersionName.Contains("孕婴童专业版"))
                {
                    // This marker uses the same number rules as the first one but leaves the trade
                    // type as read.
                    if (sourcebranchno.Trim().Length == 3)
                    {
                        tobebranchno = sourcebranchno.Trim().PadRight(4, '0');
                    }
                    else
                    {
                        if (row["branch_no"].ToString().Trim().Length != 6) { continue; }
                        if (row["trade_type"].ToString().Trim() != "5")
                        {
                            var n1 = sourcebranchno.Substring(0, 1);
                            var n2 = sourcebranchno.Substring(1, 1);
                            var n3 = sourcebranchno.Substring(2, 1);
                            var n4 = sourcebranchno.Substring(sourcebranchno.Length - 3, 3);
                            tobebranchno = n3 + n4;
                        }
                    }
                }
                else if (XNVersionConfig.SourceVersionName.Contains("孕婴童") || XNVersionConfig.SourceVersionName.Contains("爱贝"))
                {
                    // Either of these two markers gets the same number rules as the previous
                    // branch, again without any trade type remap.
                    if (sourcebranchno.Trim().Length == 3)
                    {
                        tobebranchno = sourcebranchno.Trim().PadRight(4, '0');
                    }
                    else
                    {
                        if (row["branch_no"].ToString().Trim().Length != 6) { continue; }
                        if (row["trade_type"].ToString().Trim() != "5")
                        {
                            var n1 = sourcebranchno.Substring(0, 1);
                            var n2 = sourcebranchno.Substring(1, 1);
                            var n3 = sourcebranchno.Substring(2, 1);
                            var n4 = sourcebranchno.Substring(sourcebranchno.Length - 3, 3);
                            tobebranchno = n3 + n4;
                        }
                    }
                }
                else if (XNVersionConfig.SourceVersionName.Contains("商云"))
                {
                    // A number shorter than four characters is left-padded to four, so "12"
                    // becomes "0012". Longer numbers are padded to six, so "12345" becomes
                    // "012345", and their type is set to 5. The checks below test the row's
                    // original trade type and can overwrite that 5.
                    if (sourcebranchno.Length < 4)
                    {
                        tobebranchno = sourcebranchno.PadLeft(4, '0');
                    }
                    else
                    {
                        if (sourcebranchno.Length < 6) { tobebranchno = sourcebranchno.PadLeft(6, '0'); }
                        tradetype = "5";
                    }
                    //判断仓库
                    if (tobebranchno == "0000")
                    {
                        // A target of "0000" becomes type 0. Otherwise an original type 8 becomes
                        // 1, and any original type outside 0,1,2,3,8 becomes 3. For example, "7"
                        // with original type 5 ends as "0007" with type 3.
                        tradetype = "0";
                    }
                    else if (row["trade_type"].ToString().Trim() == "8")
                    {
                        tradetype = "1";
                    }
                    else if (Array.IndexOf("0,1,2,3,8".Split(','), row["trade_type"].ToString().Trim()) < 0)
                    {
                        tradetype = "3";
                    }
                }
                else if (XNVersionConfig.SourceVersionName.Contains("商锐") || XNVersionConfig.SourceVersionName.Contains("商慧7"))
                {
                    // The number rules match the previous branch. Afterwards the current type is
                    // remapped: 0, 1 and 4 become 3, 2 becomes 8, and 3 becomes 2. A six-character
                    // number set to 5 keeps type 5.
                    if (sourcebranchno.Length < 4)
                    {
                        tobebranchno = sourcebranchno.PadLeft(4, '0');
                    }
                    else
                    {
                        if (sourcebranchno.Length < 6) { tobebranchno = sourcebranchno.PadLeft(6, '0'); }
                        tradetype = "5";
                    }
                    //判断仓库
                    if (tradetype != null && (tradetype.Trim() == "0" || tradetype.Trim() == "1" || tradetype.Trim() == "4"))
                    {
                        tradetype = "3";
                    }
                    else if (tradetype != null && tradetype.Trim() == "2")
                    {
                        tradetype = "8";
                    }
                    else if (tradetype != null && tradetype == "3")
                    {
                        tradetype = "2";
                    }
                }
                else if (XNVersionConfig.SourceVersionName.Contains("便利店8") || XNVersionConfig.SourceVersionName.Contains("e店通10"))
                {
                    // Only exactly three characters get padded to four. A shorter number such as
                    // "12" falls to the else branch and becomes "000012" with type 5.
                    if (sourcebranchno.Length == 3)
                    {
                        tobebranchno = sourcebranchno.PadLeft(4, '0');
                    }
                    else
                    {
                        if (sourcebranchno.Length < 6) { tobebranchno = sourcebranchno.PadLeft(6, '0'); }
                        tradetype = "5";
                    }
                    //判断仓库
                    if (tradetype != null && tradetype.Trim() == "0")
                    {
                        // Type 0 becomes 3 and type 2 becomes 8; any other type, including the 5
                        // set above, is kept.
                        tradetype = "3";
                    }
                    else if (tradetype != null && tradetype.Trim() == "2")
                    {
                        tradetype = "8";
                    }
                }
                else if (XNVersionConfig.SourceVersionName.Contains("商业之星7"))
                {
                    // The rules match the two-level padding above, but on trimmed text. The type
                    // is then remapped the same way: 0, 1 and 4 become 3, 2 becomes 8, and 3
                    // becomes 2.
                    if (sourcebranchno.Length < 4)
                    {
                        tobebranchno = sourcebranchno.Trim().PadLeft(4, '0');
                    }
                    else
                    {
                        if (sourcebranchno.Trim().Length < 6) { tobebranchno = sourcebranchno.Trim().PadLeft(6, '0'); }
                        tradetype = "5";
                    }
                    //判断仓库
                    if (tradetype != null && (tradetype.Trim() == "0" || tradetype.Trim() == "1" || tradetype.Trim() == "4"))
                    {
                        tradetype = "3";
                    }
                    else if (tradetype != null && tradetype.Trim() == "2")
                    {
                        tradetype = "8";
                    }
                    else if (tradetype != null && tradetype.Trim() == "3")
                    {
                        tradetype = "2";
                    }
                }
                else if (XNVersionConfig.SourceVersionName.Contains("称心3") || XNVersionConfig.SourceVersionName.Contains("称心8"))
                {
                    // A three-character number is padded to four. A six-character number keeps
                    // characters three to six, so "010005" becomes "0005". Other lengths pass
                    // through unchanged.
                    if (sourcebranchno.Length == 3)
                    {
                        tobebranchno = sourcebranchno.Trim().PadLeft(4, '0');
                    }
                    else if (sourcebranchno.Trim().Length == 6 && !sourcebranchno.Trim().Equals("000001"))//电商仓库要保留
                    {
                        tobebranchno = sourcebranchno.Trim().Substring(2, 4);
                    }

                    //判断仓库
                    if (tradetype != null && tradetype.Trim() == "6")
                    {
                        // Type 6 becomes 3 and type 4 becomes 8; the type is never forced to 5 in
                        // this branch.
                        tradetype = "3";
                    }
                    else if (tradetype != null && tradetype.Trim() == "4")
                    {
                        tradetype = "8";
                    }
                }
                else if (!XNVersionConfig.SourceVersionName.ToLower().Contains("eshop"))
                {

                    // This fallback covers every version name not matched above that lacks
                    // "eshop". Up to four characters are padded to four, so "1" becomes "0001".
                    // Five characters are padded to six, so "12345" becomes "012345". Anything
                    // longer than four characters gets type 5.
                    if (sourcebranchno.Length <= 4)
                    {
                        tobebranchno = sourcebranchno.PadLeft(4, '0');
                    }
                    else
                    {
                        if (sourcebranchno.Length < 6)
                        {
                            tobebranchno = sourcebranchno.PadLeft(6, '0');
                        }
                        tradetype = "5";
                    }
                    //判断仓库
                    if (tobebranchno == "0000")
                    {
                        // "0000" becomes type 0. Otherwise any original type outside 1,4,5,6,7
                        // becomes 3, which also replaces the 5 set above. For example, "123456"
                        // with original type 2 ends with type 3.
                        tradetype = "0";
                    }
                    else if (Array.IndexOf("1,4,5,6,7".Split(','), row["trade_type"].ToString().Trim()) < 0)
                    {
                        tradetype = "3";
                    }
                }
                // Parameter names carry the index so that statements run together do not collide.
                // @Oper_date is the single name shared by all of them.
                var insertsql = string.Format(@"insert into t_sys_branchconversion_record(Source_branchno,Now_branchno,branch_name,trade_type,Oper_date,Memo) values (@Source_branchno_{0},  @Now_branchno_{0} , @branch_name_{0},@trade_type_{0} , @Oper_date,  @Memo_{0})", index);

                // The branch name is written both as branch_name and as Memo. All the text values
                // go in as VarChar.
                insertparameterdic.Add(insertsql, new DbParameter[] {
                    new System.Data.SqlClient.SqlParameter(string.Format("@Source_branchno_{0}", index),sourcebranchno){ SqlDbType = System.Data.SqlDbType.VarChar,Size=40 },
                    new System.Data.SqlClient.SqlParameter(string.Format("@Now_branchno_{0}", index),tobebranchno){ SqlDbType = System.Data.SqlDbType.VarChar,Size=40 },
                    new System.Data.SqlClient.SqlParameter(string.Format("@branch_name_{0}", index),branchname){ SqlDbType = System.Data.SqlDbType.VarChar,Size=40 },
                    new System.Data.SqlClient.SqlParameter(string.Format("@trade_type_{0}", index),tradetype){ SqlDbType = System.Data.SqlDbType.VarChar,Size=40 },
                    new System.Data.SqlClient.SqlParameter("@Oper_date",operDate){ SqlDbType = System.Data.SqlDbType.DateTime},
                    new System.Data.SqlClient.SqlParameter(string.Format("@Memo_{0}", index),branchname){ SqlDbType = System.Data.SqlDbType.VarChar,Size=100 }
                });

                // The index advances only for rows that produced an insert; skipped rows use no
                // number.
                index++;
                branchnocontian.Add(sourcebranchno, tobebranchno);
                XNVersionConfig.DicBranOri2BranTo[sourcebranchno] = tobebranchno + "dmc" + tradetype.Trim();
            }

            var messagebox = string.Empty;
            // When the source yields no usable rows, nothing is written and the mapping stays
            // empty.
            if (insertparameterdic.Count > 0)
            {
                try
                {
                    TargetDBHelper.ExecuteNonQuery(insertparameterdic, 60);
                }
                catch (Exception ex)
                {
                    // The failure is shown in a message box and not rethrown, so the caller
                    // continues with the in-memory mapping. If the record table stays empty, the
                    // next call computes the mapping again.
                    System.Windows.Forms.MessageBox.Show("处理门店对照表失败！" + ex.Message);
                }
            }
        }
    }
}
