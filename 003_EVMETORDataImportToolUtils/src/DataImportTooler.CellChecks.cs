/*
 * Cleans and checks single cells of import rows before they are written. t_rm_vip_info and
 * t_bd_item_info each take one row, one of its columns and the target table schema, and rewrite
 * that cell in place. They fill blanks from sibling columns or fixed defaults and coerce numbers
 * and dates. For member rows they also record amounts and mobile numbers in shared Gfunc2
 * dictionaries keyed by card_id. CheckDataError only appends text to the row's ErrorMsg column,
 * and the post-import queries later skip every row whose ErrorMsg is not empty.
 */
using DataConverter.Core.Common;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Schema;
using System;
using System.Data;
using System.Linq;

namespace EVMETOR.DataImportTool.Utils
{
    public partial class DataImportTooler : IDisposable
    {
        #region Private Members

        /// <summary>
        /// Each block acts only when dc names the column it handles, so a call changes only the
        /// target cell. The exception is the acc_num/now_acc_num block, which can first fill its
        /// partner column. Tests that use IndexOf on a comma list match any column name found
        /// inside that string, not only whole entries.
        /// </summary>
        private void t_rm_vip_info(System.Data.DataRow row, System.Data.DataColumn dc, EVMETOR.Core.Data.Schema.Table schema)
        {

            if ("acc_num,now_acc_num".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // Whichever of the two point counts is numeric is copied into the one that is not.
                // When both or neither are numeric, neither is touched.
                if (!row["acc_num"].ToString().IsDecimal(false) && row["now_acc_num"].ToString().IsDecimal(false))
                {
                    row["acc_num"] = row["now_acc_num"];
                }

                if (!row["now_acc_num"].ToString().IsDecimal(false) && row["acc_num"].ToString().IsDecimal(false))
                {
                    row["now_acc_num"] = row["acc_num"];
                }

                // The schema column is found by exact, case-sensitive name. A case difference from
                // the DataTable column yields null, which skips the range check and goes straight
                // to the plain conversion in the else branch.
                var column = schema.Columns.Where(c => c.ColumnName.Equals(dc.ColumnName, StringComparison.CurrentCulture)).SingleOrDefault();
                // Counts the integer digits of the absolute value and compares them with Precision
                // - Scale. With precision 6 and scale 2 the limit is 4 digits: 12345.67 gives
                // "12345", which has 5 digits and is flagged. A value of 0 trims to an empty
                // string and never fails.
                if (column != null && Math.Truncate(Math.Abs(row[dc].TryDecimal(0))).ToString().TrimStart('0').Length > column.Precision - column.Scale)
                {
                    // The message shows the largest allowed value built from nines, e.g. "9999.99"
                    // for precision 6 and scale 2. PadLeft never shortens, so a zero width still
                    // prints one nine. A flagged cell keeps its original text.
                    row["ErrorMsg"] = string.Format("{0} 列：[{1}]不能超过最大值：{2}", row["ErrorMsg"].ToString(), dc.ColumnName, string.Format("{0}.{1}", "9".PadLeft(column.Precision - column.Scale, '9'), "9".PadLeft(column.Scale, '9')));
                }
                else
                {
                    row[dc] = row[dc].TryDecimal(0);
                }
            }

            if ("residual_amt".Equals(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase))
            {
                decimal Enc原始金额 = row[dc].ToString().TryDecimal(0);

                string Enc金额 = Enc原始金额.ToString();

                // For products where CurrentProductIsXN holds, the cell keeps the plain decimal
                // text. The amount times 10000 is recorded per card_id in Gfunc2.dictEncAmt, e.g.
                // 12.5 is recorded as "125000.0". Only the first amount seen for a card is kept.
                if (Gfunc2.CurrentProductIsXN(_ProductCode))
                {
                    decimal difResidualAmt = row[dc].TryDecimal(0) * 10000;
                    if (!Gfunc2.dictEncAmt.Keys.Contains(row["card_id"].ToString()))
                        Gfunc2.dictEncAmt.Add(row["card_id"].ToString(), difResidualAmt.ToString());

                }
                else
                {
                    // Other products store the string returned by EncryptAmount, applied to the
                    // decimal's text form.
                    Enc金额 = EncryptAmount(row[dc].ToString().TryDecimal(0).ToString());
                }

                row[dc] = Enc金额;
            }


            //手机号
            if ("mobile".Equals(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase))
            {
                var m = row[dc].ToString();
                // mobile_mantissa is filled only when the value passes IsMobilePhone and the table
                // has that column. Substring(7) keeps everything after the seventh character,
                // which is the last four for an 11-character number.
                bool FlagIsPhone = m.IsMobilePhone();

                if (FlagIsPhone && row.Table.Columns.Contains("mobile_mantissa"))
                {
                    row["mobile_mantissa"] = m.Substring(7);
                }

                // XN products also remember valid numbers per card_id in Gfunc2.dictEncMobile, and
                // the first one seen wins. The cell itself is left unchanged.
                if (Gfunc2.CurrentProductIsXN(_ProductCode))
                {
                    if (FlagIsPhone)
                        if (!Gfunc2.dictEncMobile.Keys.Contains(row["card_id"].ToString()))
                            Gfunc2.dictEncMobile.Add(row["card_id"].ToString(), m);

                }

            }

            //时间格式
            if ("vip_end_date,sav_end_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
            {
                // Missing or unparseable end dates default to two years from today, written as
                // yyyy-MM-dd text.
                row[dc] = DateTime.Now.AddYears(2).ToString("yyyy-MM-dd");
            }
            //时间格式
            if ("vip_start_date,sav_start_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
            {
                // Start dates, like oper_date below, default to today's date when they are not
                // valid dates.
                row[dc] = DateTime.Now.ToString("yyyy-MM-dd");
            }

            //时间格式
            if ("oper_date".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0 && !row[dc].ToString().IsDateTime())
            {
                row[dc] = DateTime.Now.ToString("yyyy-MM-dd");
            }


            // card_no and card_id fill each other when blank, and which copy runs depends on the
            // column this call handles. If both are blank, the copied value is blank too.
            if (dc.ColumnName.Equals("card_no", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = row["card_id"];
            }
            if (dc.ColumnName.Equals("card_id", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = row["card_no"];
            }


            if (dc.ColumnName.Equals("branch_no", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                // A blank branch_no becomes "0000".
                row[dc] = "0000";
            }

            // Card identifiers are trimmed and passed through RemoveSpecialCharacter after any
            // fill above, so a value copied from the partner column is cleaned as well.
            if ("card_no,card_id".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                row[dc] = row[dc].ToString().Trim().RemoveSpecialCharacter();
            }
        }

        /// <summary>
        /// Fills item codes and names from their counterparts and forces numeric and flag columns
        /// into fixed value sets. The later tests use EndsWith, so any column whose name ends with
        /// the suffix is affected, e.g. both "price" and "sale_price".
        /// </summary>
        private void t_bd_item_info(System.Data.DataRow row, System.Data.DataColumn dc, EVMETOR.Core.Data.Schema.Table schema)
        {
            if (dc.ColumnName.Equals("item_no", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = (row["item_subno"].ToString()).Trim().RemoveSpecialCharacter();
            }

            // item_subno is copied from item_no only while bi_subitem_isnull_set is false.
            // ImportTable sets the flag false when its bi_sub_have_set = '1' query returns a
            // value.
            if (!bi_subitem_isnull_set && dc.ColumnName.Equals("item_subno", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = (row["item_no"].ToString()).Trim().RemoveSpecialCharacter();
            }

            if (dc.ColumnName.Equals("item_name", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = row["item_subname"];
            }
            if (dc.ColumnName.Equals("item_subname", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = row["item_name"];
            }

            if (dc.ColumnName.EndsWith("price", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].TryDecimal(0);
            }
            // Names ending in price1 or price2 do not end in price, so they need their own tests.
            if (dc.ColumnName.EndsWith("price1", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].TryDecimal(0);
            }
            if (dc.ColumnName.EndsWith("price2", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].TryDecimal(0);
            }

            if (dc.ColumnName.EndsWith("item_clsno", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = "LB";
            }

            // Purchase spec must be positive: a value that TryDecimal turns into 0 or less becomes
            // 1.
            if (dc.ColumnName.EndsWith("purchase_spec", StringComparison.CurrentCultureIgnoreCase))
            {
                decimal x = row[dc].TryDecimal(0);
                row[dc] = x <= 0 ? 1 : x;
            }

            if (dc.ColumnName.EndsWith("main_supcust", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
            {
                row[dc] = "0";
            }

            // measure_flag keeps only the exact strings 0, 1 or 2, and anything else, including
            // blank or " 1", becomes "0". item_stock below likewise keeps 0 or 1 and otherwise
            // becomes "1".
            if (dc.ColumnName.EndsWith("measure_flag", StringComparison.CurrentCultureIgnoreCase) && !"0,1,2".Split(',').Contains(row[dc].ToString()))
            {
                row[dc] = "0";
            }

            if (dc.ColumnName.EndsWith("item_stock", StringComparison.CurrentCultureIgnoreCase) && !"0,1".Split(',').Contains(row[dc].ToString()))
            {
                row[dc] = "1";
            }

            if (dc.ColumnName.EndsWith("pro_code1", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("pro_code2", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("pro_code3", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("pro_code4", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("pro_code5", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("pro_code6", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("pro_code7", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("pro_code8", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("pro_code9", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("item_size", StringComparison.CurrentCultureIgnoreCase)
                || dc.ColumnName.EndsWith("product_area", StringComparison.CurrentCultureIgnoreCase))
            {
                // DBNull in these descriptive columns is replaced by an empty string, while
                // existing text is left as is.
                if (row[dc].Equals(DBNull.Value))
                {
                    row[dc] = string.Empty;
                }
            }

            if (dc.ColumnName.EndsWith("valid_days", StringComparison.CurrentCultureIgnoreCase))
            {
                row[dc] = row[dc].TryDecimal(0);
            }

        }
        /// <summary>
        /// Adds validation messages to ErrorMsg without changing the cell. Each failing test
        /// appends its own text, so one cell can add two messages. Tables not listed here pass
        /// unchecked.
        /// </summary>
        private void CheckDataError(System.Data.DataRow row, System.Data.DataColumn dc, string tableName)
        {
            switch (tableName)
            {
                case "t_bd_branch_info":
                    // Branch codes shorter than four characters are rejected, and a blank code
                    // counts as length 0.
                    if (dc.ColumnName.Equals("branch_no", StringComparison.CurrentCultureIgnoreCase) && row[dc].ToString().Length < 4)
                    {
                        row["ErrorMsg"] = string.Format("{0} 机构编码长度不能少于4位", row["ErrorMsg"].ToString());
                    }
                    break;
                case "t_bd_item_brand":
                    if (dc.ColumnName.Equals("item_brand", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (row[dc].ToString().Length > 6)
                        {
                            row["ErrorMsg"] = string.Format("{0} 品牌编码不能超过6位！", row["ErrorMsg"].ToString());
                        }
                        // The pattern allows only ASCII letters and digits but also matches an
                        // empty string, so a blank brand code passes both checks.
                        var PatternItemBrand = new System.Text.RegularExpressions.Regex("^[0-9a-zA-Z]*$");
                        if (!PatternItemBrand.IsMatch(row[dc].ToString()))
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：品牌编码存在有非法字符。", row["ErrorMsg"].ToString());
                        }
                    }
                    break;
                case "t_bd_item_cls":
                    if (dc.ColumnName.Equals("item_clsno", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var PatternItemCls = new System.Text.RegularExpressions.Regex("^[0-9a-zA-Z]*$");
                        if (!PatternItemCls.IsMatch(row[dc].ToString()))
                        {
                            row["ErrorMsg"] = string.Format("{0} 错误数据：类别编号存在有非法字符。", row["ErrorMsg"].ToString());
                        }
                        if (row[dc].ToString().Length > 12)
                        {
                            row["ErrorMsg"] = string.Format("{0} 类别编号长度不能超过12位。", row["ErrorMsg"].ToString());
                        }
                    }
                    if (dc.ColumnName.Equals("item_clsname", StringComparison.CurrentCultureIgnoreCase) && string.IsNullOrWhiteSpace(row[dc].ToString()))
                    {
                        row["ErrorMsg"] = string.Format("{0} 列：[{1}]不能为空。", row["ErrorMsg"].ToString(), dc.ColumnName);
                    }
                    break;
                case "t_bd_item_info":
                    // The IndexOf test matches item_no, item_subno or any column name found inside
                    // that list string.
                    if ("item_no,item_subno".IndexOf(dc.ColumnName, StringComparison.CurrentCultureIgnoreCase) >= 0 && row[dc].ToString().FlagSpecialCharacter())
                    {
                        row["ErrorMsg"] = string.Format("{0} 错误数据：列：货号或自编码存在非法字符。", row["ErrorMsg"].ToString());
                    }
                    break;
            }
        }

        #endregion
    }
}
