/*
 * Holds the source and target database settings for a conversion run and persists them to a file
 * in a TransSetting folder relative to the working directory. SaveUserSetting writes a copy whose
 * address, account, password and port have passed through Gfunc.DESEncrypt. LoadUserSetting reads
 * the file back with DataContractSerializer and runs those four fields through Gfunc.DESDecrypt.
 * The version lists are kept out of the file, so Init must be called after loading to fill them,
 * and CheckUserSetting reports the first missing or invalid field as a message.
 */
using DataConverter.Core.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;



namespace DataConverter.Core.Model
{
    /// <summary>
    /// 设置结构
    /// </summary>
    [Serializable]
    public class UserSetting
    {
        public bool IsCreateHQStock { get { return _IsCreateHQStock; } set { _IsCreateHQStock = value; } }

        public DBSetting SourceDB { get { return _SourceDB; } set { _SourceDB = value; } }

        public DBSetting TargetDB { get { return _TargetDB; } set { _TargetDB = value; } }

        /// <summary>
        /// [NonSerialized] keeps both version lists out of the file. DataContractSerializer honours
        /// it for this [Serializable] type, so a loaded instance has null lists until Init runs.
        /// </summary>
        [NonSerialized]
        private List<VersionInfo> _SourceVersionList;
        public List<VersionInfo> SourceVersionList
        {
            get { return _SourceVersionList; }
            set { _SourceVersionList = value; }
        }

        [NonSerialized]
        private List<VersionInfo> _TargetVersionList;
        public List<VersionInfo> TargetVersionList
        {
            get { return _TargetVersionList; }
            set { _TargetVersionList = value; }
        }

        /// <summary>
        /// Defaults to true for a new instance; its current value is written to the file and read
        /// back with it.
        /// </summary>
        private bool _IsCreateHQStock = true;

        private DBSetting _SourceDB;

        private DBSetting _TargetDB;

        /// <summary>
        /// 初始化 添加支持版本号
        /// </summary>
        public void Init()
        {
            // Replaces both lists with new ones from VersionInfo on each call; neither list is
            // persisted.
            this.SourceVersionList = VersionInfo.GetSourceVersionList();
            this.TargetVersionList = VersionInfo.GetTargetVersionList();
        }
        #region 加载和保存Setting

