/*
 * Holds one column's mapping between a source database table and a target table: the target name,
 * type, length, key, identity, nullable and default, plus their source-side counterparts. Each
 * rule method reads TableInfo.Name, so TableInfo must be set before SetDefaultValue,
 * SetSourceName, SetColumnLength or SetIsTrans is called. SetSourceName picks the source column
 * from substring tests on the source database's VersionName, falling back to the target name.
 * SetDefaultValue normalizes and fills DefaultValue, and GetSqlDefaultValue then renders it as an
 * SQL literal chosen by ColumnType. IsIdentity masks IsTrans and IsKey, so an identity column
 * reports false for both.
 */
using System;
using System.Linq;

namespace DataConverter.Core.Model
{
    /// <summary>
    /// Every string field starts as an empty string except _DefaultValue, which starts as null.
    /// Every bool starts false except _IsNullable, which starts true. Both ints start at zero, and
    /// TableInfo starts null until the caller assigns it.
    /// </summary>
    public class TransColumnInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get { return _Name; } set { _Name = value; } }
        string _Name = string.Empty;

        /// <summary>
        /// 源库中名称
        /// </summary>
        public string SourceName { get { return _SourceName; } set { _SourceName = value; } }
        string _SourceName = string.Empty;

        /// <summary>
        /// 是否需要转换
        /// </summary>
        public bool IsTrans { get { return _IsIdentity ? false : _IsTrans; } set { _IsTrans = value; } }
        bool _IsTrans = false;

        /// <summary>
        /// The owning table. The Set* methods dereference it to read its Name and throw if it is
        /// still null.
        /// </summary>
        public TransTableInfo TableInfo { get; set; }

        /// <summary>
        /// 类型名
        /// </summary>
        public string ColumnType { get { return _ColumnType; } set { _ColumnType = value; } }
        string _ColumnType = string.Empty;

        /// <summary>
        /// 源类型
        /// </summary>
        public string SourceColumnType { get { return _SourceColumnType; } set { _SourceColumnType = value; } }
        string _SourceColumnType = string.Empty;

        /// <summary>
        /// 是否自增
        /// </summary>
        public bool IsIdentity { get { return _IsIdentity; } set { _IsIdentity = value; } }
        bool _IsIdentity = false;

       

        /// <summary>
        /// 是否为主键
        /// </summary>
        public bool IsKey { get { return _IsIdentity ? false : _IsKey; } set { _IsKey = value; } }
        bool _IsKey = false;

        /// <summary>
        /// 源库中是否主键
        /// </summary>
        public bool SourceIsKey { get { return _SourceIsKey; } set { _SourceIsKey = value; } }
        bool _SourceIsKey = false;

        /// <summary>
        /// 长度
        /// </summary>
        public int ColumnLength { get { return _ColumnLength; } set { _ColumnLength = value; } }
        int _ColumnLength = 0;

        /// <summary>
        /// 源表中长度
        /// </summary>
        public int SourceColumnLength { get { return _SourceColumnLength; } set { _SourceColumnLength = value; } }
        int _SourceColumnLength = 0;

        /// <summary>
        /// 是否可以为空
        /// </summary>
        public bool IsNullable { get { return _IsNullable; } set { _IsNullable = value; } }
        bool _IsNullable = true;

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue { get { return _DefaultValue; } set { _DefaultValue = value; } }
        /// <summary>
        /// This is the only string field without an initializer. SetDefaultValue treats null and
        /// empty alike when deciding whether to apply its fallbacks.
        /// </summary>
        string _DefaultValue;

        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get { return _Comment; } set { _Comment = value; } }
        string _Comment = string.Empty;

        /// <summary>
        /// The steps run in a fixed order: strip characters, apply the forced override, discard
        /// "create default" text, keep any non-empty value, apply the table and column fallbacks,
        /// then apply the type fallback. Example: "((0))" becomes "0" and is kept. A null value
        /// reaches the fallbacks and may become "" or stay null.
        /// </summary>
        public void SetDefaultValue()
        {
            
            // Every parenthesis and single quote is removed, not only the outer ones. For example
            // "('N')" becomes "N", and "('a(b)')" becomes "ab". A null value skips this step.
            if (DefaultValue != null)
                DefaultValue = DefaultValue.Replace("(", "").Replace(")", "").Replace("'", "");
            
            // This runs before the non-empty check below, so "S" replaces whatever default the
            // source column carried for this one table and column pair.
            if (TableInfo.Name == "t_bd_supcust_item" && Name == "supcust_flag") 
                DefaultValue = "S";
            
            // The comparison lowercases the value first, so the match ignores case. A matching
            // value becomes null, which lets the fallbacks below fill it.
            if (!string.IsNullOrEmpty(DefaultValue) && DefaultValue.ToLower().Contains("create default"))
                DefaultValue = null;
            
            // From here on, only null or empty values are changed. Any real default that survived
            // the steps above is returned unchanged.
            if (!string.IsNullOrEmpty(DefaultValue))
                return;

            // Each table and column fallback returns right away, so the type-based rule at the end
            // cannot overwrite the value it sets.
            if (TableInfo.Name == "t_rm_saleman" && Name == "branch_no")
            {
                DefaultValue = "ALL";
                return;
            }

            if (TableInfo.Name == "t_sys_oper_data_grant" && Name == "data_type")
            {
                DefaultValue = "0";
                return;
            }

            // The nine pro_code columns of this table get an explicit empty string and return,
            // whatever their ColumnType is.
            if (TableInfo.Name == "t_bd_item_info")
            {
                if (Name == "pro_code1" || Name == "pro_code2" || Name == "pro_code3" || Name == "pro_code4" ||
                    Name == "pro_code5" || Name == "pro_code6" || Name == "pro_code7" || Name == "pro_code8"
                    || Name == "pro_code9")
                {
                    DefaultValue = "";
                    return;
                }
            }


            // The default is stored as the text "0". GetSqlDefaultValue emits it unquoted only if
            // ColumnType is one of its numeric types.
            if (TableInfo.Name == "t_bd_branch_info" && Name == "price_ratio")
            {
                DefaultValue = "0";
                return;
            }

            //C# 默认值会有NULL,需要处理
            if (TableInfo.Name == "t_sys_operator" && Name == "area_no")
            {
                // This target column is also the one that SetSourceName maps to a different source
                // column for some source versions. Its default is "00" in every case.
                DefaultValue = "00";
                return;
            }

            // String-like types get "" in place of null. This list is shorter than the one in
            // GetSqlDefaultValue: u_card_id, u_sale_id and u_sheet_no are absent here, so those
            // columns keep a null or empty default.
            if (ColumnType == "varchar" || ColumnType == "nvarchar" || ColumnType == "char" || ColumnType == "u_branch_no" || ColumnType == "u_item_no" || ColumnType == "u_memo100" || ColumnType == "u_flag")
                DefaultValue = "";
        }

        /// <summary>
        /// Reads only ColumnType and DefaultValue and does not call SetDefaultValue itself. The
        /// result depends on whether the caller normalized the value first.
        /// </summary>
        public string GetSqlDefaultValue()
        {
            // String-like types get the value wrapped in single quotes, for example "S" becomes
            // "'S'". string.Format renders a null value as empty, so a null default gives "''".
            if (
                ColumnType == "varchar" || ColumnType == "nvarchar" || ColumnType == "char" 
                || ColumnType == "u_branch_no" || ColumnType == "u_item_no" || ColumnType == "u_memo100" 
                || ColumnType == "u_flag" || ColumnType == "u_card_id" || ColumnType == "u_sale_id" || ColumnType == "u_sheet_no"
                )
                return string.Format("'{0}'", DefaultValue);

            // Numeric types return the raw text unquoted, so "1" stays "1". A null, empty or
            // whitespace-only default becomes "0".
            if (ColumnType == "numeric" || ColumnType == "int" 
                ||ColumnType =="smallint" || ColumnType == "bit" || ColumnType=="decimal" 
                || ColumnType == "u_amt" || ColumnType == "u_price"
              )
            {
                if (string.IsNullOrWhiteSpace(DefaultValue))
                    return "0";
                else
                    return DefaultValue;
            }

            // Any type not listed above, such as a date type, gets "''" no matter what
            // DefaultValue holds.
            return "''";
        }

        /// <summary>
        /// Reports whether a source value can be longer than the target column allows. For example,
        /// varchar with source length 40 and target length 20 gives true, and equal lengths give
        /// false.
        /// </summary>
        public bool IsNeedSubstring()
        {
            if (ColumnType == "varchar" || ColumnType == "nvarchar" || ColumnType == "char" 
                || ColumnType == "u_branch_no" || ColumnType == "u_item_no" || ColumnType == "u_memo100"
                || ColumnType == "u_flag")
            {
                if (SourceColumnLength > ColumnLength)
                    return true;
                else
                    return false;
            }

            // Non-string types return false here whatever their lengths are.
            return false;
        }

        /// <summary>
        /// Each block below tests VersionName with case-sensitive Contains against a group of
        /// substrings, then checks for one table and column pair. The first block that matches sets
        /// SourceName and returns. Because the substring groups overlap, block order decides which
        /// mapping wins. Columns that no block matches reach the final line and take their own
        /// Name.
        /// </summary>
        public void SetSourceName(ITransHelper transHelper)
        {
            // Maps item_brand in t_bd_item_brand. Each version in these groups is tested in two
            // spellings, and a VersionName containing either spelling counts as a match.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8")
                )
            {
                if (TableInfo.Name == "t_bd_item_brand" && Name == "item_brand")
                {
                    SourceName = "item_brandno";
                    return;
                }

            }



            // A VersionName that matches both this group and the data_no group below gets
            // item_clsno, because this block is checked first.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8"))
            {
                if (TableInfo.Name == "t_sys_oper_data_grant" && Name == "data_no")
                {
                    SourceName = "item_clsno";
                    return;
                }

            }


            // This block and the next one test the same substrings and differ only in the target
            // column. As separate blocks, each returns on its own match.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
            {
                if (TableInfo.Name == "t_sys_oper_data_grant" && Name == "data_no")
                {
                    SourceName = "item_no";
                    return;
                }
            }

            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
            {
                if (TableInfo.Name == "t_sys_oper_data_grant" && Name == "data_grant")
                {
                    SourceName = "grant_type";
                    return;
                }
            }



            // For the data_type column, this group maps to grant_type while the group below maps
            // to data_grant. A VersionName matching both groups gets grant_type.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9")  
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10")  
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")  
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy") 
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8")
                )
            {
                if (TableInfo.Name == "t_sys_oper_data_grant" && Name == "data_type")
                {
                    SourceName = "grant_type";
                    return;
                }

            }

            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev") 
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv8") 
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8"))
            {
                if (TableInfo.Name == "t_sys_oper_data_grant" && Name == "data_type")
                {
                    SourceName = "data_grant";
                    return;
                }

            }


            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通10") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商慧7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposepro"))
            {
                // Maps card_no in t_rm_vip_info for this group of versions. For every other
                // version, card_no keeps its own name through the fallback.
                if (TableInfo.Name == "t_rm_vip_info" && Name == "card_no")
                {
                    SourceName = "card_flowno";
                    return;
                }

            }


            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8")
                )
            {
                // This block and the next two use nearly the same version group, each mapping one
                // t_sys_operator column to a differently named source column.
                if (TableInfo.Name == "t_sys_operator" && Name == "cashier_flag")
                {
                    SourceName = "charge";
                    return;
                }

            }



            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8")
                )
            {
                // area_no also has a forced default of "00" in SetDefaultValue, so its source name
                // and its default are set independently.
                if (TableInfo.Name == "t_sys_operator" && Name == "area_no")
                {
                    SourceName = "group_id";
                    return;
                }
            }


            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8")
                )
            {
                if (TableInfo.Name == "t_sys_operator" && Name == "discount_rate")
                {
                    SourceName = "limit_discount";
                    return;
                }

            }




            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                  || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8"))
            {
                // Maps the pass column of t_rm_vip_info. The source name is written with a capital
                // O, exactly as it appears here.
                if (TableInfo.Name == "t_rm_vip_info" && Name == "pass")
                {
                    SourceName = "Other2";
                    return;
                }
            }

            // Unlike the other blocks, this one applies to every source version except those whose
            // VersionName contains the excluded substring.
            if (TableInfo.Name == "t_rm_tend_vip_item_info" && Name == "card_type" &&
                !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4"))
            {
                SourceName = "type_id";
                return;
            }






            #region t_bd_item_info


            // The outer version test and table check narrow the choice, and the inner chain picks
            // one of six source names for the matching column.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                  || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通10"))
            {
                if (TableInfo.Name == "t_bd_item_info")
                {
                    // This list names exactly the six columns handled by the branches inside it.
                    // Any other column of t_bd_item_info skips them and goes on to the later
                    // blocks.
                    if (Name == "valid_days" || Name == "new_oper_id" || Name == "modify_oper_id" || Name == "memo" || Name == "sup_rate" || Name == "scheme_price")
                    {
                        if (Name == "valid_days")
                        {
                            SourceName = "num2";
                            return;
                        }
                        else if (Name == "new_oper_id")
                        {
                            SourceName = "build_man";
                            return;
                        }
                        else if (Name == "modify_oper_id")
                        {
                            SourceName = "last_modi_man";
                            return;
                        }
                        else if (Name == "memo")
                        {
                            SourceName = "other1";
                            return;
                        }
                        else if (Name == "sup_rate")
                        {
                            SourceName = "sup_ly_rate";
                            return;
                        }
                        else if (Name == "scheme_price")
                        {
                            SourceName = "trans_price";
                            return;
                        }
                    }
                }
            }

            #endregion

            #region 2015-1-21_增加商业之星支持

            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                  || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通10") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                )
            {
                // Maps measure_flag to num3. The version group is close to, but not the same as,
                // the t_bd_item_info block above.
                if (TableInfo.Name == "t_bd_item_info" && Name == "measure_flag")
                {
                    SourceName = "num3";
                    return;
                }
            }

            #endregion

            #region 2015-11-2_商云sale_price到price_ratio

            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                  || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                 )
            {
                // Maps price_option to price_type in t_bd_branch_info for this group of versions.
                if (TableInfo.Name == "t_bd_branch_info" && Name == "price_option")
                {
                    SourceName = "price_type";
                    return;
                }
            }
            #endregion




            #region 平台相关

            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8"))
            {
                // Two t_bd_supcust_info mappings follow, and the second one applies to a smaller
                // version group than the first.
                if (TableInfo.Name == "t_bd_supcust_info" && Name == "other1")
                {
                    SourceName = "settle_branch";
                    return;
                }
            }


            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8"))
            {
                if (TableInfo.Name == "t_bd_supcust_info" && Name == "memo")
                {
                    SourceName = "other3";
                    return;
                }
            }

            #endregion

            #region v0.0.0.719
            // The last substring in this group and the next one has no number, so it matches more
            // VersionName values than the numbered spellings used in other groups.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通"))
            {
                if (TableInfo.Name == "t_rm_vip_info" && Name == "sav_start_date")
                {
                    SourceName = "vip_start_date";
                    return;
                }
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通"))
            {
                if (TableInfo.Name == "t_rm_vip_info" && Name == "sav_end_date")
                {
                    SourceName = "vip_end_date";
                    return;
                }
            }
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                 || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev"))
            {
                // Maps sale_flag to status for this group. Other versions keep the same name
                // through the fallback.
                if (TableInfo.Name == "t_bd_item_info" && Name == "sale_flag")
                {
                    SourceName = "status";
                    return;
                }
            }

            #endregion

            #region 

            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                  || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10"))
            {
                // This is the only rule that changes more than SourceName: it also sets
                // ColumnLength. Calling IsNeedSubstring after this can give a different result;
                // with SourceColumnLength 20, it is true when ColumnLength is 6 and false once
                // ColumnLength is 20.
                if (TableInfo.Name == "t_rm_vip_info" && Name == "modify_oper")
                {
                    //原来的modify_oper是char(6)，现在改成20长度。装备表结构(t_rm_vip_info)要求varchar（20）
                    //将值先保存在other3
                    SourceName = "other3";
                    ColumnLength = 20;
                    return;
                }
            }
            #endregion




            #region 2016-09-21_专卖，孕婴童，爱贝 项目代码字段

            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9") 
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10") 
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3") 
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy")
                )
            {
                // comp_rate in either of the two tables maps to return_rate, but only for this
                // version group.
                if(TableInfo.Name == "t_bd_item_cls"|| TableInfo.Name == "t_bd_item_brand")
                {
                    if (Name == "comp_rate")
                    {
                        SourceName = "return_rate";
                        return;
                    }
                }
            }

            #endregion 

            // Reached only when no block returned early. It runs for every unmatched column, so
            // any SourceName assigned before the call is overwritten with Name.
            SourceName = Name;

         }

        /// <summary>
        /// Only the sup_acct_back column of t_bd_supcust_info gets a length, fixed at 15. Every
        /// other column keeps whatever ColumnLength already held.
        /// </summary>
        public void SetColumnLength(ITransHelper transHelper)
        {
            if (TableInfo.Name == "t_bd_supcust_info" && Name == "sup_acct_back")
                ColumnLength = 15;
        }

        /// <summary>
        /// This can only clear the flag, for salary_level and photo in t_rm_vip_info, and never
        /// sets it. All other columns keep their stored IsTrans, which still reads false for
        /// identity columns.
        /// </summary>
        public void SetIsTrans()
        {
            if (TableInfo.Name == "t_rm_vip_info")
            {
                if (Name == "salary_level" || Name == "photo")
                    IsTrans = false;
            }
        }
    }
}
