namespace DataConverter.Core.Common
{
    /// <summary>
    /// 授权体验
    /// </summary>
    [System.Reflection.Obfuscation]
    public class LicenseRequest
    {

        /// <summary>
        /// 请求功能Id
        /// </summary>
        public int RequId { get; set; }

        /// <summary>
        /// 软件序列号
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// 数据库名
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// 数据库sysguid
        /// </summary>
        public string SysGuid { get; set; }

        /// <summary>
        /// 分店号
        /// </summary>
        public string BranchNo { get; set; }

        /// <summary>
        /// 标志
        /// </summary>
        public int Flag { get; set; }

        /// <summary>
        /// 操作员ID
        /// </summary>
        public string OperId { get; set; }



        /// <summary>
        /// 扩展字段
        /// </summary>
        public string Data { get; set; }


    }


    /// <summary>
    /// 授权体验
    /// </summary>
    [System.Reflection.Obfuscation]
    public class LicenseRequestId
    {
        /// <summary>
        /// 请求登录
        /// </summary>
        public static readonly int iRequestLogin = 1;

        /// <summary>
        /// 退出登录
        /// </summary>
        public static readonly int iRequestLogout = 2;

        /// <summary>
        /// 锁信息
        /// </summary>
        public static readonly int iRequestDongleInfo = 3;

        /// <summary>
        /// 申请延时
        /// </summary>
        public static readonly int iRequestDelay = 4;

        /// <summary>
        /// 注册
        /// </summary>
        public static readonly int iRequestRegistered = 5;

        /// <summary>
        /// 打印
        /// </summary>
        public static readonly int iRequestPrint = 6;

        /// <summary>
        /// 刷新
        /// </summary>
        public static readonly int iRequestRefresh = 7;

        /// <summary>
        /// 授权信息
        /// </summary>
        public static readonly int iRequestGrantInfo = 8;

        /// <summary>
        /// 更新在线分钟数
        /// </summary>
        public static readonly int iRequestOnLine = 9;

        /// <summary>
        /// 版本
        /// </summary>
        public static readonly int iRequestVersion = 10;

        /// <summary>
        /// 模块强制下线
        /// </summary>
        public static readonly int iRequestForciblyOut = 11;

        /// <summary>
        /// 登录
        /// </summary>
        public static readonly int iRequestLoginV2 = 12;

        /// <summary>
        /// v2 更新在线分钟数
        /// </summary>
        public static readonly int iRequestOnLineV2 = 13;

        /// <summary>
        /// v2 授权信息
        /// </summary>
        public static readonly int iRequestGrantInfoV2 = 14;

        /// <summary>
        /// 加密金额
        /// </summary>
        public static readonly int iRequestEncryptAmount = 20;

        /// <summary>
        /// 解密金额 
        /// </summary>
        public static readonly int iRequestDecryptAmount = 21;

        /// <summary>
        /// 加密字符串
        /// </summary>
        public static readonly int iRequestEncryptString = 22;

        /// <summary>
        /// 解密字符串
        /// </summary>
        public static readonly int iRequestDecryptString = 23;

        /// <summary>
        /// 调用标准锁加密字符串
        /// </summary>
        public static readonly int iRequestPbEncryptString = 24;

        /// <summary>
        /// 调用标准锁解密字符串
        /// </summary>
        public static readonly int iRequestPbDecryptString = 25;  

        /// <summary>
        /// 功能点验证
        /// </summary>
        public static readonly int iRequestCheckFunValue = 26; 
      
        /// <summary>
        /// 功能点验证V2 数据库中新增一个被授权模块的表
        /// </summary>
        public static readonly int iRequestCheckFunValueV2 = 27; 

        /// <summary>
        /// 人脸识别验证
        /// </summary>
        public static readonly int iRequestCheckFaceRecognition = 29; 

        /// <summary>
        /// 人脸识别验证V2 数据库中新增一个被授权模块的表
        /// </summary>
        public static readonly int iRequestCheckFaceRecognitionV2 = 30;

        /// <summary>
        /// 加密批量string
        /// </summary>
        public static readonly int iRequestEncryptStr2020 = 40; 

        /// <summary>
        /// 解密批量string
        /// </summary>
        public static readonly int iRequestDecryptStr2020 = 41; 

        /// <summary>
        /// 解密批量double
        /// </summary>
        public static readonly int iRequestDecryptBatchAmt = 42;
    }

}
