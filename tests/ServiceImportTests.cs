/*
 * Drives the service importer's private Validation and CorrectErrorData steps on small in-memory
 * sheets. Sheet builds the input table, WithSchema plants the target schema and Call invokes the
 * private step. The cloud-member test then reads the stored members back from a fresh local store
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using EVMETOR.Core.Data.Schema;
using JalviNo.eShop.CloudVIpService;
using Xunit;
using Service = EVMETOR.DataImportSevice.DataImportTooler;

namespace DataConverter.Tests
{
    // 002 的数据验证与校正（验证时 ErrorMsg 也被去空格，无错误的行为空串）：目标表结构直接放进 _dbHelper，不连数据库；云会员写到本地存储（与 CloudMemberTests 同一组，不并行）
    [Collection("CloudVipStore")]
    public class ServiceImportTests
    {
        const string NoServer = "Data Source=127.0.0.1,1;Connect Timeout=1";

        /// <summary>
        /// Looks the method up by name among non-public instance methods only, so an overloaded
        /// name makes GetMethod throw AmbiguousMatchException, and exceptions from the target
        /// arrive wrapped in TargetInvocationException. The other import test classes reach this
        /// through using static.
        /// </summary>
        internal static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        static Service WithSchema(Table table)
        {
            return WithSchema(new Service(NoServer, "."), table);
        }

        // 002 与 003 的导入器都把表结构放在私有的 _dbHelper 中
        internal static T WithSchema<T>(T tooler, Table table)
        {
            // The lookup uses typeof(T), not GetType(), so T must be the class that itself
            // declares _dbHelper; a private field declared on a base class is not found this way.
            var helper = typeof(T).GetField("_dbHelper", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tooler);
            // Replacing the helper's private tables list with one table makes that table the only
            // schema Validation can look up.
            helper.GetType().GetField("tables", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(helper, new List<Table> { table });
            return tooler;
        }

        /// <summary>
        /// ErrorMsg is always the last column. A row may give values for the named columns only,
        /// which leaves ErrorMsg as DBNull until validation writes it.
        /// </summary>
        internal static DataTable Sheet(string tableName, string columns, params object[][] rows)
        {
            var dt = new DataTable(tableName);
            foreach (var c in columns.Split(',')) dt.Columns.Add(c);
            dt.Columns.Add("ErrorMsg");
            foreach (var r in rows) dt.Rows.Add(r);
            return dt;
        }

        [Fact]
        public void ComboRowWithoutMainOrComponentItemIsMarked()
        {
            var dt = Sheet("t_bd_item_combsplit", "comb_item_no,item_no,item_qty,combine_sta",
                new object[] { "", "A1", "1", "" }, new object[] { "C1", "", "1", "" }, new object[] { "C1", "A1", "1", "" });
            Call(WithSchema(new Table { TableName = "t_bd_item_combsplit", Columns = new List<Column>() }), "Validation", "组合商品数据", dt);

            Assert.Equal("异常数据：主商品货号不能为空", dt.Rows[0]["ErrorMsg"]);
            Assert.Equal("异常数据：成份商品货号不能为空", dt.Rows[1]["ErrorMsg"]);
            Assert.Equal("", dt.Rows[2]["ErrorMsg"]);
        }

        [Fact]
        public void SupplierSaleWayMayBeEmptyOrACode()
        {
            var dt = Sheet("t_bd_supcust_info", "sale_way", new object[] { "" }, new object[] { "B" }, new object[] { "E" });
            Call(WithSchema(new Table { TableName = "t_bd_supcust_info", Columns = new List<Column>() }), "Validation", "供应商数据", dt);

            Assert.Equal(new object[] { "", "" }, new[] { dt.Rows[0]["ErrorMsg"], dt.Rows[1]["ErrorMsg"] });
            Assert.Contains("sale_way", dt.Rows[2]["ErrorMsg"].ToString());
        }

        [Fact]
        public void ItemMeasureAndStockFlagsOutsideTheirListsTakeTheDefaults()
        {
            var dt = Sheet("t_bd_item_info", "measure_flag,item_stock",
                new object[] { "", "" }, new object[] { ",", "0,1" }, new object[] { "1,2", "," }, new object[] { "2", "0" });
            var service = new Service(NoServer, ".");
            foreach (DataRow row in dt.Rows)
                foreach (DataColumn dc in dt.Columns)
                    Call(service, "CorrectErrorData", row, dc, null);

            // measure_flag that is blank, a bare comma or a list such as 1,2 falls back to 0 while
            // 2 is kept; item_stock that is blank, 0,1 or a bare comma falls back to 1 while 0 is
            // kept.
            Assert.Equal(new object[] { "0", "0", "0", "2" }, new[] { dt.Rows[0][0], dt.Rows[1][0], dt.Rows[2][0], dt.Rows[3][0] });
            Assert.Equal(new object[] { "1", "1", "1", "0" }, new[] { dt.Rows[0][1], dt.Rows[1][1], dt.Rows[2][1], dt.Rows[3][1] });
        }

        [Fact]
        public void CloudMembersAreOnlyTheValidRowsWithBalanceInCents()
        {
            // A new folder for each run keeps members saved by other tests out of the lookups
            // below.
            LocalStore.Folder = Path.Combine(Path.GetTempPath(), "cloudvip-" + Guid.NewGuid().ToString("N"));
            var dt = Sheet("t_rm_vip_info", "card_id,card_no,acc_num,now_acc_num,residual_amt,mobile,branch_no,social_id,oper_id,sav_start_date,sav_end_date,vip_name,vip_sex,oper_date,card_type,birthday",
                new object[] { "S001", "S001", "-1234.5", "-1234.5", "12.34", "", "0001", "", "1001", "2026-01-01", "2027-01-01", "张三", "女", "2026-01-01", "01", "" },
                new object[] { "S002", "S002", "1234567", "1234567", "1", "", "0001", "", "1001", "2026-01-01", "2027-01-01", "李四", "男", "2026-01-01", "01", "" });
            // Precision 6 with scale 2 allows at most 9999.99, so -1234.5 passes with its text
            // unchanged, and 1234567 gets an error naming that limit.
            var amount = new Column { ColumnName = "acc_num", CSharpType = "decimal", IsNullable = true, Precision = 6, Scale = 2 };
            var service = WithSchema(new Table
            {
                TableName = "t_rm_vip_info",
                Columns = new List<Column> { amount, new Column { ColumnName = "now_acc_num", CSharpType = "decimal", IsNullable = true, Precision = 6, Scale = 2 } }
            });
            // With this product code and version, Validation also stores the valid members in the
            // cloud store, which the queries below depend on.
            service._ProductCode = "ESXN6";
            service.CurrentProductVersion = 20211214;
            Call(service, "Validation", "会员数据", dt);

            Assert.Equal("", dt.Rows[0]["ErrorMsg"]);
            Assert.Equal("-1234.5", dt.Rows[0]["acc_num"]);
            Assert.Contains("9999.99", dt.Rows[1]["ErrorMsg"].ToString());
            var member = CloudMemberService.QueryMchMember("S001").dataInfo;
            // The balance comes from residual_amt: 12.34 is stored as 1234 cents. The rejected row
            // S002 is never stored.
            Assert.Equal(1234L, member.accountBalance);
            Assert.Null(CloudMemberService.QueryMchMember("S002").dataInfo);
        }
    }
}
