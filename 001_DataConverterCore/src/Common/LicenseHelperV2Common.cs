/*
 * Supplies cached values about the target database (host and database name, parsed from the saved
 * user settings' connection string) and about the database reached through the base64-encoded
 * "issESHOP5" connection string (a dynamic key and a version). It also provides a JSON POST
 * helper. Each cached value loads on first read and is kept in a static field until a setter
 * replaces it. An empty cache counts as unloaded, so a lookup that yields empty or null runs again
 * on the next read.
 */
using DataConverter.Core.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;

namespace DataConverter.Core.Common
{
    public static class LicenseHelperV2Common
    {
        public static readonly int ProductId = 64;

        private static string _db_host = null;
        /// <summary>
        /// 数据库服务器IP
        /// </summary>
        public static string DB_HOST  // 数据库服务器IP
        {

            get
            {
                if (string.IsNullOrEmpty(_db_host))
                {
                    // Only DB_HOST and its setter touch this field, and without a lock.
                    _db_host = GetDbIp();
                }
                return _db_host;

            }
            set
            {

                _db_host = value;
            }

        }

        /// <summary>
        /// 数据库服务器IP 要求HostName : 数据库所在的服务器ip+当前使用的数据库名[多人和v2共用]
        /// </summary>
        /// <returns>db ip</returns>
        private static string GetDbIp()
        {
            // The cast throws if Data is not a UserSetting, and a null Data fails on the TargetDB
            // access.
            var resp = UserSetting.LoadUserSetting();
            var connectionString = ((UserSetting)resp.Data).TargetDB.GetDBConnectString();
            // Captures the text after "Data Source" and its "=" up to the first comma, semicolon
            // or backslash; a semicolon must follow somewhere later. The match is case-sensitive.
            // Example: "Data Source=dbserver,1433;Initial Catalog=x;" gives "dbserver"; "Data
            // Source=.\SQLEXPRESS;..." gives ".".
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"Data Source\s*=([^,;\\]*)[\S\s]*;");
            var m = reg.Match(connectionString);
            if (m != null && m.Groups.Count > 1)
            {
                // Only the comparison with "." uses the trimmed value; any other host is returned
                // as captured, so "Data Source= dbserver;" yields " dbserver".
                var ip = m.Groups[1].Value.Trim() == "." ? "127.0.0.1" : m.Groups[1].Value;

                return ip;
            }
            else
            {
                // This fallback returns the "ServerIP" app setting when present and non-empty;
                // otherwise it returns "".
                var obj = System.Configuration.ConfigurationManager.AppSettings["ServerIP"];
                if (obj != null)
                {
                    if (!obj.ToString().Equals(""))
                    {
                        return obj.ToString();
                    }
                }

                return "";
            }
        }

        private static string _db_name = null;
        /// <summary>
        /// 数据库名
        /// </summary>
        public static string DB_NAME  // 数据库名
        {
            get
            {
                if (string.IsNullOrEmpty(_db_name))
                {
                    // A null result from GetDbName leaves the cache empty, so the parse is
                    // repeated on each read.
                    _db_name = GetDbName();
                }
                return _db_name;

            }
            set
            {
                _db_name = value;
            }

        }

