// Replaces the cloud member client: the member shapes it sends and returns; the LocalStore keeps
// MemberDetailedInfoDTO as the stored member.
namespace JalviNo.eShop.CloudVIpService
{
    public class CVBaseReponse
    {
        /// <summary>
        /// 1000为成功
        /// </summary>
        public int returnCode { get; set; }
        public string message { get; set; }
    }

    public class CVBaseReponse<T> : CVBaseReponse
    {
        public T dataInfo { get; set; }
    }

    /// <summary>
    /// 会员（时间为毫秒时间戳，金额单位为分）
    /// </summary>
    public class MemberDetailedInfoDTO
    {
        public string cardNo { get; set; }
        public string cardFaceNo { get; set; }
        public string levelNo { get; set; }
        public string branchNo { get; set; }
        public int status { get; set; }
        public string memberName { get; set; }
        public string memberMobile { get; set; }
        public string telephone { get; set; }
        public string memberAccount { get; set; }
        public string certNo { get; set; }
        public int memberSex { get; set; }
        public long memberBirthday { get; set; }
        public int birthFlag { get; set; }
        public decimal accountScore { get; set; }
        public long accountBalance { get; set; }
        public long realAmount { get; set; }
        public int bindRealCard { get; set; }
        public int limitQuantity { get; set; }
        public long startDate { get; set; }
        public long endDate { get; set; }
        public long issuedDate { get; set; }
        public long createdTime { get; set; }
        public long operateDate { get; set; }
        public string createdBy { get; set; }
        public string salt { get; set; }
        public string company { get; set; }
        public string licensePlate { get; set; }
        public string recommendId { get; set; }
        public string operateId { get; set; }
        public MemberInfoDTO memberInfo { get; set; }
    }

    /// <summary>
    /// 会员个人资料
    /// </summary>
    public class MemberInfoDTO
    {
        public string memberName { get; set; }
        public string certNo { get; set; }
        public int certType { get; set; }
        public string memberBirthday { get; set; }
        public string email { get; set; }
        public string livePlace { get; set; }
    }

    /// <summary>
    /// 修改会员资料
    /// </summary>
    public class UpdateMemberDTO
    {
        public long merchantId { get; set; }
        public string cardNo { get; set; }
        public int status { get; set; }
        public string memberName { get; set; }
        public string memberMobile { get; set; }
        public string company { get; set; }
        public string licensePlate { get; set; }
        public string recommendId { get; set; }
        public string operateId { get; set; }
        public int allowEdit { get; set; }
        public MemberInfoDTO memberInfo { get; set; }
    }
}