        /// <summary>
        /// 加载设置
        /// </summary>
        /// <returns></returns>
        public static ResponseInfo LoadUserSetting()
        {
            // Every failure path returns this object with Success false and an empty Message: a
            // missing folder, a missing file, a payload that is not a UserSetting, or any
            // exception. Callers cannot tell these cases apart.
            ResponseInfo response = new ResponseInfo() { Success = false, Message = string.Empty };
            try
            {
                string rtransSettingPath = "TransSetting";
                if (!Directory.Exists(rtransSettingPath))
                {
                    return response;
                }

                // Reads the file that SaveUserSetting renames into place, never the temporary one.
                string rsaveFilePath = Path.Combine("TransSetting", "UserSetting.bat");
                if (!File.Exists(rsaveFilePath))
                {
                    return response;
                }
                using (FileStream fileStream = new FileStream(rsaveFilePath, FileMode.Open, FileAccess.Read))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(UserSetting));
                    object rdata = serializer.ReadObject(fileStream);
                    if (rdata != null && rdata is UserSetting)
                    {
                        //保存时加密的字段解密后返回
                        foreach (DBSetting db in new[] { ((UserSetting)rdata).SourceDB, ((UserSetting)rdata).TargetDB })
                        {
                            db.DBIP = Gfunc.DESDecrypt(db.DBIP);
                            db.DBAccount = Gfunc.DESDecrypt(db.DBAccount);
                            db.DBPassWord = Gfunc.DESDecrypt(db.DBPassWord);
                            db.DBPort = Gfunc.DESDecrypt(db.DBPort);
                        }
                        response.Success = true;
                        response.Data = rdata as UserSetting;
                        return response;
                    }
                    else
                    {
                        return response;
                    }
                }
            }
            catch (Exception)
            {
                return response;

            }

        }

        /// <summary>
        /// 保存当前设置
        /// </summary>
        /// <returns></returns>
        public ResponseInfo SaveUserSetting()
        {
            // Starts as success and is flipped only in the catch, so any exception from creating
            // the folder, writing or renaming yields Success false with the exception's message.
            ResponseInfo response = new ResponseInfo() { Success = true, Message = string.Empty };
            try
            {
                string rtransSettingPath = "TransSetting";
                if (!Directory.Exists(rtransSettingPath))
                {
                    Directory.CreateDirectory(rtransSettingPath);
                }

                // Writes to a temporary file first and only then replaces UserSetting.bat, so a
                // failure while serialising leaves the previously saved file untouched.
                string rsaveFilePath = Path.Combine("TransSetting", "UserSetting_Temp.bat");
                if (File.Exists(rsaveFilePath))
                {
                    File.Delete(rsaveFilePath);
                }
                using (FileStream fileStream = new FileStream(rsaveFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(UserSetting));
                    // Serialises a new copy rather than this instance, so the encrypted values
                    // never replace the plain ones held in SourceDB and TargetDB. Both must be
                    // non-null here, or the catch reports the exception.
                    UserSetting setting = new UserSetting()
                    {
                        IsCreateHQStock = this.IsCreateHQStock,
                        SourceDB=
                        new DBSetting() {
                            VersionName=this.SourceDB.VersionName,
                            DBAccount= Gfunc.DESEncrypt(this.SourceDB.DBAccount),
                            DBInitSuccess=this.SourceDB.DBInitSuccess,
                            DBIP= Gfunc.DESEncrypt( this.SourceDB.DBIP),
                            DBName=this.SourceDB.DBName,
                            DBPassWord= Gfunc.DESEncrypt( this.SourceDB.DBPassWord),
                            DBPort= Gfunc.DESEncrypt( this.SourceDB.DBPort)
                        },
                        TargetDB =
                        new DBSetting()
                        {
                            VersionName = this.TargetDB.VersionName,
                            DBAccount = Gfunc.DESEncrypt(this.TargetDB.DBAccount),
                            DBInitSuccess = this.TargetDB.DBInitSuccess,
                            DBIP = Gfunc.DESEncrypt(this.TargetDB.DBIP),
                            DBName = this.TargetDB.DBName,
                            DBPassWord = Gfunc.DESEncrypt(this.TargetDB.DBPassWord),
                            DBPort =Gfunc.DESEncrypt( this.TargetDB.DBPort)
                        }
                    };
                    serializer.WriteObject(fileStream, setting);
                }
                string settingfilePath = Path.Combine("TransSetting", "UserSetting.bat");
                // File.Move throws when the destination already exists, so the old file is deleted
                // first; between the delete and the move, no UserSetting.bat exists.
                if (File.Exists(settingfilePath))
                {
                    File.Delete(settingfilePath);
                }
                File.Move(rsaveFilePath, settingfilePath);
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.Message = ex.Message;
            }
            return response;
        }
        #endregion

        #region 验证当前配置
        /// <summary>
        /// 验证当前配置
        /// </summary>
        public ResponseInfo CheckUserSetting()
        {
            // Checks run in a fixed order, source before target, and within each: address, port,
            // name, account, password. Only the first failure is reported.
            ResponseInfo response = new ResponseInfo() { Success = false, Message = string.Empty };
            if (this.SourceDB == null)
            {
                response.Message = "请设置源数据库参数。";
                return response;
            }
            if (this.TargetDB == null)
            {
                response.Message = "请设置目标数据库参数。";
                return response;
            }

            if (string.IsNullOrEmpty(this.SourceDB.DBIP))
            {
                response.Message = "“源数据库地址”不能为空。";
                return response;
            }
            // The port is optional: an empty value passes, while a non-empty one must parse to a
            // number in range.
            if (!string.IsNullOrEmpty(SourceDB.DBPort))
            {
                if (!CheckPort(SourceDB.DBPort))
                {
                    response.Message = "“源数据库端口”需在1~65535之间。";
                    return response;
                }
            }
            if (string.IsNullOrEmpty(this.SourceDB.DBName))
            {
                response.Message = "“源数据库名称”不能为空。";
                return response;
            }
            if (string.IsNullOrEmpty(this.SourceDB.DBAccount))
            {
                response.Message = "“数据库帐号”不能为空。";
                return response;
            }
            if (string.IsNullOrEmpty(this.SourceDB.DBPassWord))
            {
                response.Message = "“数据库密码”不能为空。";
                return response;
            }

            if (string.IsNullOrEmpty(this.TargetDB.DBIP))
            {
                response.Message = "“目标数据库地址”不能为空。";
                return response;
            }
            if (!string.IsNullOrEmpty(TargetDB.DBPort))
            {
                if (!CheckPort(TargetDB.DBPort))
                {
                    response.Message = "“目标源数据库端口”需在1~65535之间。";
                    return response;
                }
            }
            if (string.IsNullOrEmpty(this.TargetDB.DBName))
            {
                response.Message = "“目标源数据库名称”不能为空。";
                return response;
            }
            if (string.IsNullOrEmpty(this.TargetDB.DBAccount))
            {
                response.Message = "“目标数据库帐号”不能为空。";
                return response;
            }
            if (string.IsNullOrEmpty(this.TargetDB.DBPassWord))
            {
                response.Message = "“目标数据库密码”不能为空。";
                return response;
            }
            response.Success = true;
            return response;
        }

        /// <summary>
        /// 验证端口
        /// </summary>
        /// <param name="strPort"></param>
        /// <returns></returns>
        public static bool CheckPort(string strPort)
        {
            // TryParse leaves port at 0 when the text is not a whole number, and 0 then fails the
            // range test. Examples: "1433" passes, "0" and "70000" fail, and "abc" fails through
            // the 0 fallback.
            int port = 0;
            Int32.TryParse(strPort, out port);
            if (port >= 1 && port <= 65535)
            {
                return true;
            }
            return false;
        }
        #endregion

    }
}