        /// <summary>
        /// 数据库名,要求HostName : 数据库所在的服务器ip+当前使用的数据库名[多人和v2共用]
        /// </summary>
        /// <returns>db name</returns>
        private static string GetDbName()
        {
            var resp = UserSetting.LoadUserSetting();
            var connectionString = ((UserSetting)resp.Data).TargetDB.GetDBConnectString();
            // Lower-casing lets the keyword match in any case, so the returned database name is
            // always lower case.
            connectionString = connectionString.ToLower();
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"initial catalog\s*=(\S+)\s*;");
            var m = reg.Match(connectionString);
            if (m != null && m.Groups.Count > 1)
            {
                return m.Groups[1].Value;
            }
            else
            {
                return null;
            }
        }

        private static string _DynamicKey = string.Empty;
        private static object _lock_dynamic = new object();
        /// <summary>
        /// 动态秘钥
        /// </summary>
        public static string DynamicKey
        {

            get
            {
                //如果没有值时,需要查 db获取
                if (string.IsNullOrEmpty(_DynamicKey))
                {
                    // The second check inside the lock lets only the first of several concurrent
                    // readers run the query; the others reuse its result.
                    lock (_lock_dynamic)
                    {
                        if (string.IsNullOrEmpty(_DynamicKey))
                        {
                            _DynamicKey = DbDynamicKey();
                        }
                    }
                }

                return _DynamicKey;
            }
            set
            {
                lock (_lock_dynamic)
                {
                    _DynamicKey = value;
                }
            }


        }

        /// <summary>
        /// With an empty key, it reads the stored dynamic key and returns it. With a key, it
        /// inserts or updates the row and returns "". Every exception after the connection string
        /// is decoded is caught and also gives "".
        /// </summary>
        public static string DbDynamicKey(string key = "")
        {
            string sql = @"SELECT ISNULL(sys_var_value,'') FROM dbo.t_sys_system WHERE sys_var_id = 'dynamic_key'";
            string setSql = @"IF NOT EXISTS(SELECT 1 FROM dbo.t_sys_system WHERE sys_var_id = 'dynamic_key')  INSERT INTO dbo.t_sys_system( sys_var_id ,sys_var_value ,is_changed) VALUES  ( 'dynamic_key' ,@dynamic_key , '否' )ELSE  UPDATE dbo.t_sys_system SET sys_var_value=@dynamic_key WHERE sys_var_id='dynamic_key'";

            // This decode runs outside both try blocks, so a missing config entry or invalid
            // base64 throws to the caller.
            var eshopDecodeString = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(System.Configuration.ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString));

            try
            {
                using (SqlConnection connection = new SqlConnection(eshopDecodeString))
                {
                    try
                    {
                        string eshopsql = "";
                        if (string.IsNullOrEmpty(key))
                        {
                            eshopsql = sql;
                            SqlCommand command = new SqlCommand(eshopsql, connection);
                            if (connection.State != System.Data.ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            var val = command.ExecuteScalar();
                            // A missing row or a NULL or empty value falls through to the final
                            // return of "".
                            if (val != null && !string.IsNullOrEmpty(val.ToString()))
                            {
                                return val.ToString();
                            }
                        }
                        else
                        {
                            eshopsql = setSql;
                            SqlCommand command = new SqlCommand(eshopsql, connection);
                            // Values longer than 800 characters are cut to the parameter size when
                            // sent.
                            SqlParameter[] paras = new SqlParameter[] {
                                new SqlParameter("@dynamic_key", SqlDbType.VarChar,800)
                            };
                            paras[0].Value = key;
                            command.Parameters.AddRange(paras);
                            if (connection.State != System.Data.ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            command.ExecuteNonQuery();
                        }

                        connection.Close();
                        return "";
                    }
                    catch (Exception ex)
                    {
                        connection.Close();
                        return "";
                    }


                }
            }
            catch
            {

            }
            return "";

        }

        private static string _db_v = "";
        public static readonly string MIN_V = "1.0.3.0";
        /// <summary>
        /// 数据库版本号
        /// </summary>
        public static string Db_V
        {

            get
            {
                //如果没有值时,需要查 db获取
                if (string.IsNullOrEmpty(_db_v))
                {
                    // As in DbDynamicKey, a missing entry or invalid base64 here throws from the
                    // getter rather than being caught.
                    var eshopDecodeString = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(System.Configuration.ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString));
                    using (SqlConnection connection = new SqlConnection(eshopDecodeString))
                    {
                        try
                        {
                            string eshopsql = @"SELECT ISNULL(sys_var_value,'') FROM t_sys_system WHERE sys_var_id='DataBase_Version'";
                            SqlCommand command = new SqlCommand(eshopsql, connection);
                            if (connection.State != System.Data.ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            var val = command.ExecuteScalar();
                            if (val != null && !string.IsNullOrEmpty(val.ToString()))
                            {
                                var arr = val.ToString().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                if (arr != null && arr.Length > 1)
                                {
                                    _db_v = arr[1];
                                }

                            }
                            else
                            {
                                _db_v = "";
                            }
                            connection.Close();
                        }
                        catch
                        {
                            connection.Close();
                            _db_v = "";
                        }
                    }
                }
                return _db_v;
            }
            set
            {

                _db_v = value;
            }
        }




        /// <summary>
        /// Sends content as a UTF-8 JSON body and returns the whole response body as a string. Any
        /// failure, including the WebException that GetResponse raises for an error status, aborts
        /// the request and is rethrown.
        /// </summary>
        public static string Post(string url, string content)
        {
            HttpWebRequest httpWebRequest = null;
            string retString = string.Empty;

            try
            {
                //发送请求centerRequester

                httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                httpWebRequest.Headers.Set("Pragma", "no-cache");
                // Timeout applies to GetRequestStream and GetResponse, in milliseconds.
                httpWebRequest.Timeout = 15000;//15s连接超时
                //写入 Post Body Data
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream(), Encoding.UTF8))
                {
                    streamWriter.Write(content);
                    // Flush pushes the buffered text into the request stream before the response
                    // is requested.
                    streamWriter.Flush();

                    //读取返回值

                    var res = httpWebRequest.GetResponse();
                    using (var responseStream = res.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            retString = streamReader.ReadToEnd();
                        } //End UsingStreamReader
                    }//End Using Stream
                }//End Using StreamWriter

                return retString;
            }
            catch (Exception ex)
            {
                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                }
                throw ex;
            }

        }





    }
}
