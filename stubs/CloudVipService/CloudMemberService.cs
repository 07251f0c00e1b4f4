// Replaces the cloud member client: queries, updates and the merchant delete work on the
// LocalStore instead of the cloud.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalviNo.eShop.CloudVIpService
{
    /// <summary>
    /// 服务地址类别
    /// </summary>
    public enum DomainUrl
    {
        Login,
    }

    /// <summary>
    /// 云会员服务，返回码1000表示成功
    /// </summary>
    public static class CloudMemberService
    {
        /// <summary>
        /// 服务地址：所有类别都指向本地存储目录
        /// </summary>
        public static string GetUrl(string url, DomainUrl domain)
        {
            return Path.Combine(LocalStore.Folder, url);
        }

        /// <summary>
        /// 按卡号查询会员
        /// </summary>
        public static CVBaseReponse<MemberDetailedInfoDTO> QueryMchMember(string cardNo)
        {
            MemberDetailedInfoDTO member;
            lock (LocalStore.Locker)
            {
                member = LocalStore.Load<MemberDetailedInfoDTO>(LocalStore.Members).FirstOrDefault(m => m.cardNo == cardNo);
            }
            if (member == null)
            {
                return new CVBaseReponse<MemberDetailedInfoDTO> { returnCode = 1001, message = string.Format("会员[{0}]不存在", cardNo) };
            }
            return new CVBaseReponse<MemberDetailedInfoDTO> { returnCode = 1000, message = "成功", dataInfo = member };
        }

        /// <summary>
        /// 修改会员资料，为null的字段保持原值
        /// </summary>
        public static CVBaseReponse UpdateMember(UpdateMemberDTO vip)
        {
            lock (LocalStore.Locker)
            {
                List<MemberDetailedInfoDTO> members = LocalStore.Load<MemberDetailedInfoDTO>(LocalStore.Members);
                MemberDetailedInfoDTO member = members.FirstOrDefault(m => m.cardNo == vip.cardNo);
                if (member == null)
                {
                    return new CVBaseReponse { returnCode = 1001, message = string.Format("会员[{0}]不存在", vip.cardNo) };
                }
                member.memberMobile = vip.memberMobile ?? member.memberMobile;
                member.status = vip.status;
                member.company = vip.company ?? member.company;
                member.memberName = vip.memberName ?? member.memberName;
                member.operateId = vip.operateId ?? member.operateId;
                member.recommendId = vip.recommendId ?? member.recommendId;
                member.licensePlate = vip.licensePlate ?? member.licensePlate;
                member.memberInfo = vip.memberInfo ?? member.memberInfo;
                LocalStore.Save(LocalStore.Members, members);
            }
            return new CVBaseReponse { returnCode = 1000, message = "成功" };
        }

        /// <summary>
        /// 清空商户数据（会员、门店、会员等级）
        /// </summary>
        public static bool DeleteMerchantData(ref string error)
        {
            try
            {
                lock (LocalStore.Locker)
                {
                    LocalStore.Clear();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 经营模式：门店类型3（加盟）为2加盟，其余为1直营
        /// </summary>
        public static int GetManageModel(int tradeType)
        {
            return tradeType == 3 ? 2 : 1;
        }
    }
}
