// Replaces the cloud member client: members (also those of uploaded member files), branches and
// member levels that would be sent to the cloud are kept in the LocalStore instead, and read back from it;
// the download writes the stored members into the store database given to Init.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using JalviNo.eShop.CloudVIpService.models;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace JalviNo.eShop.CloudVIpService
{
    /// <summary>
    /// 云会员接口
    /// </summary>
    public class Main
    {
        private string _connectionString;
        private int _importCount;
        private string _importMessage;

        public Main(Dictionary<string, object> apiSettings = null)
        {
            if (apiSettings != null)
            {
                InitApi(apiSettings);
            }
        }

        /// <summary>
        /// 初始化，mode：2表示盘店导入；connectionString：门店数据库连接
        /// </summary>
        public void Init(string mode, string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// 初始化接口参数（MerchantId：商户ID）
        /// </summary>
        public void InitApi(Dictionary<string, object> dic)
        {
            object merchantId;
            if (dic.TryGetValue("MerchantId", out merchantId))
            {
                Global.MerchantId = SIString.TryStr(merchantId);
            }
        }

        /// <summary>
        /// 上传门店数据库中的会员资料
        /// </summary>
        public bool VipInfoUpload(ref string message)
        {
            if (string.IsNullOrEmpty(_connectionString))
            {
                message = "未初始化数据库连接";
                return false;
            }
            try
            {
                DataTable dt = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter("select card_id, card_no, card_type, branch_no, vip_name, mobile, social_id from t_rm_vip_info", _connectionString))
                {
                    da.Fill(dt);
                }
                List<MemberDetailedInfoDTO> vipInfos = dt.Rows.Cast<DataRow>().Select(row => new MemberDetailedInfoDTO
                {
                    cardNo = SIString.TryStr(row["card_id"]).Trim(),
                    cardFaceNo = SIString.TryStr(row["card_no"]).Trim(),
                    levelNo = SIString.TryStr(row["card_type"]).Trim(),
                    branchNo = SIString.TryStr(row["branch_no"]),
                    memberName = SIString.TryStr(row["vip_name"]),
                    memberMobile = SIString.TryStr(row["mobile"]),
                    telephone = SIString.TryStr(row["mobile"]),
                    certNo = SIString.TryStr(row["social_id"]).Trim(),
                    status = 1,
                }).ToList();
                Dictionary<string, string> failed = new Dictionary<string, string>();
                BatchCreateVipInfo(vipInfos, ref message, ref failed);
                if (failed.Count > 0)
                {
                    message = string.Join(";", failed.Select(f => string.Format("会员[{0}]上传失败[{1}]", f.Key, f.Value)));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 批量创建会员，失败的会员按卡号写入failed
        /// </summary>
        public bool BatchCreateVipInfo(List<MemberDetailedInfoDTO> vipInfos, ref string message, ref Dictionary<string, string> failed)
        {
            int failCount = 0;
            lock (LocalStore.Locker)
            {
                List<MemberDetailedInfoDTO> members = LocalStore.Load<MemberDetailedInfoDTO>(LocalStore.Members);
                foreach (MemberDetailedInfoDTO vip in vipInfos)
                {
                    string error = string.IsNullOrEmpty(vip.cardNo) ? "会员卡号为空"
                        : members.Any(m => m.cardNo == vip.cardNo) ? "会员卡号已存在" : null;
                    if (error != null)
                    {
                        failed[vip.cardNo ?? string.Empty] = error;
                        failCount++;
                        continue;
                    }
                    members.Add(vip);
                }
                LocalStore.Save(LocalStore.Members, members);
            }
            message = string.Format("共{0}条，成功{1}条，失败{2}条", vipInfos.Count, vipInfos.Count - failCount, failCount);
            return failCount == 0;
        }

        /// <summary>
        /// 创建门店（按门店编码覆盖已有门店）
        /// </summary>
        public bool BranchCreate(List<BranchVODTO> branchs, ref string errmsg)
        {
            LocalStore.Replace(LocalStore.Branches, branchs, b => b.branchNo);
            return true;
        }

        /// <summary>
        /// 创建会员等级（按等级编码覆盖已有等级）
        /// </summary>
        public bool CreateMemberLevel(List<VipMemberLevel> levels, ref string errmsg)
        {
            LocalStore.Replace(LocalStore.Levels, levels, l => l.levelNo);
            return true;
        }

        /// <summary>
        /// 下载云会员：门店数据库t_rm_vip_info中没有的会员（按card_id）写入该表
        /// </summary>
        public List<MemberDetailedInfoDTO> DownloadVipInfo()
        {
            List<MemberDetailedInfoDTO> members;
            lock (LocalStore.Locker)
            {
                members = LocalStore.Load<MemberDetailedInfoDTO>(LocalStore.Members);
            }
            if (string.IsNullOrEmpty(_connectionString))
            {
                return members;
            }
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                foreach (MemberDetailedInfoDTO vip in members)
                {
                    using (SqlCommand cmd = new SqlCommand("if not exists(select 1 from t_rm_vip_info where card_id=@card_id) insert into t_rm_vip_info(card_id, card_no, card_type, branch_no, vip_name, mobile, social_id) values(@card_id, @card_no, @card_type, @branch_no, @vip_name, @mobile, @social_id)", conn))
                    {
                        cmd.Parameters.AddWithValue("@card_id", vip.cardNo ?? string.Empty);
                        cmd.Parameters.AddWithValue("@card_no", vip.cardFaceNo ?? string.Empty);
                        cmd.Parameters.AddWithValue("@card_type", vip.levelNo ?? string.Empty);
                        cmd.Parameters.AddWithValue("@branch_no", vip.branchNo ?? string.Empty);
                        cmd.Parameters.AddWithValue("@vip_name", vip.memberName ?? string.Empty);
                        cmd.Parameters.AddWithValue("@mobile", vip.memberMobile ?? string.Empty);
                        cmd.Parameters.AddWithValue("@social_id", vip.certNo ?? string.Empty);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            return members;
        }

        /// <summary>
        /// 上传会员导入文件（第二行为字段名，第三行起每行一个会员），确认后导入
        /// </summary>
        public bool UploadMemberFile(string file, ref string errmsg)
        {
            try
            {
                ISheet sheet;
                using (FileStream fs = File.OpenRead(file))
                {
                    sheet = new XSSFWorkbook(fs).GetSheetAt(0);
                }
                IRow fieldRow = sheet.GetRow(1);
                List<UploadFileMemberDto> rows = new List<UploadFileMemberDto>();
                for (int i = 2; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }
                    UploadFileMemberDto dto = new UploadFileMemberDto();
                    foreach (ICell field in fieldRow.Cells)
                    {
                        PropertyInfo property = typeof(UploadFileMemberDto).GetProperty(field.StringCellValue);
                        string value = SIString.TryStr(row.GetCell(field.ColumnIndex));
                        property.SetValue(dto, property.PropertyType == typeof(string) ? value
                            : property.PropertyType == typeof(int) ? SIString.TryInt(value)
                            : string.IsNullOrEmpty(value) ? null : (object)SIString.TryDec(value));
                    }
                    rows.Add(dto);
                }
                lock (LocalStore.Locker)
                {
                    List<UploadFileMemberDto> uploads = LocalStore.Load<UploadFileMemberDto>(LocalStore.Uploads);
                    uploads.AddRange(rows);
                    LocalStore.Save(LocalStore.Uploads, uploads);
                }
                return true;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 确认已上传的会员资料，导入为会员（卡号已存在的会员导入失败）
        /// </summary>
        public bool EffectMemberData(ref string errmsg)
        {
            List<UploadFileMemberDto> uploads;
            lock (LocalStore.Locker)
            {
                uploads = LocalStore.Load<UploadFileMemberDto>(LocalStore.Uploads);
            }
            if (uploads.Count == 0)
            {
                errmsg = "没有待确认的会员资料";
                return false;
            }
            List<MemberDetailedInfoDTO> vipInfos = uploads.Select(u => new MemberDetailedInfoDTO
            {
                cardNo = u.cardNo,
                cardFaceNo = u.cardFaceNo,
                levelNo = u.levelNo,
                branchNo = u.branchNo,
                status = u.status,
                memberName = u.memberName,
                memberMobile = u.memberMobile,
                telephone = u.telephone,
                certNo = u.certNo,
                memberSex = u.memberSex,
                memberBirthday = ToTimeStamp(u.memberBirthday),
                birthFlag = u.birthFlag,
                accountScore = u.accountScore ?? 0,
                accountBalance = (long)Math.Round((u.accountBalance ?? 0) * 100),
                limitQuantity = u.limitQuantity,
                startDate = ToTimeStamp(u.startDate),
                endDate = ToTimeStamp(u.endDate),
                issuedDate = ToTimeStamp(u.issuedDate),
            }).ToList();
            string message = string.Empty;
            Dictionary<string, string> failed = new Dictionary<string, string>();
            BatchCreateVipInfo(vipInfos, ref message, ref failed);
            lock (LocalStore.Locker)
            {
                LocalStore.Save(LocalStore.Uploads, new List<UploadFileMemberDto>());
            }
            _importCount = vipInfos.Count;
            _importMessage = message + string.Concat(failed.Select(f => string.Format(";会员[{0}]导入失败[{1}]", f.Key, f.Value)));
            return true;
        }

        /// <summary>
        /// 查询会员导入进度（百分比），message为导入结果
        /// </summary>
        public bool QueryProcessStatus(ref int percent, ref string message)
        {
            int waiting;
            lock (LocalStore.Locker)
            {
                waiting = LocalStore.Load<UploadFileMemberDto>(LocalStore.Uploads).Count;
            }
            if (_importCount == 0 && waiting == 0)
            {
                message = "没有会员导入任务";
                return false;
            }
            percent = _importCount * 100 / (_importCount + waiting);
            message = _importMessage;
            return true;
        }

        private static long ToTimeStamp(string date)
        {
            DateTime time;
            return DateTime.TryParse(date, out time) ? long.Parse(Tools.GetTimeStamp(time)) : 0;
        }
    }
}
