using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using DataConverter.Core.Common;
using DataConverter.Core.Common.CustomFilter;
using DataConverter.Core.DBHelper;
using DataConverter.Core.Model;
using JalviNo.eShop.CloudVIpService.models;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DataConverter.Tests
{
    public class DBOperaterTests
    {
        private class Helper : ITransHelper
        {
            public List<string> Messages = new List<string>();
            public List<Exception> Errors = new List<Exception>();
            public Dictionary<string, TransTableInfo> TrasTableList { get; set; }
            public UserSetting UserSettingInfo { get; set; }
            public Dictionary<string, DataType> TrasDataTypeList { get; set; }
            public void ReportMessage(string message) { Messages.Add(message); }
            public void ReportLog(string log) { }
            public void ReportErr(Exception ex) { Errors.Add(ex); }
            public void TranTargetBranchNo(DataTable dt, bool onlyTrunStock = false, bool noFindIsDel = false) { }
        }

        // 127.0.0.1 on a closed port: the connection fails at once
        private static UserSetting Setting(string source, string target)
        {
            return new UserSetting
            {
                SourceDB = new DBSetting { VersionName = source, DBPort = "1", DBName = "src;Connect Timeout=2", DBAccount = "sa", DBPassWord = "x" },
                TargetDB = new DBSetting { VersionName = target, DBPort = "1", DBName = "dst;Connect Timeout=2", DBAccount = "sa", DBPassWord = "x" }
            };
        }

        private static object Call(DBOperater op, string name, params object[] args)
        {
            var method = typeof(DBOperater).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(op, args);
        }

        [Fact]
        public void GetPagedTableReturnsTheRowsOfOnePage()
        {
            var dt = new DataTable();
            dt.Columns.Add("item_no");
            for (int i = 1; i <= 5; i++) dt.Rows.Add("0" + i);
            var op = new DBOperater(Setting("专卖9", "考拉母婴6"));

            var page = op.GetPagedTable(dt, 3, 2);
            Assert.Equal(new[] { "05" }, page.Rows.Cast<DataRow>().Select(r => (string)r["item_no"]));
            var past = op.GetPagedTable(dt, 4, 2);
            Assert.Equal(0, past.Rows.Count);
            Assert.True(past.Columns.Contains("item_no"));
        }

        [Fact]
        public void GetTableMergesSelectedRowsIntoANewTable()
        {
            var dt = new DataTable("t_im_branch_stock");
            dt.Columns.Add("branch_no");
            dt.Columns.Add("qty", typeof(int));
            dt.Rows.Add("0001", 1);
            dt.Rows.Add("0002", 2);
            dt.Rows.Add("0001", 3);

            var merged = new DBOperater(Setting("专卖9", "考拉母婴6")).GetTable(dt.Select("branch_no='0001'"));
            Assert.NotSame(dt, merged);
            Assert.Equal(new[] { 1, 3 }, merged.Rows.Cast<DataRow>().Select(r => (int)r["qty"]));
        }

        [Fact]
        public void TransTableListMarksTheTablesOfTheChosenTypesInDependencyOrder()
        {
            var setting = Setting("孕婴童3", "考拉母婴6");
            var types = new Dictionary<string, DataType>
            {
                { DataType.ITEM_NAME, new DataType { Name = DataType.ITEM_NAME } },
                { DataType.VIP_INFO_NAME, new DataType { Name = DataType.VIP_INFO_NAME } },
                { DataType.VIP_SPECSAV, new DataType { Name = DataType.VIP_SPECSAV } },
                { DataType.BRANCH_NAME, new DataType { Name = DataType.BRANCH_NAME, IsTrans = false } },
            };

            var tables = TransTableInfo.GetTrasTableList(types, setting);
            Assert.Equal(new[] { "t_bd_item_brand", "t_bd_item_info", "t_bd_item_barcode", "t_bd_item_combsplit", "t_rm_vip_type", "t_rm_vip_info", "t_rm_vip_info_spec_mombaby", "t_rm_vip_specsav" },
                tables.Values.Where(t => t.IsTrans).Select(t => t.Name));
            Assert.Equal("t_rm_vip_specsav", tables["t_rm_vip_specsav"].SourceName);
        }

        [Fact]
        public void CustomFilterIsFoundOnlyForItsOwnVersionPair()
        {
            var table = new TransTableInfo { Name = "t_bd_base_code" };
            var matched = new System.Text.StringBuilder();
            DataSourceFilter.AppendWhereClause(table, new Helper { UserSettingInfo = Setting("服装9", "eShop服装5") }, matched);
            Assert.Contains("WHERE type_no!='PP'", matched.ToString());
            Assert.Contains("AND type_no NOT IN('CO','CZ','ME','SE','SI')", matched.ToString());

            var other = new System.Text.StringBuilder();
            DataSourceFilter.AppendWhereClause(table, new Helper { UserSettingInfo = Setting("服装9", "考拉母婴6") }, other);
            Assert.DoesNotContain("NOT IN", other.ToString());

            // a clause that has no WHERE yet gets one that the filter's AND can follow
            foreach (var filter in new ICustomSqlFilter[] { new eShop_FS4_FS5_Filter(), new hb_FS8_FS5_Filter(), new hb_FS9_FS5_Filter() })
            {
                var empty = new System.Text.StringBuilder();
                filter.AppendCustomSqlWhere(table, empty);
                Assert.Contains("AND type_no NOT IN('CO','CZ','ME','SE','SI')", empty.ToString());
                Assert.DoesNotMatch(@"WHERE\s+AND", empty.ToString());
            }
        }

        [Fact]
        public void SharedHelperForAnotherConnectionLeavesTheFirstCallersHelperAlone()
        {
            const string first = "Data Source=127.0.0.1,1;Initial Catalog=src;Connect Timeout=1";
            const string second = "Data Source=127.0.0.1,1;Initial Catalog=dst;Connect Timeout=1";
            IHelper source = DBFactory.GetDataBaseHelper(first);
            IHelper target = DBFactory.GetDataBaseHelper(second);
            Assert.Equal(first, source.ConnectionString);
            Assert.Equal(second, target.ConnectionString);
            Assert.Same(target, DBFactory.GetDataBaseHelper(second));
        }

        [Fact]
        public void ParameterWithoutValueIsSentAsDbNull()
        {
            var helper = DBFactory.GetNewDataBaseHelper("Data Source=127.0.0.1,1;Connect Timeout=1");
            Assert.Equal(DBNull.Value, helper.CreateParameter("@valid_date", null).Value);
            Assert.Equal("0001", helper.CreateParameter("@branch_no", "0001").Value);
        }

        [Fact]
        public void ColumnListIsBuiltFromTheTargetAndSourceStructure()
        {
            var structure = new Func<DataTable>(() =>
            {
                var t = new DataTable();
                foreach (var c in new[] { "字段名", "标识", "主键", "类型", "长度", "允许空", "默认值" }) t.Columns.Add(c);
                return t;
            });
            var target = structure();
            target.Rows.Add("card_id", "0", "1", "varchar", "20", "0", "");
            target.Rows.Add("card_no", "0", "0", "varchar", "20", "1", "");
            target.Rows.Add("photo", "0", "0", "varchar", "100", "1", "");
            target.Rows.Add("flow_id", "1", "1", "int", "10", "0", "");
            target.Rows.Add("vip_sex", "0", "0", "varchar", "2", "1", "('男')");
            var source = structure();
            source.Rows.Add("card_id", "0", "1", "char", "30", "0", "");
            source.Rows.Add("card_flowno", "0", "0", "varchar", "20", "1", "");
            source.Rows.Add("photo", "0", "0", "varchar", "100", "1", "");
            source.Rows.Add("flow_id", "1", "1", "int", "10", "0", "");
            var helper = new Helper { UserSettingInfo = Setting("商云8", "考拉母婴6") };
            var table = new TransTableInfo { Name = "t_rm_vip_info", SourceName = "t_rm_vip_info" };

            Call(new DBOperater(helper.UserSettingInfo), "SetColumnList", helper, table, target, source);

            Assert.Equal(new[] { "card_id" }, table.KeyColumnList.Keys);
            var columns = table.ColumnList;
            Assert.Equal("card_flowno", columns["card_no"].SourceName);
            Assert.True(columns["card_no"].IsTrans);
            Assert.Equal(30, columns["card_id"].SourceColumnLength);
            Assert.False(columns["photo"].IsTrans);
            Assert.False(columns["flow_id"].IsTrans);
            Assert.Equal("男", columns["vip_sex"].DefaultValue);
            Assert.Equal("", columns["card_no"].DefaultValue);
        }

        [Fact]
        public void SaveIntoExcelFileWritesMembersBelowTheTemplateHeader()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "CloudMemberTemplate.xlsx"), file);
            var members = new List<UploadFileMemberDto>
            {
                new UploadFileMemberDto { cardNo = "V001", memberName = "张三", accountBalance = 12.5m },
                new UploadFileMemberDto { cardNo = "V002", memberName = "李四" },
            };
            var args = new object[] { 2, file, members, null };
            try
            {
                var next = Call(new DBOperater(Setting("商云8", "eShop小牛6")), "SaveIntoExcelFile", args);
                Assert.Equal(4, next);
                Assert.False((bool)args[3]);
                var sheet = new XSSFWorkbook(file).GetSheetAt(0);
                var fields = sheet.GetRow(1).Cells.Select(c => c.StringCellValue).ToList();
                var row = sheet.GetRow(2);
                Assert.Equal("V001", row.GetCell(fields.IndexOf("cardNo")).StringCellValue);
                Assert.Equal("12.5", row.GetCell(fields.IndexOf("accountBalance")).StringCellValue);
                Assert.Equal("李四", sheet.GetRow(3).GetCell(fields.IndexOf("memberName")).StringCellValue);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TransferDataReportsTheFailedConnectionAndEnds()
        {
            var setting = Setting("专卖9", "考拉母婴6");
            var helper = new Helper
            {
                UserSettingInfo = setting,
                TrasDataTypeList = new Dictionary<string, DataType> { { DataType.ITEM_NAME, new DataType { Name = DataType.ITEM_NAME } } },
            };
            helper.TrasTableList = TransTableInfo.GetTrasTableList(helper.TrasDataTypeList, setting);

            var response = new DBOperater(setting).TransferData(helper);

            Assert.False(response.Success);
            Assert.StartsWith("数据转换失败，初始化转换参数异常。", response.Message);
            Assert.Equal(new[] { response.Message }, helper.Messages);
            Assert.IsType<System.Data.SqlClient.SqlException>(Assert.Single(helper.Errors));
        }
    }
}
