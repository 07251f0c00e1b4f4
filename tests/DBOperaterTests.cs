/*
 * Tests DBOperater, TransTableInfo, the custom SQL filters and DBFactory without a working
 * database. Pure helpers are called directly, while private transfer steps are reached by
 * reflection through Call. In those tests the source and target IHelper are replaced by FakeDb
 * proxies that answer queries from per-test functions and record the statements and bulk-written
 * tables, and the assertions check that recorded SQL text. Settings point at a closed local port,
 * so a step that still opens a real connection fails quickly, which the TransferData test relies
 * on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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
        /// <summary>
        /// Collects what the code under test reports: messages and errors are kept for assertions,
        /// logs are dropped, and branch-number translation does nothing, so tables pass through it
        /// unchanged.
        /// </summary>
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

        // An IHelper kept in memory: queries are answered by the given functions from their SQL text;
        // statements and bulk-written tables are recorded.
        private class FakeDb : RealProxy
        {
            /// <summary>
            /// Answers ExecuteQueryAsSingle; it gives null for every query unless a test replaces
            /// it.
            /// </summary>
            public Func<string, object> Single = sql => null;
            /// <summary>
            /// Answers ExecuteQueryAsDataTable; the default is an empty table with no columns.
            /// </summary>
            public Func<string, DataTable> Query = sql => new DataTable();
            public List<string> Queries = new List<string>();
            public List<string> Statements = new List<string>();
            /// <summary>
            /// Copies of each table passed to BulkWriteData, in call order.
            /// </summary>
            public List<DataTable> Written = new List<DataTable>();
            public FakeDb() : base(typeof(IHelper)) { }
            /// <summary>
            /// Every IHelper call made on this transparent proxy goes through Invoke below.
            /// </summary>
            public IHelper Helper { get { return (IHelper)GetTransparentProxy(); } }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                // Value-type results start at their default (0, false), so a method that isn't
                // handled still returns something the caller can unbox; reference types start at
                // null.
                object result = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                // The SQL is taken as the first string argument, whatever its position.
                string sql = call.Args.OfType<string>().FirstOrDefault();
                // Batch methods are recognised by an argument that maps SQL text to parameters,
                // not by name; only its keys, the statements, are recorded.
                var statements = call.Args.OfType<IDictionary<string, System.Data.Common.DbParameter[]>>().FirstOrDefault();
                // Name checks come first, so a named method that also takes such a dictionary is
                // handled by its name, and ExecuteNonQuery is recorded only when no dictionary was
                // passed.
                if (call.MethodName == "ExecuteQueryAsSingle") { Queries.Add(sql); result = Single(sql); }
                else if (call.MethodName == "ExecuteQueryAsDataTable") { Queries.Add(sql); result = Query(sql); }
                else if (call.MethodName == "CreateConnection") result = new FakeConnection();
                else if (call.MethodName == "CreateParameter") result = new System.Data.SqlClient.SqlParameter((string)call.Args[0], call.Args[1]);
                else if (call.MethodName == "BulkWriteData") { Written.Add(((DataTable)call.Args[0]).Copy()); result = true; }
                else if (statements != null) { Statements.AddRange(statements.Keys); result = true; }
                else if (call.MethodName == "ExecuteNonQuery") Statements.Add(sql);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Only tracks open or closed state; its transactions commit and roll back as no-ops, and
        /// creating a command throws, so code under test has to send all its SQL through the
        /// IHelper.
        /// </summary>
        private class FakeConnection : System.Data.Common.DbConnection
        {
            private ConnectionState state = ConnectionState.Closed;
            public override string ConnectionString { get; set; }
            public override string Database { get { return ""; } }
            public override string DataSource { get { return ""; } }
            public override string ServerVersion { get { return ""; } }
            public override ConnectionState State { get { return state; } }
            public override void ChangeDatabase(string databaseName) { }
            public override void Close() { state = ConnectionState.Closed; }
            public override void Open() { state = ConnectionState.Open; }
            protected override System.Data.Common.DbTransaction BeginDbTransaction(IsolationLevel level) { return new FakeTransaction(this); }
            protected override System.Data.Common.DbCommand CreateDbCommand() { throw new NotSupportedException(); }
        }

        private class FakeTransaction : System.Data.Common.DbTransaction
        {
            private readonly System.Data.Common.DbConnection connection;
            public FakeTransaction(System.Data.Common.DbConnection connection) { this.connection = connection; }
            protected override System.Data.Common.DbConnection DbConnection { get { return connection; } }
            public override IsolationLevel IsolationLevel { get { return IsolationLevel.ReadCommitted; } }
            public override void Commit() { }
            public override void Rollback() { }
        }

        /// <summary>
        /// Column types come from the first row: rows[0][t.Columns.Count] is the value for the
        /// column being added, so "item_no,qty" with a first row {"I1", -2m} gives a string and a
        /// decimal column. A null first value or no rows gives string.
        /// </summary>
        private static DataTable Table(string columns, params object[][] rows)
        {
            var t = new DataTable("Table");
            foreach (var c in columns.Split(',')) t.Columns.Add(c, rows.Length > 0 && rows[0][t.Columns.Count] != null ? rows[0][t.Columns.Count].GetType() : typeof(string));
            foreach (var r in rows) t.Rows.Add(r);
            return t;
        }

        // 127.0.0.1 on a closed port: the connection fails at once
        private static UserSetting Setting(string source, string target)
        {
            // Only the version names differ between the tests that use this, and the code under
            // test picks tables, mappings and filters by the source and target version pair.
            return new UserSetting
            {
                SourceDB = new DBSetting { VersionName = source, DBPort = "1", DBName = "src;Connect Timeout=2", DBAccount = "sa", DBPassWord = "x" },
                TargetDB = new DBSetting { VersionName = target, DBPort = "1", DBName = "dst;Connect Timeout=2", DBAccount = "sa", DBPassWord = "x" }
            };
        }

        private static object Call(DBOperater op, string name, params object[] args)
        {
            // Picks the one non-public instance method with this name and argument count; Single
            // throws if none or several match. An exception inside the method comes out as
            // TargetInvocationException, and MethodInfo.Invoke writes ref and out results back
            // into args, which the Excel test reads.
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

            // Page 3 of size 2 covers rows 5 and 6; only row 5, "05", exists.
            var page = op.GetPagedTable(dt, 3, 2);
            Assert.Equal(new[] { "05" }, page.Rows.Cast<DataRow>().Select(r => (string)r["item_no"]));
            // Page 4 starts past the last row: the result is empty but keeps the source columns.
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

            // Select gives rows 1 and 3 (qty 1 and 3), which must come back in a new table, in
            // order.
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

            // The chosen types expand into their tables in the expected order, brands ahead of
            // items and member types ahead of member info. The branch type has IsTrans false, so
            // none of its tables is marked.
            var tables = TransTableInfo.GetTrasTableList(types, setting);
            Assert.Equal(new[] { "t_bd_item_brand", "t_bd_item_info", "t_bd_item_barcode", "t_bd_item_combsplit", "t_rm_vip_type", "t_rm_vip_info", "t_rm_vip_info_spec_mombaby", "t_rm_vip_specsav" },
                tables.Values.Where(t => t.IsTrans).Select(t => t.Name));
            // For this version pair the table keeps its own name as the source name.
            Assert.Equal("t_rm_vip_specsav", tables["t_rm_vip_specsav"].SourceName);
        }

        [Fact]
        public void CustomFilterIsFoundOnlyForItsOwnVersionPair()
        {
            var table = new TransTableInfo { Name = "t_bd_base_code" };
            var matched = new System.Text.StringBuilder();
            // For the 服装9 to eShop服装5 pair, the base-code filter adds both the type_no!='PP'
            // condition and the pair's NOT IN list.
            DataSourceFilter.AppendWhereClause(table, new Helper { UserSettingInfo = Setting("服装9", "eShop服装5") }, matched);
            Assert.Contains("WHERE type_no!='PP'", matched.ToString());
            Assert.Contains("AND type_no NOT IN('CO','CZ','ME','SE','SI')", matched.ToString());

            var other = new System.Text.StringBuilder();
            // Same table with another target version: the NOT IN list belongs to the first pair
            // only.
            DataSourceFilter.AppendWhereClause(table, new Helper { UserSettingInfo = Setting("服装9", "考拉母婴6") }, other);
            Assert.DoesNotContain("NOT IN", other.ToString());

            // a clause that has no WHERE yet gets one that the filter's AND can follow
            foreach (var filter in new ICustomSqlFilter[] { new eShop_FS4_FS5_Filter(), new hb_FS8_FS5_Filter(), new hb_FS9_FS5_Filter() })
            {
                var empty = new System.Text.StringBuilder();
                // Each of the three filters is called on an empty builder; the pattern allows any
                // spacing, so a bare WHERE right before AND fails whatever whitespace lies
                // between.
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
            // The second connection string must get its own helper and must not change the one
            // already handed out for the first.
            IHelper source = DBFactory.GetDataBaseHelper(first);
            IHelper target = DBFactory.GetDataBaseHelper(second);
            Assert.Equal(first, source.ConnectionString);
            Assert.Equal(second, target.ConnectionString);
            // Asking again with the same string gives back the same instance.
            Assert.Same(target, DBFactory.GetDataBaseHelper(second));
        }

        [Fact]
        public void ParameterWithoutValueIsSentAsDbNull()
        {
            var helper = DBFactory.GetNewDataBaseHelper("Data Source=127.0.0.1,1;Connect Timeout=1");
            // A null value becomes DBNull.Value, which ADO.NET sends as SQL NULL; a parameter
            // whose Value is null counts as not supplied.
            Assert.Equal(DBNull.Value, helper.CreateParameter("@valid_date", null).Value);
            Assert.Equal("0001", helper.CreateParameter("@branch_no", "0001").Value);
        }

        [Fact]
        public void ColumnListIsBuiltFromTheTargetAndSourceStructure()
        {
            // The headers mean field name, identity, primary key, type, length, nullable and
            // default value.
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
            // flow_id is identity and key on both sides.
            target.Rows.Add("flow_id", "1", "1", "int", "10", "0", "");
            // vip_sex exists only in the target and has a default wrapped in parentheses and
            // quotes.
            target.Rows.Add("vip_sex", "0", "0", "varchar", "2", "1", "('男')");
            var source = structure();
            source.Rows.Add("card_id", "0", "1", "char", "30", "0", "");
            // The source has card_flowno where the target has card_no.
            source.Rows.Add("card_flowno", "0", "0", "varchar", "20", "1", "");
            source.Rows.Add("photo", "0", "0", "varchar", "100", "1", "");
            source.Rows.Add("flow_id", "1", "1", "int", "10", "0", "");
            var helper = new Helper { UserSettingInfo = Setting("商云8", "考拉母婴6") };
            var table = new TransTableInfo { Name = "t_rm_vip_info", SourceName = "t_rm_vip_info" };

            // SetColumnList is private; it fills table.ColumnList and table.KeyColumnList from the
            // two structures.
            Call(new DBOperater(helper.UserSettingInfo), "SetColumnList", helper, table, target, source);

            // flow_id is also marked as a key but, being identity, is expected to stay out of the
            // key list and not be transferred.
            Assert.Equal(new[] { "card_id" }, table.KeyColumnList.Keys);
            var columns = table.ColumnList;
            // For this version pair, card_no is filled from the source's card_flowno.
            Assert.Equal("card_flowno", columns["card_no"].SourceName);
            Assert.True(columns["card_no"].IsTrans);
            // The source length (char 30) is kept even though the target column is 20 long.
            Assert.Equal(30, columns["card_id"].SourceColumnLength);
            // photo is in both structures, yet it is expected not to be transferred.
            Assert.False(columns["photo"].IsTrans);
            Assert.False(columns["flow_id"].IsTrans);
            // The SQL default ('男') is kept without its parentheses and quotes; an empty default
            // stays empty.
            Assert.Equal("男", columns["vip_sex"].DefaultValue);
            Assert.Equal("", columns["card_no"].DefaultValue);
        }

        [Fact]
        public void SaveIntoExcelFileWritesMembersBelowTheTemplateHeader()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            // Works on a copy of the template, deleted in finally, so the template itself stays
            // unchanged.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "CloudMemberTemplate.xlsx"), file);
            var members = new List<UploadFileMemberDto>
            {
                new UploadFileMemberDto { cardNo = "V001", memberName = "张三", accountBalance = 12.5m },
                new UploadFileMemberDto { cardNo = "V002", memberName = "李四" },
            };
            // The arguments are the first row to write (2), the file, the members, and a ref or
            // out flag that is read back from args[3] after the call.
            var args = new object[] { 2, file, members, null };
            try
            {
                var next = Call(new DBOperater(Setting("商云8", "eShop小牛6")), "SaveIntoExcelFile", args);
                // Two members written from row 2 take rows 2 and 3, so the next row returned is 4.
                Assert.Equal(4, next);
                Assert.False((bool)args[3]);
                var sheet = new XSSFWorkbook(file).GetSheetAt(0);
                // Row 1 of the template holds the field names, so cells are found by name, not by
                // fixed position.
                var fields = sheet.GetRow(1).Cells.Select(c => c.StringCellValue).ToList();
                var row = sheet.GetRow(2);
                Assert.Equal("V001", row.GetCell(fields.IndexOf("cardNo")).StringCellValue);
                // The decimal 12.5 is written as the text "12.5", not as a number cell.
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
            // Both connections go to the closed port, so setting up the transfer fails before any
            // data moves.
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
            // The failure is reported once as a message and once as an error, the SqlException
            // from the failed connection.
            Assert.Equal(new[] { response.Message }, helper.Messages);
            Assert.IsType<System.Data.SqlClient.SqlException>(Assert.Single(helper.Errors));
        }

        [Fact]
        public void PlusPurchasesOfOneCardAreCombinedAndOnlyCardsWithAnActivePlusSkipTheUpgrade()
        {
            var setting = Setting("专卖10", "考拉母婴6");
            var helper = new Helper
            {
                UserSettingInfo = setting,
                TrasDataTypeList = new Dictionary<string, DataType> { { "PLUS会员", new DataType { Name = "PLUS会员", IsTrans = true } } },
            };
            var begin = new DateTime(2026, 1, 1);
            var purchases = Table("card_id,plus_no,branch_no,flow_no,sale_amt,real_amt,begin_date",
                new object[] { "V1", "P1", "0001", "F1", 99m, 99m, begin },
                new object[] { "V1", "P1", "0001", "F2", 99m, 99m, begin.AddMonths(6) },
                new object[] { "V2", "P1", "0001", "F3", 99m, 99m, begin },
                new object[] { "V3", "P1", "0001", "F4", 99m, 99m, begin });
            var source = new FakeDb();
            // The PLUS-definition query gives P1 with 365 valid days; every other source query
            // returns the four purchases.
            source.Query = sql => sql.Contains("select * from t_rm_vip_plus ") ? Table("plus_no,valid_days", new object[] { "P1", 365 }) : purchases;
            var target = new FakeDb();
            // V1 has no PLUS yet, V2 one that runs past the purchase, V3 a row without an end date
            target.Single = sql => sql.Contains("'V2'") ? (object)begin.AddMonths(3) : sql.Contains("'V3'") ? DBNull.Value : null;
            // Replacing both helpers keeps this step away from the real connections in setting.
            var op = new DBOperater(setting) { SourceDBHelper = source.Helper, TargetDBHelper = target.Helper };

            Call(op, "TransSpecialPLUS", helper);

            Assert.Contains("转换PLUS会员成功。", helper.Messages);
            // V1's two purchases of P1 are combined: the first inserts its PLUS record and the
            // second updates that record instead of inserting another.
            var plusinfo = target.Statements.Where(s => s.Contains("t_rm_vip_plusinfo")).ToList();
            Assert.Single(plusinfo, s => s.StartsWith("INSERT") && s.Contains("'V1'"));
            Assert.Single(plusinfo, s => s.StartsWith("UPDATE") && s.Contains("'V1'"));
            // V3's record without an end date is updated in place with the PLUS number rather than
            // inserted again.
            Assert.Single(plusinfo, s => s.StartsWith("UPDATE t_rm_vip_plusinfo SET plus_no") && s.Contains("'V3'"));
            // Lookups go through ExecuteQueryAsSingle, not as recorded statements.
            Assert.DoesNotContain(target.Statements, s => s.StartsWith("SELECT"));
            // One t_rm_payflow statement per purchase: four purchases, four statements.
            Assert.Equal(4, target.Statements.Count(s => s.Contains("t_rm_payflow")));
            // pr_vip_plus_run runs once for V1 even though V1 bought twice.
            Assert.Single(target.Statements, s => s.StartsWith("EXEC pr_vip_plus_run 'P1', 'V1'"));
            // V2 is left out of the upgrade because it already held a PLUS still running when it
            // bought.
            var upgraded = target.Statements.Where(s => s.StartsWith("EXEC pr_plus_upgrade_run")).ToList();
            Assert.Contains(upgraded, s => s.Contains("'V1'"));
            Assert.Contains(upgraded, s => s.Contains("'V3'"));
            Assert.DoesNotContain(upgraded, s => s.Contains("'V2'"));
        }

        [Fact]
        public void BrandCodesNotTwoLongGetAFreeCodeInTheBrandTableAndTheItems()
        {
            var setting = Setting("专卖9", "考拉母婴6");
            var helper = new Helper { UserSettingInfo = setting };
            var source = new FakeDb();
            // SQL Server's OBJECT_ID gives NULL for an object that does not exist, so any
            // existence check run on the source finds nothing.
            source.Single = sql => sql.Contains("object_id") ? (object)DBNull.Value : null;
            source.Query = sql => Table("item_brand,item_brandname", new object[] { "1", "甲" }, new object[] { "01", "乙" }, new object[] { "AB", "丙" });
            var target = new FakeDb();
            // The target already uses brand code 02.
            target.Query = sql => Table("item_brand", new object[] { "02" });
            var op = new DBOperater(setting) { SourceDBHelper = source.Helper, TargetDBHelper = target.Helper };
            // The items carry the source brand codes and are expected to be rewritten in place.
            var items = Table("item_no,item_brand,combine_sta", new object[] { "I1", "1", "0" }, new object[] { "I2", "01", "0" }, new object[] { "I3", "AB", "0" });

            Call(op, "TransSpecialItemBrand", helper, items, new TransTableInfo { Name = "t_bd_item_info", IsTrans = true });

            var brands = Assert.Single(target.Written).Rows.Cast<DataRow>().ToDictionary(r => (string)r["item_brand"], r => (string)r["item_brandname"]);
            // Trace: 01 and AB are two characters and keep their codes; 1 needs a new one, and
            // since 01 is taken by a source brand and 02 by the target, it gets 03. All three
            // brands go out in one bulk write.
            Assert.Equal(new Dictionary<string, string> { { "03", "甲" }, { "01", "乙" }, { "AB", "丙" } }, brands);
            // Items follow their brand: I1 changes from 1 to 03, while I2 and I3 keep theirs.
            Assert.Equal(new[] { "03", "01", "AB" }, items.Rows.Cast<DataRow>().Select(r => (string)r["item_brand"]));
        }

        [Fact]
        public void StockOfAVersionWithoutBarcodeColumnsIsWrittenAsPlainAdjustmentDetails()
        {
            var setting = Setting("孕婴童2017", "考拉母婴6");
            // Stock is expected only as written below; no HQ stock is created in this case.
            setting.IsCreateHQStock = false;
            var helper = new Helper
            {
                UserSettingInfo = setting,
                TrasDataTypeList = new Dictionary<string, DataType> { { "库存", new DataType { Name = "库存", IsTrans = true } } },
            };
            var source = new FakeDb();
            // The purchase_spec query gets an empty table; the stock query returns two rows, one
            // with negative quantity and cost.
            source.Query = sql => sql.Contains("purchase_spec") ? new DataTable()
                : Table("item_no,branch_no,stock_qty,avg_cost,cost_amt", new object[] { "I1", "0001", -2m, 5m, -10m }, new object[] { "I2", "0001", 3m, 5m, 15m });
            var target = new FakeDb();
            // Queries naming Now_branchno get 000101; every other single lookup gets null.
            target.Single = sql => sql.Contains("Now_branchno") ? "000101" : null;
            var op = new DBOperater(setting) { SourceDBHelper = source.Helper, TargetDBHelper = target.Helper };

            Call(op, "TransSpecialStock", helper);

            Assert.Contains("导入库存信息成功。", helper.Messages);
            // One plain detail insert per stock row, the negative one included.
            Assert.Equal(2, target.Statements.Count(s => s.Contains("INSERT INTO t_im_sheet_detail(sheet_no, item_no, real_qty,large_qty,valid_price,sub_amt)")));
        }

        [Fact]
        public void CertificatesOfTheProfessionalMaternityEditionAreImportedOnce()
        {
            var setting = Setting("孕婴童专业版", "考拉母婴6");
            var helper = new Helper
            {
                UserSettingInfo = setting,
                TrasDataTypeList = new Dictionary<string, DataType> { { "购物券", new DataType { Name = "购物券", IsTrans = true } } },
            };
            var source = new FakeDb();
            var target = new FakeDb();
            // Both fakes keep their defaults, so every source query returns an empty table with no
            // columns.
            var op = new DBOperater(setting) { SourceDBHelper = source.Helper, TargetDBHelper = target.Helper };

            Call(op, "TransGiftcertificate", helper);

            // Each of the three certificate tables is bulk-written once, in this order, even with
            // no source rows.
            Assert.Equal(new[] { "t_rm_giftcert_baseinfo", "t_rm_giftcert_genset", "t_rm_gift_certificate" }, target.Written.Select(t => t.TableName));
            // The class number is the last two characters of the trimmed gift_type, or 00 when it
            // is null; for ' A12 ' it is 12.
            Assert.Contains(source.Queries, q => q.Contains("cert_clsno=right(RTRIM(LTRIM(ISNULL(gift_type,'00'))),2)"));
        }

        [Fact]
        public void ClearingTheGoodsDeletesOnlyTheImportedS5AndS6Codes()
        {
            var setting = Setting("专卖9", "考拉母婴6");
            var helper = new Helper
            {
                UserSettingInfo = setting,
                TrasDataTypeList = new Dictionary<string, DataType> { { "商品", new DataType { Name = "商品", IsTrans = true } } },
            };
            var target = new FakeDb();
            // ClearDB is expected to succeed with only a target helper set.
            var op = new DBOperater(setting) { TargetDBHelper = target.Helper };

            Assert.True(op.ClearDB(helper).Success);

            // Only base codes of type S5 and S6 that are marked as imported by the tool are
            // deleted; other codes stay.
            Assert.Contains("DELETE FROM t_bd_base_code where (type_no='S5' OR type_no='S6') and  isnull(import_flag,'') = '工具导入'", target.Statements);
        }

        [Fact]
        public void RecoveryListOfErrorDataKeepsToTheSelectedBranch()
        {
            var setting = Setting("专卖9", "考拉母婴6");
            var target = new FakeDb();
            var op = new DBOperater(setting) { TargetDBHelper = target.Helper };

            // The result must come from a single query: its error condition (a branch missing from
            // t_bd_branch_info or not four characters long) is narrowed to the chosen branch
            // through the @branch_no parameter.
            Assert.True(op.GetRecoveryItemList("t_rm_vip_info", true, "0001").Success);

            Assert.Contains("where 1=1  and (branch_no not in(select branch_no from t_bd_branch_info) or LEN(branch_no)!=4)  and branch_no = @branch_no", Assert.Single(target.Queries));
        }
    }
}
