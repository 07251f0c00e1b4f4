/*
 * Clears previously imported rows for one data category, chosen by a label string, so the category
 * can be imported again. Delete maps the label to one or more DELETE or TRUNCATE statements,
 * collects them, and passes the whole set to the shared _dbHelper in one ExecuteNonQuery call
 * using the helper's own CommandTimeout. Progress and outcome are reported through WriteUIMessage.
 * A failure is reported as skipped and returned as false rather than thrown, so the caller can go
 * on importing other categories.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Schema;

namespace EVMETOR.DataImportTool.Utils
{
    public partial class DataImportTooler : IDisposable
    {
        public const int MAX_TEXT_LENGTH = 1000;
        /// <summary>
        /// Database helper shared by the partial class; Delete depends on it being assigned, and a
        /// null here surfaces as a caught failure.
        /// </summary>
        private MsSqlHelper _dbHelper;
        /// <summary>
        /// Returns true once the statements for typeName have run, or false if anything threw along
        /// the way.
        /// </summary>
        Boolean Delete(String tableName,String typeName)
        {
            Boolean returnValue = false;
            try
            {
                // Keyed by SQL text with null parameter arrays, since no statement takes
                // parameters; Add throws on a duplicate key, so statements within one case must
                // differ.
                var sqlList = new Dictionary<string,System.Data.Common.DbParameter[]>();
                WriteUIMessage(String.Format("开始清除：{0}",typeName));
                switch (typeName)
                {
                    case "机构仓库数据":
                        // The NOT IN list keeps the listed reserved rows, so clearing this
                        // category never empties the table outright.
                        sqlList.Add("DELETE FROM dbo.t_bd_branch_info WHERE branch_no NOT IN('0000','000001')",null);
                        break;
                    case "商品类别数据":
                        sqlList.Add("DELETE FROM [t_bd_item_cls] WHERE item_clsno NOT IN('LB')", null);
                        break;
                    case "品牌信息数据":
                        sqlList.Add("DELETE FROM [t_bd_item_brand] WHERE [item_brand] NOT IN('PP')", null);
                        break;
                    case "供应商数据":
                        // Suppliers and customers share one table; the supcust_flag filter ('S'
                        // here, 'C' below) keeps clearing one kind from touching the other.
                        sqlList.Add("DELETE FROM [t_bd_supcust_info] WHERE [supcust_no] NOT IN('0') AND [supcust_flag] = 'S'", null);
                        break;
                    case "客户数据":
                        sqlList.Add("DELETE FROM [t_bd_supcust_info] WHERE [supcust_flag] = 'C'", null);
                        break;
                    case "商品数据":
                        sqlList.Add("DELETE FROM [t_bd_item_info]", null);
                        sqlList.Add("DELETE FROM [t_bd_item_barcode]", null);
                        sqlList.Add("DELETE FROM [t_bd_item_combsplit]", null);
                        break;
                    case "会员数据":
                        sqlList.Add("DELETE FROM t_rm_vip_info", null);
                        sqlList.Add("DELETE FROM t_rm_vip_acclist", null);
                        sqlList.Add("DELETE FROM t_rm_vip_savelist", null);
                        break;
                    case "寄存数据":
                        sqlList.Add("DELETE FROM [t_rm_tend_luggage_info]", null);
                        break;
                    case "计次定义":
                        sqlList.Add("DELETE FROM [t_bd_base_code] WHERE [type_no] = 'JC'", null);
                        break;
                    case "计次方案":
                        sqlList.Add("DELETE FROM [t_rm_vip_storedinfo]", null);
                        break;
                    case "计次查询":
                        sqlList.Add("DELETE FROM [t_rm_vip_stored]", null);
                        break;
                    case "礼券":
                        // Only rows whose memo carries the tool's import marker are removed;
                        // isnull turns a NULL memo into an empty string, which does not match, so
                        // such rows stay.
                        sqlList.Add("DELETE FROM t_rm_gift_certificate where isnull(memo,'') = '工具导入'", null);
                        break;
                    case "宝宝信息":
                        sqlList.Add("truncate table t_rm_vip_info_spec_mombaby", null);
                        break;
                    case "PLUS会员":
                        sqlList.Add("truncate table t_rm_vip_plusinfo", null);
                        // like '%P' matches only flow numbers ending in P.
                        sqlList.Add("delete t_rm_vip_plusflow where flow_no like '%P'", null);
                        sqlList.Add("delete t_rm_payflow where flow_no like '%P'", null);
                        break;
                    case "组合商品数据":
                        sqlList.Add("delete t_bd_item_combsplit where isnull(memo,'') like '%工具导入%'", null);
                        break;
                    // An unrecognised label adds nothing, and the empty set is still passed on
                    // below.
                    default:
                        break;
                }

                this._dbHelper.ExecuteNonQuery(sqlList, this._dbHelper.CommandTimeout);
                WriteUIMessage(String.Format("{0}：清除完成", typeName));
                returnValue = true;
            }
            catch (Exception)
            {                
                WriteUIMessage(String.Format("{0}：清除失败，将跳过并继续导入其它数据", typeName));
                returnValue = false;
            }
            return returnValue;
        }

        public Int32 ImportDataErrorCount;
    }
}
