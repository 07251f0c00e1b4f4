/*
 * Checks each row of an import DataTable against the schema of the target table, writes its
 * findings as text into the row's ErrorMsg column, and for some sheet kinds uploads member records
 * to a cloud member service. Validation walks every row and column: it first lets CorrectErrorData
 * trim and normalise the cell through a per-table helper, then applies the schema rules and
 * CheckDataError. After the column pass it runs row checks chosen by the sheet's type name, some
 * of which query the database. Once all rows are done it runs the batch steps: the member upload,
 * and the member-ID check for the 计次查询 sheet. A row counts as valid only while its ErrorMsg stays
 * empty, and several checks look at that before they add a message.
 */
using DataConverter.Core.Common;
using DataConverter.Core.Model;
using log4net;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Schema;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using JalviNo.eShop.CloudVIpService;
using System.Globalization;

namespace EVMETOR.DataImportSevice
{
    public partial class DataImportTooler : IDisposable
    {
        /// <summary>
        /// 数据验证
        /// </summary>
        /// <param name="dt"></param>
        private void Validation(string typeName, DataTable dt)
        {
            // Validation matches the schema by the DataTable's own TableName, so the caller must
            // set that name to a table known to _dbHelper.Tables before calling.
            WriteUIMessage(string.Format("{0}：数据验证中...", typeName));

            // SingleOrDefault throws if two schema tables differ only by case, and returns null if
            // none matches.
            var schema = _dbHelper.Tables.Where(t => t.TableName.Equals(dt.TableName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
            if (schema == null)
            {
                WriteUIMessage(string.Format("{0}：数据验证退出：找不到目标表的构架信息。", typeName));
                // With no schema there is nothing to check against, so the rows come back
                // unchanged and no ErrorMsg is written.
                return;
            }

            // Member DTOs collect here across the row loop and are sent in one batch after the
            // loop, only for the 会员数据 sheet.
            List<MemberDetailedInfoDTO> memberDetails = new List<MemberDetailedInfoDTO>();
            if (Gfunc2.CurrentProductIsXN(_ProductCode))
            {
                //初始化字段与加密字典
                Gfunc2.dictEncMobile = new Dictionary<string, string>();
                // Both shared dictionaries on Gfunc2 are replaced with empty ones, so each
                // validation run starts without entries from an earlier run.
                Gfunc2.dictEncAmt = new Dictionary<string, string>();
            }

            DataTable dtBrandInfo = new DataTable();
            string baby = "宝宝信息";
            // The brand table is loaded once, before the loop, and only for the baby-profile
            // sheet; for every other sheet dtBrandInfo stays an empty table.
            if (baby.Split(',').Contains(typeName))
            {
                dtBrandInfo = _dbHelper.ExecuteQueryAsDataTable(@"select * from t_bd_item_brand with(nolock)");
            }

            // Messages are appended with string.Format("{0} ...", old) or +=, so one row can
            // collect several errors; a few checks assign directly and so replace earlier text.
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    if (typeName.Contains("供应商数据"))
                    {
                        if (dc.ColumnName == "sale_way")
                        {
                            // For supplier sheets, sale_way must be empty or match one of these
                            // four codes exactly, case included.
                            string nativeItems = "A,B,C,F";
                            if (!string.IsNullOrEmpty(row["sale_way"].ToString()) && !nativeItems.Split(',').Contains(row["sale_way"].ToString()))
                            {
                                row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]为必须是A（购销）  B（代销)  C(联营) F(扣率代销)或空。", row["ErrorMsg"].ToString(), dc.ColumnName);
                            }
                        }
                    }
                    // Cleaning runs before the schema lookup, so every cell is trimmed, even in
                    // columns the schema lacks, and the checks below see the cleaned value.
                    CorrectErrorData(row, dc, schema);

                    var column = schema.Columns.Where(c => c.ColumnName.Equals(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                    // Columns that are not in the target table, such as ErrorMsg, get no schema
                    // checks.
                    if (column == null)
                        continue;

                    ///主键不能为空
                    if (column.IsPrimaryKey && string.IsNullOrWhiteSpace(row[dc].ToString()))
                    {
                        row["ErrorMsg"] = string.Format("{0} 错误数据：主键列不能为空。", row["ErrorMsg"].ToString(), dc.ColumnName);
                    }
                    ///主键不能含中文
                    if (column.IsPrimaryKey && column.CSharpType.Equals("string"))
                    {
                        // Only ASCII letters and digits pass; an empty key matches this pattern
                        // and is caught by the empty-key check above instead.
                        Regex r = new Regex(@"^[0-9a-zA-Z]*$");
                        if (!r.IsMatch(row[dc].ToString()))
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：主键存在非法字符。", row["ErrorMsg"].ToString());
                        }
                    }
                    ///必填项
                    if (!column.IsPrimaryKey && !column.IsNullable && string.IsNullOrEmpty(column.DefaultValue) && string.IsNullOrWhiteSpace(row[dc].ToString()))
                    {
                        // Every non-key, non-nullable column without a default that is blank is an
                        // error, except card_no in t_rm_tend_luggage_info, which may be left
                        // empty.
                        if (schema.TableName == "t_rm_tend_luggage_info" && column.ColumnName == "card_no")//品牌共享母子会员导入时，会员卡号（card_no字段）可以为空的
                        {
                        }
                        else { row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]为必填项。", row["ErrorMsg"].ToString(), dc.ColumnName); }
                    }
                    /////数据长度超出
                    if (column.CSharpType.Equals("string", StringComparison.CurrentCultureIgnoreCase) && row[dc].ToString().Length > column.Precision)
                    {
                        // String length is measured against column.Precision; for example, a
                        // 21-character value in a column with precision 20 is flagged.
                        row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]最大长度不能超过：{2}。", row["ErrorMsg"].ToString(), dc.ColumnName, column.Precision.ToString());
                    }
                    ///日期格式约束
                    if (column.CSharpType.IndexOf("datetime", StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
                    {
                        if (column.IsNullable)
                        {
                            // An invalid date in a nullable column is dropped to DBNull instead of
                            // being reported; an empty cell is not a date, so blank nullable dates
                            // end up as DBNull.
                            row[dc] = System.DBNull.Value;
                        }
                        else
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]不是正确的日期格式。", row["ErrorMsg"].ToString(), dc.ColumnName);
                        }
                    }
                    ///数字格式约束
                    if (numberTypes.Contains(column.CSharpType.ToLower()) && !row[dc].ToString().IsDecimal())
                    {
                        // numberTypes holds the C# type names treated as numeric; the same rule
                        // applies here as for dates: a nullable column is set to DBNull, a
                        // required one gets an error.
                        if (column.IsNullable)
                        {
                            row[dc] = System.DBNull.Value;
                        }
                        else
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：列：[{1}]不是正确的数字格式。", row["ErrorMsg"].ToString(), dc.ColumnName);
                        }
                    }


