/*
 * Names the data categories a migration can move and builds the dictionary of categories offered
 * for one source and target pair, keyed by each category's display name. GetTrasList first adds
 * the categories every pair gets. It then includes or withholds others by substring tests on
 * SourceDB.VersionName and TargetDB.VersionName, and returns early for two source families so that
 * later groups are never reached. Partway through it calls vipInfoSpec, which reads version
 * numbers through DBOperater and compares them with an app-settings minimum to decide the member
 * category. Each DataType carries IsTrans, IsShow and IsHistoryData flags, set at the point where
 * it is added.
 */
using DataConverter.Core.Common;
using DataConverter.Core.DBHelper;
using System.Collections.Generic;
using System.Configuration;

namespace DataConverter.Core.Model
{
    /// <summary>
    /// The constants double as dictionary keys. GWQ_NAME, GIFT_CERTIFICATE and the literal added
    /// further down are the same text, so they all name one key.
    /// </summary>
    public class DataType
    {
        /// <summary>
        /// 基础代码
        /// </summary>
        public const string BASECODE_NAME = "基础代码";
        /// <summary>
        /// 类别
        /// </summary>
        public const string ITEM_CLS_NAME = "类别";
        /// <summary>
        /// 品牌
        /// </summary>
        public const string BRAND_NAME = "品牌";
        /// <summary>
        /// 供应商信息
        /// </summary>
        public const string SUPCUST_INFO_NAME = "供应商和客户";
        /// <summary>
        /// 供应商商品关系
        /// </summary>
        public const string SUPCUST_ITEM_NAME = "供应商商品关系";
        /// <summary>
        /// 购物券
        /// </summary>
        public const string GWQ_NAME = "购物券";
        /// <summary>
        /// 商品
        /// </summary>
        public const string ITEM_NAME = "商品";
        /// <summary>
        /// 分店
        /// </summary>
        public const string BRANCH_NAME = "分店";
        /// <summary>
        /// 分店区域
        /// </summary>
        public const string BRANCH_AREA = "分店区域";
        /// <summary>
        /// 门店价格
        /// </summary>
        public const string BRANCH_PRICE_NAME = "门店价格";
        /// <summary>
        /// 操作员
        /// </summary>
        public const string SYSOPER_NAME = "操作员";
        /// <summary>
        /// 营业员
        /// </summary>
        public const string SALEMAN_NAME = "营业员";
        /// <summary>
        /// 会员信息
        /// </summary>
        public const string VIP_INFO_NAME = "会员";
        /// <summary>
        /// 库存信息
        /// </summary>
        public const string STOCK_INFO_NAME = "库存";
        /// <summary>
        /// 成本价信息
        /// </summary>
        public const string PRICE_INFO_NAME = "成本价";
        /// <summary>
        /// 会员储值信息（孕婴童）
        /// </summary>
        public const string TEND_VIP_INFO = "项目储值";
        /// <summary>
        /// 会员计次信息
        /// </summary>
        public const string VIP_STORED = "会员计次";
        /// <summary>
        /// 寄存信息
        /// </summary>
        public const string SALEFLOW_JC = "寄存";
        /// <summary>
        /// 专项储值表
        /// </summary>
        public const string VIP_SPECSAV = "专项储值";

        /// <summary>
        /// plus会员信息
        /// </summary>
        public const string PLUS_VIP = "PLUS会员";

        /// <summary>
        /// 历史分店
        /// </summary>
        public const string HISTORY_BRANCH = "历史分店仓库";
        /// <summary>
        /// 历史供应商/客户
        /// </summary>
        public const string HISTORY_SUPPLIER = "历史供应商/客户";
        /// <summary>
        /// 历史销售流水
        /// </summary>
        public const string HISTORY_SALEDATA = "历史销售流水";
        /// <summary>
        /// 历史收银流水
        /// </summary>
        public const string HISTORY_CASHDATA = "历史收银流水";
        /// <summary>
        /// 历史会员积分流水
        /// </summary>
        public const string HISTORY_VIP_SCORE = "历史会员积分流水";
        /// <summary>
        /// 历史会员储值流水
        /// </summary>
        public const string HISTORY_VIP_AMOUNT = "历史会员储值流水";
        /// <summary>
        /// 业务数据
        /// </summary>
        public const string HISTORY_FLOWINFO = "业务数据";

