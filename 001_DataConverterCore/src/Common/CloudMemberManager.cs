/*
 * Updates cloud member records in bulk from an imported DataTable and writes the outcome for each
 * card back into that table. A single lazily created instance, built under a lock, owns the
 * service client CloudMain, which one of the InitCloudMember overloads configures from a
 * connection string or from a dictionary of API settings. BatchModifyMemberInfo turns the rows
 * into BatchModifyCardInfo records and, for each, validates it, fetches the current member, merges
 * the imported fields over it and sends the update. Every step that ends a record writes up_flag
 * and up_error onto the rows with that cardNo, so one failure does not stop the batch.
 */
using DataConverter.Core.Model.CloudVip;
using JalviNo.eShop.CloudVIpService;
using JalviNo.eShop.CloudVIpService.models;
using EVMETOR.Core;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// 云会员会员管理
    /// </summary>
    public class CloudMemberManager
    {
        /// <summary>
        /// 导入文件大小大于此数 建议加载到本地
        /// </summary>
        public const int VIP_FILE_SIZE_LIMIT = 10;
        private CloudMemberManager()
        {
            CloudMain = new JalviNo.eShop.CloudVIpService.Main(null);
        }
        private static object _locker = new object();
        private static CloudMemberManager _cloudMemberManager = null;
        /// <summary>
        /// The lock makes concurrent first calls share one instance; every later read also takes
        /// the lock.
        /// </summary>
        public static CloudMemberManager Instance
        {
            get
            {
                lock (_locker)
                {
                    if (_cloudMemberManager == null)
                    {
                        _cloudMemberManager = new CloudMemberManager();
                    }
                    return _cloudMemberManager;
                }
            }
        }

        public JalviNo.eShop.CloudVIpService.Main CloudMain;
        /// <summary>
        /// 会员模板导出导入文件字段顺序>
        /// </summary>
        public string TemplateFile;

        public void InitCloudMember(string connectionString)
        {
            CloudMain.Init("2", connectionString);
        }

        public void InitCloudMember(Dictionary<string, object> dic)
        {
            CloudMain.InitApi(dic);
        }

        /// <summary>
        /// 批量修改会员信息
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="checkPhone"></param>
        /// <returns></returns>
        public bool BatchModifyMemberInfo(DataTable dt, bool checkPhone, bool validphoneNo)
        {
            // Rows become records, so the table is only touched again to write results; a card
            // number that appears twice is processed twice and the last result is written to all
            // its rows.
            var list = dt.ToList<BatchModifyCardInfo>();
            foreach (var vip in list)
            {
                string msgleft = string.Empty;
                //验证基本信息
                if (!CheckMemberInfo(vip, validphoneNo, ref msgleft))
                {
                    UpdateFlag(vip.cardNo, dt, "0", msgleft);
                    continue;
                }
                // Any return code other than 1000 is treated as a failed lookup and the record is
                // skipped.
                var queryResponse = CloudMemberService.QueryMchMember(vip.cardNo);
                if (queryResponse.returnCode != 1000)
                {
                    msgleft = "会员资料修改失败：" + queryResponse.message;
                    UpdateFlag(vip.cardNo, dt, "0", msgleft);
                    continue;
                }
                var vipInfo = queryResponse.dataInfo;
                if (vipInfo == null)
                {
                    msgleft = "会员资料修改失败：会员信息转换失败";
                    UpdateFlag(vip.cardNo, dt, "0", msgleft);
                    continue;
                }
                // With checkPhone set, a row that supplies a phone is rejected when the card
                // already has one, so a bound number cannot be replaced through this import.
                if (checkPhone && !string.IsNullOrEmpty(vip.memberMobile) && vipInfo != null && !string.IsNullOrWhiteSpace(vipInfo.memberMobile))
                {
                    msgleft = "会员资料修改失败：此卡已绑定手机号";
                    UpdateFlag(vip.cardNo, dt, "0", msgleft);
                    continue;
                }
                UpdateMemberDTO updatevip = new UpdateMemberDTO();
                updatevip.merchantId = SIString.TryLong(Global.MerchantId);
                updatevip.cardNo = vipInfo.cardNo;
                // Phone and company are taken from the row even when blank, whereas the optional
                // fields below only replace stored values when the row gives a non-blank one.
                updatevip.memberMobile = vip.memberMobile;
                if (!string.IsNullOrEmpty(vip.cardStatus))
                {
                    // A blank status keeps the member's current status rather than sending 0.
                    updatevip.status = GetStatusValue(vip.cardStatus);
                }
                else
                {
                    updatevip.status = vipInfo.status;
                }
                updatevip.company = vip.company;
                updatevip.allowEdit = 2;
                // Starts from the stored member details so fields the row leaves blank keep their
                // current values.
                updatevip.memberInfo = vipInfo.memberInfo ?? new MemberInfoDTO();
                if (!string.IsNullOrEmpty(vip.certNo))
                {
                    updatevip.memberInfo.certNo = vip.certNo;
                    updatevip.memberInfo.certType = 1;
                }
                if (!string.IsNullOrWhiteSpace(vip.memberName))
                {
                    updatevip.memberInfo.memberName = vip.memberName;
                    updatevip.memberName = vip.memberName;
                }
                if (!string.IsNullOrWhiteSpace(vip.saleMan))
                {
                    updatevip.operateId = vip.saleMan;
                }
                if (!string.IsNullOrWhiteSpace(vip.recommendId))
                {
                    updatevip.recommendId = vip.recommendId;
                }
                if (!string.IsNullOrWhiteSpace(vip.licensePlate))
                {
                    updatevip.licensePlate = vip.licensePlate;
                }
                if (!string.IsNullOrWhiteSpace(vip.memberBirthday))
                {
                    updatevip.memberInfo.memberBirthday = vip.memberBirthday;
                }
                if (!string.IsNullOrWhiteSpace(vip.email))
                {
                    updatevip.memberInfo.email = vip.email;
                }
                if (!string.IsNullOrWhiteSpace(vip.livePlace))
                {
                    updatevip.memberInfo.livePlace = vip.livePlace;
                }
                var response = CloudMemberService.UpdateMember(updatevip);
                SaveModifyUploadResult(response, vip, dt);
            }
            // Always true; per-card success or failure is only recorded in the DataTable.
            return true;
        }

        private bool CheckMemberInfo(BatchModifyCardInfo vip, bool validphoneNo, ref string msg)
        {
            if (!string.IsNullOrEmpty(vip.memberMobile))
            {
                // Accepts 11 digits starting with 1 and a second digit from 3 to 9, e.g.
                // 13812345678 passes and 12812345678 fails.
                var reg = new Regex(@"^1[3|4|5|6|7|8|9][0-9]{9}$");
                // When validphoneNo is false the phone format is not checked at all.
                if (validphoneNo && !reg.IsMatch(vip.memberMobile))
                {
                    msg += "手机号格式错误;";
                }
            }
            if (!string.IsNullOrEmpty(vip.cardStatus))
            {
                var status = GetStatusValue(vip.cardStatus);
                // GetStatusValue returns 0 for any label it does not know, which is how an invalid
                // status is detected here.
                if (status == 0)
                {
                    msg += "卡状态格式填写错误";
                }
            }
            // Both checks append to msg, so one record can report a phone and a status error
            // together; msg must arrive empty for a valid record to pass.
            if (string.IsNullOrEmpty(msg))
            {
                return true;
            }
            else
            {
                msg = "会员资料修改失败:" + msg;
                return false;
            }
        }
        private void SaveModifyUploadResult(CVBaseReponse response, BatchModifyCardInfo currentData, DataTable dt)
        {
            // The flag is 1 only for return code 1000, and the message carries the service text on
            // failure.
            int flag = response.returnCode == 1000 ? 1 : 0;
            string msg = response.returnCode == 1000 ? "修改会员资料成功" : "修改会员资料失败：" + response.message;
            // Every row with this card number receives the same result.
            var dr = dt.Select(string.Format("cardNo='{0}'", currentData.cardNo));
            dr.ToList().ForEach(r =>
            {
                r["up_flag"] = flag;
                r["up_error"] = msg;
            });
        }

        /// <summary>
        /// 更新失败信息
        /// </summary>
        /// <param name="cardNo">卡号</param>
        /// <param name="dt">dt</param>
        /// <param name="flag">失败标识</param>
        /// <param name="msg">消息</param>
        private void UpdateFlag(string cardNo, DataTable dt, string flag, string msg)
        {
            var dr = dt.Select(string.Format("cardNo='{0}'", cardNo));
            dr.ToList().ForEach(r =>
            {
                // flag is written as a string here, while SaveModifyUploadResult writes an int;
                // the column type decides how either is stored.
                r["up_flag"] = flag;
                r["up_error"] = msg;
            });
        }

        /// <summary>
        /// 会员卡状态
        /// </summary>
        /// <param name="type">卡状态类型</param>
        public int GetStatusValue(string type)
        {
            // Labels map to 1 through 6; any other text, including null, leaves 0, which
            // CheckMemberInfo treats as invalid.
            var value = 0;
            switch (type)
            {
                case "正常":
                    value = 1;
                    break;
                case "挂失":
                    value = 2;
                    break;
                case "黑名单":
                    value = 3;
                    break;
                case "过期":
                    value = 4;
                    break;
                case "作废":
                    value = 5;
                    break;
                case "禁用":
                    value = 6;
                    break;
            }
            return value;
        }
    }
}
