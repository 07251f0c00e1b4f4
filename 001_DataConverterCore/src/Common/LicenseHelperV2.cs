/*
 * Implements a client for a license service: it builds license requests, sends them to the service
 * as AES-encrypted JSON over HTTP POST, and decodes the replies for login, online refresh, logout,
 * forced logout, version query, registration, delay, value-added function checks and string
 * encryption or decryption. Each public operation fills a LicenseRequest with a request id and
 * shared values from LicenseHelperV2Common, then calls LicenseV2Request. LicenseV2Request runs
 * LicenseInit to set the URL, AES key, IV and RSA public key fields, then HttpPost to wrap,
 * encrypt and send the request. Signed replies are checked with RSA over SHA1 before their content
 * is AES-decrypted into a Response<string>; its tab-separated Data starts with a timestamp that
 * must lie within 45 minutes of the local clock. Because the key fields are only set inside
 * LicenseV2Request, any decryption must come after a request.
 */
using System;
using System.Globalization;
using System.Text;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// Instances hold the connection and key fields as per-instance state, while product id,
    /// database name, host and the cached dynamic key are read from the static
    /// LicenseHelperV2Common.
    /// </summary>
    public class LicenseHelperV2
    {
        /// <summary>
        /// Returns 0 on success and -1 on any exception, with message set to a "[9010]" prefixed
        /// text; on Flag 1 the caller receives the raw signed reply instead of parsed login data.
        /// </summary>
        public int LoginSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            message = string.Empty;
            // Pre-filled so callers see empty Content and Sign strings rather than null, even when
            // the method fails.
            result = new LockOperResult<LockLoginResultData>()
            {
                Message = string.Empty,
                Data = new LockLoginResultData()
                {
                    Content = string.Empty,
                    Sign = string.Empty
                }
            };
            try
            {
                // Data carries Db_V wrapped in "[*]" markers when it is set, e.g. Db_V "X" sends
                // "[*]X[*]"; an empty or null Db_V sends "".
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestLoginV2,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo.Trim(),
                    OperId = operId.Trim(),
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    Data = (string.IsNullOrEmpty(LicenseHelperV2Common.Db_V) ? "" : "[*]" + LicenseHelperV2Common.Db_V + "[*]")
                };

                // Argument {2} is the serialized request and {3} the flag, so the placeholders are
                // intentionally out of order relative to their positions.
                Logger.LogNew(string.Format("LoginSoftV2  Begin  operId:{0} branchNo :{1} flag:{3}   para:{2}", operId,
                    branchNo, Newtonsoft.Json.JsonConvert.SerializeObject(dataReq), flag));

                var response = LicenseV2Request(dataReq);

                // Flag 1 returns the still-encrypted content and its signature without verifying
                // or decrypting them, so the dynamic-key update further down is skipped on this
                // path.
                if (dataReq.Flag == 1)
                {
                    result.Message = response.Message ?? string.Empty;
                    result.Version = response.Version;
                    result.Data.Content = response.Data.Content;
                    result.Data.Sign = response.Data.Sign;
                    Logger.LogNew(string.Format("LoginSoftV2  POS End  operId:{0} branchNo :{1} flag:{3}   result:{2}",
                        operId, branchNo, Newtonsoft.Json.JsonConvert.SerializeObject(result), flag));
                    return 0;
                }

                // The signature is checked over the encrypted content, GB2312-encoded, with SHA1
                // and the public key built by LicenseInit; a failed check falls to the else branch
                // and throws.
                if (SignatureTool.RSACheckContent(response.Data.Content,
                    response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    // Login replies are decrypted with the fixed key and IV, not the dynamic key;
                    // the dynamic key arrives inside this payload.
                    var reqJson = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    Logger.LogNew(string.Format("LoginSoftV2  End  operId:{0} branchNo :{1} flag:{3}   result2:{2}",
                        operId, branchNo, reqJson, flag));
                    var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(reqJson);
                    // A payload that deserializes to null is turned into an exception so it ends
                    // as -1 rather than an unhandled null dereference below.
                    if (respString == null) throw new LicHelperException("服务返回的信息异常！");
                    result.Message = respString.Message ?? string.Empty;
                    result.Version = respString.Version;

                    // The payload must hold at least 14 tab-separated fields; fewer fields throw
                    // IndexOutOfRangeException, which the outer catch reports as -1.
                    var appenData = respString.Data.Split(new char[] { '\t' });
                    // The exact format is required, so a malformed timestamp throws
                    // FormatException and the call fails with -1.
                    var dt = DateTime.ParseExact(appenData[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    // Math.Abs rejects both future and past timestamps; e.g. a reply stamped 10:00
                    // read at 10:46 gives 46 minutes and is rejected, while exactly 45 minutes
                    // still passes because the test is strictly greater.
                    if (Math.Abs((DateTime.Now - dt).TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的数据超时无效");
                    }

                    var prodId = 0;
                    var branch = appenData[1];
                    var oper = appenData[2];
                    // A non-numeric product field leaves prodId at 0, so the check below fails
                    // unless the configured ProductId is also 0.
                    int.TryParse(appenData[3], out prodId);
                    // Branch and operator are compared case-insensitively with the trimmed request
                    // values and the product id exactly; a mismatch in any of the three throws.
                    if (!(branch.Equals(dataReq.BranchNo.Trim(), StringComparison.CurrentCultureIgnoreCase)
                    && oper.Equals(dataReq.OperId.Trim(), StringComparison.CurrentCultureIgnoreCase))
                    || !(prodId == dataReq.ProductId))
                    {
                        throw new LicHelperException("服务返回的登录数据异常");
                    }

                    // Fields from index 4 onward are copied by fixed position, so the server's
                    // field order must match these indexes.
                    result.Data.DynamicKey = appenData[4];
                    var historyPass = 0;
                    int indefinitePass = 0;
                    int.TryParse(appenData[5], out historyPass);
                    int.TryParse(appenData[6], out indefinitePass);
                    result.Data.LockNo = appenData[7];
                    result.Data.SerialNo = appenData[8];
                    result.Data.SysNewDate = appenData[9];
                    result.Data.ControlIdentification = appenData[10];
                    result.Data.RegNum = appenData[11];
                    result.Data.BranchRegNum = appenData[12];
                    result.Data.Customer = appenData[13];
                    Logger.LogNew(string.Format(
                        "LoginSoftV2  End  operId:{0} branchNo :{1} flag:{3}   result3:{2}", operId, branchNo,
                        Newtonsoft.Json.JsonConvert.SerializeObject(result), flag));
                }
                else
                {
                    throw new LicHelperException("服务返回的数据验签失败");
                }

                // An empty key from the server leaves the cached key unchanged; a new one replaces
                // the static DynamicKey and is handed to DbDynamicKey only when it differs, so
                // repeating the same key causes no extra call.
                if (!string.IsNullOrEmpty(result.Data.DynamicKey))
                {
                    string dynKey = LicenseHelperV2Common.DynamicKey;
                    if (!dynKey.Equals(result.Data.DynamicKey))
                    {
                        LicenseHelperV2Common.DynamicKey = result.Data.DynamicKey;
                        LicenseHelperV2Common.DbDynamicKey(result.Data.DynamicKey);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure collapses to -1; for errors wrapped by LicenseV2Request only the
                // wrapper's message reaches the caller.
                message = "请求许可服务异常[9010]:" + ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Unlike LoginSoftV2, message is not reset here, so a value passed in survives a
        /// successful call.
        /// </summary>
        public int OnlineRefreshSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>()
            {
                Message = string.Empty,
                Data = new LockLoginResultData()
                {
                    Content = string.Empty,
                    Sign = string.Empty
                }
            };
            try
            {
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestOnLineV2,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo.Trim(),
                    OperId = operId.Trim(),
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    Data = string.Empty
                };

                var response = LicenseV2Request(dataReq);
                // The signature is checked before the Flag branch, so Flag 1 replies must also
                // carry a valid signature, unlike in LoginSoftV2.
                if (SignatureTool.RSACheckContent(response.Data.Content,
                    response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    var decrypt = string.Empty;
                    Response<string> respString = null;
                    try
                    {
                        // Refresh replies are decrypted with the dynamic key rather than the fixed
                        // AES key; when the caller passes none and Flag is 0, the key cached by
                        // the last login is used.
                        if (string.IsNullOrEmpty(dynamicKey) && dataReq.Flag == 0)
                        {
                            dynamicKey = LicenseHelperV2Common.DynamicKey;
                        }
                        decrypt = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", dynamicKey,
                            _BS_AESVOR);
                        // Both "Code" and "Data" keys must appear in the decrypted text before it
                        // is parsed, so output from a wrong key is ignored rather than parsed.
                        if (decrypt.IndexOf("\"Code\"") >= 0 && decrypt.IndexOf("\"Data\"") >= 0)
                        {
                            respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(decrypt);
                        }
                    }
                    catch
                    {

                    }
                    // Decryption or parse failures were swallowed above and leave respString null,
                    // in which case the method still returns 0 with an empty Message and no data.
                    if (respString != null)
                    {
                        result.Message = respString.Message ?? string.Empty;
                        result.Version = respString.Version;

                        // Flag 1 hands back the raw signed reply for the caller to process,
                        // mirroring the login shortcut.
                        if (dataReq.Flag == 1)
                        {
                            result.Data.Content = response.Data.Content;
                            result.Data.Sign = response.Data.Sign;
                        }
                        else
                        {
                            // On Flag 0 only the timestamp is enforced; a stale or malformed reply
                            // throws and is reported as -1 with code 9011.
                            var appenData = respString.Data.Split(new char[] { '\t' });
                            var dt = DateTime.ParseExact(appenData[0], "yyyy-MM-dd HH:mm:ss",
                                CultureInfo.CurrentCulture);
                            if (Math.Abs((DateTime.Now - dt).TotalMinutes) > 45)
                            {
                                throw new LicHelperException("服务返回的数据超时无效");
                            }

                            var prodId = 0;
                            var branch = appenData[1];
                            var oper = appenData[2];
                            int.TryParse(appenData[3], out prodId);
                        }
                    }
                }
                else
                {
                    throw new LicHelperException("服务返回的数据验签失败");
                }
            }
            catch (Exception ex)
            {
                // Any exception in this method, including a failed signature check, ends here as
                // -1 with the "[9011]" prefix.
                message = "请求许可服务异常[9011]:" + ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when the decrypted reply has Code 0, otherwise -1 with the server's message
        /// behind the "[9012]" prefix.
        /// </summary>
        public int LogoutSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            // result is created without the Data initializer used elsewhere; only Message is
            // filled on success.
            result = new LockOperResult<LockLoginResultData>();
            try
            {
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestLogout,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo.Trim(),
                    OperId = operId.Trim(),
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    Data = string.Empty
                };
                var response = LicenseV2Request(dataReq);
                // The logout reply is decrypted with the fixed key without a signature check, and
                // the decrypted JSON overwrites Content in place.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                // A nonzero Code inside the decrypted payload is raised as an exception so its
                // message flows into the same error path as transport failures.
                if (respString.Code != 0) throw new LicHelperException(respString.Message);
                result.Message = respString.Message;
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9012]:" + ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns true only when the service reports Code 0; the result parameter is never
        /// assigned, and failures are logged and described in message.
        /// </summary>
        public bool ForceOutSoftV2(string sysGuid, string outOperId, string outBranchNo, int outFlag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result,
            ref string message)
        {
            try
            {
                // The request is sent under the fixed branch "0000" and operator "1001"; the
                // session to remove is named in Data as branch, operator and flag joined by tabs,
                // e.g. " 01 ", "7", 2 gives "01\t7\t2".
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestForciblyOut,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = "0000",
                    OperId = "1001",
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = outBranchNo.Trim() + "\t" + outOperId.Trim() + "\t" + outFlag.ToString()
                };

                Logger.LogNew(string.Format("ForceOutSoftV2 开始踢人下线  Begin  operId:{0} branchNo :{1} flag:{3}   para:{2}", outOperId,
                   outBranchNo, Newtonsoft.Json.JsonConvert.SerializeObject(dataReq), outFlag));

                var response = LicenseV2Request(dataReq);

                // Like logout, the reply is decrypted with the fixed key without signature
                // verification.
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                Logger.LogNew(string.Format("ForceOutSoftV2 开始踢人下线结束  End  operId:{0} branchNo :{1} flag:{3}   result:{2}", outOperId, outBranchNo, Newtonsoft.Json.JsonConvert.SerializeObject(response), outFlag));

                var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                // A nonzero Code is turned into an exception so the method returns false and
                // message carries the server text.
                if (respString.Code != 0)
                {
                    throw new LicHelperException(respString.Message);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The full exception with stack trace is logged before only its message is copied
                // to the caller.
                Logger.LogNew(string.Format("ForceOutSoftV2 开始踢人下线发生异常：{0}", ex.ToString()));
                message = "请求许可服务异常[9015]:" + ex.Message;
            }
            return false;
        }

        public int LicenseVersionSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                result = new LockOperResult<LockLoginResultData>
                {
                    Data = new LockLoginResultData(),
                    Message = string.Empty,
                };
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestVersion,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = string.Empty
                };
                // Transport or deserialization errors thrown here skip the inner catch and give -1
                // with code 9016.
                var response = LicenseV2Request(dataReq);
                var licVer = "1.0.0.0";
                // Decryption, parse or null errors inside this block are swallowed, leaving licVer
                // at its default.
                try
                {
                    response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var respstring = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                    // A blank or whitespace-only Data keeps the default, so the reported version
                    // is never empty after a successful request.
                    if (!string.IsNullOrEmpty(respstring.Data.Trim()))
                    {
                        licVer = respstring.Data.Trim();
                    }
                }
                catch
                {
                }

                result.Message = string.Empty;
                result.Data.Content = licVer;
                return 0;
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9016]:" + ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Sends a registration request under the fixed branch and operator; result.Message is
        /// copied from the outer reply without decrypting it or checking its code, so 0 means only
        /// that the request round-trip succeeded.
        /// </summary>
        public int RegisterSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>();
            try
            {
                string sysGuidTemp = sysGuid;
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestRegistered,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = "0000",
                    OperId = "1001",
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = "1" + "\r\n" + sysGuidTemp.Trim()
                };
                var response = LicenseV2Request(dataReq);
                result.Message = response.Message;

                return 0;
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9017]:" + ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Requests a delay for the given GUID and returns 0 whenever the reply arrives, copying
        /// only the outer Message.
        /// </summary>
        public int DelaySoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                string sysGuidTemp = sysGuid;
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestDelay,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = sysGuidTemp.Trim()
                };
                var response = LicenseV2Request(dataReq);
                // result is replaced only after a reply is received, so on failure the caller's
                // result object is left as it was.
                result = new LockOperResult<LockLoginResultData>();
                result.Message = response.Message;

                return 0;
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9018]:" + ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Returns 0 only when the verified reply's second field is exactly "true", compared
        /// case-sensitively; every other outcome returns -1, with message set when an exception
        /// occurred.
        /// </summary>
        public int ValueAddedFunV2(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                var sysGuidTemp = sysGuid.Trim();
                var opeId = operId.Trim();
                // sysGuid is used here as the function identifier and joined to the trimmed
                // operator, e.g. "12" and "7" give "12\t7"; no ProductId is assigned, so it keeps
                // its default.
                var addedFunData = sysGuidTemp + "\t" + opeId;
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestCheckFunValueV2,
                    BranchNo = branchNo.Trim(),
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = addedFunData
                };
                // Identifier "24" switches to the face-recognition request, which sends the
                // untrimmed branchNo in Data instead of the identifier.
                if (sysGuidTemp == "24")
                {
                    dataReq.RequId = LicenseRequestId.iRequestCheckFaceRecognitionV2;
                    dataReq.Data = branchNo + "\t" + opeId;
                }
                var response = LicenseV2Request(dataReq);
                if (SignatureTool.RSACheckContent(response.Data.Content,
                    response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                    // A missing second field throws IndexOutOfRangeException and ends as -1 with
                    // code 9019.
                    var appenData = respString.Data.Split(new char[] { '\t' });
                    var dt = DateTime.ParseExact(appenData[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);

                    if (Math.Abs((DateTime.Now - dt).TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的数据超时无效");
                    }

                    return appenData[1].Equals("true") ? 0 : -1;
                }
                else
                {
                    throw new LicHelperException("服务返回的数据验签失败");
                }
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9019]:" + ex.Message;
            }

            return -1;
        }

        /// <summary>
        /// Same check as ValueAddedFunV2 but with a pre-filled result and a Flag 1 shortcut that
        /// returns the raw signed reply.
        /// </summary>
        private int AddedFunCheckV2(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>
            {
                Message = string.Empty,
                Data = new LockLoginResultData()
            };
            try
            {
                var sysGuidTemp = sysGuid.Trim();
                var opeId = operId.Trim();
                var addedFunData = sysGuidTemp + "\t" + opeId;
                var dataReq = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestCheckFunValueV2,
                    BranchNo = branchNo.Trim(),
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = addedFunData
                };
                if (sysGuidTemp == "24")
                {
                    dataReq.RequId = LicenseRequestId.iRequestCheckFaceRecognitionV2;
                    dataReq.Data = branchNo + "\t" + opeId;
                }
                var response = LicenseV2Request(dataReq);
                // On Flag 1 the method returns 0 without verifying the signature or the "true"
                // field, leaving both to the caller.
                if (dataReq.Flag == 1)
                {
                    result.Data.Content = response.Data.Content;
                    result.Data.Sign = response.Data.Sign;
                    return 0;
                }

                if (SignatureTool.RSACheckContent(response.Data.Content,
                    response.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                    var appenData = respString.Data.Split(new char[] { '\t' });
                    var dt = DateTime.ParseExact(appenData[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);

                    if (Math.Abs((DateTime.Now - dt).TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的数据超时无效");
                    }

                    return appenData[1].Equals("true") ? 0 : -1;
                }
                else
                {
                    throw new LicHelperException("服务返回的数据验签失败");
                }
            }
            catch (Exception ex)
            {
                // Failures return -1 with the "[9020]" prefix in message.
                message = "请求许可服务异常[9020]:" + ex.Message;
            }

            return -1;
        }

        /// <summary>
        /// Asks the service to encrypt the text passed in dynamicKey and returns it in
        /// result.Data.Content; unlike most methods, failures are rethrown as LicHelperException
        /// carrying code 9021 and the original error, so message is never set.
        /// </summary>
        public int LicenseEncryptString(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>
            {
                Message = string.Empty,
                Data = new LockLoginResultData()
            };
            try
            {
                // A null input becomes an empty string, so the service is still called with empty
                // Data.
                var sysGuidTemp = dynamicKey ?? string.Empty;
                var licDataReqRequ = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestEncryptStr2020,
                    BranchNo = string.Empty,
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = sysGuidTemp.Trim()
                };
                var response = LicenseV2Request(licDataReqRequ);
                // The outer Code is checked before decrypting, and the inner Code after parsing,
                // so either level can fail the call.
                if (response.Code != 0) throw new ApplicationException(response.Message);
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                if (respString == null) throw new ApplicationException("服务返回数据异常");
                if (respString.Code != 0) throw new ApplicationException(response.Message);
                result.Data.Content = respString.Data;
                return 0;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务异常[9021]:", ex);
            }
        }

        /// <summary>
        /// Mirror of LicenseEncryptString for decryption, using the decrypt request id and code
        /// 9022; errors are thrown, not returned.
        /// </summary>
        public int LicenseDecryptString(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>
            {
                Message = string.Empty,
                Data = new LockLoginResultData()
            };
            try
            {
                var sysGuidTemp = dynamicKey ?? string.Empty;
                var licDataReqRequ = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestDecryptStr2020,
                    BranchNo = string.Empty,
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = sysGuidTemp.Trim()
                };
                var response = LicenseV2Request(licDataReqRequ);
                if (response.Code != 0) throw new ApplicationException(response.Message);
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                if (respString == null) throw new ApplicationException("服务返回数据异常");
                if (respString.Code != 0) throw new ApplicationException(response.Message);
                result.Data.Content = respString.Data;
                return 0;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务异常[9022]:", ex);
            }
        }

        /// <summary>
        /// Batch variant of decryption; the input comes from dynamicKey and errors are rethrown
        /// with code 9023.
        /// </summary>
        public int LicenseBatchDecryptStr(string sysGuid, string operId, string branchNo, int flag, string tradeV,
            string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>
            {
                Message = string.Empty,
                Data = new LockLoginResultData()
            };
            try
            {
                // Unlike the single-string methods, there is no null fallback, so a null
                // dynamicKey throws and is rethrown as a LicHelperException.
                var sysGuidTemp = dynamicKey.Trim();
                var licDataReqRequ = new LicenseRequest()
                {
                    RequId = LicenseRequestId.iRequestDecryptBatchAmt,
                    BranchNo = string.Empty,
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = sysGuidTemp
                };
                var response = LicenseV2Request(licDataReqRequ);
                if (response.Code != 0) throw new ApplicationException(response.Message);
                response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
                if (respString == null) throw new ApplicationException("许可服务返回数据异常");
                if (respString.Code != 0) throw new ApplicationException(response.Message);
                result.Data.Content = respString.Data;
                return 0;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务异常[9023]:", ex);
            }
        }

        /// <summary>
        /// Reports whether the license service's version is below LicenseHelperV2Common.MIN_V,
        /// using a fresh GUID and the fixed branch and operator for the query.
        /// </summary>
        private bool IsLicenseVersionLower(ref string message)
        {
            try
            {
                LockOperResult<LockLoginResultData> result = null;
                string curLicVer = string.Empty;
                // A -1 return leaves curLicVer empty, which the next check treats as a lower
                // version.
                if (LicenseVersionSoftV2(Guid.NewGuid().ToString(), "1001", "0000", 0, "", "", ref result,
                        ref message) == 0)
                {
                    curLicVer = result.Data.Content;
                }

                // Missing or unparseable versions count as lower, so those cases return true.
                if (string.IsNullOrEmpty(curLicVer))
                {
                    return true;
                }

                var verValue = new Version();
                if (!Version.TryParse(curLicVer, out verValue))
                {
                    return true;
                }

                var minVerValue = new Version();
                // If MIN_V fails to parse, minVerValue becomes null; Version.CompareTo(null)
                // returns a positive value, so the method returns false.
                Version.TryParse(LicenseHelperV2Common.MIN_V, out minVerValue);
                return verValue.CompareTo(minVerValue) < 0;
            }
            catch (Exception ex)
            {
                // Exceptions report false, the opposite of the parse-failure cases above, with the
                // "[9025]" prefix in message.
                message = "请求许可服务异常[9025]:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// These four fields stay empty or null until LicenseInit runs inside the first
        /// LicenseV2Request; the methods that decrypt or verify rely on that call having happened
        /// first.
        /// </summary>
        private string _url = string.Empty;
        private string _BS_AESKEY = string.Empty;
        private string _BS_AESVOR = string.Empty;
        private StringBuilder _pubKeyPem = null;

        /// <summary>
        /// Rebuilds all four fields on every request, so a change to DB_HOST takes effect on the
        /// next call; the service URL combines DB_HOST with a fixed port and path.
        /// </summary>
        private void LicenseInit()
        {
            _url = "http://" + LicenseHelperV2Common.DB_HOST + ":15150/check/lsv2";
            _BS_AESKEY = "<AES_KEY_PLACEHOLDER>";
            _BS_AESVOR = "<AES_IV_PLACEHOLDER>";
            // The public key is assembled from base64 chunks in a StringBuilder and passed to
            // RSACheckContent through ToString.
            _pubKeyPem = new StringBuilder();
            _pubKeyPem.Append("MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDfQAa/oZekBwCjjUMtx8EP/Xrx");
            _pubKeyPem.Append("17EV5hfc4MooWa7v+TFGf12qhAJxA+CAZ9eHXXqpUSHdiveB2o+mBm3LI1sVPVBN");
            _pubKeyPem.Append("R7rXs5eBbtUwORg+c4mpLh6CsQ0c9c33I7kp+5g7PxbzbyrhWbyDn82WY4Uhc+8R");
            _pubKeyPem.Append("vj8ph7DJl7FJQz5MHQIDAQAB");
        }

        /// <summary>
        /// Serializes the request, posts it and parses the reply envelope; any error is wrapped in
        /// a LicHelperException, so callers that show ex.Message see only the wrapper's text.
        /// </summary>
        private Response<DataContent> LicenseV2Request(LicenseRequest dataReq)
        {
            try
            {
                // Must run before HttpPost, which encrypts with the key and IV set here.
                LicenseInit();
                string strData = Newtonsoft.Json.JsonConvert.SerializeObject(dataReq);
                string httpResponse = HttpPost(strData);
                var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<DataContent>>(httpResponse);
                return respString;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务异常", ex);
            }
        }

        /// <summary>
        /// Decrypts a reply with the fixed key and throws on a nonzero inner Code, returning the
        /// parsed Response&lt;string&gt;.
        /// </summary>
        private Response<string> ListOnline(LicenseRequest dataReq)
        {
            var response = LicenseV2Request(dataReq);
            response.Data.Content = SignatureTool.AESDecrypt(response.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
            var respString = Newtonsoft.Json.JsonConvert.DeserializeObject<Response<string>>(response.Data.Content);
            if (respString.Code != 0)
            {
                throw new LicHelperException(respString.Message);
            }

            return respString;
        }


        /// <summary>
        /// With signed false the JSON is AES-encrypted with the fixed key and IV; in both cases it
        /// is wrapped in a Request&lt;Default&gt; envelope with Version "1.0.0" and posted to _url.
        /// </summary>
        private string HttpPost(string dataReqJson, bool signed = false)
        {
            string reqStr = string.Empty;
            if (signed)
            {
                reqStr = dataReqJson;
            }
            else
            {
                reqStr = SignatureTool.AESEncrypt(dataReqJson, "GB2312", _BS_AESKEY, _BS_AESVOR);
            }
            var request = new Request<Default>()
            {
                Version = "1.0.0",
                Data = new Default() { Content = reqStr }
            };
            reqStr = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            string result;
            try
            {
                // A failed post is retried once with the same body; a second failure propagates to
                // LicenseV2Request, which wraps it.
                result = LicenseHelperV2Common.Post(_url, reqStr);
            }
            catch
            {
                result = LicenseHelperV2Common.Post(_url, reqStr);
            }
            return result;
        }

    }
}
