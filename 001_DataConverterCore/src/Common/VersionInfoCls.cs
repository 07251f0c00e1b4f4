/*
 * Groups, as public static strings, the database names, version display names and SQL Server login
 * settings for the supported shop editions; none are readonly, so any code can reassign them at
 * runtime.
 */
namespace DataConverter.Core.Common
{
    /// <summary>
    /// 版本信息
    /// </summary>
    public class VersionInfoCls
    {
        public static string EShop5_DB_Name = "eshop5";
        public static string EShop5_Version_Name = "eshop5";
        public static string DB_UserName = "starishop"; //eShop5、eshopX登录名
        public static string DB_UserPwd = "YOUR_DB_PASSWORD"; //eShop5、eshopX登录密码
        public static string EShop6_DB_Name = "EYBaby6"; // eShop6.0母婴版数据库名称        
        public static string EShop6_Version_Name = "思迅eShop考拉母婴6"; // eShop6.0版本名称
        public static string Check_DB_Version = "microsoftsqlserver2000";//SQL2000数据库
        public static string ESXN6_DB_Name = "ESXN6";         // 思迅eShop小牛6 数据库名称 
        public static string ESXN6_Version_Name = "思迅eShop小牛6"; // eShop6.0版本名称
        public static string EBeauty55_DB_Name = "eBeauty5.5"; // eShop5.5美丽管家数据库名称
        public static string EBeauty55_Version_Name = "思迅eShop美丽管家管理系统5.5"; // eShop5.5美丽管家版本名称
        public static string EWeight5_Version_Name = "eWeight5"; // eShop5.0 eWeight5版
        /// <summary>
        /// EYBaby6 and EShopXN6 hold the same text as EShop6_DB_Name and ESXN6_DB_Name, so changing
        /// one field does not change its twin.
        /// </summary>
        public static string EYBaby6 = "EYBaby6"; // eShop6.0
        public static string EShopXN6 = "ESXN6"; // eShopXN版
    }
}
