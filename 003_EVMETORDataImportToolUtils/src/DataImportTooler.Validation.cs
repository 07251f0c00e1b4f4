/*
 * Checks and normalises a DataTable of imported rows before it is saved, writing any problem for a
 * row into that row's ErrorMsg column rather than throwing. Validation walks every row and column:
 * it first runs the per-table clean-up in CorrectErrorData, then checks the value against the
 * target table's schema, then applies rules chosen by the import type name. For some types it
 * looks rows up in the database through _dbHelper. For member data under the
 * Gfunc2.CurrentProductIsXN product it also builds one MemberDetailedInfoDTO per row and uploads
 * them in a single batch after the loop, writing upload failures back to the matching rows.
 */
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Schema;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DataConverter.Core.Common;
using JalviNo.eShop.CloudVIpService;
using DataColumn = System.Data.DataColumn;

namespace EVMETOR.DataImportTool.Utils
{
    public partial class DataImportTooler : IDisposable
    {
        /// <summary>
        /// The caller must supply a table that already has an ErrorMsg column, because every check
        /// reads and writes it. Messages are joined with a prefix of the earlier text, so one row
        /// can collect several column errors. Some later type rules overwrite ErrorMsg instead, and
        /// some act only when it is still empty.
        /// </summary>
        private void Validation(string typeName, DataTable dt)
        {
            WriteUIMessage(string.Format("{0}：数据验证中...", typeName));

            // SingleOrDefault throws if two schema tables match the name ignoring case. If none
            // matches, the method returns without validating anything and only reports that on the
            // UI.
            var schema = _dbHelper.Tables.Where(t => t.TableName.Equals(dt.TableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            if (schema == null)
            {
                WriteUIMessage(string.Format("{0}：数据验证退出：找不到目标表的构架信息。", typeName));
                return;
            }

            // Filled only on the member-data branch inside the row loop, and sent in one batch
            // after every row has been checked.
            List<JalviNo.eShop.CloudVIpService.MemberDetailedInfoDTO> vipInfos = new List<JalviNo.eShop.CloudVIpService.MemberDetailedInfoDTO>();

            // For this product, the shared static dictionaries on Gfunc2 are replaced with empty
            // ones at the start of each validation, so entries from an earlier run are not reused.
            if (Gfunc2.CurrentProductIsXN(_ProductCode))
            {
                Gfunc2.dictEncMobile = new Dictionary<string, string>();
                Gfunc2.dictEncAmt = new Dictionary<string, string>();
            }

            // Stays an empty table unless the type is baby info. The brand check later treats an
            // empty table as "no valid brands".
            var tableofDiaper = new DataTable();

            // Splitting a string with no comma gives a one-item array, so this is a plain equality
            // test on typeName.
            if ("宝宝信息".Split(',').Contains(typeName))
            {
                tableofDiaper = _dbHelper.ExecuteQueryAsDataTable("select * from t_bd_item_brand with(nolock)");
            }

            // Outer loop is per row. The inner column loop does the clean-up and schema checks,
            // and the type-specific rules after it see the already-trimmed values.
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    //供应商数据的详细验证
                    if (typeName.Contains("供应商数据") && dc.ColumnName == "sale_way")
                    {
                        // The trailing comma makes the split produce an empty entry, so an empty
                        // sale_way passes along with A, B, C and F.
                        var validate = "A,B,C,F,";
                        if (!validate.Split(',').Contains(row["sale_way"].ToString()))
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]为必须是A（购销）  B（代销)  C(联营) F(扣率代销)或空。", row["ErrorMsg"].ToString(), dc.ColumnName);
                        }
                    }

