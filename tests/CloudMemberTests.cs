/*
 * Runs CloudMemberManager.BatchModifyMemberInfo over small card tables and checks the per-row
 * result columns and the stored member afterwards. Each test instance points the static
 * LocalStore.Folder at a new temp folder and seeds member V001 through Main.BatchCreateVipInfo, so
 * every test starts from that one member. The shared xUnit collection keeps these tests from
 * running in parallel with other classes that set the same folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DataConverter.Core.Common;
using JalviNo.eShop.CloudVIpService;
using Xunit;

namespace DataConverter.Tests
{
    [Collection("CloudVipStore")]
    public class CloudMemberTests
    {
        public CloudMemberTests()
        {
            // A new folder per instance means a member changed by one test can't carry over into
            // the next.
            LocalStore.Folder = Path.Combine(Path.GetTempPath(), "cloudvip-" + Guid.NewGuid().ToString("N"));
            string msg = string.Empty;
            var failed = new Dictionary<string, string>();
            // The seeding result in msg and failed is not checked, so a failed seed only shows
            // later as a missing V001.
            new Main().BatchCreateVipInfo(new List<MemberDetailedInfoDTO>
            {
                new MemberDetailedInfoDTO { cardNo = "V001", memberName = "张三", memberMobile = "13900000000", status = 1 },
            }, ref msg, ref failed);
        }

        /// <summary>
        /// A row given fewer values than the six columns leaves the rest DBNull, as with V404,
        /// which has no mobile or status.
        /// </summary>
        private static DataTable Cards(params object[][] rows)
        {
            var dt = new DataTable();
            foreach (var c in new[] { "cardNo", "memberName", "memberMobile", "cardStatus", "up_flag", "up_error" })
            {
                dt.Columns.Add(c);
            }
            foreach (var row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        [Fact]
        public void BatchModifyMemberInfoUpdatesAHeldCardAndFlagsAnUnknownOne()
        {
            // V001's status text is expected to be stored as status 2; V404 was never seeded.
            var dt = Cards(new object[] { "V001", "李四", "13800138000", "挂失" }, new object[] { "V404", "王五" });

            Assert.True(CloudMemberManager.Instance.BatchModifyMemberInfo(dt, false, true));

            Assert.Equal("1", dt.Rows[0]["up_flag"]);
            Assert.Equal("修改会员资料成功", dt.Rows[0]["up_error"]);
            Assert.Equal("0", dt.Rows[1]["up_flag"]);
            Assert.Equal("会员资料修改失败：会员[V404]不存在", dt.Rows[1]["up_error"]);
            // Reading the member back proves the change was written, not just reported.
            var held = CloudMemberService.QueryMchMember("V001").dataInfo;
            Assert.Equal("李四", held.memberName);
            Assert.Equal("13800138000", held.memberMobile);
            Assert.Equal(2, held.status);
        }

        [Fact]
        public void BatchModifyMemberInfoRejectsABadPhoneAndABoundCard()
        {
            // V002 is also unknown, yet its expected error is the phone-format one, so with these
            // flags the format check comes first; V001 already has a mobile.
            var dt = Cards(new object[] { "V002", "", "12345" }, new object[] { "V001", "", "13800138000" });

            CloudMemberManager.Instance.BatchModifyMemberInfo(dt, true, true);

            Assert.Equal("会员资料修改失败:手机号格式错误;", dt.Rows[0]["up_error"]);
            Assert.Equal("会员资料修改失败：此卡已绑定手机号", dt.Rows[1]["up_error"]);
            // The refused row left the seeded mobile in place.
            Assert.Equal("13900000000", CloudMemberService.QueryMchMember("V001").dataInfo.memberMobile);
        }
    }
}
