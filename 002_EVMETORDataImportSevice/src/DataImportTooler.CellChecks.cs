/*
 * Cell-level rules for imported DataTables, where each method receives one row and one column at a
 * time. t_rm_vip_info and t_bd_item_info rewrite values in place: they fill blanks from sibling
 * columns, convert numbers, default bad dates and codes, and strip characters from key columns.
 * CheckDataError leaves values alone and appends text to the row's ErrorMsg. The import later
 * counts only rows with an empty ErrorMsg as successful. The member rule also reads _ProductCode
 * and can record amounts and phone numbers in Gfunc2's dictionaries, keyed by card_id.
 */
using System;
using System.Data;
using System.Linq;
using DataConverter.Core.Common;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Schema;
using System.Text.RegularExpressions;

namespace EVMETOR.DataImportSevice
{
    public partial class DataImportTooler : IDisposable
    {
        /// <summary>
        /// Branches read sibling columns by name (acc_num, now_acc_num, card_id, card_no,
        /// ErrorMsg), so the row's table must have the ones its branch touches.
        /// </summary>
        private void t_rm_vip_info(DataRow row, DataColumn dc, Table schema)
        {
            // The test succeeds when the column name occurs within the comma list, ignoring case,
            // which covers both acc_num and now_acc_num.
            if ("acc_num,now_acc_num".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                //默认只同步一个字段，若为空则使用另外一个替换
                if (row["acc_num"].ToString().IsDecimal() == false && row["now_acc_num"].ToString().IsDecimal())
                {
                    // Each points column is filled from the other when it is not numeric. A row
                    // with acc_num "" and now_acc_num "120" ends with 120 in both. The block runs
                    // for both columns, but only the first run changes anything.
                    row["acc_num"] = row["now_acc_num"];
                }

                if (row["now_acc_num"].ToString().IsDecimal() == false && row["acc_num"].ToString().IsDecimal())
                {
                    row["now_acc_num"] = row["acc_num"];
                }
                // The schema lookup compares names case-sensitively. With no match, the digit
                // check is skipped and the value is only converted.
                var Col = schema.Columns.Where(c => c.ColumnName.Equals(dc.ColumnName, StringComparison.CurrentCulture)).SingleOrDefault();
                // Counts integer digits after trimming and dropping a leading sign. Example: for
                // decimal(10,2) the limit is 8. "-123456789.5" has 9, so it gets an error whose
                // limit reads 99999999.99, and the cell keeps its text.
                if (Col != null && Col.Precision - Col.Scale < row[dc].ToString().Trim().TrimStart('-', '+').Split('.')[0].Length)
                {
                    row["ErrorMsg"] = string.Format("{0} 列：[{1}]不能超过最大值：{2}", row["ErrorMsg"].ToString(), dc.ColumnName, string.Format("{0}.{1}", "9".PadLeft(Col.Precision - Col.Scale, '9'), "9".PadLeft(Col.Scale, '9')));//超过精度
                }
                else
                {
                    // A value that fits is replaced by its decimal, and unparsable text becomes 0.
                    row[dc] = row[dc].TryDecimal(0);//转为整列或者小数列
                }
            }
            if ("residual_amt".Equals(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase))
            {
                //余额加密放置到列，剥离出来
                decimal ResidualAmtTemp = row[dc].ToString().TryDecimal(0);
                // By default the cell gets the parsed amount as text: "12.50" stays "12.50" and
                // "abc" becomes "0".
                string ResidualAmtEncryStr = ResidualAmtTemp.ToString();

                // When Gfunc2.CurrentProductIsXN returns true, the cell keeps the plain amount,
                // and the amount times 10000 is stored in Gfunc2.dictEncAmt per card_id. Otherwise
                // the cell receives EncryptAmount's result.
                if (Gfunc2.CurrentProductIsXN(_ProductCode))
                {
                    // Example: 12.5 becomes 125000.0 and is stored as the text "125000.0".
                    decimal difResidualAmt = row[dc].TryDecimal(0) * 10000;//明文，字典传值
                    // Only the first value seen for a card_id is kept. Later rows with the same
                    // card_id leave it unchanged.
                    if (!Gfunc2.dictEncAmt.Keys.Contains(row["card_id"].ToString()))
                    {
                        Gfunc2.dictEncAmt.Add(row["card_id"].ToString(), difResidualAmt.ToString());
                    }
                }
                else
                {
                    ResidualAmtEncryStr = EncryptAmount(row[dc].ToString().TryDecimal(0).ToString());//余额加密
                }
                row[dc] = ResidualAmtEncryStr;
            }

            //手机号码尾号
            if ("mobile".Equals(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase))
            {
                string ms = row[dc].ToString();
                bool FlagIsPhone = ms.IsMobilePhone();
                if (FlagIsPhone && row.Table.Columns.Contains("mobile_mantissa"))
                {
                    // Substring(7) of an eleven-digit number leaves its last four digits. This
                    // only happens when the table has a mobile_mantissa column.
                    row["mobile_mantissa"] = ms.Substring(7);
                }

                if (Gfunc2.CurrentProductIsXN(_ProductCode))
                {
                    // Only valid numbers are recorded, and only the first one per card_id.
                    if (FlagIsPhone && !Gfunc2.dictEncMobile.Keys.Contains(row["card_id"].ToString()))
                    {
                        Gfunc2.dictEncMobile.Add(row["card_id"].ToString(), ms);
                    }
                }
            }

            //时间格式不正确的，为其制定默认时间
            if ("vip_end_date,sav_end_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0
                && !row[dc].ToString().IsDateTime())
            {
                //取两年后的时间
                row[dc] = DateTime.Now.AddYears(2).ToString("yyyy-MM-dd");
            }
            // Unparsable start dates become today's date, and unparsable end dates just above
            // become two years from today. Both are written as yyyy-MM-dd text, and parsing uses
            // the current culture.
            if ("vip_start_date,sav_start_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0
                && !row[dc].ToString().IsDateTime())
            {
                row[dc] = DateTime.Now.ToString("yyyy-MM-dd");
            }

            //操作时间不是正确时间的，使用当前时间
            if ("oper_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0
                && !row[dc].ToString().IsDateTime())
            {
                // An unparsable operation date becomes today's date. Unlike the CheckDataError
                // rules, nothing is added to ErrorMsg.
                row[dc] = DateTime.Now.ToString("yyyy-MM-dd");
            }

            #region 基础去空格和特殊符号
            //card_no 为空时取 card_id
            if (dc.ColumnName.Equals("card_no", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // The copied card_id still goes through the trim-and-clean step at the end of this
                // call, because card_no is in that list too. If both are blank, the cell stays
                // blank.
                row[dc] = row["card_id"];
            }
            //card_id 为空时取 card_no
            if (dc.ColumnName.Equals("card_id", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // Mirrors the card_no rule, and the copy is cleaned below in the same way.
                row[dc] = row["card_no"];
            }
            //机构为空
            if (dc.ColumnName.Equals("branch_no", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // Blank branch codes get "0000".
                row[dc] = "0000";
            }
            //去掉前后空格，去掉卡号中嵌套的空格
            if ("card_no,card_id".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // Example: " 12 34'5 " becomes "12345". Chinese characters are kept because
                // RemoveSpecialCharacter keeps any letter.
                row[dc] = row[dc].ToString().Trim().RemoveSpecialCharacter();
            }
            #endregion
        }

        /// <summary>
        /// Item rules. Most test name endings, so columns such as sale_price or vip_price1 are
        /// covered as well as the exact names.
        /// </summary>
        private void t_bd_item_info(DataRow row, DataColumn dc, Table schema)
        {
            #region 基础去空格和特殊符号

            //货号为空时取自编码
            if (dc.ColumnName.Equals("item_no", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // A blank item number takes the cleaned item_subno. If both are blank, the result
                // is "".
                row[dc] = row["item_subno"].ToString().Trim().RemoveSpecialCharacter();
            }
            //自编码为空时取货号
            if (!bi_subitem_isnull_set && dc.ColumnName.Equals("item_subno", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // Skipped when bi_subitem_isnull_set is true. ImportTableExecute sets that flag
                // when GetSingelValue returns null for its bi_sub_have_set query, and the blank
                // sub-code is then left as it is.
                row[dc] = row["item_no"].ToString().Trim().RemoveSpecialCharacter();
            }
            //名称为空时取副名称
            if (dc.ColumnName.Equals("item_name", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // The two names fill each other, so a row with only one of them ends with the same
                // text in both.
                row[dc] = row["item_subname"];
            }
            //副名称为空时取名称
            if (dc.ColumnName.Equals("item_subname", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = row["item_name"];
            }
            //价格列转为数值
            if (dc.ColumnName.EndsWith("price", StringComparison.CurrentCultureIgnoreCase))
            {
                // Price columns become decimals, with unparsable text set to 0: "abc" gives 0 and
                // "12.50" gives 12.50.
                row[dc] = row[dc].TryDecimal(0);
            }
            if (dc.ColumnName.EndsWith("price1", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].TryDecimal(0);
            }
            if (dc.ColumnName.EndsWith("price2", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].TryDecimal(0);
            }

            //类别为空
            if (dc.ColumnName.EndsWith("item_clsno", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // Blank category codes get the fixed code "LB".
                row[dc] = "LB"; //设置默认类别
            }

            //规格 默认为空就设置为1，设置为0的话会导致插入报错
            if (dc.ColumnName.EndsWith("purchase_spec", StringComparison.CurrentCultureIgnoreCase))
            {
                // Example: "0", "-2" or "abc" become 1, and "6" stays 6.
                decimal purchase_specNum = row[dc].TryDecimal(0);
                row[dc] = purchase_specNum <= 0 ? 1 : purchase_specNum;
            }

            //默认为0
            if (dc.ColumnName.EndsWith("main_supcust", StringComparison.CurrentCultureIgnoreCase) &&
                    string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // A blank main_supcust becomes "0".
                row[dc] = "0";
            }
            // Only the exact strings "0", "1" or "2" survive. Anything else, including " 1" with a
            // space, becomes "0".
            if (dc.ColumnName.EndsWith("measure_flag", StringComparison.CurrentCultureIgnoreCase) &&
                    !"0,1,2".Split(',').Contains(row[dc].ToString()))
            {
                row[dc] = "0";
            }
            if (dc.ColumnName.EndsWith("item_stock", StringComparison.CurrentCultureIgnoreCase) &&
                    !"0,1".Split(',').Contains(row[dc].ToString()))
            {
                // item_stock values other than exactly "0" or "1" become "1".
                row[dc] = "1";
            }

            if (dc.ColumnName.EndsWith("pro_code1", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("pro_code2", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("pro_code3", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("pro_code4", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("pro_code5", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("pro_code6", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("pro_code7", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("pro_code8", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("pro_code9", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("item_size", StringComparison.CurrentCultureIgnoreCase) ||
                dc.ColumnName.EndsWith("product_area", StringComparison.CurrentCultureIgnoreCase)
            )
            {
                // For these descriptive columns a DBNull becomes an empty string. Other values are
                // left unchanged.
                if (row[dc].Equals(DBNull.Value)) row[dc] = string.Empty;
            }

            //有效天数 
            if (dc.ColumnName.EndsWith("valid_days", StringComparison.CurrentCultureIgnoreCase))
            {
                // Valid days become a decimal, and unparsable text becomes 0.
                row[dc] = row[dc].TryDecimal(0);
            }
            #endregion
        }

        //上面是针对字符串数据进行格式化
        //下面的针对数据字符串，进行错误检测
        private void CheckDataError(DataRow row, DataColumn dc, string tableName)
        {

            // Only these four table names are checked, and they must match exactly in case. Each
            // failed rule appends its text after the current ErrorMsg, so one row can collect
            // several messages.
            switch (tableName)
            {
                case "t_bd_branch_info":
                    if (dc.ColumnName.Equals("branch_no", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Codes shorter than four characters fail, for example "12".
                        if (row[dc].ToString().Length < 4)
                        {
                            row["ErrorMsg"] = string.Format("{0} 机构编码长度不能少于4位", row["ErrorMsg"].ToString());
                        }
                    }
                    break;
                case "t_bd_item_brand":
                    if (dc.ColumnName.Equals("item_brand", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Both brand rules run, so "AB-1234" gets two messages. An empty code
                        // passes both, because the pattern allows zero characters.
                        if (row[dc].ToString().Length > 6)
                        {
                            row["ErrorMsg"] = string.Format("{0} 品牌编码不能超过6位！", row["ErrorMsg"].ToString());
                        }
                        Regex reg = new Regex("^[0-9a-zA-Z]*$");
                        if (!reg.IsMatch(row[dc].ToString()))
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：品牌编码存在有非法字符。", row["ErrorMsg"].ToString());
                        }
                    }
                    break;
                case "t_bd_item_cls":
                    if (dc.ColumnName.Equals("item_clsno", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Same pattern as brands: ASCII letters and digits only, with an empty
                        // code passing.
                        Regex rBreif = new Regex("^[0-9a-zA-Z]*$");
                        if (!rBreif.IsMatch(row[dc].ToString()))
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：类别编号存在有非法字符。", row["ErrorMsg"].ToString());
                        }
                        if (row[dc].ToString().Length > 12)
                        {
                            row["ErrorMsg"] = string.Format("{0} 类别编号长度不能超过12位。", row["ErrorMsg"].ToString());
                        }
                    }
                    if (dc.ColumnName.Equals("item_clsname", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A blank category name adds a message that includes the column name.
                        if ((string.IsNullOrWhiteSpace(row[dc].ToString())))
                        {
                            row["ErrorMsg"] = string.Format("{0} 列：[{1}]不能为空。", row["ErrorMsg"].ToString(), dc.ColumnName);
                        }
                    }
                    break;
                case "t_bd_item_info":
                    //数据里面的 商品货号，商品自编码不能包含汉字或者特殊字符
                    if ("item_no,item_subno".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        // Uses FlagSpecialCharacter, so Chinese characters, spaces and any symbol
                        // other than underscore, dash or dot mark the row.
                        if (row[dc].ToString().FlagSpecialCharacter())
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：列：货号或自编码存在非法字符。", row["ErrorMsg"].ToString());
                        }
                    }
                    break;
            }
        }
    }
}