                    // Runs before the schema checks so that trimming and defaults (for example an
                    // empty price_option becoming "3") are in place before the required-field and
                    // format tests look at the value.
                    CorrectErrorData(row, dc, schema);
                    // Columns in the imported table that have no schema column, such as ErrorMsg
                    // itself, skip every schema check.
                    var column = schema.Columns.Where(c => c.ColumnName.Equals(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                    if (column != null)
                    {
                        // Whitespace-only keys count as empty here, even though CorrectErrorData
                        // has already trimmed them.
                        if (column.IsPrimaryKey == true && (String.IsNullOrWhiteSpace(row[dc].ToString())))
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：主键列不能为空。", row["ErrorMsg"].ToString(), dc.ColumnName);
                        }

                        // Only letters and digits are allowed in string keys; for example "A-01"
                        // fails because of the hyphen. An empty key passes this pattern and is
                        // caught only by the empty-key check above.
                        if (column.IsPrimaryKey == true && column.CSharpType.Equals("string"))
                        {
                            Regex reg = new Regex("^[0-9a-zA-Z]*$");
                            if (!reg.IsMatch(row[dc].ToString()))
                            {
                                row["ErrorMsg"] = string.Format("{0} 错误数据：主键存在非法字符。", row["ErrorMsg"].ToString());
                            }
                        }

                        // A value is required only when the column is not a key, not nullable and
                        // has no database default.
                        if (column.IsPrimaryKey == false && column.IsNullable == false && string.IsNullOrEmpty(column.DefaultValue) && string.IsNullOrWhiteSpace(row[dc].ToString()))
                        {
                            // Card numbers in the tender luggage table are exempt:
                            // CorrectErrorData has already turned an empty card_no into two
                            // spaces, which the whitespace test here would otherwise reject.
                            if (!(schema.TableName == "t_rm_tend_luggage_info" && column.ColumnName == "card_no"))
                            {
                                row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]为必填项。", row["ErrorMsg"].ToString(), dc.ColumnName);
                            }
                        }

                        //字符长度验证
                        if (column.CSharpType.Equals("string", StringComparison.CurrentCultureIgnoreCase) && row[dc].ToString().Length > column.Precision)
                        {
                            // Length is compared with the schema Precision; for example, with
                            // Precision 20 a 25-character value is reported.
                            row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]最大长度不能超过：{2}。", row["ErrorMsg"].ToString(), dc.ColumnName, column.Precision.ToString());
                        }

                        //数据类型匹配验证

                        if (column.CSharpType.IndexOf("datetime", StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
                        {
                            // An invalid date in a nullable column is cleared to DBNull instead of
                            // being reported, so the row can still be saved.
                            if (column.IsNullable)
                            {
                                row[dc] = DBNull.Value;
                            }
                            else
                            {
                                row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]不是正确的日期格式。", row["ErrorMsg"].ToString(), dc.ColumnName);
                            }
                        }

                        // Same rule as for dates: nullable numeric columns that fail the decimal
                        // test become DBNull, and non-nullable ones get an error.
                        if (numberTypes.Contains(column.CSharpType.ToLower()) && !row[dc].ToString().IsDecimal(true))
                        {
                            if (column.IsNullable)
                            {
                                row[dc] = DBNull.Value;
                            }
                            else
                            {
                                row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]不是正确的数字格式。", row["ErrorMsg"].ToString(), dc.ColumnName);
                            }
                        }