        /// <summary>
        /// 会员零钱包
        /// </summary>
        public const string VIP_COIN_PURSE = "会员零钱包";
        
        /// <summary>
        /// 购物卷
        /// </summary>
        public const string GIFT_CERTIFICATE = "购物券";
        
        /// <summary>
        /// 定金
        /// </summary>
        public const string FRONT_MONEY = "定金";

        /// <summary>
        /// Holds the category text, which is the same string GetTrasList uses as the entry's key.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        /// <summary>
        /// Defaults to true through _IsTrans. Branch price, stock, cost price, the history entries
        /// and several version-specific entries are added with it set to false.
        /// </summary>
        public bool IsTrans
        {
            get { return _IsTrans; }
            set { _IsTrans = value; }
        }
        /// <summary>
        /// Defaults to true, and nothing in this class changes it.
        /// </summary>
        public bool IsShow
        {
            get { return _IsShow; }
            set { _IsShow = value; }
        }
        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }

        /// <summary>
        /// As an auto-property it is false unless set, and only the six history entries set it.
        /// </summary>
        public bool IsHistoryData { get; set; }

        #region public function

        /// <summary>
        /// Returns a new dictionary on each call. With a null setting, vipInfoSpec adds nothing and
        /// the method returns at the null check after the history block. That result holds the
        /// three item categories, branch, branch area, saleman, operator, base code,
        /// supplier/customer, supplier-item, branch price, stock, cost price and the six history
        /// entries. Dictionary.Add throws ArgumentException on a repeated key, so conditions that
        /// add the same key, such as SALEFLOW_JC or PLUS_VIP, must never both hold for one version
        /// name.
        /// </summary>
        public static Dictionary<string, DataType> GetTrasList(UserSetting setting)
        {
            var list = new Dictionary<string, DataType>();

            list.Add(ITEM_CLS_NAME, new DataType() { Name = ITEM_CLS_NAME });
            list.Add(BRAND_NAME, new DataType() { Name = BRAND_NAME });
            list.Add(ITEM_NAME, new DataType() { Name = ITEM_NAME });

            // Branch is withheld only for sources whose version name contains either of the two
            // fragments tested here; a null setting or a null SourceDB still gets it.
            if (setting == null || setting.SourceDB == null || (!setting.SourceDB.VersionName.Contains("领鲜8") && (!setting.SourceDB.VersionName.Contains("SXPosv8"))))
            {
                list.Add(BRANCH_NAME, new DataType() { Name = BRANCH_NAME });
            }

            if (setting != null && setting.SourceDB != null)
            {
                // String.Contains compares ordinally and is case-sensitive, so each fragment must
                // match the exact casing of the stored version name. Matching sources get
                // VIP_STORED, SALEFLOW_JC and VIP_SPECSAV, and the second fragment alone also adds
                // PLUS_VIP.
                if (setting.SourceDB.VersionName.Contains("孕婴童")
                    || setting.SourceDB.VersionName.Contains("爱贝"))
                {
                    list.Add(VIP_STORED, new DataType() { Name = VIP_STORED });
                    if (setting.SourceDB.VersionName.Contains("爱贝"))
                    {
                        list.Add(PLUS_VIP, new DataType() { Name = PLUS_VIP });
                    }
                    list.Add(SALEFLOW_JC, new DataType() { Name = SALEFLOW_JC });
                    list.Add(VIP_SPECSAV, new DataType() { Name = VIP_SPECSAV });
                }
            }

            // Adds SALEFLOW_JC for this source and target pair. A name that also matched the block
            // above would throw on the repeated key.
            if (setting != null && setting.SourceDB != null && setting.SourceDB.VersionName.Contains("eshop5") && setting.TargetDB.VersionName.Contains("考拉"))
            {
                list.Add(SALEFLOW_JC, new DataType() { Name = SALEFLOW_JC });
            }

            // BRANCH_AREA, SALEMAN_NAME and BASECODE_NAME share this two-fragment exclusion, while
            // SYSOPER_NAME and SUPCUST_ITEM_NAME are withheld for the first fragment only.
            if (setting == null || setting.SourceDB == null || (!setting.SourceDB.VersionName.Contains("佳为") && !setting.SourceDB.VersionName.Contains("智百威")))
            {
                list.Add(BRANCH_AREA, new DataType() { Name = BRANCH_AREA });
            }
            // Adds VIP_INFO_NAME or nothing, and swallows any failure of its own.
            vipInfoSpec(setting, list);
            if (setting == null || setting.SourceDB == null || (!setting.SourceDB.VersionName.Contains("佳为") && !setting.SourceDB.VersionName.Contains("智百威")))
            {
                list.Add(SALEMAN_NAME, new DataType() { Name = SALEMAN_NAME });
            }
            if (setting == null || setting.SourceDB == null || !setting.SourceDB.VersionName.Contains("佳为"))
            {
                list.Add(SYSOPER_NAME, new DataType() { Name = SYSOPER_NAME });
            }
            if (setting == null || setting.SourceDB == null || (!setting.SourceDB.VersionName.Contains("佳为") && !setting.SourceDB.VersionName.Contains("智百威")))
            {
                list.Add(BASECODE_NAME, new DataType() { Name = BASECODE_NAME });
            }
            list.Add(SUPCUST_INFO_NAME, new DataType() { Name = SUPCUST_INFO_NAME });
            if (setting == null || setting.SourceDB == null || !setting.SourceDB.VersionName.Contains("佳为"))
            {
                list.Add(SUPCUST_ITEM_NAME, new DataType() { Name = SUPCUST_ITEM_NAME });
            }
            // This source family stops here, so it never gets prices, stock, cost price or
            // history. Traced through, it ends with item class, brand, item, branch, operator,
            // supplier/customer and supplier-item, plus the member category if vipInfoSpec added
            // it.
            if (setting != null && setting.SourceDB != null &&  setting.SourceDB.VersionName.Contains("智百威"))
            {
                return list;
            }
            // These two are added with IsTrans false, unlike every category above.
            list.Add(BRANCH_PRICE_NAME, new DataType() { Name = BRANCH_PRICE_NAME, IsTrans = false });
            list.Add(STOCK_INFO_NAME, new DataType() { Name = STOCK_INFO_NAME, IsTrans = false });
            // This family stops after branch price and stock, so it gets neither cost price nor
            // history.
            if (setting != null && setting.SourceDB != null && setting.SourceDB.VersionName.Contains("佳为"))
            {
                return list;
            }
            list.Add(PRICE_INFO_NAME, new DataType() { Name = PRICE_INFO_NAME, IsTrans = false });
          

            #region 历史数据
            // The six history categories are the only entries with IsHistoryData set, and all of
            // them also have IsTrans false.
            list.Add(HISTORY_BRANCH, new DataType() { Name = HISTORY_BRANCH, IsTrans = false, IsHistoryData = true });
            list.Add(HISTORY_SUPPLIER, new DataType() { Name = HISTORY_SUPPLIER, IsTrans = false, IsHistoryData = true });
            list.Add(HISTORY_SALEDATA, new DataType() { Name = HISTORY_SALEDATA, IsTrans = false, IsHistoryData = true });
            list.Add(HISTORY_CASHDATA, new DataType() { Name = HISTORY_CASHDATA, IsTrans = false, IsHistoryData = true });
            list.Add(HISTORY_VIP_SCORE, new DataType() { Name = HISTORY_VIP_SCORE, IsTrans = false, IsHistoryData = true });
            list.Add(HISTORY_VIP_AMOUNT, new DataType() { Name = HISTORY_VIP_AMOUNT, IsTrans = false, IsHistoryData = true });
            #endregion

            // Everything below reads both the SourceDB and the TargetDB version names, so only a
            // setting with a source reaches the version-specific extras.
            if (setting == null || setting.SourceDB == null)
            {
                return list;
            }

            // The literal equals GIFT_CERTIFICATE, so this entry and the gift-certificate entry
            // further down can never both be added for one pair.
            if (setting.SourceDB.VersionName.Contains("eShop4"))
            {
                list.Add("购物券", new DataType() { Name = "购物券" });
            }
            // TEND_VIP_INFO goes to any source that matches one of these three fragments,
            // including the exact name that the SALEFLOW_JC test below skips.
            if (setting.SourceDB.VersionName.Contains("eShop4") || setting.SourceDB.VersionName.Contains("专卖") || setting.SourceDB.VersionName.Contains("isszmv"))
            {
                list.Add(TEND_VIP_INFO, new DataType() { Name = TEND_VIP_INFO, IsTrans = false });  //储值信息表
            }
            if (setting.SourceDB.VersionName.Contains("eShop4"))
            {
                list.Add(SALEFLOW_JC, new DataType() { Name = SALEFLOW_JC, IsTrans = false });   //寄存信息表
            }
            // The exclusion uses != rather than Contains, so only a version name exactly equal to
            // that string is skipped. A longer name that contains it and matches either fragment
            // still gets SALEFLOW_JC. A name that also matched the test just above would throw on
            // the duplicate key.
            if (setting.SourceDB.VersionName != "专卖8" && (setting.SourceDB.VersionName.Contains("专卖") || setting.SourceDB.VersionName.Contains("isszmv")))
            {
                list.Add(SALEFLOW_JC, new DataType() { Name = SALEFLOW_JC, IsTrans = false });
            }
            if (setting.SourceDB.VersionName.Contains("商云") || setting.SourceDB.VersionName.Contains("商锐"))
            {
                list.Add(VIP_COIN_PURSE, new DataType() { Name = VIP_COIN_PURSE, IsTrans = true });   //会员零钱包
            }

            // Both sides must match: the source must hit one of six fragments and the target one
            // of two. A matching source paired with any other target gets no gift-certificate
            // entry.
            if ((setting.SourceDB.VersionName.Contains("专卖9") 
                || setting.SourceDB.VersionName.Contains("专卖10")
                || setting.SourceDB.VersionName.Contains("孕婴童3")
                || setting.SourceDB.VersionName.Contains("爱贝")
                || setting.SourceDB.VersionName.Contains("孕婴童专业版")
                || setting.SourceDB.VersionName.Contains("称心8"))
                && (setting.TargetDB.VersionName.Contains("考拉")
                    || setting.TargetDB.VersionName.Contains("小象")))
            {
                list.Add(GIFT_CERTIFICATE, new DataType() { Name = GIFT_CERTIFICATE, IsTrans = true });  //购物卷
            }

            // This entry is chosen by the target alone, whatever the source.
            if (setting.TargetDB.VersionName.Contains("考拉母婴6"))
            {
                list.Add(FRONT_MONEY, new DataType() { Name = FRONT_MONEY, IsTrans = true });  //定金
            }

            // Adds PLUS_VIP for this pair. A source that also matched the earlier PLUS_VIP branch
            // would throw on the repeated key.
            if (setting != null && setting.SourceDB.VersionName.Contains("专卖10") && setting.TargetDB.VersionName.Contains("eShop商"))
            {
                list.Add(PLUS_VIP, new DataType() { Name = PLUS_VIP});
            }
            return list;
        }

