/*
 * Builds extra WHERE conditions for reading a source table by appending text to the caller's
 * StringBuilder. AppendWhereClause applies fixed per-table exclusions first. It then applies rules
 * chosen by substring matches on the source version name. Last, it runs at most one
 * ICustomSqlFilter whose attribute exactly matches both version names. Each rule opens the clause
 * with WHERE, or continues it with AND if the builder's text already contains WHERE. An unmatched
 * table keeps its builder unchanged, unless the version triggers the WHERE 1=1 seed or a custom
 * filter appends.
 */
using DataConverter.Core.Model;
using EVMETOR.Core;
using System;
using System.Linq;
using System.Text;
using DataConverter.Core.Common.CustomFilter;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// Holds no state; its single static method mutates the supplied StringBuilder in place and
    /// returns nothing.
    /// </summary>
    public class DataSourceFilter
    {
        /// <summary>
        /// 添加数据过滤条件
        /// </summary>
        /// <param name="tableInfo"></param>
        /// <param name="transHelper"></param>
        /// <param name="whereInfo"></param>
        public static void AppendWhereClause(TransTableInfo tableInfo, ITransHelper transHelper, StringBuilder whereInfo)
        {
            //过滤基础资料明细表中指定类别
            if (tableInfo.Name == "t_bd_base_code")
            {
                // The builder may already hold a clause from earlier code or an earlier rule here,
                // so every rule checks first. Example: an empty builder for t_bd_base_code becomes
                // " WHERE type_no!='PP' and type_no!='RG' ".
                if (whereInfo.ToString().Contains("WHERE"))
                {
                    whereInfo.AppendFormat(" AND type_no!='{0}' and type_no!='{1}' ", "PP", "RG");
                }
                else
                {
                    whereInfo.AppendFormat(" WHERE type_no!='{0}' and type_no!='{1}' ", "PP", "RG");
                }
            }
            //过滤操作员表中操作员ID为 1001
            if (tableInfo.Name == "t_sys_operator")
            {
                if (whereInfo.ToString().Contains("WHERE"))
                {
                    whereInfo.AppendFormat(" AND oper_id !='1001' ");
                }
                else
                {
                    whereInfo.AppendFormat(" WHERE oper_id !='1001' ");
                }
            }
            //过滤操作员数据权限表中操作员为1001
            if (tableInfo.Name == "t_sys_oper_data_grant")
            {
                if (whereInfo.ToString().Contains("WHERE"))
                {
                    whereInfo.AppendFormat(" AND oper_id !='1001' ");
                }
                else
                {
                    whereInfo.AppendFormat(" WHERE oper_id !='1001' ");
                }
            }
            //过滤机构表中机构名称为总部和总部仓库
            if (tableInfo.Name == "t_bd_branch_info")
            {
                if (whereInfo.ToString().Contains("WHERE"))
                {
                    whereInfo.AppendFormat(" AND branch_name !='总部' and branch_name !='总部仓库' ");
                }
                else
                {
                    whereInfo.AppendFormat(" WHERE branch_name !='总部' and branch_name !='总部仓库' ");
                }
            }

            //烘焙版本过滤条件
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("烘焙9"))
            {
                // The version test uses Contains, so any source version name that includes this
                // text selects these rules.
                if (!whereInfo.ToString().Contains("WHERE"))
                {
                    // Seeding an always-true condition lets every case below start with AND. For a
                    // table not listed in the switch, the builder then holds only " WHERE  1=1 ".
                    whereInfo.AppendFormat(" WHERE  1=1 ");
                }
                switch (tableInfo.Name)
                {
                    case "t_bd_branch_info":
                        // For t_bd_branch_info, this is added to the branch_name exclusions above,
                        // so rows must pass both.
                        whereInfo.AppendFormat(" AND trade_type<>'2' ");
                        break;
                    case "t_bd_item_bom_master":
                        whereInfo.AppendFormat(" AND is_default = '1' ");
                        break;
                    case "t_bd_item_bom_detail":
                        // Keeps only detail rows whose comb_item_no and bom_no pair belongs to a
                        // default master, so details match the master filter above.
                        whereInfo.AppendFormat(" AND EXISTS(SELECT 0 FROM t_bd_item_bom_master WHERE is_default = '1' AND t_bd_item_bom_detail.comb_item_no = t_bd_item_bom_master.comb_item_no AND t_bd_item_bom_detail.bom_no = t_bd_item_bom_master.bom_no) ");
                        break;
                    case "t_sys_data_grant":
                        // Keeps only rows whose item_clsno is exactly two characters long.
                        whereInfo.AppendFormat(" AND LEN(item_clsno)=2 ");
                        break;
                }
            }
            // Applies only to t_rm_saleman, and only when the source version name contains one of
            // these texts (case-sensitive).
            if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") ||
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7") ||
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云8") ||
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv8") ||
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") ||
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")||
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") ||
                            transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8"))
                            && tableInfo.Name == "t_rm_saleman")
            {
                if (whereInfo.ToString().Contains("WHERE"))
                {
                    whereInfo.AppendFormat(" AND sale_id!='9999' ");
                }
                else
                {
                    whereInfo.AppendFormat(" WHERE sale_id!='9999' ");
                }

            }
            //按版本过滤本部机构编码
            if ((transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商业之星7") ||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposv7") ||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云") ||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商云") ||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("商锐") ||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("hbposev")||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") ||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8") ||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8") ||
                           transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8"))
                           && tableInfo.Name == "t_bd_supcust_item")
            {
                // Among the versions matched above, these four filter branch_no on '000' and all
                // others on '00'.
                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("领鲜8") ||
                    transHelper.UserSettingInfo.SourceDB.VersionName.Contains("SXPosv8") ||
                    transHelper.UserSettingInfo.SourceDB.VersionName.Contains("便利店8")
                    ||transHelper.UserSettingInfo.SourceDB.VersionName.Contains("storev8"))
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        whereInfo.AppendFormat(" AND branch_no='000' ");
                    }
                    else
                    {
                        whereInfo.AppendFormat(" WHERE branch_no='000' ");
                    }
                }
                else
                {
                    if (whereInfo.ToString().Contains("WHERE"))
                    {
                        whereInfo.AppendFormat(" AND branch_no='00' ");
                    }
                    else
                    {
                        whereInfo.AppendFormat(" WHERE branch_no='00' ");
                    }
                }

            }
            //储值卡信息表过滤已用完记录
            if (tableInfo.Name == "t_rm_tend_vip_info")
            {
                // Rows where real_qty equals or exceeds limit_qty are dropped. Example: limit_qty
                // 10 and real_qty 10 give 0, which fails "> 0".
                if (whereInfo.ToString().Contains("WHERE"))
                {
                    whereInfo.AppendFormat(" AND limit_qty - real_qty > 0 ");
                }
                else
                {
                    whereInfo.AppendFormat(" WHERE limit_qty - real_qty > 0 ");
                }

            }


                // Runs only if the mapping has a data_grant column. It uses that column's
                // SourceName, not the key, and adds to the oper_id rule already applied to this
                // table.
                if (tableInfo.Name == "t_sys_oper_data_grant" && tableInfo.ColumnList.ContainsKey("data_grant"))
            {
                if (whereInfo.ToString().Contains("WHERE"))
                {
                    whereInfo.AppendFormat(" AND " + tableInfo.ColumnList["data_grant"].SourceName + " = 1 ");
                }
                else
                {
                    whereInfo.AppendFormat(" WHERE  " + tableInfo.ColumnList["data_grant"].SourceName + " = 1 ");
                }
            }

            #region 自定义过滤条件
            // Custom filters run after all built-in rules, so they receive the full clause built
            // so far. Selection matches CustomDataConversion: the first ICustomSqlFilter whose
            // attribute exactly matches both version names.
            var typeFinder = new AppDomainTypeFinder();
            var customFilter = typeFinder.FindClassesOfType<ICustomSqlFilter>(true)
                .Where(t =>
                {
                    var attribute = t.GetCustomAttribute<CustomFunctionAttribute>(false, false);
                    return attribute != null && string.Equals(attribute.TargetVersion, transHelper.UserSettingInfo.TargetDB.VersionName) &&
                           string.Equals(attribute.SourceVersion, transHelper.UserSettingInfo.SourceDB.VersionName);
                })
                .Select(type => Activator.CreateInstance(type) as ICustomSqlFilter)
                .FirstOrDefault();
            // When no type matches, the built-in clause is left as it stands.
            if (customFilter != null)
            {
                customFilter.AppendCustomSqlWhere(tableInfo, whereInfo);
            }
            #endregion
        }
    }
}