                        // Further per-column error checking, keyed by the table name rather than
                        // the import type.
                        CheckDataError(row, dc, dt.TableName);
                    }
                }

                //云平台：客户供应商范围验证
                if (typeName == "新品商品数据")
                {
                    //供应商
                    string supcust_no = Convert.ToString(row["main_supcust"]).Trim();

                    // Checks that the main supplier exists as a supplier (supcust_flag 'S'); the
                    // value is passed as a parameter rather than built into the SQL text.
                    string sql_supcust_exit = @"SELECT 1 FROM dbo.t_bd_supcust_info WHERE   supcust_flag='S' AND  supcust_no = @supcust_no ";
                    var TableofSupcust = _dbHelper.ExecuteQueryAsDataTable(sql_supcust_exit, CommandType.Text, new DbParameter[] { new SqlParameter("@supcust_no", supcust_no) });
                    var rowCount = TableofSupcust.Rows.Count;
                    // Only the first problem is reported: a missing supplier is recorded only when
                    // the row has no error yet, and it replaces the empty message.
                    if (rowCount <= 0 && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        row["ErrorMsg"] = $@"main_supcust 错误数据：供应商[{supcust_no}]在数据库中不存在。";
                    }
                }

                //云平台： 寄存单校验
                if (typeName == "寄存数据")
                {
                    //门店编码
                    string branch_no = Convert.ToString(row["branch_no"]).Trim();
                    // The store code must be exactly 6 characters after trimming; only then is the
                    // database asked whether a branch with trade_type 5 has that code.
                    if (branch_no.Length != 6)
                    {
                        row["ErrorMsg"] += "异常数据：门店编码必须是6位!";
                    }
                    else
                    {
                        var dbBranchTable = _dbHelper.ExecuteQueryAsDataTable(@"select 1 from t_bd_branch_info with(nolock) where branch_no = @branch_no and trade_type =5", CommandType.Text, new DbParameter[] { new SqlParameter("@branch_no", branch_no) });

                        var rowCount = dbBranchTable.Rows.Count;
                        if (rowCount <= 0 && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                        {
                            row["ErrorMsg"] = $@"branch_no 错误数据：[{branch_no}]在数据库中不存在。";
                        }
                    }
                }

                //专项储值客户
                if (typeName == "专项储值会员")//会员id不能为中文字符
                {
                    // For both stored-value member types a row that already has an error is
                    // skipped with continue, so the Chinese-character check runs only on rows that
                    // are otherwise valid.
                    if (!string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        continue;
                    }
                    if (IsHasChinese(row["card_id"].ToString()))
                    {
                        row["ErrorMsg"] = $@"异常数据：会员id[{row["card_id"].ToString()}]不能为中文字符";
                        continue;
                    }
                }

                //专项储值 流水
                if (typeName == "专项储值流水")//会员id不能为中文字符
                {
                    if (!string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        continue;
                    }
                    if (IsHasChinese(row["card_id"].ToString()))
                    {
                        row["ErrorMsg"] = $@"异常数据：会员id[{row["card_id"].ToString()}]不能为中文字符";
                        continue;
                    }
                }

                //商品数据验证
                if (typeName == "商品数据" || typeName == "新品商品数据")
                {
                    // All four flags must be exactly the text "0" or "1"; the first flag that
                    // fails replaces ErrorMsg, and continue skips the rest of this row's checks.
                    if (!string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        continue;
                    }

                    //前台打折    1-允许 0-不允许
                    string val = row["en_dis"].ToString();
                    if (val != "0" && val != "1")
                    {
                        row["ErrorMsg"] = $@"异常数据：前台打折[{val}]取值必须是0或者1";
                        continue;
                    }

                    //前台议价    1-允许 0-不允许
                    val = row["change_price"].ToString();
                    if (val != "0" && val != "1")
                    {
                        row["ErrorMsg"] = $@"异常数据：前台议价[{val}]取值必须是0或者1";
                        continue;
                    }

                    //前台赠送    1-允许 0-不允许
                    val = row["en_gift"].ToString();
                    if (val != "0" && val != "1")
                    {
                        row["ErrorMsg"] = $@"异常数据：前台赠送[{val}]取值必须是0或者1";
                        continue;
                    }

                    //分店变价    1允许0不允许
                    val = row["branch_price"].ToString();
                    if (val != "0" && val != "1")
                    {
                        row["ErrorMsg"] = $@"异常数据：分店变价[{val}]取值必须是0或者1";
                        continue;
                    }
                }

                //会员数据
                if (Gfunc2.CurrentProductIsXN(_ProductCode) && _CurrentProductVersion >= 20211214 && typeName == "会员数据")
                {
                    //接口模式
                    MemberDetailedInfoDTO vipinfo = new MemberDetailedInfoDTO();
                    #region 填充数据
                    // Every row of this type is converted, whether or not it already has an error;
                    // the mobile number fills telephone, memberMobile and memberAccount.
                    string telephone = SIString.TryStr(row["mobile"]);
                    vipinfo.accountScore = SIString.TryDec(row["now_acc_num"]);
                    // The balance is scaled by 100 and truncated to a whole number, so
                    // residual_amt 12.34 becomes 1234; realAmount gets the same value.
                    vipinfo.accountBalance = (long)(SIString.TryDec(row["residual_amt"]) * 100);
                    vipinfo.realAmount = vipinfo.accountBalance;
                    vipinfo.bindRealCard = 0;
                    vipinfo.birthFlag = 1;
                    vipinfo.branchNo = SIString.TryStr(row["branch_no"]);
                    vipinfo.cardFaceNo = SIString.TryStr(row["card_no"]).Trim();
                    vipinfo.cardNo = SIString.TryStr(row["card_id"]).Trim();
                    vipinfo.certNo = SIString.TryStr(row["social_id"]).Trim();
                    vipinfo.createdBy = SIString.TryStr(row["oper_id"]);
                    // Each date column is read as a DateTime, turned into a timestamp by
                    // Tools.GetTimeStamp and stored as a long; oper_date feeds operateDate,
                    // createdTime and issuedDate.
                    vipinfo.endDate = SIString.TryLong(JalviNo.eShop.CloudVIpService.Tools.GetTimeStamp(SIString.TryDateTime(row["sav_end_date"])));
                    vipinfo.startDate = SIString.TryLong(JalviNo.eShop.CloudVIpService.Tools.GetTimeStamp(SIString.TryDateTime(row["sav_start_date"])));
                    vipinfo.status = 1;
                    vipinfo.telephone = telephone;
                    vipinfo.memberMobile = telephone;
                    vipinfo.memberName = SIString.TryStr(row["vip_name"]);
                    // Only the exact value "女" (female) maps to 1; any other text, including
                    // empty, maps to 2.
                    vipinfo.memberSex = SIString.TryStr(row["vip_sex"]) == "女" ? 1 : 2;
                    vipinfo.operateDate = SIString.TryLong(JalviNo.eShop.CloudVIpService.Tools.GetTimeStamp(SIString.TryDateTime(row["oper_date"])));

                    vipinfo.levelNo = SIString.TryStr(row["card_type"]).Trim();
                    vipinfo.limitQuantity = 99999;
                    vipinfo.createdTime = SIString.TryLong(JalviNo.eShop.CloudVIpService.Tools.GetTimeStamp(SIString.TryDateTime(row["oper_date"])));
                    vipinfo.issuedDate = SIString.TryLong(JalviNo.eShop.CloudVIpService.Tools.GetTimeStamp(SIString.TryDateTime(row["oper_date"])));
                    // An empty phone number leaves memberAccount null instead of an empty string.
                    vipinfo.memberAccount = string.IsNullOrEmpty(vipinfo.telephone) ? null : vipinfo.telephone;
                    vipinfo.memberBirthday = SIString.TryLong(JalviNo.eShop.CloudVIpService.Tools.GetTimeStamp(SIString.TryDateTime(row["birthday"])));
                    vipinfo.salt = "";
                    #endregion
                    vipInfos.Add(vipinfo);
                }
                if (typeName == "礼券")
                {
                    string branch_no = Convert.ToString(row["send_branch"]).Trim();
                    // The issuing store code must be exactly 4 characters, unlike the 6 required
                    // for consignment data, and it is checked against all branches without a
                    // trade_type filter.
                    if (branch_no.Length != 4)
                    {
                        row["ErrorMsg"] += "异常数据：发起门店编码必须是4位!";
                    }
                    else
                    {
                        var dbBranchTable = _dbHelper.ExecuteQueryAsDataTable(@"select 1 from t_bd_branch_info with(nolock) where branch_no = @branch_no", CommandType.Text, new DbParameter[] { new SqlParameter("@branch_no", branch_no) });

                        var rowCount = dbBranchTable.Rows.Count;
                        if (rowCount <= 0 && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                        {
                            row["ErrorMsg"] = $@"branch_no ：[{branch_no}]在数据库中不存在。";
                        }
                    }

                    //代金券 0 定向券 3
                    if (SIString.TryDec(row["gift_type"]) != 0 && SIString.TryDec(row["gift_type"]) != 3)
                    {
                        // This assignment replaces any earlier message for the row; TryDec is
                        // called twice on the same value, once for each allowed type, 0 and 3.
                        row["ErrorMsg"] = $@"异常数据：券类别必须是0(代金券)或3（ 定向券）";
                    }
                    //券是否在有效期内 不然询会失败 
                    string cret_code = row["cert_code"].ToString();
                    // A coupon is accepted only if today lies between begin_date and end_date,
                    // where a null bound counts as today and so leaves that side open, and only if
                    // its type is '0' or '3'.
                    DataTable dt_cert = _dbHelper.ExecuteQueryAsDataTable(@"select * from t_rm_giftcert_baseinfo where GETDATE() between  isnull(begin_date,getdate()) and ISNULL(end_date,GETDATE()) and  (cert_type = '0' or cert_type = '3') and cert_code = @cert_code", CommandType.Text, new DbParameter[] { new SqlParameter("@cert_code", cret_code) });

                    if (dt_cert.Rows.Count <= 0 && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        row["ErrorMsg"] = $@"cert_code ：[{cret_code}]券类别不符合要求，必须是在有效期内的代金券。";
                    }
                }

                //宝宝信息 规则验证
                if (typeName == "宝宝信息")
                {
                    var sValue = Convert.ToString(row["birth_flag"]).Trim();
                    // birth_flag must be "是" (yes) or "否" (no); a valid value is rewritten in
                    // place to "1" or "0" so the saved value is numeric text.
                    if (String.IsNullOrEmpty(sValue) || !"是,否".Split(',').Contains(sValue))
                    {
                        row["ErrorMsg"] += "异常数据：【宝宝是否出生】必须是 是或否!";
                    }
                    else
                    {
                        row["birth_flag"] = sValue == "是" ? "1" : "0"; //统一是否出生字段的值
                    }

                    sValue = Convert.ToString(row["baby_sex"]).Trim();
                    if (String.IsNullOrEmpty(sValue) || !"男,女".Split(',').Contains(sValue))
                    {
                        row["ErrorMsg"] += "异常数据：【宝宝性别】必须是 男或女!";
                    }
                    else
                    {
                        // Sex is stored as "F" for "女" (female) and "M" for "男" (male); any other
                        // value leaves the cell unchanged and adds an error.
                        row["baby_sex"] = sValue == "女" ? "F" : "M"; //统一性别的值（保存的是 M或F）
                    }

                    //预产期
                    sValue = row["pre_birthdate"].ToString();
                    if (!String.IsNullOrEmpty(sValue))
                    {
                        // The parsed date is only used to test the format; the cell keeps its
                        // original text.
                        if (!DateTime.TryParse(sValue, out var outDateTime))
                        {
                            row["ErrorMsg"] += "异常数据：【预产期】不是日期格式!";
                        }
                    }

                    //公历生日
                    DateTime babyBirthday;
                    sValue = row["baby_birthday"].ToString();
                    if (!String.IsNullOrEmpty(sValue))
                    {
                        if (!DateTime.TryParse(sValue, out babyBirthday))
                        {
                            row["ErrorMsg"] += "异常数据：【公历生日】不是日期格式!";
                        }
                        else
                        {
                            //公历生日转换为农历生日
                            ChineseLunisolarCalendar cal = new ChineseLunisolarCalendar();

                            // The lunar year, month and day are read from the Gregorian birthday
                            // and stored as the parts of a normal DateTime, so the saved value
                            // carries lunar numbers, not a real Gregorian date.
                            int year = cal.GetYear(babyBirthday);
                            int leapMonth = cal.GetLeapMonth(year);
                            int month;
                            // GetMonth counts a leap month as its own month, so from the leap
                            // month on the index is reduced by one; with leapMonth 5, months 5 and
                            // 6 become 4 and 5.
                            if (leapMonth > 0 && cal.GetMonth(babyBirthday) >= leapMonth)
                                month = cal.GetMonth(babyBirthday) - 1;
                            else
                                month = cal.GetMonth(babyBirthday);
                            if (month == 0)
                                month = 1;
                            // DaysInMonth uses the Gregorian calendar, so a lunar day that month
                            // cannot hold is clamped; for example, lunar day 30 of month 2 becomes
                            // 28 or 29.
                            int day = Math.Min(cal.GetDayOfMonth(babyBirthday), DateTime.DaysInMonth(year, month));
                            row["baby_birthday_lunar"] = new DateTime(year, month, day);
                        }
                    }

                    //品牌验证
                    sValue = row["diaper_brand"].ToString();
                    // The brand must match item_brand exactly in the loaded brand table; single
                    // quotes are doubled so the value cannot break the Select filter.
                    if (!String.IsNullOrEmpty(sValue) && (tableofDiaper.Rows.Count <= 0
                                                      || tableofDiaper.Select("item_brand='" + sValue.Replace("'", "''") + "'").Length <= 0))
                    {
                        row["ErrorMsg"] += string.Format("[{0}]不是有效的品牌。", sValue);
                    }
                }

                //组合商品验证
                if (typeName == "组合商品数据")
                {

                    string combItemNo = row["comb_item_no"].ToString();
                    string itemNo = row["item_no"].ToString();
                    if (String.IsNullOrEmpty(combItemNo))
                    {
                        // The two empty-item checks keep any earlier message and add their own
                        // only when ErrorMsg is empty; the quantity and type checks below
                        // overwrite it.
                        row["ErrorMsg"] = string.IsNullOrEmpty(row["ErrorMsg"].ToString()) ? ($"异常数据：主商品货号不能为空") : row["ErrorMsg"];
                    }
                    else if (String.IsNullOrEmpty(itemNo))
                    {
                        row["ErrorMsg"] = string.IsNullOrEmpty(row["ErrorMsg"].ToString()) ? ($"异常数据：成份商品货号不能为空") : row["ErrorMsg"];
                    }
                    else if (!Decimal.TryParse(row["item_qty"].ToString(), out decimal itemQty))
                    {
                        row["ErrorMsg"] = $"异常数据：成份商品数量[{row["item_qty"]}]不是数字类型";
                    }
                    else
                    {
                        string[] comTypes = { "捆绑商品", "制单拆分", "制单组合", "自动加工", "自动转货" };
                        // An empty combine_sta is allowed; otherwise it must be one of the five
                        // listed combination types.
                        if (!string.IsNullOrEmpty(row["combine_sta"].ToString()) && !comTypes.Contains(row["combine_sta"].ToString()))
                        {
                            row["ErrorMsg"] = $"异常数据：主商品类型[{row["combine_sta"].ToString()}]错误";
                        }
                    }
                }

            }

            //会员数据上传
            if (typeName == "会员数据" && Gfunc2.CurrentProductIsXN(_ProductCode))
            {
                // For this product and import type, a version below the threshold used when
                // building the members ends the import with an exception, after every row has
                // already been checked.
                if (_CurrentProductVersion < 20211214)
                {
                    throw new InvalidOperationException("非法处理");
                }

                // The client is initialised with the same connection string as the import and
                // sends every built member in one call; dictResult returns the failed card ids
                // with their reasons.
                JalviNo.eShop.CloudVIpService.Main pClient = new JalviNo.eShop.CloudVIpService.Main();
                pClient.Init("2", _DbConnectionString);
                string uploadMsg = string.Empty;
                Dictionary<string, string> dictResult = new Dictionary<string, string>();
                pClient.BatchCreateVipInfo(vipInfos, ref uploadMsg, ref dictResult);

                //失败的明细要回写客户号错误
                foreach (var key in dictResult.Keys)
                {
                    // Failures are matched by card_id with quotes escaped, and only the first
                    // matching row gets the message, which replaces any earlier one.
                    DataRow[] rows = dt.Select("card_id = '" + key.Replace("'", "''") + "'");
                    if (rows.Length > 0) rows[0]["ErrorMsg"] = string.Format("异常数据：会员[{0}]上传失败[{1}]", key, dictResult[key]);
                }
            }

            if (typeName == "计次查询")
            {
                //会员ID规则认证
                DataTable dtVipInfo = _dbHelper.ExecuteQueryAsDataTable($@"select card_id from t_rm_vip_info");
                // All member card ids are loaded once and each non-empty card_id is looked up in
                // memory. A missing id adds a new "异常数据：" prefix or extends the existing message.
                dt.Rows.Cast<DataRow>().ToList().ForEach(dRow =>
                {
                    if (!string.IsNullOrEmpty(dRow["card_id"].ToString()))
                    {
                        if (!dtVipInfo.AsEnumerable().Any(drow1 => drow1["card_id"].ToString() == dRow["card_id"].ToString()))
                            dRow["ErrorMsg"] = (string.IsNullOrEmpty(dRow["ErrorMsg"].ToString()) ? "异常数据：" : dRow["ErrorMsg"].ToString()) + "会员ID不存在!";
                    }
                });
                dtVipInfo.Dispose();

                //支付方式为空，则支付方式就为RMB
                foreach (var row in dt.AsEnumerable().Where(j => string.IsNullOrEmpty(j["ErrorMsg"].ToString())))
                {
                    // Only rows still free of errors get the RMB payment default and the check
                    // that card_id and cust_no are not both empty. Rows with an empty card_id
                    // skipped the existence check above, so this check covers them.
                    string pWay = row["pay_way"].ToString().Trim();
                    if (string.IsNullOrEmpty(pWay))
                    {
                        row["pay_way"] = "RMB";
                    }
                    //客户号和会员卡号都为空时报异常
                    if (string.IsNullOrEmpty(row["cust_no"].ToString()) && string.IsNullOrEmpty(row["card_id"].ToString()))
                    {
                        row["ErrorMsg"] = (string.IsNullOrEmpty(row["ErrorMsg"].ToString()) ? "异常数据：" : row["ErrorMsg"].ToString()) + "会员ID和客户号不能同时为空!";
                    }
                }
            }
        }

        /// <summary>
        /// Sends the row to the clean-up routine for its table, matched by name ignoring case. Both
        /// the item table and the app item table use the item routine.
        /// </summary>
        private void CorrectErrorData(DataRow row, DataColumn dc, Table schema)
        {
            string tableName = row.Table.TableName;
            // Converting to string and trimming turns a DBNull cell into an empty string, so every
            // later check sees text; the schema checks may set DBNull again.
            row[dc] = row[dc].ToString().Trim();
            if (tableName.Equals("t_bd_item_info", StringComparison.CurrentCultureIgnoreCase)) t_bd_item_info(row, dc, schema);
            if (tableName.Equals("t_bd_appitem_info", StringComparison.CurrentCultureIgnoreCase)) t_bd_item_info(row, dc, schema);
            if (tableName.Equals("t_rm_vip_info", StringComparison.CurrentCultureIgnoreCase)) t_rm_vip_info(row, dc, schema);
            if (tableName.Equals("t_rm_vip_plusinfo", StringComparison.CurrentCultureIgnoreCase)) t_rm_vip_plusinfo(row, dc, schema);
            if (tableName.Equals("t_bd_supcust_info", StringComparison.CurrentCultureIgnoreCase)) t_bd_supcust_info(row, dc, schema);
            if (tableName.Equals("t_bd_branch_Info", StringComparison.CurrentCultureIgnoreCase)) t_bd_branch_Info(row, dc, schema);
            if (tableName.Equals("t_rm_tend_luggage_info", StringComparison.CurrentCultureIgnoreCase)) t_rm_tend_luggage_info(row, dc, schema);
        }

        /// <summary>
        /// Price columns are read with TryDecimal(0). An empty card_no becomes two spaces, so that
        /// the required-field check, which has an exception for this column, lets it through with a
        /// non-empty value.
        /// </summary>
        private void t_rm_tend_luggage_info(DataRow row, DataColumn dc, Table schema)
        {
            if (dc.ColumnName.EndsWith("price", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].TryDecimal(0);
            }

            if (dc.ColumnName.EndsWith("card_no", StringComparison.CurrentCultureIgnoreCase))  //会员卡号空格字符
            {
                row[dc] = row[dc].ToString() == "" ? "  " : row[dc];
            }
        }

        /// <summary>
        /// The branch_no column is cleaned of special characters and trimmed, and an empty
        /// price_option defaults to "3". trade_type also sets property, which defaults to "1".
        /// </summary>
        private void t_bd_branch_Info(DataRow row, DataColumn dc, Table schema)
        {
            //清除特殊的不可打印的字符，否则插入数据库会出错
            if (dc.ColumnName.Equals("branch_no", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].ToString().RemoveSpecialCharacter().Trim();
            }

            if (dc.ColumnName.Equals("trade_type", StringComparison.CurrentCultureIgnoreCase))
            {
                row["property"] = "1";
                // For a trade_type 5 branch, the first four characters of its code name a parent
                // branch in the same import table. For example, "000101" looks up "0001", and if
                // that row has trade_type "3" then property becomes "0".
                if (row[dc].ToString().Equals("5") && row["branch_no"].ToString().Length >= 4)
                {
                    string subBranch_no = row["branch_no"].ToString().Substring(0, 4);
                    // The lookup sees other rows as they stand at this point; rows later in the
                    // table have not yet been trimmed by this pass.
                    var theStoreRow = row.Table.Select(string.Format("branch_no='{0}'", subBranch_no.Replace("'", "''"))).FirstOrDefault();
                    if (theStoreRow != null && theStoreRow["trade_type"].ToString().Equals("3"))
                    {
                        row["property"] = "0";
                    }
                }
            }
            if (dc.ColumnName.Equals("price_option", StringComparison.CurrentCultureIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(row[dc].ToString()))//价格方式为空默认[按零售价计算]
                    row[dc] = "3";
            }
        }

        /// <summary>
        /// An empty supplier class defaults to "QY", and supplier numbers have special characters
        /// removed after trimming.
        /// </summary>
        private void t_bd_supcust_info(DataRow row, DataColumn dc, Table schema)
        {
            if (dc.ColumnName.Equals("supcust_clsno", StringComparison.CurrentCultureIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(row[dc].ToString()))
                    row[dc] = "QY";
            }
            //清除特殊的不可打印的字符，否则插入数据库会出错
            if (dc.ColumnName.Equals("supcust_no", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].ToString().Trim().RemoveSpecialCharacter();
            }
        }

        private void t_rm_vip_plusinfo(DataRow row, DataColumn dc, Table schema)
        {
            // The column name is searched for inside the listed text, so start_date and end_date
            // both match; an invalid date in those columns is replaced with today's date as
            // yyyy-MM-dd.
            if ("start_date,end_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
            {
                row[dc] = DateTime.Now.ToString("yyyy-MM-dd");
            }

            if ("stop_date,last_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
            {
                row[dc] = DateTime.Now.ToString("yyyy-MM-dd");
            }

            if (dc.ColumnName.EndsWith("limit_consume", StringComparison.CurrentCultureIgnoreCase))
            {
                // Every column whose name ends in limit_consume is read with TryDecimal(0).
                row[dc] = row[dc].TryDecimal(0);
            }
        }
    }
}
