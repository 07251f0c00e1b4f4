/*
 * Builds the pieces of a SELECT over the source database for one table being converted. It
 * produces a select list that renames, recodes, trims, truncates or fills in each column, a key
 * expression made by joining the key columns, and extra filter or join text. GetSelectSQLString
 * walks the table's column map once and, for each column, takes the first matching rule from a
 * long chain keyed on the source and target version names, the target table name and the column's
 * flags. It then adds table-specific WHERE text; for the branch table this first queries the
 * target database through TargetDBHelper. The results come back through three out StringBuilders.
 */
using System;
using System.Data;
using System.Data.Common;
using DataConverter.Core.Model;
using DataConverter.Core.Utils;
using System.Text;
using DataConverter.Core.BLL;
using DataConverter.Core.Common;
namespace DataConverter.Core.Common
{
    public partial class DBOperater
    {
        /// <summary>
        /// The output goes into selectColumns, keyColumn and whereInfo, and each one is rebuilt
        /// from empty on every call. Every select item it emits ends with a comma, so the finished
        /// list also ends with one. Every key part ends with "+','+", so the key text ends with
        /// that dangling concatenation. The method reads TargetDBHelper for the branch table, so
        /// that helper must be usable before the call.
        /// </summary>
        private void GetSelectSQLString(out StringBuilder selectColumns, out StringBuilder keyColumn, out StringBuilder whereInfo, TransTableInfo tableInfo, ITransHelper transHelper)
        {
            // The three builders are created here rather than passed in, so whereInfo is always
            // empty at the start. Every later Contains("WHERE") check therefore sees only text
            // this same call has already appended.
            selectColumns = new StringBuilder();
            keyColumn = new StringBuilder();
            whereInfo = new StringBuilder();
            // Each column is handled in two independent steps. It may add to the key expression,
            // and it may add one item to the select list. Some columns add nothing to the select
            // list at all, so the select list can have fewer entries than the column map.
            foreach (TransColumnInfo column in tableInfo.ColumnList.Values)
            {
                //是否主键列,用来判断重复
                if (column.IsKey)
                {
                    // For the one version marker checked here, the key is not built from the
                    // column. It is a fixed source expression chosen by table name, and it is
                    // added once per key column. For tables other than the two named ones, key
                    // columns under this marker add nothing.
                    if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("佳为"))
                    {
                        if (tableInfo.Name == "t_rm_vip_info")
                        {
                            keyColumn.AppendFormat("{0} +','+", "LTRIM(RTRIM(h#))");
                        }
                        if (tableInfo.Name == "t_bd_item_info")
                        {
                            keyColumn.AppendFormat("{0} +','+", "LTRIM(RTRIM(sx#))");
                        }
                    }
                    else
                    {
                        // The key uses column.Name, the target name, not SourceName, and trims
                        // both sides. With key columns a and b the builder holds "LTRIM(RTRIM(a))
                        // +','+LTRIM(RTRIM(b)) +','+", which is a comma-joined string expression
                        // used to spot duplicates.
                        keyColumn.AppendFormat("{0} +','+", "LTRIM(RTRIM(" + column.Name + "))");
                    }
                }
                // From here on the branches form one if/else chain, and only the first match emits
                // anything for the column. The first checks below apply to any table and run
                // before every version-specific rule. A column caught here never reaches the table
                // rules further down. import_flag is replaced by a fixed text literal on every
                // row.
                if (column.Name.ToLower() == "import_flag")
                {
                    selectColumns.AppendFormat(" '工具导入'" + " as [" + column.Name + "],");
                }
                else if (column.Name.ToLower() == "box_conn_qty" && !column.IsTrans)
                {
                    // box_conn_qty is set to the constant '1' only when the column is not
                    // transferred. A transferred box_conn_qty falls through to the later rules.
                    selectColumns.AppendFormat(" '1'" + " as [" + column.Name + "],");
                }
                else if (column.SourceName.ToLower() == "supcust_no")
                {
                    // The four SourceName checks from here on are case-insensitive and ignore the
                    // table name. Any table with one of these source columns gets the value
                    // trimmed and upper-cased, for example ' ab01 ' becomes 'AB01'.
                    selectColumns.AppendFormat("upper(" + "LTRIM(RTRIM(" + column.SourceName + "))" + ")" + " as [" + column.Name + "],");
                }
                else if (column.SourceName.ToLower() == "main_supcust")
                {
                    selectColumns.AppendFormat("upper(" + "LTRIM(RTRIM(" + column.SourceName + "))" + ")" + " as [" + column.Name + "],");
                }
                else if (column.SourceName.ToLower() == "item_clsno")
                {
                    selectColumns.AppendFormat("upper(" + "LTRIM(RTRIM(" + column.SourceName + "))" + ")" + " as [" + column.Name + "],");
                }
                else if (column.SourceName.ToLower() == "item_brand")
                {
                    selectColumns.AppendFormat("upper(" + "LTRIM(RTRIM(" + column.SourceName + "))" + ")" + " as [" + column.Name + "],");
                }
                else if (column.SourceName == "time_stamp")
                {
                    // A source column named exactly time_stamp (this match is case-sensitive) is
                    // left out of the select list. Key handling has already run above, so a key
                    // time_stamp column still adds to keyColumn.
                    continue;
                }
                else if (tableInfo.Name == "t_bd_branch_info" && column.Name.ToLower() == "isclose")
                {
                    // In the branch table, isclose is always selected as '0', whatever the source
                    // holds.
                    selectColumns.AppendFormat(" '0'" + " as [" + column.Name + "],");
                }
                else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童3")
                    && tableInfo.Name == ("t_rm_vip_info")
                    && column.IsTrans //解决目标表是否是主公司,避免出现修改公司账号，却无法登录情况
                    && column.Name == "oper_id")
                {
                    // For this version and table, oper_id takes oper_id_gi when that value is
                    // non-empty. When oper_id_gi is NULL or '' it falls back to oper_id.
                    selectColumns.AppendFormat("case isnull(oper_id_gi,'') when ''then oper_id else oper_id_gi end as [{0}],", column.Name);
                }
                else if (tableInfo.Name == ("t_bd_item_info") && column.Name == ("combine_sta") && column.IsTrans)
                {
                    // For combine_sta, the source kind decides what happens: a source for which
                    // SourceIsEshop is true copies the value unchanged, and any other source is
                    // recoded on the next branch.
                    if (SourceIsEshop(transHelper))
                    {
                        selectColumns.AppendFormat("[{0}] as [{1}],", column.SourceName, column.Name);
                    }
                    else
                    {
                        // The recoding keeps '1', '2' and '3', maps '6' to '4', and turns every
                        // other value, NULL included, into '0'.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '1' THEN '1' WHEN '2' THEN '2' WHEN '3' THEN '3' WHEN '6' THEN '4'  ELSE '0' END as [{1}],", column.SourceName, column.Name);
                    }
                }
                else if (tableInfo.Name == ("t_rm_vip_info") && column.Name == ("card_status") && column.IsTrans)
                {
                    // Card status keeps the values '0' to '4'. Anything else, including NULL,
                    // becomes '0', so the target only ever receives those five codes.
                    selectColumns.AppendFormat("CASE [{0}] WHEN '0' THEN '0' WHEN '1' THEN '1' WHEN '2' THEN '2' WHEN '3' THEN '3' WHEN '4' THEN '4'  ELSE '0' END as [{1}],", column.SourceName, column.Name);
                }
                else
                {
                    // Inside this final else the rules are a series of separate ifs, not an
                    // else-if chain. Each matching rule must end with continue, or the checks
                    // after it would also run and could append a second item for the same column.
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                        && tableInfo.Name == ("t_bd_item_info") && column.Name == ("product_area") && column.IsTrans)
                    {
                        //改为没有产地这个字段
                        selectColumns.AppendFormat("[{0}]='',", column.SourceName);
                        // Without this continue the column would reach the later rules and could
                        // be emitted twice. The item uses T-SQL alias syntax, so the output column
                        // carries SourceName.
                        continue;
                    }
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") ||
                        transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                        && tableInfo.SourceName == ("t_rm_saleflow_jc_master") && column.Name == ("limit_qty"))
                    {
                        // These three rules match on tableInfo.SourceName, not Name, and do not
                        // check IsTrans. limit_qty is read from the source's jc_qnty, and the next
                        // rule reads real_qty from take_qnty.
                        selectColumns.AppendFormat("[jc_qnty] as {0},", column.Name);
                        continue;
                    }
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") ||
                        transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                        && tableInfo.SourceName == ("t_rm_saleflow_jc_master") && column.Name == ("real_qty"))
                    {
                        selectColumns.AppendFormat("[take_qnty] as {0},", column.Name);
                        continue;
                    }
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                        && tableInfo.SourceName == ("t_rm_saleflow_jc_master") && column.Name == ("sell_way"))
                    {
                        // sell_way is derived from the two quantities: jc_qnty 5 and take_qnty 3
                        // give 2 > 0, so 'A'; equal quantities give ''.
                        selectColumns.AppendFormat("case when jc_qnty-take_qnty>0 then 'A' else '' end as {0},", column.Name);
                        continue;
                    }
                    // When the source is not one for which SourceIsEshop is true, item_stock is
                    // inverted: '1' becomes '0', '0' becomes '1', and any other value, NULL
                    // included, becomes '1'.
                    if (!SourceIsEshop(transHelper)
                        && tableInfo.Name == ("t_bd_item_info") && column.Name == ("item_stock") && column.IsTrans)
                    {
                        selectColumns.AppendFormat("CASE [{0}] WHEN '1' THEN '0' WHEN '0' THEN '1' ELSE '1' END as [{1}],", column.SourceName, column.Name);
                        continue;
                    }
                    //E推
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eshop5")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("esxn6")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("ebeauty5")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eybaby6")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eweight5"))
                        && (transHelper.UserSettingInfo.TargetDB.VersionName.Contains("eshop5")
                        || transHelper.UserSettingInfo.TargetDB.VersionName.Contains("esxn6")
                        || transHelper.UserSettingInfo.TargetDB.VersionName.Contains("ebeauty5")
                        || transHelper.UserSettingInfo.TargetDB.VersionName.Contains("eybaby6")
                        || transHelper.UserSettingInfo.TargetDB.VersionName.Contains("eweight5"))
                        && tableInfo.SourceName == ("t_bd_item_info"))
                    {
                        // These two rules apply only when both the source and target version names
                        // carry one of the listed markers and the source table is t_bd_item_info.
                        // Both tax columns are set to the constant 0.13 on every row.
                        if (column.Name == ("purchase_tax") || column.Name == ("sale_tax"))
                        {
                            selectColumns.AppendFormat("[{0}]=0.13,", column.Name);
                            continue;
                        }
                    }
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eshop5")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("esxn6")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("ebeauty5")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eybaby6")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eweight5")
                        )
                        && (transHelper.UserSettingInfo.TargetDB.VersionName.Contains("eshop5")
                        || transHelper.UserSettingInfo.TargetDB.VersionName.Contains("esxn6")
                        || transHelper.UserSettingInfo.TargetDB.VersionName.Contains("ebeauty5")
                        || transHelper.UserSettingInfo.TargetDB.VersionName.Contains("eybaby6")
                        || transHelper.UserSettingInfo.TargetDB.VersionName.Contains("eweight5")
                        ) && tableInfo.SourceName == ("t_bd_item_info"))
                    {
                        // Under the same source, target and table condition, the three spec and
                        // ratio columns are set to the constant 1.
                        if (column.Name == ("shipment_spec") || column.Name == ("purchase_spec") || column.Name == ("package_ratio"))
                        {
                            selectColumns.AppendFormat("[{0}]=1,", column.Name);
                            continue;
                        }
                    }
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                        && tableInfo.Name == ("t_bd_supcust_info") && column.Name == ("check_out_flag") && column.IsTrans)
                    {
                        // The settlement flag is rotated: '1' becomes '2', '2' becomes '3', '3'
                        // becomes '1', and '0' stays '0'. Any other value passes through trimmed.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '0' THEN '0' WHEN '1' THEN '2'  WHEN '2' THEN '3' WHEN '3' THEN '1' ELSE rtrim(ltrim([{0}])) END as [{1}],", column.SourceName, column.Name);
                        continue;
                    }
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8"))
                        && tableInfo.Name == ("t_bd_supcust_info") && column.Name == ("check_out_flag") && column.IsTrans)
                    {
                        // Here the same rotation applies only to rows whose supcust_flag is 'C';
                        // other rows keep check_out_flag unchanged. The alias is the fixed text
                        // check_out_flag and not column.Name, and the source column is named
                        // directly rather than through SourceName.
                        selectColumns.AppendFormat("CASE " +
                                                   " WHEN check_out_flag='0' AND supcust_flag='C' THEN '0' " +
                                                   " WHEN check_out_flag='1' AND supcust_flag='C' THEN '2' " +
                                                   " WHEN check_out_flag='2' AND supcust_flag='C' THEN '3' " +
                                                   " WHEN check_out_flag='3' AND supcust_flag='C' THEN '1' " +
                                                   " ELSE check_out_flag " +
                                                   " end AS " +
                                                   " check_out_flag,");
                        continue;
                    }
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商慧7")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposepro"))
                        && tableInfo.Name == ("t_bd_supcust_info") && column.IsTrans)
                    {
                        // The rule below sits inside the version-and-table block, and each inner
                        // match ends with continue. Other columns of t_bd_supcust_info skip both
                        // inner rules and go on to the later checks. check_out_flag here uses the
                        // same rotation as the rule above it, but an unknown value is kept
                        // untrimmed.
                        if (column.Name == ("check_out_flag"))
                        {
                            selectColumns.AppendFormat(
                                "CASE [{0}] WHEN '0' THEN '0' WHEN '3' THEN '1' WHEN '1' THEN '2' WHEN '2' THEN '3' ELSE [{0}] END as [{1}],",
                                column.SourceName, column.Name);
                            continue;
                        }
                        if (column.Name == ("sale_way"))
                        {
                            // sale_way 'D' becomes 'C'; every other value is kept.
                            selectColumns.AppendFormat("CASE [{0}] WHEN 'D' THEN 'C' ELSE [{0}] END as [{1}],", column.SourceName, column.Name);
                            continue;
                        }
                    }
                    // From here the rules switch back to an else-if chain, so only one of the
                    // branches below can emit for a column. For these versions, discount for
                    // customer rows ('C') is looked up in t_bd_cust_type through a correlated
                    // subquery on cust_clsno. All other rows get '0'.
                    if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8"))
                            && tableInfo.Name == ("t_bd_supcust_info") && column.Name == ("discount"))
                    {
                        selectColumns.AppendFormat("CASE supcust_flag WHEN 'C' THEN ( SELECT TOP 1 discount " +
                                                    " FROM     t_bd_cust_type " +
                                                    " WHERE     type_id = t_bd_supcust_info.cust_clsno ) " +
                                                    " ELSE '0' END AS discount,");
                    }
                    else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店9")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev9")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通10")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev10"))
                        && tableInfo.Name == ("t_bd_item_info") && column.Name == ("sale_flag"))
                    {
                        // This rule reads the source column literally named status, not
                        // SourceName. It maps '1' to '0', '2' to '2', '4' to '1' and '0' to '3',
                        // and everything else to '0'.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '1' THEN '0' WHEN '2' THEN '2' WHEN '4' THEN '1' WHEN '0' THEN '3' ELSE '0' END as [{1}],", "status", column.Name);
                    }
                    else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖9")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv9")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖10")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv10")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7"))
                        && tableInfo.Name == ("t_bd_item_info") && column.Name == ("item_stock") && column.IsTrans)
                    {
                        // '0' becomes '1' and '2' becomes '0'. Any other value passes through
                        // trimmed.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '0' THEN '1' WHEN '2' THEN '0' ELSE rtrim(ltrim([{0}])) END as [{1}],", column.SourceName, column.Name);
                    }
                    else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8"))
                        && tableInfo.Name == ("t_bd_item_info") && column.Name == ("item_stock") && column.IsTrans)
                    {
                        // This is a plain swap of '0' and '1'. Other values pass through
                        // untrimmed.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '0' THEN '1' WHEN '1' THEN '0' ELSE [{0}] END as [{1}],", column.SourceName, column.Name);
                    }
                    else if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4")
                            && tableInfo.Name == ("t_sys_operator") && column.Name == ("branch_no") && column.IsTrans)
                    {
                        // For an operator's branch_no, the output depends on the source version.
                        // The first case turns 'ALL' into '0000' and prefixes any other value with
                        // '00', so '01' becomes '0001'.
                        if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7"))
                        {
                            selectColumns.AppendFormat("CASE [{0}] WHEN 'ALL' THEN '0000' ELSE '00'+[{0}] END as [{1}],", column.SourceName, column.Name);
                        }
                        else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童", true)
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                        {
                            // 'ALL', one text equivalent and '000' all become '0000'. Any other
                            // value is kept. This format string has no "as", so T-SQL still treats
                            // the bracketed name as the column alias.
                            selectColumns.AppendFormat("CASE [{0}] WHEN 'ALL' THEN '0000' when '全部' then '0000' when '000' then '0000' ELSE {0} end [{1}],", column.SourceName, column.Name);
                        }
                        else if (SourceIsEshop(transHelper) && transHelper.UserSettingInfo.TargetDB.VersionName.Contains("考拉母婴"))
                        {
                            // An eShop-style source paired with a target carrying the checked
                            // marker copies branch_no unchanged.
                            selectColumns.AppendFormat("[{0}] AS [{1}],", column.SourceName, column.Name);
                        }
                        else
                        {
                            // In every other case, only '000' and 'ALL' survive, both as '0000';
                            // any other branch number becomes ''.
                            selectColumns.AppendFormat("CASE [{0}] WHEN '000' THEN '0000' WHEN 'ALL' THEN '0000' ELSE '' END as [{1}],", column.SourceName, column.Name);
                        }
                    }
                    else if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4") && tableInfo.Name == ("t_sys_operator") && column.Name == ("cashier_grant"))
                    {
                        // Both permission columns of t_sys_operator are replaced by fixed
                        // literals, whatever the source holds. The alias form keeps the target
                        // column name.
                        selectColumns.AppendFormat(" [{0}] = '000000000000000000000000000000000000' ,", column.Name);
                    }
                    else if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4") && tableInfo.Name == ("t_sys_operator") && column.Name == ("price_grant"))
                    {
                        selectColumns.AppendFormat(" [{0}] = '000000' ,", column.Name);
                    }
                    else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv8"))
                            && tableInfo.Name == ("t_sys_operator") && column.Name == ("data_type"))
                    {
                        // For these versions, data_type of every operator row is set to '0'.
                        selectColumns.AppendFormat(" [{0}] = '0' ,", column.Name);
                    }
                    else if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy")
                            && tableInfo.Name == ("t_rm_saleman") && column.Name == ("branch_no") && column.IsTrans)
                    {
                        // Salesman branch_no keeps only the '000' case, as '0000'; every other
                        // value becomes 'ALL'.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '000' THEN '0000' ELSE 'ALL' END as [{1}],", column.SourceName, column.Name);
                    }
                    else if (tableInfo.Name == ("t_rm_saleman") && column.Name == ("sale_status") && column.IsTrans)
                    {
                        // Both numeric codes and two text states are accepted. Unknown values,
                        // NULL included, become '1'.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '0' THEN '0' WHEN '1' THEN '1' WHEN '正常' THEN '0' WHEN '禁用' THEN '1' ELSE '1' END as [{1}],", column.SourceName, column.Name);
                    }
                    else if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4") && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通10")
                            && tableInfo.Name == ("t_bd_supcust_info") && column.Name == ("sale_way") && column.IsTrans)
                    {
                        // Only 'A', 'C' and 'F' are kept; any other value becomes 'A'.
                        selectColumns.AppendFormat("CASE [{0}] WHEN 'A' THEN 'A' WHEN 'C' THEN 'C' WHEN 'F' THEN 'F' ELSE 'A' END as [{1}],", column.SourceName, column.Name);
                    }
                    else if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4")
                            && !transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4") && tableInfo.Name == ("t_sys_operator") && column.Name == ("oper_status") && column.IsTrans)
                    {
                        // One operator status text is replaced by another; every other status
                        // passes through unchanged.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '无效' THEN '停用' ELSE [{0}] END as [{1}],", column.SourceName, column.Name);
                    }
                    else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商慧7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposepro"))
                            && tableInfo.Name == ("t_bd_branch_info") && column.Name == ("price_option") && column.IsTrans)
                    {
                        // The price option code is remapped: '3' becomes '7' and '4' becomes '3',
                        // '1' and '2' stay, and everything else becomes '2'.
                        selectColumns.AppendFormat("CASE [{0}] WHEN '1' THEN '1' WHEN '2' THEN '2' WHEN '3' THEN '7' WHEN '4' THEN '3' ELSE '2' END as [{1}],", column.SourceName, column.Name);
                    }
                    else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev"))
                            && tableInfo.Name == ("t_bd_branch_info") && column.Name == ("price_option") && column.IsTrans)
                    {
                        // The price option is derived from price_type rather than copied. '0'
                        // gives '1', '3' gives '2' and 'B' gives '3'. For '1', the result depends
                        // on the parent branch, looked up by the first two characters of this
                        // branch's number. For example, branch '0103' checks branch '01' and gets
                        // '3' if that branch's trade_type is '2', otherwise '2'.
                        selectColumns.AppendFormat("CASE WHEN price_type = '0' THEN '1' " +
                                                    "WHEN price_type = '3' THEN '2' " +
                                                    "WHEN price_type = 'B' THEN '3' " +
                                                    "WHEN price_type = '1' AND ( " +
                                                        "SELECT TOP 1 " +
                                                                "trade_type " +
                                                        "FROM    t_bd_branch_info a " +
                                                        "WHERE   a.branch_no = SUBSTRING(t_bd_branch_info.branch_no, 1, 2) " +
                                                      ") = '2' " +
                                                "THEN '3' ELSE '2' END AS price_option ,");
                    }
                    else
                    {
                        // The rules for the version marker checked here work like the block above.
                        // The inner ifs end with continue, and columns that match none of them
                        // fall through to the salary and default handling below.
                        if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("智百威"))
                        {
                            if (tableInfo.Name == ("t_bd_branch_info"))
                            {
                                if (column.Name == ("branch_no") && column.IsTrans)
                                {
                                    // The branch number is prefixed with '00' after a NULL is
                                    // replaced by the column default, or by '' when the default is
                                    // blank. For example, '01' becomes '0001'.
                                    selectColumns.AppendFormat("LTRIM(RTRIM('00' + isnull([{0}],{2}))) as [{1}],", column.SourceName, column.Name, string.IsNullOrWhiteSpace(column.GetSqlDefaultValue()) ? "''" : column.GetSqlDefaultValue());
                                    continue;
                                }
                                if (column.Name == "trade_type")
                                {
                                    // trade_type is inferred from the length of the source branch
                                    // number: a 2-character number gives '3', and any other length
                                    // gives '5'.
                                    selectColumns.AppendFormat("CASE LEN([branch_no]) WHEN 2 THEN '3' ELSE '5' END as [{0}],", column.Name);
                                    continue;
                                }
                                if (column.Name == "property")
                                {
                                    selectColumns.AppendFormat("'0' as [{0}],", column.Name);
                                    continue;
                                }
                            }

                            if (tableInfo.Name == ("t_rm_vip_info"))
                            {
                                if (column.Name == ("card_no"))
                                {
                                    // The target card_no is read from the source column card_id.
                                    selectColumns.AppendFormat("[card_id] as [card_no],");
                                    continue;
                                }
                            }
                        }
                        // For this version marker the source schema differs entirely. Each known
                        // target column is mapped by name to a source column or a constant. Each
                        // mapped column ends with continue, so unmapped columns still reach the
                        // general handling below.
                        if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("佳为"))
                        {
                            if (tableInfo.Name == ("t_bd_branch_info"))
                            {
                                // The numeric key c is zero-padded to four characters: 7 gives
                                // '00007' and then '0007', and 12 gives '0012'. A value with more
                                // than four digits keeps only its last four.
                                if (column.Name == "branch_no") { selectColumns.AppendFormat("RIGHT('0000' + convert(varchar(10),c),4) as branch_no,"); continue; }
                                if (column.Name == "branch_name") { selectColumns.AppendFormat("lqm as branch_name,"); continue; }
                                if (column.Name == "address") { selectColumns.AppendFormat("lsm as address,"); continue; }
                                if (column.Name == "property") { selectColumns.AppendFormat("'0' as property,"); continue; }
                            }
                            if (tableInfo.Name == ("t_bd_item_cls"))
                            {
                                if (column.Name == "item_clsno") { selectColumns.AppendFormat("convert(varchar(30),c1) as item_clsno,"); continue; }
                                if (column.Name == "item_clsname") { selectColumns.AppendFormat("lqm as item_clsname,"); continue; }
                            }
                            if (tableInfo.Name == ("t_bd_supcust_info"))
                            {
                                if (column.Name == "supcust_no") { selectColumns.AppendFormat("convert(varchar(10),bx#) as supcust_no,"); continue; }
                                // dk = 1 marks a customer ('C'); any other value marks a supplier
                                // ('S'). The following lines fill the rest of the supplier or
                                // customer columns with fixed defaults.
                                if (column.Name == "supcust_flag") { selectColumns.AppendFormat("case dk when 1 then 'C' else 'S' end as supcust_flag,"); continue; }
                                if (column.Name == "sup_name") { selectColumns.AppendFormat("mc as sup_name,"); continue; }
                                if (column.Name == "sup_tel") { selectColumns.AppendFormat("ltfb as sup_tel,"); continue; }
                                if (column.Name == "sup_man") { selectColumns.AppendFormat("lxr as sup_man,"); continue; }
                                if (column.Name == "region_no") { selectColumns.AppendFormat("'1' as region_no,"); continue; }
                                if (column.Name == "display_flag") { selectColumns.AppendFormat("'1' as display_flag,"); continue; }
                                if (column.Name == "check_out_flag") { selectColumns.AppendFormat("'1' as check_out_flag,"); continue; }
                                if (column.Name == "check_out_day") { selectColumns.AppendFormat("30 as check_out_day,"); continue; }
                                if (column.Name == "purchase_day") { selectColumns.AppendFormat("7 as purchase_day,"); continue; }
                                if (column.Name == "po_cycle") { selectColumns.AppendFormat("7 po_cycle,"); continue; }
                                if (column.Name == "pay_flag") { selectColumns.AppendFormat("'0' as pay_flag,"); continue; }
                                if (column.Name == "order_flag") { selectColumns.AppendFormat("'0' as order_flag,"); continue; }
                                // fs# = 3 gives sale_way 'C'; any other value gives 'A'.
                                if (column.Name == "sale_way") { selectColumns.AppendFormat("case when fs# =3 then 'C' else 'A' end as sale_way,"); continue; }
                                if (column.Name == "settle_branch") { selectColumns.AppendFormat("'0' as settle_branch,"); continue; }
                            }
                            if (tableInfo.Name == ("t_bd_item_info"))
                            {
                                // Item fields are converted or renamed from short source columns.
                                // Names default to '' when NULL, and origin is cut to 9
                                // characters.
                                if (column.Name == "item_no") { selectColumns.AppendFormat("convert(varchar(30),sx#) as item_no,"); continue; }
                                if (column.Name == "item_subno") { selectColumns.AppendFormat("tm as item_subno,"); continue; }
                                if (column.Name == "item_clsno") { selectColumns.AppendFormat("convert(varchar(30),dl) as item_clsno,"); continue; }
                                if (column.Name == "item_name") { selectColumns.AppendFormat("isnull(na,'') as item_name,"); continue; }
                                if (column.Name == "item_subname") { selectColumns.AppendFormat("'' as item_subname,"); continue; }
                                if (column.Name == "item_size") { selectColumns.AppendFormat("gg as item_size,"); continue; }
                                if (column.Name == "product_area") { selectColumns.AppendFormat("left(cd,9) as product_area,"); continue; }
                                if (column.Name == "unit_no") { selectColumns.AppendFormat("dw as unit_no,"); continue; }
                                if (column.Name == "purchase_spec") { selectColumns.AppendFormat("hz as purchase_spec,"); continue; }
                                if (column.Name == "price") { selectColumns.AppendFormat("jj as price,"); continue; }
                                if (column.Name == "vip_price") { selectColumns.AppendFormat("dj as vip_price,"); continue; }
                                if (column.Name == "sale_price") { selectColumns.AppendFormat("lsj as sale_price,"); continue; }
                                if (column.Name == "main_supcust") { selectColumns.AppendFormat("hs as main_supcust,"); continue; }
                                // The tax rates are stored as percentages in the source, so 13
                                // becomes round(13/100.00, 2) = 0.13.
                                if (column.Name == "purchase_tax") { selectColumns.AppendFormat("round(up/100.00,2) as purchase_tax,"); continue; }
                                if (column.Name == "sale_tax") { selectColumns.AppendFormat("round(tr/100.00,2) as sale_tax,"); continue; }
                                // A NULL brand becomes a fixed code, and the brand name is a fixed
                                // literal. The following lines set the status-type columns to
                                // constants.
                                if (column.Name == "item_brand") { selectColumns.AppendFormat("isnull(pp,'PP') as item_brand,"); continue; }
                                if (column.Name == "item_brandname") { selectColumns.AppendFormat("'PM' as item_brandname,"); continue; }
                                if (column.Name == "status") { selectColumns.AppendFormat("'1' as status,"); continue; }
                                if (column.Name == "combine_sta") { selectColumns.AppendFormat("'0' as combine_sta,"); continue; }
                                if (column.Name == "display_flag") { selectColumns.AppendFormat("'1' as display_flag,"); continue; }
                                if (column.Name == "num3") { selectColumns.AppendFormat("0 as num3,"); continue; }
                                if (column.Name == "item_stock") { selectColumns.AppendFormat("'0' as item_stock,"); continue; }
                                if (column.Name == "item_sup_flag") { selectColumns.AppendFormat("'A' as item_sup_flag,"); continue; }
                            }
                            if (tableInfo.Name == ("t_rm_vip_type"))
                            {
                                // The member type key is the numeric c converted to text; the
                                // other type columns are mostly constants.
                                if (column.Name == "type_id") { selectColumns.AppendFormat("convert(varchar(10),c) as type_id,"); continue; }
                                if (column.Name == "type_name") { selectColumns.AppendFormat("lqm as type_name,"); continue; }
                                if (column.Name == "sale_way") { selectColumns.AppendFormat("'1' as sale_way,"); continue; }
                                if (column.Name == "discount") { selectColumns.AppendFormat("1 as discount,"); continue; }
                                if (column.Name == "oper_id") { selectColumns.AppendFormat("'1001' as oper_id,"); continue; }
                                // oper_date is stamped with the source server's current time when
                                // the query runs.
                                if (column.Name == "oper_date") { selectColumns.AppendFormat("getdate() as oper_date,"); continue; }

                                if (column.Name == "saving_flag") { selectColumns.AppendFormat("'1' as saving_flag,"); continue; }
                                if (column.Name == "price_type") { selectColumns.AppendFormat("'0' as price_type,"); continue; }
                            }

                            if (tableInfo.Name == ("t_rm_vip_info"))
                            {
                                // Member card ids and numbers come from the two numeric source
                                // keys, converted to text.
                                if (column.Name == "card_id") { selectColumns.AppendFormat("convert(varchar(30),h#) as card_id,"); continue; }
                                if (column.Name == "card_no") { selectColumns.AppendFormat("convert(varchar(30),nh#) as card_no,"); continue; }
                                // card_type keeps the first two characters of kl as text: 123
                                // becomes '12'.
                                if (column.Name == "card_type") { selectColumns.AppendFormat("left(convert(varchar(20),kl),2) as card_type,"); continue; }
                                if (column.Name == "vip_name") { selectColumns.AppendFormat("hr as vip_name,"); continue; }
                                // xgr = 1 selects the first literal; any other value, NULL
                                // included, selects the second.
                                if (column.Name == "vip_sex") { selectColumns.AppendFormat("(case when xgr=1 then '女' else '男' end) as vip_sex,"); continue; }
                                if (column.Name == "mobile") { selectColumns.AppendFormat("ten as mobile,"); continue; }
                                if (column.Name == "oper_id") { selectColumns.AppendFormat("'1001' as oper_id,"); continue; }
                                if (column.Name == "oper_date") { selectColumns.AppendFormat("rq as oper_date,"); continue; }
                                // A missing start date falls back to the time the query runs.
                                if (column.Name == "vip_start_date") { selectColumns.AppendFormat("isnull(csrq,getdate()) as vip_start_date,"); continue; }
                                if (column.Name == "vip_end_date") { selectColumns.AppendFormat("zzrq as vip_end_date,"); continue; }
                                if (column.Name == "bth_flag") { selectColumns.AppendFormat("'1' as bth_flag,"); continue; }
                                // The remaining member columns get fixed values: an effectively
                                // unlimited use count, active status, and branch '0000'.
                                if (column.Name == "use_num") { selectColumns.AppendFormat("999999 as use_num,"); continue; }
                                if (column.Name == "card_status") { selectColumns.AppendFormat("'0' as card_status,"); continue; }
                                if (column.Name == "branch_no") { selectColumns.AppendFormat("'0000' as branch_no,"); continue; }
                            }

                            if (tableInfo.Name == ("t_bd_item_barcode"))
                            {
                                if (column.Name == "item_no") { selectColumns.AppendFormat("convert(varchar(30),sx1) as item_no,"); continue; }
                                // Barcodes are trimmed on the right only.
                                if (column.Name == "item_barcode") { selectColumns.AppendFormat("rtrim(tm1) as item_barcode,"); continue; }
                            }

                            if (tableInfo.Name == ("t_im_branch_stock"))
                            {
                                if (column.Name == "branch_no") { selectColumns.AppendFormat("convert(varchar(10),sn#) as branch_no,"); continue; }
                                if (column.Name == "item_no") { selectColumns.AppendFormat("convert(varchar(30),ks#) as item_no,"); continue; }
                                // Stock quantity and average cost are copied. cost_amt is computed
                                // per row, so ukc 10 and kcjj 2.5 give 25.
                                if (column.Name == "stock_qty") { selectColumns.AppendFormat("ukc as stock_qty,"); continue; }
                                if (column.Name == "avg_cost") { selectColumns.AppendFormat("kcjj as avg_cost,"); continue; }
                                if (column.Name == "cost_amt") { selectColumns.AppendFormat("ukc * kcjj as cost_amt,"); continue; }
                                if (column.Name == "min_qty") { selectColumns.AppendFormat("0 as min_qty,"); continue; }
                                if (column.Name == "max_qty") { selectColumns.AppendFormat("0 as max_qty,"); continue; }
                            }
                        }

                        // The inner ifs above either continue or fall through. This starts a new
                        // else-if chain, so at most one of the following rules, or the generic
                        // handling at the end, emits the column. The first rule maps the free-text
                        // salary ranges to bands 0 to 5; unknown or NULL text becomes '0'.
                        if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心3")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv3")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8"))
                            && tableInfo.Name == ("t_rm_vip_info") && column.Name == ("salary_level"))
                        {
                            selectColumns.AppendFormat("CASE [{0}] WHEN '保密' THEN '0' WHEN '无收入' THEN '1' WHEN '500以下' THEN '1' WHEN '500-1000' THEN '1' WHEN '1000以下' THEN '1' WHEN '1000-2000' THEN '2' WHEN '2000-3000' THEN '2' WHEN '1000-3000' THEN '2' WHEN '3000-5000' THEN '3' WHEN '5000-8000' THEN '4' WHEN '10000以上' THEN '5' WHEN '10000-20000' THEN '5' WHEN '20000以上' THEN '5' ELSE  '0' END as [{1}],", column.SourceName, column.Name);
                        }
                        else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("称心8")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmbalv8"))
                            && tableInfo.Name == ("t_rm_vip_info") && column.Name == ("salary_level"))
                        {
                            // This version uses a finer scale, bands 0 to 7, with the ranges above
                            // 8000 split out. Unknown text still becomes '0'.
                            selectColumns.AppendFormat("CASE [{0}] WHEN '保密' THEN '0' WHEN '1000以下' THEN '1' WHEN '1000-3000' THEN '2' WHEN '3000-5000' THEN '3' WHEN '5000-8000' THEN '4' WHEN '8000-10000' THEN '5' WHEN '10000-20000' THEN '6' WHEN '20000以上' THEN '7' ELSE  '0' END as [{1}],", column.SourceName, column.Name);
                        }
                        else if (tableInfo.Name == ("t_rm_vip_type") && column.Name == ("acc_flag")
                            && (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通10")))
                        {
                            // acc_flag is inverted: '0' becomes '1', and anything else, NULL
                            // included, becomes '0'. The alias is fixed text, and the format
                            // arguments are not used by the format string.
                            selectColumns.AppendFormat("CASE WHEN acc_flag = '0' THEN '1' ELSE '0' END as acc_flag,"
                                        , column.SourceName, column.Name);
                        }
                        else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10"))
                                && tableInfo.Name == ("t_bd_item_info") && column.Name == ("sale_flag"))
                        {
                            // This rule and the next use the same sale_flag mapping: '3' and '1'
                            // swap places in the target code, '4' becomes '3', '2' stays, and
                            // anything else becomes '0'.
                            selectColumns.AppendFormat("CASE [{0}] WHEN '1' THEN '0' WHEN '2' THEN '2' WHEN '3' THEN '1' WHEN '4' THEN '3' ELSE '0' END as [{1}],"
                                                        , column.SourceName, column.Name);
                        }
                        else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7"))
                                && tableInfo.Name == ("t_bd_item_info") && column.Name == ("sale_flag"))
                        {
                            selectColumns.AppendFormat("CASE [{0}] WHEN '1' THEN '0' WHEN '2' THEN '2' WHEN '3' THEN '1' WHEN '4' THEN '3' ELSE '0' END as [{1}],"
                                                        , column.SourceName, column.Name);
                        }
                        else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐8")
                                && tableInfo.Name == ("t_bd_item_info") && column.Name == "sale_flag")
                        {
                            // This version adds '0' to the mapping as '3'. The rest matches the
                            // rule above.
                            selectColumns.AppendFormat("CASE [{0}] WHEN '0' THEN '3' WHEN '1' THEN '0' WHEN '2' THEN '2' WHEN '3' THEN '1' WHEN '4' THEN '3' ELSE '0' END as [{1}],"
                                                        , column.SourceName, column.Name);
                        }
                        else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐9")
                                && tableInfo.Name == ("t_bd_item_info") && column.Name == "sale_flag")
                        {
                            // Here '0', '1' and '2' all become '0', '5' becomes '2', '4' becomes
                            // '1' and '3' stays. Anything else becomes '0'.
                            selectColumns.AppendFormat("CASE [{0}] WHEN '0' THEN '0' WHEN '1' THEN '0' WHEN '2' THEN '0' WHEN '5' THEN '2' WHEN '3' THEN '3' WHEN '4' THEN '1' ELSE '0' END as [{1}],"
                                                        , column.SourceName, column.Name);
                        }
                        else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issyytv3")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝")
                                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("issabmy"))
                                && tableInfo.Name == ("t_bd_base_code") && column.Name == ("type_no"))
                        {
                            // Two base-code type numbers are renamed; every other type passes
                            // through.
                            selectColumns.AppendFormat("CASE [{0}] WHEN 'CO' THEN 'S5' WHEN 'SI' THEN 'S6' ELSE [{0}] END as [{1}],", column.SourceName, column.Name);
                        }
                        else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X")
                            || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10"))
                            && tableInfo.Name == ("t_bd_item_info") && column.Name == ("direct") && column.IsTrans)
                        {
                            // This CASE has no ELSE, so any value other than '0' to '3' is
                            // selected as NULL.
                            selectColumns.AppendFormat("CASE [{0}] WHEN '1' THEN '1' WHEN '2' THEN '2' WHEN '3' THEN '3' WHEN '0' THEN '0' END as [{1}],", column.SourceName, column.Name);
                        }
                        else if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("孕婴童专业版")
                             ||
                             transHelper.UserSettingInfo.SourceDB.VersionName.Contains("爱贝"))
                            && tableInfo.Name == ("t_bd_item_info") && column.Name == ("stock_type"))
                        {
                            // stock_type is read from the source column type_id. A NULL is
                            // replaced by the column default, which is inserted as-is without the
                            // '' fallback used elsewhere.
                            selectColumns.AppendFormat("isnull([{0}],{2}) as [{1}],", "type_id", column.Name, column.GetSqlDefaultValue());
                            continue;
                        }
                        else if (tableInfo.Name == ("t_rm_vip_type") && column.Name == "unbind_online")
                        {
                            // unbind_online is a constant '1' for every member type row, whatever
                            // the source holds.
                            selectColumns.AppendFormat("'1' as [{0}],", "unbind_online");
                        }
                        else
                        {
                            // This is the generic handling, reached only when no rule above
                            // matched. Columns that are not transferred take a constant or
                            // nothing. Transferred columns are copied with NULL replacement,
                            // trimming or truncation chosen from their type.
                            if (!column.IsTrans)
                            {
                                // A non-transferred column gets a constant when it is required or
                                // has a default (supcust_clsno is always included). The T-SQL form
                                // [SourceName]=value names the output after SourceName, and a
                                // blank default becomes ''. Datetime columns skip this and fall to
                                // the checks below.
                                if (!column.IsNullable || column.DefaultValue != null || column.Name == ("supcust_clsno"))
                                {
                                    if (column.ColumnType != "datetime")
                                    {
                                        selectColumns.AppendFormat("[{0}]={1},", column.SourceName, string.IsNullOrWhiteSpace(column.GetSqlDefaultValue()) ? "''" : column.GetSqlDefaultValue());
                                        continue;
                                    }
                                }
                                // A non-transferred column that reaches this point is nullable
                                // with no default, or is a datetime. Apart from the two cases
                                // below, it emits no select item and is absent from the query.
                                if (tableInfo.Name == ("t_rm_saleman") && column.Name == ("branch_no"))
                                {
                                    selectColumns.AppendFormat("[{0}]='ALL',", column.Name);
                                }
                                else if (tableInfo.Name == ("t_bd_branch_info") && column.Name == ("price_option"))
                                {
                                    selectColumns.AppendFormat("[{0}]='',", column.Name);
                                }
                            }
                            else
                            {
                                // For a transferred column that is required or has a default, and
                                // is not a datetime, NULLs are replaced by the SQL default in the
                                // forms below, and the loop moves on. Other transferred columns
                                // fall to the checks starting at the datetime rule.
                                if (!column.IsNullable || column.DefaultValue != null)
                                {
                                    if (column.ColumnType != "datetime")
                                    {
                                        if (tableInfo.Name == ("t_rm_vip_info") && column.SourceName.ToLower() == "bth_flag")
                                        {
                                            // This birthday-calendar flag rule applies only in
                                            // this required-or-defaulted path. Here '0' and one
                                            // calendar text give '0', '1' gives '1', and
                                            // everything else becomes '1'. The nullable path below
                                            // defaults to '0' instead.
                                            selectColumns.AppendFormat("CASE [{0}] WHEN '公历' THEN '0' WHEN '0' THEN '0' WHEN '1' THEN '1' ELSE '1' END as [{1}],", column.SourceName, column.Name);
                                        }
                                        //处理类型的长度和原类型的长度之间的关系
                                        else if (column.IsNeedSubstring() && column.ColumnLength >= 20 && column.SourceColumnLength > column.ColumnLength)//用户定义的类型是varchar(0)就是它的真实长度
                                        {
                                            //-1 => varchar(max)
                                            //1073741822 => text
                                            selectColumns.AppendFormat("left(isnull([{0}],{2}),CASE WHEN DATALENGTH(isnull([{0}],{2})) > {3} THEN ({3}/2) ELSE {3} END) as [{1}],", column.SourceName, column.Name, string.IsNullOrWhiteSpace(column.GetSqlDefaultValue()) ? "''" : column.GetSqlDefaultValue(), column.ColumnLength);
                                        }
                                        else if (column.IsNeedSubstring())
                                        {
                                            // Short targets, or sources no longer than the target,
                                            // are cut to ColumnLength characters with no byte
                                            // check.
                                            selectColumns.AppendFormat("left(isnull([{0}],{2}),{3}) as [{1}],", column.SourceName, column.Name, string.IsNullOrWhiteSpace(column.GetSqlDefaultValue()) ? "''" : column.GetSqlDefaultValue(), column.ColumnLength);
                                        }
                                        else if (column.ColumnType == "varchar" || column.ColumnType == "nvarchar" || column.ColumnType == "char"
                                            || column.ColumnType == "u_branch_no" || column.ColumnType == "u_item_no"
                                            || column.ColumnType == "u_memo100" || column.ColumnType == "u_flag")
                                        {
                                            // String-like types, including the listed user-defined
                                            // ones, are trimmed on both sides after NULL
                                            // replacement. This path passes the default without
                                            // the blank-to-'' fallback.
                                            selectColumns.AppendFormat("LTRIM(RTRIM(isnull([{0}],{2}))) as [{1}],", column.SourceName, column.Name, column.GetSqlDefaultValue());
                                        }
                                        else
                                        {
                                            selectColumns.AppendFormat("isnull([{0}],{2}) as [{1}],", column.SourceName, column.Name, column.GetSqlDefaultValue());
                                        }
                                        // This continue ends the column here, so the nullable and
                                        // datetime handling below runs only for columns this
                                        // branch did not catch.
                                        continue;
                                    }
                                }
                                if (!column.IsNullable && column.ColumnType == "datetime")
                                {
                                    // A NULL in a required datetime becomes today's date: style
                                    // 120 formats the value as text, and varchar(10) keeps just
                                    // the date part.
                                    selectColumns.AppendFormat("isnull([{0}],CONVERT([varchar](10),getdate(),(120))) as [{1}],", column.SourceName, column.Name);
                                }
                                else if (tableInfo.Name == ("t_rm_vip_info") && column.SourceName.ToLower() == "bth_flag")
                                {
                                    // This is the nullable counterpart of the calendar-flag rule.
                                    // Here '1' and one calendar text give '1', and anything else,
                                    // NULL included, becomes '0'.
                                    selectColumns.AppendFormat("CASE [{0}] WHEN '0' THEN '0' WHEN '1' THEN '1' WHEN '农历' THEN '1'  ELSE '0' END as [{1}],", column.SourceName, column.Name);
                                }
                                else if (column.IsNeedSubstring() && column.ColumnLength >= 20 && column.SourceColumnLength > column.ColumnLength)
                                {
                                    // This is the same byte-aware truncation as in the required
                                    // path, with NULL replaced by the default or ''.
                                    selectColumns.AppendFormat("left(isnull([{0}],{2}),CASE WHEN DATALENGTH(isnull([{0}],{2})) > {3} THEN ({3}/2) ELSE {3} END) as [{1}],", column.SourceName, column.Name, string.IsNullOrWhiteSpace(column.GetSqlDefaultValue()) ? "''" : column.GetSqlDefaultValue(), column.ColumnLength);
                                }
                                else if (column.IsNeedSubstring())
                                {
                                    // Unlike the path above, NULL is not replaced here, so a NULL
                                    // source value stays NULL after truncation.
                                    selectColumns.AppendFormat("left([{0}],{2}) as [{1}],", column.SourceName, column.Name, column.ColumnLength);
                                }
                                else if (column.ColumnType == "varchar" || column.ColumnType == "nvarchar" || column.ColumnType == "char"
                                    || column.ColumnType == "u_branch_no" || column.ColumnType == "u_item_no"
                                    || column.ColumnType == "u_memo100" || column.ColumnType == "u_flag")
                                {
                                    // Nullable string-like columns are trimmed after NULL
                                    // replacement. A blank default falls back to ''.
                                    selectColumns.AppendFormat("LTRIM(RTRIM(isnull([{0}],{2}))) as [{1}],", column.SourceName, column.Name, string.IsNullOrWhiteSpace(column.GetSqlDefaultValue()) ? "''" : column.GetSqlDefaultValue());
                                }
                                else
                                {
                                    // Any remaining transferred column is copied with NULL
                                    // replaced by its default, or by '' when that default is
                                    // blank.
                                    selectColumns.AppendFormat("isnull([{0}],{2}) as [{1}],", column.SourceName, column.Name, string.IsNullOrWhiteSpace(column.GetSqlDefaultValue()) ? "''" : column.GetSqlDefaultValue());
                                }
                            }
                        }
                    }
                }
            }
            // After the column loop, filter text is added per table. For this version marker the
            // clauses are written in lower case and some end in ORDER BY. Anything appended to
            // whereInfo afterwards would therefore follow that ORDER BY.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("佳为"))
            {
                if (tableInfo.Name == ("t_bd_branch_info"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        // Branches are limited to rows with lb = 2, a nonzero number and a
                        // non-empty name, ordered by number.
                        whereInfo.AppendFormat(" lb=2 and c<> 0 and len(lqm) > 0" +
                                    " order by c asc");
                    }
                    else
                    {
                        whereInfo.AppendFormat(" where lb=2 and c<> 0 and len(lqm) > 0 order by c asc");
                    }
                }
                if (tableInfo.Name == ("t_bd_item_cls"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        // Item classes are limited to rows with lb = 1 and a nonzero code of at
                        // most seven digits, so 1234567 is kept and 12345678 is dropped.
                        whereInfo.AppendFormat(" lb = 1 and c1<>0 and len(convert(varchar(30),c1))<=7 order by c1 asc");
                    }
                    else
                    {
                        whereInfo.AppendFormat(" where lb = 1 and c1<>0 and len(convert(varchar(30),c1))<=7 order by c1 asc");
                    }
                }

                if (tableInfo.Name == ("t_rm_vip_type"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        // Member types are the rows with lb = 8.
                        whereInfo.AppendFormat(" lb = 8");
                    }
                    else
                    {
                        whereInfo.AppendFormat(" where lb = 8");
                    }
                }
                if (tableInfo.Name == ("t_rm_vip_info"))
                {
                    // For this table whereInfo carries a LEFT JOIN rather than a filter. The text
                    // must come straight after the source table name, before any WHERE.
                    whereInfo.AppendFormat(" left join jkdjtab on jhdjtab.h#=jkdjtab.d#");
                }
                if (tableInfo.Name == ("t_bd_supcust_info"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        // Only suppliers with yb = 0 are selected.
                        whereInfo.AppendFormat(" yb = 0");
                    }
                    else
                    {
                        whereInfo.AppendFormat(" where yb = 0");
                    }
                }
            }
            else
            {
                //营销员没有采购员
                if (tableInfo.Name == ("t_sys_operator"))
                {
                    // For all other versions, each block below checks whether an earlier block in
                    // this method already opened a WHERE. If so it appends AND; otherwise it
                    // starts the clause itself. The operator row '1001' is excluded so it does not
                    // clash with the account of that id in the target.
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        //和易宾666的账号不能冲突
                        whereInfo.AppendFormat(" AND oper_id !='1001' ");
                    }
                    else
                    {
                        //和易宾666的账号不能冲突
                        whereInfo.AppendFormat(" WHERE oper_id !='1001' ");
                    }
                }

                // The same operator id is dropped from the permission grants. For this table a
                // later block adds a second condition with AND after this one.
                if (tableInfo.Name == ("t_sys_oper_data_grant"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        //权限表剔除转换后的系统账号
                        whereInfo.AppendFormat(" AND oper_id !='1001' ");
                    }
                    else
                    {
                        // This starts the WHERE clause that the data_grant filter further down
                        // then extends with AND.
                        whereInfo.AppendFormat(" WHERE oper_id !='1001' ");
                    }
                }
                if (tableInfo.Name == ("t_bd_branch_info"))
                {
                    //保留原来总部和目标的的的总部
                    int recordCount = 0;
                    // This is the one step that touches the target database. It counts existing
                    // headquarter rows, numbered '0000' or '000001', and the connection is
                    // disposed as soon as the count is read.
                    using (DbConnection targetConnection = TargetDBHelper.CreateConnection())
                    {
                        string sqlCommand = "select COUNT(1) FROM t_bd_branch_info where branch_no = '0000' or branch_no ='000001'";
                        recordCount = Convert.ToInt32(TargetDBHelper.ExecuteQueryAsSingle(targetConnection, sqlCommand, CommandType.Text, null));
                    }
                    // Source rows with the two headquarter names are excluded only when the target
                    // already has a headquarter row. With a count of 0 all source branches are
                    // selected.
                    if (recordCount > 0)
                    {
                        if (whereInfo.ToString().Contains("WHERE"))
                        {
                            whereInfo.AppendFormat(" AND branch_name !='总部' and branch_name !='总部仓库' ");
                        }
                        else
                        {
                            whereInfo.AppendFormat(" WHERE branch_name !='总部' and branch_name !='总部仓库' ");
                        }
                        //柜台最高总部转换会报错;这个不影响总部商家转换;
                        if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("智百威"))
                        {
                            // Because the name filter above has already opened the WHERE, this
                            // check always finds it, so the two branch numbers are excluded with
                            // AND.
                            if (whereInfo.ToString().Contains("WHERE"))
                            {
                                whereInfo.AppendFormat(" AND branch_no != '00' and branch_no != '0001' ");
                            }
                            else
                            {
                                whereInfo.AppendFormat(" WHERE branch_no != '00' and branch_no != '0001' ");
                            }
                        }
                    }
                }
                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商慧7")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposepro")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8"))
                {
                    //剔除保留的无人认领的营业员
                    if (tableInfo.Name == ("t_rm_saleman"))
                    {
                        // For the listed versions, the reserved salesman '9999' is left out.
                        if (whereInfo.ToString().Contains("WHERE"))
                        {
                            whereInfo.AppendFormat(" AND sale_id!='9999' ");
                        }
                        else
                        {
                            whereInfo.AppendFormat(" WHERE sale_id!='9999' ");
                        }
                    }
                }
                //以总公司存储;还是以柜台存储;
                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7"))
                {
                    if (tableInfo.Name == ("t_bd_supcust_item"))
                    {
                        if (whereInfo.ToString().Contains("WHERE"))
                        {
                            // For these versions, supplier-item rows are taken only from branch
                            // '00'.
                            whereInfo.AppendFormat(" AND branch_no='00' ");
                        }
                        else
                        {
                            whereInfo.AppendFormat(" WHERE branch_no='00' ");
                        }
                    }
                }
                //剔除超额的促销
                if (tableInfo.Name == ("t_rm_tend_vip_info"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        // Only rows with quantity left, limit_qty - real_qty > 0, are kept: 5 and
                        // 3 pass, while 3 and 3 are dropped.
                        whereInfo.AppendFormat(" AND limit_qty - real_qty > 0 ");
                    }
                    else
                    {
                        whereInfo.AppendFormat(" WHERE limit_qty - real_qty > 0 ");
                    }
                }

                //过滤删除数据
                if (tableInfo.Name == ("t_sys_oper_data_grant") && tableInfo.ColumnList.ContainsKey("data_grant"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        // The filter uses the source name of the mapped data_grant column and
                        // keeps rows where it equals 1. Because the oper_id block above has
                        // already opened the WHERE, this appends with AND.
                        whereInfo.AppendFormat(" AND " + tableInfo.ColumnList["data_grant"].SourceName + " = 1 ");
                    }
                    else
                    {
                        whereInfo.AppendFormat(" WHERE  " + tableInfo.ColumnList["data_grant"].SourceName + " = 1 ");
                    }
                }


                //自助促销
                if (tableInfo.Name == ("t_rm_gift_certificate"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        // Only active certificates valid today are kept. Style 121 cut to ten
                        // characters gives yyyy-mm-dd strings, and those compare correctly as text
                        // in BETWEEN.
                        whereInfo.AppendFormat(@" and status='1' "
                                    + " and (convert(varchar(10),getdate(),121) between convert(varchar(10),begin_date,121)"
                                    + " and convert(varchar(10),end_date,121))");
                    }
                    else
                    {
                        whereInfo.AppendFormat(@" WHERE status='1'" + " and (convert(varchar(10),getdate(),121) between convert(varchar(10),begin_date,121)" + " and convert(varchar(10),end_date,121)) ");
                    }
                }


                if (tableInfo.Name == ("t_bd_item_info"))
                {
                    if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8")
                    || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店9")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev9")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("e店通10")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev10")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8"))
                    {
                        // Each item-table branch below picks AND or WHERE inline and excludes the
                        // deleted-status code used by that source family. This version list is
                        // checked first, so a version name matching it never reaches the branches
                        // below.
                        whereInfo.AppendFormat(" {0} status != '2' ", whereInfo.ToString().Contains("WHERE") ? "AND" : "WHERE");//已删除
                    }
                    else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8")
                         || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云X")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv10"))
                    {
                        whereInfo.AppendFormat(" {0} status != '2' ", whereInfo.ToString().Contains("WHERE") ? "AND" : "WHERE");//已删除
                    }
                    else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商慧7")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposepro"))
                    {
                        // This family marks deleted items with status '5' instead of '2'.
                        whereInfo.AppendFormat(" {0} status !=  '5'  ", whereInfo.ToString().Contains("WHERE") ? "AND" : "WHERE");//已删除
                    }
                    else if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7")
                        || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7"))
                    {
                        whereInfo.AppendFormat(" {0} status !=  '5'  ", whereInfo.ToString().Contains("WHERE") ? "AND" : "WHERE");//已删除
                    }
                    else
                    {
                        // All other sources filter on sale_flag rather than status, except the
                        // version checked here, which gets no item filter at all.
                        if (!transHelper.UserSettingInfo.SourceDB.VersionName.Contains("智百威"))
                            whereInfo.AppendFormat(" {0} sale_flag != '2' ", whereInfo.ToString().Contains("WHERE") ? "AND" : "WHERE");//已删除
                    }
                }
                if (tableInfo.Name == ("t_rm_salespe_info"))//促销员
                {
                    // Only promoter rows with pay_flag '0' are selected.
                    whereInfo.AppendFormat(" {0} pay_flag =  '0'  ", whereInfo.ToString().Contains("WHERE") ? "AND" : "WHERE");//已删除
                }
            }
        }
    }
}
