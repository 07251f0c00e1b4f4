/*
 * Builds the lists of source and target database choices offered for a conversion, each entry
 * pairing a display name with a database name and a login pair. Both methods start with a
 * placeholder entry whose database fields are empty. They then append one entry per version whose
 * application setting is exactly "1", in the fixed order of the checks, so an entry's position
 * depends on which settings are switched on. The lists are rebuilt on every call and share no
 * state.
 */
using DataConverter.Core.Common;
using DataConverter.Core.DBHelper;
using DataConverter.Core.Utils;
using System.Collections.Generic;

namespace DataConverter.Core.Model
{
    /// <summary>
    /// Plain data holder for one selectable version: the display text plus the database name,
    /// account and password that the entry carries.
    /// </summary>
    public class VersionInfo
    {
        public string VersionName { get; set; }
        public string DBName { get; set; }
        public string DBAccount { get; set; }
        public string DBPassWord { get; set; }

        /// <summary>
        /// Returns a new list on every call. With no settings switched on, the result holds only
        /// the placeholder, so callers get a one-item list rather than an empty one.
        /// </summary>
        public static List<VersionInfo> GetSourceVersionList()
        {
            List<VersionInfo> versionList = new List<VersionInfo>();
            // The placeholder is always at index 0 and names no database, since its name and login
            // fields are empty strings.
            versionList.Add(new VersionInfo { VersionName = "--请选择--", DBName = "", DBAccount = "", DBPassWord = "" });
            // Each source version is gated by its own IsTrans_ key read with the default "0", so a
            // key missing from the settings leaves that version out; any value other than the
            // exact string "1" also leaves it out.
            if (Utils.Utils.GetAppSettings("IsTrans_eShop4", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "eShop4", DBName = "eShop4", DBAccount = "starishop", DBPassWord = "<ESHOP_DB_PASSWORD>" });
            // One setting adds two entries here. Both take their names from VersionInfoCls
            // constants rather than literals, so changing those constants changes these entries
            // too.
            if (Utils.Utils.GetAppSettings("IsTrans_eShop5", "0") == "1")
            {
                versionList.Add(new VersionInfo { VersionName = VersionInfoCls.EShop5_Version_Name, DBName = VersionInfoCls.EShop5_DB_Name, DBAccount = "starishop", DBPassWord = "<ESHOP_DB_PASSWORD>" });
                versionList.Add(new VersionInfo { VersionName = VersionInfoCls.ESXN6_Version_Name, DBName = VersionInfoCls.ESXN6_DB_Name, DBAccount = "starishop", DBPassWord = "<ESHOP_DB_PASSWORD>" });
            }
            if (Utils.Utils.GetAppSettings("IsTrans_isszmv7", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "专卖7", DBName = "isszmv7", DBAccount = "iss", DBPassWord = "<ZMV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_isszmv8", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "专卖8", DBName = "isszmv8", DBAccount = "hbv7", DBPassWord = "<HBV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_isszmv9", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "专卖9", DBName = "isszmv9", DBAccount = "isszmv9", DBPassWord = "<ZMV9_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_isszmv10", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "专卖10", DBName = "isszmv10", DBAccount = "isszmv10", DBPassWord = "<ZMV9_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_issyytv3", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "孕婴童3", DBName = "issyytv3", DBAccount = "issyytv3", DBPassWord = "<YYTV3_DB_PASSWORD>" });
            // This check reads the same setting key as the one before it, so that one key adds
            // both this entry and the previous one, or neither.
            if (Utils.Utils.GetAppSettings("IsTrans_issyytv3", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "孕婴童专业版", DBName = "issyytprov3", DBAccount = "issyytprov3", DBPassWord = "<YYTV3_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_issyytv2017", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "孕婴童2017", DBName = "issyytv2017", DBAccount = "isszmv9", DBPassWord = "<ZMV9_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_isszmbalv3", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "称心3", DBName = "isszmbalv3", DBAccount = "isszmbalv3", DBPassWord = "<ZMV9_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_SXPosv8", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "领鲜8", DBName = "SXPosv8", DBAccount = "hbv7", DBPassWord = "<HBV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_storev8", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "便利店8", DBName = "storev8", DBAccount = "hbv7", DBPassWord = "<HBV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_storev9", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "便利店9", DBName = "storev9", DBAccount = "hbv7", DBPassWord = "<HBV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_storev10", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "e店通10", DBName = "eStore10", DBAccount = "hbv10", DBPassWord = "<HBV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_hbposv7", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "商业之星7", DBName = "hbposv7", DBAccount = "hbv7", DBPassWord = "<HBV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_hbposv8", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "商云8", DBName = "hbposv8", DBAccount = "hbposv8", DBPassWord = "<HBPOSV8_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_hbposv10", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "商云X", DBName = "hbposv10", DBAccount = "hbposv10", DBPassWord = "<HBPOSV8_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_hbposev8", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "商锐8", DBName = "hbposev8", DBAccount = "hbv7", DBPassWord = "<HBV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_hbposev9", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "商锐9", DBName = "hbposev9", DBAccount = "hbv7", DBPassWord = "<HBV7_DB_PASSWORD>" });
            // This entry has the same database name as the entry above it and differs only in
            // display name, so both choices point at one database.
            if (Utils.Utils.GetAppSettings("IsTrans_hbposev95", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "商锐9.5", DBName = "hbposev9", DBAccount = "hbv7", DBPassWord = "<HBV7_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_hbposepro7", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "商慧7", DBName = "hbposepro", DBAccount = "hbpospro", DBPassWord = "<HBPOSPRO_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_isszmbalv8", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "称心8", DBName = "isszmbalv8", DBAccount = "isszmbalv8", DBPassWord = "<ZMBALV8_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsTrans_issabmyv7", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "爱贝", DBName = "issabmyv7", DBAccount = "issabmyv7", DBPassWord = "<ABMYV7_DB_PASSWORD>" });
            // XNVersionConfig.CheckVipIsIsolateMode matches version names containing this display
            // text or the text of the next entry and skips its query for them. Renaming either
            // entry therefore changes which databases get the isolation check.
            if (Utils.Utils.GetAppSettings("IsTrans_jiaweipos", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "佳为", DBName = "jiaweipos", DBAccount = "sa", DBPassWord = "" });
            if (Utils.Utils.GetAppSettings("IsTrans_bw9000v6pos", "0") == "1")
                versionList.Add(new VersionInfo { VersionName = "智百威9000商业V6", DBName = "bw9000v6pos", DBAccount = "sa", DBPassWord = "" });
            // The list is in the order of the checks above and is not sorted by name.
            return versionList;
        }

