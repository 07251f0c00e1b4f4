/*
 * Static helpers for importing spreadsheet data into database tables, all keyed by a Chinese
 * data-type name such as 商品数据. GetTableNameTrun translates between that name and a table name in
 * either direction. GetTempTableName picks the staging table for a type, and GetColumnMapping
 * gives the target table plus the caption-to-column list used to read the sheet, with some columns
 * varying by product code. RemoveDefaultColumn trims a DataTable, CurrentProductIsXN tests a
 * product code, and httpPosReportc posts a JSON report and returns the raw response text. None of
 * the methods read or write shared state, so they can be called in any order.
 */
using DataConverter.Core.Utils;
using EVMETOR.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Web;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// Holds only static members, so callers use it through the class name and never need an
    /// instance.
    /// </summary>
    public class Gfunc2
    {
        /// <summary>
        /// Works as a two-way lookup: a table name gives its Chinese data-type name, and a Chinese
        /// name gives the table name. An unknown input returns the string "no" instead of throwing,
        /// unlike GetTempTableName and GetColumnMapping, so callers must test for that value. A
        /// null argument throws NullReferenceException at ToLower.
        /// </summary>
        public static string GetTableNameTrun(string TableName)
        {
            // Lower-casing the input makes table names match in any case. For example,
            // "T_BD_ITEM_INFO" gives 商品数据, and passing that back gives "t_bd_item_info". Chinese
            // characters are unchanged by ToLower, so only the Latin parts of a name are affected.
            switch (TableName.ToLower())
            {
                case "t_bd_branch_info":
                    return "机构仓库数据";
                case "机构仓库数据":
                    return "t_bd_branch_info";
                case "t_bd_item_cls":
                    return "商品类别数据";
                case "商品类别数据":
                    return "t_bd_item_cls";
                case "t_bd_item_brand":
                    return "品牌信息数据";
                case "品牌信息数据":
                    return "t_bd_item_brand";
                case "t_bd_supcust_info":
                    return "供应商数据";
                case "供应商数据":
                    return "t_bd_supcust_info";
                // The customer type is reached through the distinct name t_bd_supcust_info1, while
                // supplier data uses t_bd_supcust_info. This is how the two types stay apart in
                // this lookup even though GetColumnMapping sends both to t_bd_supcust_info.
                case "t_bd_supcust_info1":
                    return "客户数据";
                case "客户数据":
                    return "t_bd_supcust_info1";
                case "t_bd_item_info":
                    return "商品数据";
                case "商品数据":
                    return "t_bd_item_info";
                case "t_bd_appitem_info":
                    return "新品商品数据";
                case "新品商品数据":
                    return "t_bd_appitem_info";
                case "t_rm_vip_info":
                    return "会员数据";
                case "会员数据":
                    return "t_rm_vip_info";
                case "t_rm_tend_luggage_info":
                    return "寄存数据";
                case "寄存数据":
                    return "t_rm_tend_luggage_info";
                case "t_bd_base_code":
                    return "计次定义";
                case "计次定义":
                    return "t_bd_base_code";
                case "t_rm_vip_storedinfo":
                    return "计次方案";
                case "计次方案":
                    return "t_rm_vip_storedinfo";
                case "t_rm_vip_stored":
                    return "计次查询";
                case "计次查询":
                    return "t_rm_vip_stored";
                case "t_rm_vip_specsav":
                    return "专项储值会员";
                case "专项储值会员":
                    return "t_rm_vip_specsav";
                case "t_rm_vip_savelist":
                    return "专项储值流水";
                case "专项储值流水":
                    return "t_rm_vip_savelist";
                // The return value is upper-case "PLUS会员". The reverse case label must be lower
                // case because the switch compares the lower-cased input, so "PLUS会员" becomes
                // "plus会员" and round-trips correctly.
                case "t_rm_vip_plusinfo":
                    return "PLUS会员";
                case "plus会员":
                    return "t_rm_vip_plusinfo";
                case "t_rm_gift_certificate":
                    return "礼券";
                case "礼券":
                    return "t_rm_gift_certificate";
                case "t_rm_vip_info_spec_mombaby":
                    return "宝宝信息";
                case "宝宝信息":
                    return "t_rm_vip_info_spec_mombaby";
                case "t_vipcoinpurse":
                    return "零钱包";
                case "零钱包":
                    return "t_vipcoinpurse";
                // Same pattern as the PLUS member entry: the upper-case result and the lower-case
                // label in the next case both match after ToLower.
                case "t_rm_vip_plusflow":
                    return "PLUS购买记录";
                case "plus购买记录":
                    return "t_rm_vip_plusflow";
                case "t_bd_item_combsplit":
                    return "组合商品数据";
                case "组合商品数据":
                    return "t_bd_item_combsplit";
                // The "no" sentinel also comes back for an empty string, for names with
                // surrounding spaces (no Trim is done here), and for any type not listed above.
                default:
                    return "no";
            }
        }

        #region 解密方法准备
        /// <summary>
        /// 解密手机号的字典表
        /// key=enmobile,value=mobile
        /// </summary>
        public static Dictionary<string, string> dictEncMobile { get; set; }

        /// <summary>
        /// 解密金额的字典表
        /// </summary>
        public static Dictionary<string, string> dictEncAmt { get; set; }


        /// <summary>
        /// Maps a Chinese data-type name to its staging table name. The name must be one of the
        /// types GetColumnMapping accepts; any other value throws ArgumentException. Nothing in
        /// this method creates or checks the table.
        /// </summary>
        public static string GetTempTableName(string tableNameCn)
        {
            // Trim runs before the blank check, so a null argument throws NullReferenceException
            // here rather than the ArgumentException below. Surrounding spaces are tolerated: "
            // 会员数据 " still resolves.
            tableNameCn = tableNameCn.Trim();
            // After trimming, an all-space argument is empty and is rejected with the same message
            // the default case uses.
            if (string.IsNullOrWhiteSpace(tableNameCn))
            {
                throw new System.ArgumentException("参数：tableNameCn错误。");
            }

            // Lower-casing matters only for the PLUS types. Their labels are lower case, so
            // "PLUS会员" and "plus会员" both reach the same staging table.
            switch (tableNameCn.ToLower())
            {
                case "机构仓库数据":
                    return "temp_t_bd_branch_Info";

                case "商品类别数据":
                    return "temp_t_bd_item_cls";

                case "品牌信息数据":
                    return "temp_t_bd_item_brand";

                // Suppliers and customers get separate staging tables, temp_supplier and
                // temp_customer, although GetColumnMapping returns the same target table for both.
                case "供应商数据":
                    return "temp_supplier";

                case "客户数据":
                    return "temp_customer";

                case "商品数据":
                    return "temp_t_bd_item_info";

                case "新品商品数据":
                    return "temp_t_bd_appitem_info";

                case "会员数据":
                    return "temp_t_rm_vip_info";

                case "寄存数据":
                    return "temp_t_rm_tend_luggage_info";

                case "计次定义":
                    return "temp_t_bd_base_code";

                case "计次方案":
                    return "temp_t_rm_vip_storedinfo";

                case "计次查询":
                    return "temp_t_rm_vip_stored";

                case "专项储值会员":
                    return "temp_t_rm_vip_specsav";

                case "专项储值流水":
                    return "temp_t_rm_vip_savelist";

                case "plus会员":
                    return "temp_t_rm_vip_plusinfo";

                case "plus购买记录":
                    return "temp_t_rm_vip_plusflow";

                case "礼券":
                    return "temp_t_rm_gift_certificate";

                case "宝宝信息":
                    return "temp_t_rm_vip_info_spec_mombaby";

                case "零钱包":
                    return "temp_t_vipcoinpurse";

                case "组合商品数据":
                    return "temp_t_bd_item_combsplit";
                // An unrecognised type throws instead of returning a sentinel, so a missing case
                // surfaces at once and never yields a null or empty table name.
                default:
                    throw new System.ArgumentException("参数：tableNameCn错误。");
            }
        }

        /// <summary>
        /// Removes a fixed set of columns from the given DataTable in place; the caller's table is
        /// changed and nothing is returned. Columns that are absent are skipped, so the method can
        /// run on tables of any data type and can be called more than once.
        /// </summary>
        public static void RemoveDefaultColumn(DataTable dt)
        {
            // The Contains test is needed because DataColumnCollection.Remove(string) throws
            // ArgumentException when the column does not exist.
            if (dt.Columns.Contains("brand_parent")) dt.Columns.Remove("brand_parent");
            if (dt.Columns.Contains("property")) dt.Columns.Remove("property");
            if (dt.Columns.Contains("item_subname")) dt.Columns.Remove("item_subname");
            if (dt.Columns.Contains("supcust_flag")) dt.Columns.Remove("supcust_flag");
            if (dt.Columns.Contains("cls_parent")) dt.Columns.Remove("cls_parent");
            if (dt.Columns.Contains("oper_id")) dt.Columns.Remove("oper_id");
            if (dt.Columns.Contains("other1")) dt.Columns.Remove("other1");
            // Each column is removed on its own, so the order of these lines does not matter. A
            // null table throws at the first Contains call.
            if (dt.Columns.Contains("UUID")) dt.Columns.Remove("UUID");
        }
        #endregion

        #region 当前产品是否是悠内产品
        /// <summary>
        /// 当前产品是否是悠内产品
        /// </summary>
        /// <returns></returns>
        public static bool CurrentProductIsXN(string ProductCode)
        {
            // Upper-casing makes the comparison case-insensitive, so "esxn6" and "ESXN6" both
            // return true. A null product code throws NullReferenceException instead of returning
            // false.
            return ProductCode.ToUpper() == "ESXN6";
        }
        #endregion

        #region 数据表列字段配置
        /// <summary>
        /// Because this is a const, its value is compiled into any code that references it, and
        /// changing it means rebuilding that code too.
        /// </summary>
        public const string ERROR_MSG_COLUMN_NAME = "ErrorMsg";

        /// <summary>
        /// Returns the target table name as the key and, as the value, the list that pairs each
        /// sheet header (Caption) with a table column (ColumnName). The tableNameCn argument is
        /// matched after ToLower but without Trim, so " 会员数据" with a leading space falls to the
        /// default case and throws ArgumentException. The goods list is built fresh on every call,
        /// so a caller that edits the returned list does not affect later calls.
        /// </summary>
        public static KeyValuePair<string, List<ExcelColumnMapping>> GetColumnMapping(string tableNameCn, string ProductCode)
        {
            #region 商品
            // The goods column list is shared by two cases, 商品数据 and 新品商品数据. It is built before
            // the switch so the product-specific column below can be appended to it once and both
            // cases pick it up.
            var goodsItem = new List<ExcelColumnMapping>()
                {
                    new ExcelColumnMapping() { Caption = "货号", ColumnName = "item_no" },
                    new ExcelColumnMapping() { Caption = "自编码", ColumnName = "item_subno" },
                    new ExcelColumnMapping() { Caption = "名称", ColumnName = "item_name" },
                    new ExcelColumnMapping() { Caption = "类别编码", ColumnName = "item_clsno" },
                    new ExcelColumnMapping() { Caption = "主供应商编码", ColumnName = "main_supcust" },
                    new ExcelColumnMapping() { Caption = "品牌编码", ColumnName = "item_brand" },
                    new ExcelColumnMapping() { Caption = "进价", ColumnName = "price" },
                    new ExcelColumnMapping() { Caption = "零售价", ColumnName = "sale_price" },
                    new ExcelColumnMapping() { Caption = "批发价", ColumnName = "base_price" },
                    new ExcelColumnMapping() { Caption = "会员价", ColumnName = "vip_price" },
                    new ExcelColumnMapping() { Caption = "配送价", ColumnName = "scheme_price" },
                    new ExcelColumnMapping() { Caption = "计价方式", ColumnName = "measure_flag" },
                    new ExcelColumnMapping() { Caption = "规格", ColumnName = "item_size" },
                    new ExcelColumnMapping() { Caption = "单位", ColumnName = "unit_no" },
                    new ExcelColumnMapping() { Caption = "进货规格", ColumnName = "purchase_spec" },
                    new ExcelColumnMapping() { Caption = "产地", ColumnName = "product_area" },
                    new ExcelColumnMapping() { Caption = "自定义属性1", ColumnName = "pro_code1" },
                    new ExcelColumnMapping() { Caption = "自定义属性2", ColumnName = "pro_code2" },
                    new ExcelColumnMapping() { Caption = "自定义属性3", ColumnName = "pro_code3" },
                    new ExcelColumnMapping() { Caption = "自定义属性4", ColumnName = "pro_code4" },
                    new ExcelColumnMapping() { Caption = "花色", ColumnName = "pro_code5" },
                    new ExcelColumnMapping() { Caption = "尺码", ColumnName = "pro_code6" },
                    new ExcelColumnMapping() { Caption = "自定义属性7", ColumnName = "pro_code7" },
                    new ExcelColumnMapping() { Caption = "自定义属性8", ColumnName = "pro_code8" },
                    new ExcelColumnMapping() { Caption = "自定义属性9", ColumnName = "pro_code9" },
                    new ExcelColumnMapping() { Caption = "批发价1", ColumnName = "base_price1" },
                    new ExcelColumnMapping() { Caption = "批发价2", ColumnName = "base_price2" },
                    new ExcelColumnMapping() { Caption = "有效期", ColumnName = "valid_days" },
                    new ExcelColumnMapping() { Caption = "前台打折", ColumnName = "en_dis" },
                    new ExcelColumnMapping() { Caption = "前台议价", ColumnName = "change_price" },
                    new ExcelColumnMapping() { Caption = "分店变价", ColumnName = "branch_price" },
                    new ExcelColumnMapping() { Caption = "前台赠送", ColumnName = "en_gift" },
                    new ExcelColumnMapping() { Caption = "是否积分", ColumnName = "vip_acc_flag" },
                    new ExcelColumnMapping() { Caption = "会员价2", ColumnName = "vip_price2" },
                    new ExcelColumnMapping() { Caption = "会员价3", ColumnName = "vip_price3" },
                    new ExcelColumnMapping() { Caption = "会员价4", ColumnName = "vip_price4" },
                    new ExcelColumnMapping() { Caption = "会员价5", ColumnName = "vip_price5" },
                    new ExcelColumnMapping() { Caption = "助记码", ColumnName = "item_rem" },
                    new ExcelColumnMapping() { Caption = "英文名", ColumnName = "item_englishname" },
                    new ExcelColumnMapping() { Caption = "第三方编码", ColumnName = "item_supcust" },
                    new ExcelColumnMapping() { Caption = "联营扣率", ColumnName = "sup_rate" },
                    new ExcelColumnMapping() { Caption = "营业员提成项", ColumnName = "dpfm_type" },
                    new ExcelColumnMapping() { Caption = "营业员提成比率", ColumnName = "return_rate" },
                    new ExcelColumnMapping() { Caption = "进项税", ColumnName = "purchase_tax" },
                    new ExcelColumnMapping() { Caption = "销项税", ColumnName = "sale_tax" },
                    new ExcelColumnMapping() { Caption = "商品类型", ColumnName = "combine_sta" },
                    new ExcelColumnMapping() { Caption = "库管类型", ColumnName = "stock_type" },
                    new ExcelColumnMapping() { Caption = "备注", ColumnName = "memo" },
                    new ExcelColumnMapping() { Caption = "附加条码", ColumnName = "item_barcode" },
                    new ExcelColumnMapping() { Caption = "成分商品", ColumnName = "composition_item" },
                    new ExcelColumnMapping() { Caption = "包装率", ColumnName = "package_ratio" },
                    new ExcelColumnMapping() { Caption = "批发价3", ColumnName = "base_price3" },
                    new ExcelColumnMapping() { Caption = "批发价4", ColumnName = "base_price4" },
                    new ExcelColumnMapping() { Caption = "批发价5", ColumnName = "base_price5" },
                    new ExcelColumnMapping() { Caption = "批发价6", ColumnName = "base_price6" },
                    new ExcelColumnMapping() { Caption = "批发价7", ColumnName = "base_price7" },
                    new ExcelColumnMapping() { Caption = "批发价8", ColumnName = "base_price8" },
                };
            #endregion

            // The extra points-value column is added only when the product code matches one of six
            // VersionInfoCls values, compared case-insensitively. The null test keeps this step
            // from throwing when no product code is given, and in that case the goods list simply
            // keeps its base columns.
            if (ProductCode != null && (ProductCode.ToLower() == VersionInfoCls.EBeauty55_DB_Name.ToLower()
                || ProductCode.ToLower() == VersionInfoCls.EShop5_DB_Name.ToLower()
                || ProductCode.ToLower() == VersionInfoCls.EShop6_DB_Name.ToLower()
                || ProductCode.ToLower() == VersionInfoCls.EWeight5_Version_Name.ToLower()
                || ProductCode.ToLower() == VersionInfoCls.EYBaby6.ToLower()
                || ProductCode.ToLower() == VersionInfoCls.EShopXN6.ToLower()
                ))
            {
                // Appended after base_price8, so for these products vip_acc_num is the last
                // mapping in the goods list.
                goodsItem.Add(new ExcelColumnMapping() { Caption = "积分值", ColumnName = "vip_acc_num" });
            }

            // The keys here are the same Chinese type names used by GetTableNameTrun and
            // GetTempTableName. Adding a data type means adding a case to all three methods.
            switch (tableNameCn.ToLower())
            {
                #region 机构仓库数据
                // The target table name is spelled with a capital I (t_bd_branch_Info), matching
                // the staging name temp_t_bd_branch_Info.
                case "机构仓库数据":
                    string tableName_branch = "t_bd_branch_Info";
                    var list_branch = new List<ExcelColumnMapping>()
                            {
                                new ExcelColumnMapping() { Caption = "分店编码", ColumnName = "branch_no" },
                                new ExcelColumnMapping() { Caption = "分店名称", ColumnName = "branch_name" },
                                new ExcelColumnMapping() { Caption = "分店(仓库)属性", ColumnName = "trade_type" },
                                new ExcelColumnMapping() { Caption = "配送价", ColumnName = "price_option" },
                                new ExcelColumnMapping() { Caption = "联系人", ColumnName = "branch_man" },
                                new ExcelColumnMapping() { Caption = "地址", ColumnName = "address" },
                                new ExcelColumnMapping() { Caption = "邮编", ColumnName = "zip" },
                                new ExcelColumnMapping() { Caption = "电子邮件地址", ColumnName = "branch_email" },
                                new ExcelColumnMapping() { Caption = "电话", ColumnName = "branch_tel" },
                                new ExcelColumnMapping() { Caption = "传真", ColumnName = "branch_fax" },
                                new ExcelColumnMapping() { Caption = "上级机构", ColumnName = "branch_header" },
                            };
                    // Each case returns at once, so no case falls through and the goodsItem list
                    // built above is simply ignored for non-goods types.
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_branch, list_branch);
                #endregion

                #region 商品类别数据
                case "商品类别数据":
                    string tableName_class = "t_bd_item_cls";

                    var list_class = new List<ExcelColumnMapping>()
                            {
                                new ExcelColumnMapping() { Caption = "类别编号", ColumnName = "item_clsno" },
                                new ExcelColumnMapping() { Caption = "类别名称", ColumnName = "item_clsname" },
                            };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_class, list_class);
                #endregion

                #region 品牌信息数据
                case "品牌信息数据":
                    string tableName_brand = "t_bd_item_brand";
                    var list_brand = new List<ExcelColumnMapping>()
                            {
                                new ExcelColumnMapping() { Caption = "品牌编码", ColumnName = "item_brand" },
                                new ExcelColumnMapping() { Caption = "品牌名称", ColumnName = "item_brandname" },
                            };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_brand, list_brand);
                #endregion

                #region 供应商数据
                // Suppliers and customers share most captions and columns. Only the final entry
                // differs: sale_way (经营方式) here versus acc_level (默认价格) for customers.
                case "供应商数据":
                    string tableName_supcust = "t_bd_supcust_info";
                    var list_supplier = new List<ExcelColumnMapping>()
                            {
                                new ExcelColumnMapping() { Caption = "供应商编码", ColumnName = "supcust_no" },
                                new ExcelColumnMapping() { Caption = "供应商名称", ColumnName = "sup_name" },
                                new ExcelColumnMapping() { Caption = "所属区域编码", ColumnName = "supcust_clsno" },
                                new ExcelColumnMapping() { Caption = "联系人", ColumnName = "sup_man" },
                                new ExcelColumnMapping() { Caption = "联系电话", ColumnName = "sup_tel" },
                                new ExcelColumnMapping() { Caption = "传真", ColumnName = "sup_fax" },
                                new ExcelColumnMapping() { Caption = "手机号码", ColumnName = "mobile" },
                                new ExcelColumnMapping() { Caption = "邮编", ColumnName = "zip" },
                                new ExcelColumnMapping() { Caption = "地址", ColumnName = "sup_addr" },
                                new ExcelColumnMapping() { Caption = "开户行", ColumnName = "sup_acct_back" },
                                new ExcelColumnMapping() { Caption = "账号", ColumnName = "sup_acct_no" },
                                new ExcelColumnMapping() { Caption = "税务登记证号", ColumnName = "sup_tax_no" },
                                new ExcelColumnMapping() { Caption = "营业执照号", ColumnName = "shopcard" },
                                new ExcelColumnMapping() { Caption = "经营方式", ColumnName = "sale_way" },
                            };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_supcust, list_supplier);
                #endregion

                #region 客户数据
                case "客户数据":
                    // Customers are written to the same table as suppliers. GetTableNameTrun,
                    // however, uses t_bd_supcust_info1 for this type, so the two methods give
                    // different table names for customer data.
                    string tableName_customer = "t_bd_supcust_info";
                    var list_customer = new List<ExcelColumnMapping>()
                            {
                                new ExcelColumnMapping() { Caption = "客户编码", ColumnName = "supcust_no" },
                                new ExcelColumnMapping() { Caption = "客户名称", ColumnName = "sup_name" },
                                new ExcelColumnMapping() { Caption = "所属区域编码", ColumnName = "supcust_clsno" },
                                new ExcelColumnMapping() { Caption = "联系人", ColumnName = "sup_man" },
                                new ExcelColumnMapping() { Caption = "联系电话", ColumnName = "sup_tel" },
                                new ExcelColumnMapping() { Caption = "传真", ColumnName = "sup_fax" },
                                new ExcelColumnMapping() { Caption = "手机号码", ColumnName = "mobile" },
                                new ExcelColumnMapping() { Caption = "邮编", ColumnName = "zip" },
                                new ExcelColumnMapping() { Caption = "地址", ColumnName = "sup_addr" },
                                new ExcelColumnMapping() { Caption = "开户行", ColumnName = "sup_acct_back" },
                                new ExcelColumnMapping() { Caption = "账号", ColumnName = "sup_acct_no" },
                                new ExcelColumnMapping() { Caption = "税务登记证号", ColumnName = "sup_tax_no" },
                                new ExcelColumnMapping() { Caption = "营业执照号", ColumnName = "shopcard" },
                                new ExcelColumnMapping() { Caption = "默认价格", ColumnName = "acc_level" },
                            };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_customer, list_customer);
                #endregion

                #region 商品档案
                case "商品数据":
                    // Both goods types return the same goodsItem instance within one call, with
                    // only the target table name differing.
                    return new KeyValuePair<string, List<ExcelColumnMapping>>("t_bd_item_info", goodsItem);
                #endregion

                #region 新品档案
                case "新品商品数据":
                    return new KeyValuePair<string, List<ExcelColumnMapping>>("t_bd_appitem_info", goodsItem);
                #endregion

                #region 会员档案
                // The member mapping has no product-specific columns and is the same for every
                // product code.
                case "会员数据":
                    string table_vip = "t_rm_vip_info";
                    var list_vip = new List<ExcelColumnMapping>()
                            {
                                new ExcelColumnMapping() { Caption = "会员类别编码", ColumnName = "card_type" },
                                new ExcelColumnMapping() { Caption = "会员卡号", ColumnName = "card_no" },
                                new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                                new ExcelColumnMapping() { Caption = "剩余积分", ColumnName = "now_acc_num" },
                                new ExcelColumnMapping() { Caption = "储值余额", ColumnName = "residual_amt" },
                                new ExcelColumnMapping() { Caption = "客户姓名", ColumnName = "vip_name" },
                                new ExcelColumnMapping() { Caption = "性别", ColumnName = "vip_sex" },
                                new ExcelColumnMapping() { Caption = "手机号码", ColumnName = "mobile" },
                                new ExcelColumnMapping() { Caption = "身份证号", ColumnName = "social_id" },
                                new ExcelColumnMapping() { Caption = "生日", ColumnName = "birthday" },
                                new ExcelColumnMapping() { Caption = "地址", ColumnName = "vip_add" },
                                new ExcelColumnMapping() { Caption = "累计积分", ColumnName = "acc_num" },
                                new ExcelColumnMapping() { Caption = "会员开始有效期", ColumnName = "vip_start_date" },
                                new ExcelColumnMapping() { Caption = "会员结束有效期", ColumnName = "vip_end_date" },
                                new ExcelColumnMapping() { Caption = "储值开始有效期", ColumnName = "sav_start_date" },
                                new ExcelColumnMapping() { Caption = "储值结束有效期", ColumnName = "sav_end_date" },
                                new ExcelColumnMapping() { Caption = "发卡门店编码", ColumnName = "branch_no" },
                                new ExcelColumnMapping() { Caption = "营业员编码", ColumnName = "sale_id" },
                                new ExcelColumnMapping() { Caption = "入会日期", ColumnName = "vip_date" },
                                new ExcelColumnMapping() { Caption = "会费", ColumnName = "vip_tax" },
                                new ExcelColumnMapping() { Caption = "会员密码", ColumnName = "pass" },
                                new ExcelColumnMapping() { Caption = "备注", ColumnName = "memo" },
                            };

                    return new KeyValuePair<string, List<ExcelColumnMapping>>(table_vip, list_vip);
                #endregion

                #region 寄存数据
                case "寄存数据":
                    // Unlike the goods check above, this case calls ToLower on ProductCode
                    // directly, so it needs a non-null product code or it throws
                    // NullReferenceException.
                    if (ProductCode.ToLower() != VersionInfoCls.EYBaby6.ToLower())
                    {
                        // For other products, 会员ID is read into card_no and the original slip
                        // number (寄存原单号) into other2.
                        string tableName_luggage = "t_rm_tend_luggage_info";
                        var list_luggage = new List<ExcelColumnMapping>()
                            {
                                new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_no" },
                                new ExcelColumnMapping() { Caption = "会员名称", ColumnName = "cust_name" },
                                new ExcelColumnMapping() { Caption = "手机号码", ColumnName = "cust_tel" },
                                new ExcelColumnMapping() { Caption = "寄存仓库编号", ColumnName = "branch_no" },
                                new ExcelColumnMapping() { Caption = "商品编号", ColumnName = "item_no" },
                                new ExcelColumnMapping() { Caption = "寄存数量", ColumnName = "limit_qty" },
                                new ExcelColumnMapping() { Caption = "价格", ColumnName = "sale_price" },
                                new ExcelColumnMapping() { Caption = "寄存原单号", ColumnName = "other2" },
                                new ExcelColumnMapping() { Caption = "商品批次", ColumnName = "item_barcode" },
                            };

                        return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_luggage, list_luggage);
                    }
                    else
                    {
                        // For the EYBaby6 product, 会员ID goes to card_id, the original slip number
                        // goes to third_flowno, and a separate 会员卡号 header fills card_no. Sheets
                        // for this product therefore need one more column.
                        string tableName_luggage = "t_rm_tend_luggage_info";
                        var list_luggage = new List<ExcelColumnMapping>()
                            {
                                new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                                new ExcelColumnMapping() { Caption = "会员名称", ColumnName = "cust_name" },
                                new ExcelColumnMapping() { Caption = "手机号码", ColumnName = "cust_tel" },
                                new ExcelColumnMapping() { Caption = "寄存仓库编号", ColumnName = "branch_no" },
                                new ExcelColumnMapping() { Caption = "商品编号", ColumnName = "item_no" },
                                new ExcelColumnMapping() { Caption = "寄存数量", ColumnName = "limit_qty" },
                                new ExcelColumnMapping() { Caption = "价格", ColumnName = "sale_price" },
                                new ExcelColumnMapping() { Caption = "寄存原单号", ColumnName = "third_flowno" },
                                new ExcelColumnMapping() { Caption = "商品批次", ColumnName = "item_barcode" },
                                new ExcelColumnMapping() { Caption = "会员卡号", ColumnName = "card_no" }
                            };
                        return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_luggage, list_luggage);
                    }

                #endregion

                #region 计次定义
                // Both mapped columns are required to be read from a sheet with exactly these two
                // captions; no product variation applies.
                case "计次定义":
                    string tableName_codecount = "t_bd_base_code";
                    var list_codecount = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "计次编码", ColumnName = "code_id" },
                        new ExcelColumnMapping() { Caption = "计次名称", ColumnName = "code_name" }
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_codecount, list_codecount);
                #endregion

                #region 计次方案
                case "计次方案":
                    string table_servers = "t_rm_vip_storedinfo";
                    var list_servers = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "方案编号", ColumnName = "server_no" },
                        new ExcelColumnMapping() { Caption = "计次类型", ColumnName = "server_id" },
                        new ExcelColumnMapping() { Caption = "方案名称", ColumnName = "server_name" },
                        new ExcelColumnMapping() { Caption = "卡类型", ColumnName = "stored_flag" },
                        new ExcelColumnMapping() { Caption = "分店编码", ColumnName = "branch_no" },
                        new ExcelColumnMapping() { Caption = "消费金额", ColumnName = "consum_amt" },
                        new ExcelColumnMapping() { Caption = "消费次数", ColumnName = "consum_count" },
                        new ExcelColumnMapping() { Caption = "默认有效天数", ColumnName = "valid_days" },
                        new ExcelColumnMapping() { Caption = "状态", ColumnName = "stop_flag" },
                        new ExcelColumnMapping() { Caption = "备注", ColumnName = "memo" }
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(table_servers, list_servers);
                #endregion

                #region 计次查询
                // This list includes oper_id, which RemoveDefaultColumn strips. Code that calls
                // both on the same table would lose this column.
                case "计次查询":
                    string table_stored = "t_rm_vip_stored";
                    var list_stored = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "方案编号", ColumnName = "server_no" },
                        new ExcelColumnMapping() { Caption = "单号", ColumnName = "sheet_no" },
                        new ExcelColumnMapping() { Caption = "审核标志", ColumnName = "approve_flag" },
                        new ExcelColumnMapping() { Caption = "客户号", ColumnName = "cust_no" },
                        new ExcelColumnMapping() { Caption = "客户名称", ColumnName = "cust_name" },
                        new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                        new ExcelColumnMapping() { Caption = "实收金额", ColumnName = "real_money" },
                        new ExcelColumnMapping() { Caption = "剩余次数", ColumnName = "ret_num" },
                        new ExcelColumnMapping() { Caption = "总次数", ColumnName = "tot_num" },
                        new ExcelColumnMapping() { Caption = "充值门店", ColumnName = "branch_no" },
                        new ExcelColumnMapping() { Caption = "充值时间", ColumnName = "approve_date" },
                        new ExcelColumnMapping() { Caption = "有效日期", ColumnName = "valid_date" },
                        new ExcelColumnMapping() { Caption = "手机号", ColumnName = "tel_no" },
                        new ExcelColumnMapping() { Caption = "营业员编码", ColumnName = "sale_man" },
                        new ExcelColumnMapping() { Caption = "操作员编码", ColumnName = "oper_id" },
                        new ExcelColumnMapping() { Caption = "备注", ColumnName = "memo" }
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(table_stored, list_stored);
                #endregion

                #region 专项储值
                // The amount columns (acc_num, real_num, dec_num, last_num) take their values from
                // sheet headers with amount wording, so the column names do not reflect the
                // captions.
                case "专项储值会员":
                    string tableName_savespec = "t_rm_vip_specsav";
                    var list_savespec = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                        new ExcelColumnMapping() { Caption = "充值金额", ColumnName = "acc_num" },
                        new ExcelColumnMapping() { Caption = "实收金额", ColumnName = "real_num" },
                        new ExcelColumnMapping() { Caption = "已使用金额", ColumnName = "dec_num" },
                        new ExcelColumnMapping() { Caption = "最近使用金额", ColumnName = "last_num" },
                        new ExcelColumnMapping() { Caption = "最近支付日期", ColumnName = "last_date" },
                        new ExcelColumnMapping() { Caption = "专项类型", ColumnName = "check_flag" },
                        new ExcelColumnMapping() { Caption = "专项使用范围", ColumnName = "check_items" },
                        new ExcelColumnMapping() { Caption = "单号", ColumnName = "savelist_flowno" },
                        new ExcelColumnMapping() { Caption = "备注", ColumnName = "memo" },
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_savespec, list_savespec);
                #endregion

                #region 专项储值流水
                case "专项储值流水":
                    string tableName_specspecsave = "t_rm_vip_savelist";
                    var specSpecSaveList = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                        new ExcelColumnMapping() { Caption = "会员卡号", ColumnName = "card_no" },
                        new ExcelColumnMapping() { Caption = "会员类别编码", ColumnName = "card_type" },
                        new ExcelColumnMapping() { Caption = "门店编码", ColumnName = "branch_no" },
                        new ExcelColumnMapping() { Caption = "单号", ColumnName = "flow_no" },
                        new ExcelColumnMapping() { Caption = "充值金额", ColumnName = "consum_amt" },
                        new ExcelColumnMapping() { Caption = "实收金额", ColumnName = "real_amt" },
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_specspecsave, specSpecSaveList);
                #endregion

                #region  plus会员
                // The switch key is lower case. A caller that passes the upper-case "PLUS会员"
                // returned by GetTableNameTrun still matches this case after ToLower.
                case "plus会员":
                    string tableName_plusvip = "t_rm_vip_plusinfo";
                    var list_plusvip = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "PLUS方案编号", ColumnName = "plus_no" },
                        new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                        new ExcelColumnMapping() { Caption = "会员开始有效期", ColumnName = "start_date" },
                        new ExcelColumnMapping() { Caption = "会员结束有效期", ColumnName = "end_date" },
                        new ExcelColumnMapping() { Caption = "状态", ColumnName = "stop_flag" },
                        new ExcelColumnMapping() { Caption = "终止日期", ColumnName = "stop_date" },
                        new ExcelColumnMapping() { Caption = "最后日期", ColumnName = "last_date" },
                        new ExcelColumnMapping() { Caption = "每月消费限额", ColumnName = "limit_consume" },
                        new ExcelColumnMapping() { Caption = "标识", ColumnName = "tip_flag" },
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_plusvip, list_plusvip);
                #endregion

                #region 礼券
                case "礼券":
                    string tableName_gift = "t_rm_gift_certificate";
                    var list_gift = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "礼券号", ColumnName = "giftcert_no" },
                        new ExcelColumnMapping() { Caption = "券类别", ColumnName = "gift_type" },
                        new ExcelColumnMapping() { Caption = "券金额", ColumnName = "gift_money" },
                        new ExcelColumnMapping() { Caption = "有效开始日期", ColumnName = "begin_date" },
                        new ExcelColumnMapping() { Caption = "有效结束日期", ColumnName = "end_date" },
                        new ExcelColumnMapping() { Caption = "发放门店", ColumnName = "send_branch" },
                        new ExcelColumnMapping() { Caption = "券类型", ColumnName = "cert_code" },
                        new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_gift, list_gift);
                #endregion

                #region 宝宝信息
                case "宝宝信息":
                    string tableName_baby = "t_rm_vip_info_spec_mombaby";
                    var list_baby = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                        new ExcelColumnMapping() { Caption = "孕妇姓名", ColumnName = "mother_name" },
                        new ExcelColumnMapping() { Caption = "预产期", ColumnName = "pre_birthdate" },
                        new ExcelColumnMapping() { Caption = "宝宝是否出生", ColumnName = "birth_flag" },
                        new ExcelColumnMapping() { Caption = "宝宝姓名", ColumnName = "baby_name" },
                        new ExcelColumnMapping() { Caption = "助记码", ColumnName = "baby_zjm" },
                        new ExcelColumnMapping() { Caption = "宝宝性别", ColumnName = "baby_sex" },
                        new ExcelColumnMapping() { Caption = "宝宝体重", ColumnName = "baby_weight" },
                        new ExcelColumnMapping() { Caption = "公历生日", ColumnName = "baby_birthday" },
                        new ExcelColumnMapping() { Caption = "农历生日", ColumnName = "baby_birthday_lunar" },
                        new ExcelColumnMapping() { Caption = "纸尿裤品牌", ColumnName = "diaper_brand" }
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_baby, list_baby);
                #endregion

                #region 零钱包
                case "零钱包":
                    string tableName_coinpurse = "t_vipcoinpurse";
                    var list_coinpurse = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "门店编号", ColumnName = "branch_no" },
                        new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                        new ExcelColumnMapping() { Caption = "会员姓名", ColumnName = "card_name" },
                        new ExcelColumnMapping() { Caption = "零钱金额(元)", ColumnName = "change_amt" },
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_coinpurse, list_coinpurse);
                #endregion

                #region PLUS购买记录
                // Several captions here equal their column names (flow_no, card_no, card_type,
                // oper_date), so the sheet must carry those raw names as headers.
                case "plus购买记录":
                    string tableName_plusflow = "t_rm_vip_plusflow";
                    var list_plusflow = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "flow_no", ColumnName = "flow_no" },
                        new ExcelColumnMapping() { Caption = "PLUS方案编号", ColumnName = "plus_no" },
                        new ExcelColumnMapping() { Caption = "会员ID", ColumnName = "card_id" },
                        new ExcelColumnMapping() { Caption = "card_no", ColumnName = "card_no" },
                        new ExcelColumnMapping() { Caption = "card_type", ColumnName = "card_type" },
                        new ExcelColumnMapping() { Caption = "机构编码", ColumnName = "branch_no" },
                        new ExcelColumnMapping() { Caption = "付款方式", ColumnName = "pay_way" },
                        new ExcelColumnMapping() { Caption = "销售金额", ColumnName = "sale_amt" },
                        new ExcelColumnMapping() { Caption = "实付金额", ColumnName = "real_amt" },
                        new ExcelColumnMapping() { Caption = "开始有效期", ColumnName = "begin_date" },
                        new ExcelColumnMapping() { Caption = "oper_date", ColumnName = "oper_date" }
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_plusflow, list_plusflow);
                #endregion

                #region 组合商品数据
                case "组合商品数据":
                    string tableName_compsplit = "t_bd_item_combsplit";
                    var list_compsplit = new List<ExcelColumnMapping>()
                    {
                        new ExcelColumnMapping() { Caption = "主商品货号", ColumnName = "comb_item_no" },
                        new ExcelColumnMapping() { Caption = "成分商品货号", ColumnName = "item_no" },
                        new ExcelColumnMapping() { Caption = "成份数量", ColumnName = "item_qty" },
                        new ExcelColumnMapping() { Caption = "备注", ColumnName = "memo" },
                        new ExcelColumnMapping() { Caption = "主商品类型", ColumnName = "combine_sta" }
                    };
                    return new KeyValuePair<string, List<ExcelColumnMapping>>(tableName_compsplit, list_compsplit);
                #endregion

                // Any type name without a case, including a name with surrounding whitespace, ends
                // here. The message repeats the name that was passed in.
                default:
                    throw new System.ArgumentException("tableNameCn:导入数据类型不支持:" + tableNameCn);
            }
        }
        #endregion
        /// <summary>
        /// Sends one JSON report by HTTP POST and returns the response body as a UTF-8 string, or
        /// an empty string if anything inside the try fails. Five of the arguments are
        /// length-limited before encoding; sd_db and memo are sent at full length. Null values for
        /// any of the five limited arguments throw NullReferenceException at Trim, before the try,
        /// so that failure reaches the caller.
        /// </summary>
        public static string httpPosReportc(string dog_no, string version_t, string s_product, string d_product, string sd_db, string truns_no, string memo)
        {
            // A value is trimmed and cut only when its trimmed length is over the limit. A
            // 15-character dog_no becomes its first 12 characters, but "  AB  " has trimmed length
            // 2 and is sent as-is with its spaces.
            if (dog_no.Trim().Length > 12)
            {
                dog_no = dog_no.Trim().Substring(0, 12);
            }
            // The limits are 12 for dog_no, 10 for version_t and 25 for the product names and
            // truns_no. Substring counts UTF-16 characters, not bytes.
            if (version_t.Trim().Length > 10)
            {
                version_t = version_t.Trim().Substring(0, 10);
            }
            if (s_product.Trim().Length > 25)
            {
                s_product = s_product.Trim().Substring(0, 25);
            }
            if (d_product.Trim().Length > 25)
            {
                d_product = d_product.Trim().Substring(0, 25);
            }
            if (truns_no.Trim().Length > 25)
            {
                truns_no = truns_no.Trim().Substring(0, 25);
            }



            // The JSON is built by string concatenation. Its shape is an object with "c" set to
            // "trunstool" and a "dat" object holding the seven fields as strings.
            string par = "{\"c\":\"trunstool\",";
            // JavaScriptStringEncode escapes quotes, backslashes and control characters, so a
            // value such as a"b is sent as a\"b and cannot end the JSON string early.
            par += "\"dat\":{\"dog_no\":\"" + HttpUtility.JavaScriptStringEncode(dog_no) + "\",";
            // sd_db is encoded but not truncated, so its length reaches the server unchanged.
            par += "\"version_t\":\"" + HttpUtility.JavaScriptStringEncode(version_t) + "\",\"s_product\":\"" + HttpUtility.JavaScriptStringEncode(s_product) + "\",\"d_product\":\"" + HttpUtility.JavaScriptStringEncode(d_product) + "\",\"sd_db\":\"" + HttpUtility.JavaScriptStringEncode(sd_db) + "\",";
            // The closing }} ends both the dat object and the outer object. Dropping either brace
            // would produce invalid JSON.
            par += "\"truns_no\":\"" + HttpUtility.JavaScriptStringEncode(truns_no) + "\",\"memo\":\"" + HttpUtility.JavaScriptStringEncode(memo) + "\"}}";
            string url = "http://monitor.example/traceplatform/api/app/reportc";
            // Starts as empty and is assigned only after the whole response has been read, so any
            // failure before that point leaves the empty string as the result.
            string strPost = "";
            try
            {
                // The body is encoded once, so the same byte array sets ContentLength and is
                // written to the stream. The two must agree exactly.
                byte[] postBytes = Encoding.UTF8.GetBytes(par);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                // The length is in bytes, not characters. For example, a memo of "会员" is 2
                // characters but 6 UTF-8 bytes, so using par.Length would understate the body.
                httpWebRequest.ContentLength = postBytes.Length;

                // Writing the body needs the request stream, and closing it finishes the upload.
                // That must happen before GetResponse is called.
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();

                // The stacked using blocks dispose the memory buffer, the response stream and the
                // response in reverse order, even if reading fails.
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                using (Stream myResponseStream = response.GetResponseStream())
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The body is copied in 512-byte chunks until Read returns 0, which marks the
                    // end of the stream. A body of 1300 bytes takes three reads of 512, 512 and
                    // 276 bytes.
                    byte[] buffer = new byte[512];
                    int bytesRead = 0;
                    while ((bytesRead = myResponseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memoryStream.Write(buffer, 0, bytesRead);
                    }
                    // The bytes are decoded only after all chunks are collected. Decoding each
                    // chunk on its own could split a multi-byte UTF-8 character across a 512-byte
                    // boundary.
                    strPost = Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
            catch (Exception)
            {
            }
            // An empty return can mean either a failed request or a server that replied with an
            // empty body; the caller cannot tell these apart from the string alone.
            return strPost;
        }
    }
}