                    // CheckDataError runs last for each cell, after the schema checks, and
                    // receives the table name.
                    CheckDataError(row, dc, dt.TableName);
                }

                // Row checks from here on use the whole cleaned row and run once per row, after
                // all its columns.
                if (typeName == "新品商品数据")
                {
                    string mainSupCust = Convert.ToString(row["main_supcust"]).Trim();
                    string sqlSupCust = @"SELECT 1 FROM dbo.t_bd_supcust_info WHERE   supcust_flag='S' AND  supcust_no =@supcust_no ";
                    // The supplier must exist with supcust_flag 'S'; the query is parameterised,
                    // so the value is passed as it stands.
                    var dtSupCust = _dbHelper.ExecuteQueryAsDataTable(sqlSupCust, CommandType.Text, new DbParameter[] { new SqlParameter("@supcust_no", mainSupCust) });
                    var rowCountSupCust = dtSupCust.Rows.Count;
                    // The missing-supplier message is written only when the row has no error yet,
                    // and it then becomes the whole message.
                    if (rowCountSupCust <= 0 && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        row["ErrorMsg"] = string.Format("{0} 错误数据：供应商[{1}]在数据库中不存在。", "main_supcust", mainSupCust);
                    }
                }
                ///判断门店是否存在
                if (typeName == "寄存数据")
                {
                    string branchNo = Convert.ToString(row["branch_no"]).Trim();
                    ///如果不是6位则不做校验，直接返回错误
                    if (branchNo.Length != 6)
                    {
                        // A branch code that is not exactly six characters is reported without
                        // querying the database.
                        row["ErrorMsg"] += "异常数据：门店编码必须是6位!";
                    }
                    else
                    {
                        // Deposit rows need a branch of trade_type 5 that exists.
                        var branch = _dbHelper.ExecuteQueryAsDataTable(@"select 1 from t_bd_branch_info with(nolock) where branch_no = @branch_no and trade_type =5", CommandType.Text, new DbParameter[] { new SqlParameter("@branch_no", branchNo) });
                        var rowCount = branch.Rows.Count;
                        if (rowCount <= 0 && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：[{1}]在数据库中不存在。", "branch_no", branchNo);
                        }
                    }
                }
                if (typeName == "专项储值会员")
                {
                    // For this sheet a row that already has errors skips the Chinese-character
                    // check; continue moves on to the next row.
                    if (!string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        continue;
                    }
                    // IsHasChinese tests card_id for Chinese characters, and this message replaces
                    // the row's ErrorMsg.
                    if (IsHasChinese(row["card_id"].ToString()))
                    {
                        row["ErrorMsg"] = string.Format("异常数据：会员id[{0}]不能为中文字符", row["card_id"].ToString());
                        continue;
                    }
                }
                if (typeName == "专项储值流水")
                {
                    if (!string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        continue;
                    }
                    if (IsHasChinese(row["card_id"].ToString()))
                    {
                        row["ErrorMsg"] = string.Format("异常数据：会员id[{0}]不能为中文字符", row["card_id"].ToString());
                        continue;
                    }
                }
                // Product rows stop at the first flag that is not exactly "0" or "1", so a row
                // reports at most one of these four flags.
                if (typeName == "商品数据" || typeName == "新品商品数据")
                {
                    if (!string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        continue;
                    }
                    string enDis = row["en_dis"].ToString();
                    if (enDis != "0" && enDis != "1")
                    {
                        row["ErrorMsg"] = string.Format("异常数据：前台打折[{0}]取值必须是0或者1", enDis);
                        continue;
                    }
                    string changePrice = row["change_price"].ToString();
                    if (changePrice != "0" && changePrice != "1")
                    {
                        row["ErrorMsg"] = string.Format("异常数据：前台议价[{0}]取值必须是0或者1", changePrice);
                        continue;
                    }
                    string enGift = row["en_gift"].ToString();
                    if (enGift != "0" && enGift != "1")
                    {
                        row["ErrorMsg"] = string.Format("异常数据：前台赠送[{0}]取值必须是0或者1", enGift);
                        continue;
                    }
                    string branchPrice = row["branch_price"].ToString();
                    if (branchPrice != "0" && branchPrice != "1")
                    {
                        row["ErrorMsg"] = string.Format("异常数据：分店变价[{0}]取值必须是0或者1", branchPrice);
                        continue;
                    }
                }
                // Member DTOs are built only for rows of this sheet that have no error.
                if (Gfunc2.CurrentProductIsXN(_ProductCode) && CurrentProductVersion >= 20211214 && typeName == "会员数据" && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                {
                    MemberDetailedInfoDTO memberInfoDTO = new MemberDetailedInfoDTO();
                    string mobile = SIString.TryStr(row["mobile"]);
                    memberInfoDTO.accountScore = SIString.TryDec(row["now_acc_num"]);//积分
                    // residual_amt is scaled by 100 to cents; for example, 12.34 becomes 1234,
                    // and realAmount gets the same value.
                    memberInfoDTO.accountBalance = (long)(SIString.TryDec(row["residual_amt"]) * 100);//余额
                    memberInfoDTO.realAmount = memberInfoDTO.accountBalance;//实收
                    memberInfoDTO.bindRealCard = 0;
                    memberInfoDTO.birthFlag = 1;
                    memberInfoDTO.branchNo = SIString.TryStr(row["branch_no"]);
                    memberInfoDTO.cardFaceNo = SIString.TryStr(row["card_no"]).Trim();
                    memberInfoDTO.cardNo = SIString.TryStr(row["card_id"]).Trim();
                    memberInfoDTO.certNo = SIString.TryStr(row["social_id"]).Trim();
                    memberInfoDTO.createdBy = SIString.TryStr(row["oper_id"]);
                    // Dates go through TryDateTime and GetTimeStamp before TryLong, so the DTO
                    // carries numeric timestamps, not DateTime values.
                    memberInfoDTO.endDate = SIString.TryLong(Tools.GetTimeStamp((SIString.TryDateTime(row["sav_end_date"]))));
                    memberInfoDTO.startDate = SIString.TryLong(Tools.GetTimeStamp((SIString.TryDateTime(row["sav_start_date"]))));
                    memberInfoDTO.status = 1;
                    memberInfoDTO.telephone = mobile;
                    memberInfoDTO.memberMobile = memberInfoDTO.telephone;
                    memberInfoDTO.memberName = SIString.TryStr(row["vip_name"]);
                    // Only the value 女 maps to 1; any other text, an empty cell included, maps to
                    // 2.
                    memberInfoDTO.memberSex = SIString.TryStr(row["vip_sex"]) == "女" ? 1 : 2;
                    memberInfoDTO.operateDate = SIString.TryLong(Tools.GetTimeStamp((SIString.TryDateTime(row["oper_date"]))));
                    memberInfoDTO.levelNo = SIString.TryStr(row["card_type"]).Trim();
                    memberInfoDTO.limitQuantity = 99999;
                    memberInfoDTO.createdTime = SIString.TryLong(Tools.GetTimeStamp((SIString.TryDateTime(row["oper_date"]))));
                    memberInfoDTO.issuedDate = SIString.TryLong(Tools.GetTimeStamp((SIString.TryDateTime(row["oper_date"]))));
                    // An empty mobile gives a null memberAccount instead of an empty string.
                    memberInfoDTO.memberAccount = string.IsNullOrEmpty(mobile) ? null : mobile;
                    memberInfoDTO.memberBirthday = SIString.TryLong(Tools.GetTimeStamp((SIString.TryDateTime(row["birthday"]))));
                    memberInfoDTO.salt = "";

                    memberDetails.Add(memberInfoDTO);

                }
                if (typeName == "礼券")
                {
                    string sendBranch = Convert.ToString(row["send_branch"]).Trim();
                    // Voucher rows need a sending branch code of exactly four characters that
                    // exists in t_bd_branch_info, whatever its trade type.
                    if (sendBranch.Length != 4)
                    {
                        row["ErrorMsg"] += "异常数据：发起门店编码必须是4位!";
                    }
                    else
                    {
                        var branch = _dbHelper.ExecuteQueryAsDataTable(@"select 1 from t_bd_branch_info with(nolock) where branch_no = @branch_no", CommandType.Text, new DbParameter[] { new SqlParameter("@branch_no", sendBranch) });
                        var rowCount = branch.Rows.Count;
                        if (rowCount <= 0 && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                        {
                            row["ErrorMsg"] = string.Format("{0} ：[{1}]在数据库中不存在。", "branch_no", sendBranch);
                        }
                    }

                    // A gift_type other than 0 or 3 replaces any earlier message for the row.
                    if (SIString.TryDec(row["gift_type"]) != 0 && SIString.TryDec(row["gift_type"]) != 3)
                    {
                        row["ErrorMsg"] = string.Format("异常数据：券类别必须是0(代金券)或3（ 定向券）");
                    }

                    string certCode = row["cert_code"].ToString();
                    // A voucher type is accepted only when its code has cert_type 0 or 3 and today
                    // falls within its date range; a null begin or end date counts as today, so it
                    // always passes that side.
                    var dtCert = _dbHelper.ExecuteQueryAsDataTable(@"select * from t_rm_giftcert_baseinfo where GETDATE() between  isnull(begin_date,getdate()) and ISNULL(end_date,GETDATE()) and  (cert_type = '0' or cert_type = '3') and cert_code = @cert_code", CommandType.Text, new DbParameter[] { new SqlParameter("@cert_code", certCode) });//新增有效期限制
                    if (dtCert.Rows.Count <= 0 && string.IsNullOrEmpty(row["ErrorMsg"].ToString()))
                    {
                        row["ErrorMsg"] = string.Format("{0} ：[{1}]券类别不符合要求(该类别开始时间和结束时间不在今天的有效期内)。", "cert_code", certCode);
                    }

                }

                if (typeName == "宝宝信息")
                {
                    var isBirthValue = Convert.ToString(row["birth_flag"]).Trim();/*宝宝是否出生*/
                    // birth_flag text 是 is stored as "1" and 否 as "0"; anything else, empty
                    // included, is an error.
                    if (!string.IsNullOrEmpty(isBirthValue) && "是,否".Split(',').Contains(isBirthValue))
                    {
                        row["birth_flag"] = isBirthValue == "是" ? "1" : "0";
                    }
                    else
                    {
                        row["ErrorMsg"] += "异常数据：【宝宝是否出生】必须是 是或否!";
                    }

                    var babySexValue = Convert.ToString(row["baby_sex"]).Trim();/*宝宝性别*/
                    if (!string.IsNullOrEmpty(babySexValue) && "男,女".Split(',').Contains(babySexValue))
                    {
                        // baby_sex 女 is stored as "F" and 男 as "M".
                        row["baby_sex"] = babySexValue == "女" ? "F" : "M";
                    }
                    else
                    {
                        row["ErrorMsg"] += "异常数据：【宝宝性别】必须是 男或女!";
                    }

                    var prebirthdateValue = (row["pre_birthdate"]).ToString();/*预产期*/
                    if (!string.IsNullOrEmpty(prebirthdateValue))
                    {
                        // An empty due date is allowed; only a non-empty value that
                        // DateTime.TryParse rejects is reported.
                        if (!DateTime.TryParse(prebirthdateValue, out DateTime datettime))
                        {
                            row["ErrorMsg"] += "异常数据：【预产期】不是日期格式!";
                        }
                    }

                    var babybirthdayValue = (row["baby_birthday"]).ToString();/*公历生日*/
                    if (!string.IsNullOrEmpty(babybirthdayValue))
                    {
                        if (!DateTime.TryParse(babybirthdayValue, out DateTime datettime))
                        {
                            row["ErrorMsg"] += "异常数据：【公历生日】不是日期格式!";
                        }
                        else
                        {
                            var chineseLunisolarCalendar = new ChineseLunisolarCalendar();
                            var newYear = chineseLunisolarCalendar.GetYear(datettime);
                            var leapMonth = chineseLunisolarCalendar.GetLeapMonth(newYear); //该年是否有闰年，0：没有
                            // In a year with a leap month, the month index from
                            // ChineseLunisolarCalendar is reduced by one from the leap month on;
                            // for example, with leap month index 5 (闰四月), index 5 and 6 become 4
                            // and 5, while 1 to 4 stay as they are.
                            var newMonth = leapMonth > 0 && chineseLunisolarCalendar.GetMonth(datettime) >= leapMonth ? chineseLunisolarCalendar.GetMonth(datettime) - 1 : chineseLunisolarCalendar.GetMonth(datettime);
                            if (newMonth == 0)
                            {
                                newMonth = 1;
                            }
                            var newDay = chineseLunisolarCalendar.GetDayOfMonth(datettime);
                            // The lunar year, month and day are stored as a DateTime in
                            // baby_birthday_lunar; a lunar day that the Gregorian month lacks (2-30)
                            // becomes the last day of that month.
                            row["baby_birthday_lunar"] = new DateTime(newYear, newMonth, Math.Min(newDay, DateTime.DaysInMonth(newYear, newMonth)));
                        }
                    }

                    var babyDiaperBrandValue = (row["diaper_brand"]).ToString();
                    if (!string.IsNullOrEmpty(babyDiaperBrandValue))
                    {
                        // Single quotes are doubled so the brand name can sit inside a
                        // DataTable.Select filter; an empty brand table rejects every non-empty
                        // brand.
                        if (dtBrandInfo.Rows.Count <= 0 || dtBrandInfo.Select($"item_brand='{babyDiaperBrandValue.Replace("'", "''")}'").Count() <= 0)
                        {
                            row["ErrorMsg"] += "" + $"[{babyDiaperBrandValue}]不是有效的品牌。";
                        }
                    }

                }
                // Combo rows are checked in order: main item, component item, quantity, then
                // combine_sta; only the first failing step is recorded.
                if (typeName == "组合商品数据")
                {
                    string mainvalue = (row["comb_item_no"]).ToString();/*主商品货号*/
                    string itemvalue = (row["item_no"]).ToString();/*成份商品货号*/
                    if (string.IsNullOrEmpty(mainvalue))
                    {
                        row["ErrorMsg"] = string.IsNullOrEmpty(row["ErrorMsg"].ToString()) ? string.Format("异常数据：主商品货号不能为空") : row["ErrorMsg"].ToString();
                    }
                    else if (string.IsNullOrEmpty(itemvalue))
                    {
                        row["ErrorMsg"] = string.IsNullOrEmpty(row["ErrorMsg"].ToString()) ? string.Format("异常数据：成份商品货号不能为空") : row["ErrorMsg"].ToString();
                    }
                    else if (!decimal.TryParse((row["item_qty"]).ToString(), out decimal numvalue))
                    {
                        // The quantity must parse as a decimal under the current culture.
                        row["ErrorMsg"] = string.Format("异常数据：成份商品数量[{0}]不是数字类型", (row["item_qty"]).ToString());
                    }
                    else//主商品类型   0  捆绑商品   1  制单拆分  2  制单组合  7  自动加工  8  自动转货  
                    {
                        // combine_sta is optional, but when it is filled it must be one of these
                        // five names exactly.
                        string[] combineStaValues = new string[] { "捆绑商品", "制单拆分", "制单组合", "自动加工", "自动转货" };
                        if (!string.IsNullOrEmpty((row["combine_sta"]).ToString()))
                        {
                            if (!combineStaValues.Contains((row["combine_sta"]).ToString()))
                            {
                                row["ErrorMsg"] = string.Format("异常数据：主商品类型[{0}]错误", (row["combine_sta"]).ToString());
                            }
                        }
                    }
                }

            }

            if (typeName == "会员数据" && Gfunc2.CurrentProductIsXN(_ProductCode))
            {
                // The member DTOs are collected only when CurrentProductVersion is 20211214 or
                // later, and a lower version throws here.
                if (CurrentProductVersion < 20211214)
                {
                    throw new NotImplementedException("非法处理");
                }
                Main main = new Main();
                main.Init("2", DbConnectionString);
                string uploadMsg = string.Empty;
                Dictionary<string, string> data = new Dictionary<string, string>();
                // BatchCreateVipInfo fills data with failed members, keyed by card_id and giving
                // the reason; uploadMsg is not read afterwards.
                main.BatchCreateVipInfo(memberDetails, ref uploadMsg, ref data);//官方线上API批量上传会员数据
                foreach (string key in data.Keys)
                {
                    // The card id is placed in the filter text without escaping, and only the
                    // first matching row receives the failure.
                    DataRow[] drs = dt.Select("card_id = '" + key + "'");
                    if (drs.Length > 0)
                    {
                        // The upload failure replaces any message the row already had.
                        drs[0]["ErrorMsg"] = string.Format("异常数据：会员[{0}]上传失败[{1}]", key, data[key]);
                    }
                }
            }
            if (typeName == "计次查询")
            {
                // Every card_id in t_rm_vip_info is loaded once and searched linearly for each
                // row, so the cost grows with rows times members.
                DataTable dtVipInfo = _dbHelper.ExecuteQueryAsDataTable("select card_id from t_rm_vip_info");
                // The rows are copied into a list before ForEach, and the lambda only edits cells,
                // so the collection is never changed while it is enumerated.
                dt.Rows.Cast<DataRow>().ToList().ForEach(dRow =>
                {
                    if (!string.IsNullOrEmpty(dRow["card_id"].ToString()))
                    {
                        if (!dtVipInfo.AsEnumerable().Any(drow1 => drow1["card_id"].ToString() == dRow["card_id"].ToString()))
                        {
                            dRow["ErrorMsg"] = (string.IsNullOrEmpty(dRow["ErrorMsg"].ToString()) ? "异常数据：" : dRow["ErrorMsg"].ToString()) + "会员ID不存在!";
                        };
                    }

                });
                dtVipInfo.Dispose();
                // Only rows that are still valid get the pay_way default and the customer check.
                foreach (var item in dt.AsEnumerable().Where(j => string.IsNullOrEmpty(j["ErrorMsg"].ToString())))
                {
                    string pay_way = item["pay_way"].ToString().Trim();
                    if (string.IsNullOrEmpty(pay_way))
                    {
                        // A blank pay_way defaults to RMB.
                        item["pay_way"] = "RMB";
                    }
                    // A row needs at least one of cust_no or card_id.
                    if (string.IsNullOrEmpty(item["cust_no"].ToString()) && string.IsNullOrEmpty(item["card_id"].ToString()))
                    {
                        item["ErrorMsg"] = (string.IsNullOrEmpty(item["ErrorMsg"].ToString()) ? "异常数据：" : item["ErrorMsg"].ToString()) + "会员ID和客户号不能同时为空!";
                    }
                }
            }
        }

        /// <summary>
        /// 校正错误数据
        /// </summary>
        /// <param name="row"></param>
        /// <param name="dc"></param>
        /// <param name="schema"></param>
        private void CorrectErrorData(DataRow row, DataColumn dc, Table schema)
        {
            // CorrectErrorData trims every cell in place; a DBNull cell becomes an empty string
            // here, because DBNull.ToString returns "".
            var tableName = row.Table.TableName;
            row[dc] = row[dc].ToString().Trim();

            if (tableName.Equals("t_bd_item_info", StringComparison.CurrentCultureIgnoreCase))
            {
                t_bd_item_info(row, dc, schema);
            }
            // t_bd_appitem_info rows are cleaned by the same handler as t_bd_item_info.
            if (tableName.Equals("t_bd_appitem_info", StringComparison.CurrentCultureIgnoreCase))
            {
                t_bd_item_info(row, dc, schema);
            }

            // Table names are compared ignoring case, and each matching branch runs on its own, so
            // one call runs at most one handler.
            if (tableName.Equals("t_rm_vip_info", StringComparison.CurrentCultureIgnoreCase))
            {
                t_rm_vip_info(row, dc, schema);
            }
            if (tableName.Equals("t_rm_vip_plusinfo", StringComparison.CurrentCultureIgnoreCase))
            {
                t_rm_vip_plusinfo(row, dc, schema);
            }
            if (tableName.Equals("t_bd_supcust_info", StringComparison.CurrentCultureIgnoreCase))
            {
                t_bd_supcust_info(row, dc, schema);
            }
            if (tableName.Equals("t_bd_branch_Info", StringComparison.CurrentCultureIgnoreCase))
            {
                t_bd_branch_Info(row, dc, schema);
            }
            if (tableName.Equals("t_rm_tend_luggage_info", StringComparison.CurrentCultureIgnoreCase))
            {
                t_rm_tend_luggage_info(row, dc, schema);
            }

        }

        /// <summary>
        /// Cleans cells of t_rm_tend_luggage_info: columns ending in price become decimals, and a
        /// blank card_no is filled with two spaces.
        /// </summary>
        private void t_rm_tend_luggage_info(DataRow row, DataColumn dc, Table schema)
        {
            if (dc.ColumnName.EndsWith("price", StringComparison.CurrentCultureIgnoreCase))
            {
                // TryDecimal is given 0 as its fallback value.
                row[dc] = row[dc].TryDecimal(0);
            }
            if (dc.ColumnName.EndsWith("card_no", StringComparison.CurrentCultureIgnoreCase))
            {
                string s = row[dc].ToString();
                // Because of the earlier trim, an empty string is the only blank value left;
                // storing two spaces relies on the required-field exemption for card_no in
                // Validation.
                row[dc] = s == "" ? "  " : row[dc];
            }
        }
        /// <summary>
        /// Cleans cells of t_bd_branch_Info; the result depends on column order, because each rule
        /// only sees other cells as they stand when its own column is reached.
        /// </summary>
        private void t_bd_branch_Info(DataRow row, DataColumn dc, Table schema)
        {
            if (dc.ColumnName.Equals("branch_no", StringComparison.CurrentCultureIgnoreCase))
            {
                // branch_no is passed through RemoveSpecialCharacter and then trimmed.
                row[dc] = row[dc].ToString().RemoveSpecialCharacter().Trim();
            }
            // property is set whenever trade_type is processed: "1" by default, and "0" only for a
            // trade_type 5 branch whose four-character prefix is another row of type 3.
            if (dc.ColumnName.Equals("trade_type", StringComparison.CurrentCultureIgnoreCase))
            {
                ///go：店属性：0独立核算分店，1非独立核算营业部
                row["property"] = "1";
                if (row[dc].ToString().Equals("5") && row["branch_no"].ToString().Length >= 4)
                {
                    // For example, branch 000101 with trade_type 5 looks up row 0001; if that row
                    // has trade_type 3, property becomes "0".
                    var shortBranchno = row["branch_no"].ToString().Substring(0, 4);
                    // The lookup searches only the rows of this import table, not the database.
                    var theStoreRow = row.Table.Select(string.Format("branch_no='{0}'", shortBranchno)).FirstOrDefault();

                    if (theStoreRow != null && theStoreRow["trade_type"].ToString().Equals("3"))
                        row["property"] = "0";
                }
            }
            if (dc.ColumnName.Equals("price_option", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // A blank price_option defaults to "3".
                row[dc] = "3";
            }
        }
        /// <summary>
        /// Cleans cells of t_bd_supcust_info: a blank supplier class defaults to QY, and the
        /// supplier number is trimmed and passed through RemoveSpecialCharacter.
        /// </summary>
        private void t_bd_supcust_info(DataRow row, DataColumn dc, Table schema)
        {
            if (dc.ColumnName.Equals("supcust_clsno", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = "QY";
            }
            if (dc.ColumnName.Equals("supcust_no", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].ToString().Trim().RemoveSpecialCharacter();
            }
        }



        /// <summary>
        /// Cleans cells of t_rm_vip_plusinfo by replacing invalid dates with today's date and
        /// turning limit_consume values into decimals.
        /// </summary>
        private void t_rm_vip_plusinfo(DataRow row, DataColumn dc, Table schema)
        {
            // The column name is searched as a substring of the list text, so start_date,
            // end_date, and any name contained in that text, match.
            if ("start_date,end_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
            {
                // An invalid date is replaced with today's date as yyyy-MM-dd text, so the later
                // date check in Validation passes.
                row[dc] = DateTime.Now.ToString("yyyy-MM-dd");
            }
            if ("stop_date,last_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
            {
                row[dc] = DateTime.Now.ToString("yyyy-MM-dd");
            }
            // Any column whose name ends in limit_consume is converted with TryDecimal, with 0 as
            // its fallback.
            if (dc.ColumnName.EndsWith("limit_consume", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].TryDecimal(0);
            }

        }
    }
}