        /// <summary>
        /// Target entries use IsSupport keys read with an empty default instead of "0". The effect
        /// is the same, since only the exact value "1" adds an entry.
        /// </summary>
        public static List<VersionInfo> GetTargetVersionList()
        {
            List<VersionInfo> versionList = new List<VersionInfo>();
            versionList.Add(new VersionInfo { VersionName = "--请选择--", DBName = "", DBAccount = "", DBPassWord = "" });
            // One key adds two target entries, always together.
            if (Utils.Utils.GetAppSettings("IsSupportEShop5", "") == "1")
            {
                versionList.Add(new VersionInfo { VersionName = "eShop商业5", DBName = "eShop5", DBAccount = "starishop", DBPassWord = "<ESHOP_DB_PASSWORD>" });
                versionList.Add(new VersionInfo { VersionName = "思迅eShop小牛6", DBName = "ESXN6", DBAccount = "starishop", DBPassWord = "<ESHOP_DB_PASSWORD>" });
            }
            if (Utils.Utils.GetAppSettings("IsSupportEBeauty5", "") == "1")
                versionList.Add(new VersionInfo { VersionName = "美丽管家5.5", DBName = "eBeauty5", DBAccount = "starishop", DBPassWord = "<ESHOP_DB_PASSWORD>" });
            if (Utils.Utils.GetAppSettings("IsSupportEWeight5", "") == "1")
                versionList.Add(new VersionInfo { VersionName = "小象称重5.7", DBName = "eWeight5", DBAccount = "starishop", DBPassWord = "<ESHOP_DB_PASSWORD>" });
            // The database name comes from the VersionInfoCls constant EShop6_DB_Name, unlike the
            // literal names of the other target entries.
            if (Utils.Utils.GetAppSettings("IsSupportEYBaby6", "") == "1")
                versionList.Add(new VersionInfo { VersionName = "考拉母婴6", DBName = VersionInfoCls.EShop6_DB_Name, DBAccount = "starishop", DBPassWord = "<ESHOP_DB_PASSWORD>" });
            return versionList;
        }
    }
}
