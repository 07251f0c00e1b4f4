/*
 * Defines the row shapes for a batch edit of member cards held in a spreadsheet. Each string
 * property carries an ExcelColumnAttribute with a Chinese caption and Required set to true.
 * BatchModifyCardInfo holds the twelve editable fields of one card. ModifyErrorInfo repeats the
 * same twelve captions in the same order and adds one result column, so a row can be reported with
 * its outcome beside its original values.
 */
using SiXun.eShop.CloudVIpService.Attributes;

namespace DataConverter.Core.Model.CloudVip
{
    /// <summary>
    /// Every value, including the birthday and the card status, is plain text, and this class does
    /// no parsing or validation.
    /// </summary>
    public class BatchModifyCardInfo
    {
        [ExcelColumnAttribute(Caption = "会员卡号", Required = true)]
        public string cardNo { get; set; }

        [ExcelColumnAttribute(Caption = "会员姓名", Required = true)]
        public string memberName { get; set; }

        [ExcelColumnAttribute(Caption = "手机号", Required = true)]
        public string memberMobile { get; set; }

        [ExcelColumnAttribute(Caption = "卡状态", Required = true)]
        public string cardStatus { get; set; }

        [ExcelColumnAttribute(Caption = "工作单位", Required = true)]
        public string company { get; set; }

        [ExcelColumnAttribute(Caption = "身份证号", Required = true)]
        public string certNo { get; set; }

        [ExcelColumnAttribute(Caption = "营业员", Required = true)]
        public string saleMan { get; set; }

        [ExcelColumnAttribute(Caption = "推荐人ID", Required = true)]
        public string recommendId { get; set; }

        [ExcelColumnAttribute(Caption = "会员生日", Required = true)]
        public string memberBirthday { get; set; }

        [ExcelColumnAttribute(Caption = "邮箱", Required = true)]
        public string email { get; set; }

        [ExcelColumnAttribute(Caption = "车牌号码", Required = true)]
        public string licensePlate { get; set; }

        [ExcelColumnAttribute(Caption = "居住地", Required = true)]
        public string livePlace { get; set; }
    }

    /// <summary>
    /// Its first twelve properties match BatchModifyCardInfo in caption, type and order, so the two
    /// sheets line up column for column; changing one class without the other breaks that match.
    /// </summary>
    public class ModifyErrorInfo
    {
        [ExcelColumnAttribute(Caption = "会员卡号", Required = true)]
        public string cardNo { get; set; }

        [ExcelColumnAttribute(Caption = "会员姓名", Required = true)]
        public string memberName { get; set; }

        [ExcelColumnAttribute(Caption = "手机号", Required = true)]
        public string memberMobile { get; set; }

        [ExcelColumnAttribute(Caption = "卡状态", Required = true)]
        public string cardStatus { get; set; }

        [ExcelColumnAttribute(Caption = "工作单位", Required = true)]
        public string company { get; set; }

        [ExcelColumnAttribute(Caption = "身份证号", Required = true)]
        public string certNo { get; set; }

        [ExcelColumnAttribute(Caption = "营业员", Required = true)]
        public string saleMan { get; set; }

        [ExcelColumnAttribute(Caption = "推荐人ID", Required = true)]
        public string recommendId { get; set; }

        [ExcelColumnAttribute(Caption = "会员生日", Required = true)]
        public string memberBirthday { get; set; }

        [ExcelColumnAttribute(Caption = "邮箱", Required = true)]
        public string email { get; set; }

        [ExcelColumnAttribute(Caption = "车牌号码", Required = true)]
        public string licensePlate { get; set; }

        [ExcelColumnAttribute(Caption = "居住地", Required = true)]
        public string livePlace { get; set; }

        /// <summary>
        /// This is the only column that BatchModifyCardInfo lacks, and it holds the result text for
        /// the row under the import-result caption.
        /// </summary>
        [ExcelColumnAttribute(Caption = "导入结果", Required = true)]
        public string up_error { get; set; }
    }
}