        /// <summary>
        /// 小牛会员档案支持小牛版本控制
        /// </summary>
        public static void vipInfoSpec(UserSetting setting, Dictionary<string, DataType> dic)
        {
            if (setting == null)
            {
                return;
            }

            try
            {
                DBOperater dBOperater = new DBOperater(setting);
                // A missing key yields null, which Convert.ToInt32 turns into 0, so every version
                // then passes. Non-numeric text throws FormatException and ends in the catch.
                string sxVersion = ConfigurationManager.AppSettings["xnVerson_min"];
                int minVersion = System.Convert.ToInt32(sxVersion);
                if (setting.SourceDB.VersionName.Contains("小牛"))
                {
                    // The reported version must be integer text; a value such as "5.1" throws
                    // FormatException, and the category is left out.
                    string source_v = dBOperater.GetSourceVersion();
                    if (System.Convert.ToInt32(source_v) < minVersion)
                    {
                        return;
                    }
                }
                if (setting.TargetDB.VersionName.Contains("小牛"))
                {
                    string target_v = dBOperater.GetTargetVersion();
                    if (System.Convert.ToInt32(target_v) < minVersion)
                    {
                        return;
                    }
                }
                // Add throws if the key is already present, and the catch below absorbs that too,
                // so the category is simply not added.
                dic.Add(VIP_INFO_NAME, new DataType() { Name = VIP_INFO_NAME });
            }
            catch
            {
            }

        }
        #endregion

        #region private variable

        /// <summary>
        /// Because of these defaults, an entry built without IsTrans or IsShow reports both as
        /// true.
        /// </summary>
        private string _Name = string.Empty;
        private bool _IsTrans = true;
        private bool _IsShow = true;
        private string _Comment = string.Empty;

        #endregion
    }
}
