// Replaces the cloud member client: the branch, member level and member file shapes it sends;
// the LocalStore keeps branches and member levels.
namespace JalviNo.eShop.CloudVIpService.models
{
    /// <summary>
    /// 门店
    /// </summary>
    public class BranchVODTO
    {
        public string branchNo { get; set; }
        public string branchName { get; set; }
        public string areaCode { get; set; }
        public string address { get; set; }
        public int branchStatus { get; set; }
        public int? branchType { get; set; }
        public string contact { get; set; }
        public string contactPhone { get; set; }
        public string createdTime { get; set; }
        public int manageModel { get; set; }
        public string remark { get; set; }
        public long merchantId { get; set; }
        public decimal latitude { get; set; }
        public decimal longitude { get; set; }
    }

    /// <summary>
    /// 会员等级
    /// </summary>
    public class VipMemberLevel
    {
        public string levelNo { get; set; }
        public string levelName { get; set; }
        public int effectiveWay { get; set; }
        public int financeAbility { get; set; }
        public int financeItemAbility { get; set; }
        public int scoredAbility { get; set; }
        public int scoredPay { get; set; }
        public int status { get; set; }
        public int limitQuantity { get; set; }
        public int preferentialWay { get; set; }
        public int applyFlag { get; set; }
        public int preferentialDiscount { get; set; }
        public string @operator { get; set; }
        public int preferentialItem { get; set; }
    }

    /// <summary>
    /// 会员导入文件的一行
    /// </summary>
    public class UploadFileMemberDto
    {
        public string cardNo { get; set; }
        public string cardFaceNo { get; set; }
        public string levelNo { get; set; }
        public string branchNo { get; set; }
        public int status { get; set; }
        public string issuedDate { get; set; }
        public decimal? accountScore { get; set; }
        public decimal? accountBalance { get; set; }
        public decimal? pettyAmount { get; set; }
        public string memberMobile { get; set; }
        public string memberName { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public int limitQuantity { get; set; }
        public string certNo { get; set; }
        public int memberSex { get; set; }
        public string memberBirthday { get; set; }
        public int birthFlag { get; set; }
        public string telephone { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public string openId { get; set; }
    }
}
