/*
 * Runs the same validation and correction checks against the tool importer. Its empty target
 * schema is injected through WithSchema, and its private methods are invoked with Call, both
 * shared from ServiceImportTests. The last test stores members in a fresh local cloud store and
 * reads back their balances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using EVMETOR.Core.Data.Schema;
using JalviNo.eShop.CloudVIpService;
using Xunit;
using Tool = EVMETOR.DataImportTool.Utils.DataImportTooler;
using static DataConverter.Tests.ServiceImportTests;

namespace DataConverter.Tests
{
    // 会员上传写云会员本地存储（静态目录），与 CloudMemberTests 同一组，不并行
    [Collection("CloudVipStore")]
    public class ToolImportTests
    {
        // 端口 1 上没有 SQL Server：目标表结构由测试给出
        const string NoServer = "Data Source=127.0.0.1,1;Connect Timeout=1";

        /// <summary>
        /// An empty column list is enough for these checks, since Validation finds the schema by
        /// the table name alone.
        /// </summary>
        static Tool WithTable(string tableName)
        {
            return WithSchema(new Tool(NoServer), new Table { TableName = tableName, Columns = new List<Column>() });
        }

        [Fact]
        public void CombinationRowsWithoutMainOrComponentItemAreFlagged()
        {
            var dt = Sheet("t_bd_item_combsplit", "comb_item_no,item_no,item_qty,combine_sta",
                new object[] { "", "I2", "1", "" }, new object[] { "C1", "", "1", "" }, new object[] { "C1", "I2", "1", "捆绑商品" });
            Call(WithTable("t_bd_item_combsplit"), "Validation", "组合商品数据", dt);

            Assert.Equal("异常数据：主商品货号不能为空", dt.Rows[0]["ErrorMsg"]);
            Assert.Equal("异常数据：成份商品货号不能为空", dt.Rows[1]["ErrorMsg"]);
            Assert.Equal("", dt.Rows[2]["ErrorMsg"]);
        }

        [Fact]
        public void SupplierSaleWayMayBeEmptyButNotUnknown()
        {
            // Blank and B pass with an empty ErrorMsg, while E gets an error naming the column in
            // brackets.
            var dt = Sheet("t_bd_supcust_info", "supcust_no,sale_way",
                new object[] { "S1", "" }, new object[] { "S2", "B" }, new object[] { "S3", "E" });
            Call(WithTable("t_bd_supcust_info"), "Validation", "供应商数据", dt);

            Assert.Equal("", dt.Rows[0]["ErrorMsg"]);
            Assert.Equal("", dt.Rows[1]["ErrorMsg"]);
            Assert.Contains("[sale_way]", dt.Rows[2]["ErrorMsg"].ToString());
        }

        [Fact]
        public void BlankOrListLikeMeasureFlagAndItemStockGetTheirDefaults()
        {
            var dt = Sheet("t_bd_item_info", "item_no,measure_flag,item_stock",
                new object[] { "I1", "", "" }, new object[] { "I2", "1,2", "0,1" }, new object[] { "I3", "2", "0" });
            var tool = new Tool(NoServer);
            foreach (DataRow row in dt.Rows)
            {
                // In this importer the correction is a private method named after the table,
                // taking the row, the column and a null third argument.
                Call(tool, "t_bd_item_info", row, dt.Columns["measure_flag"], null);
                Call(tool, "t_bd_item_info", row, dt.Columns["item_stock"], null);
            }

            // Blank or list-like values fall back, measure_flag to 0 and item_stock to 1, while
            // the single values 2 and 0 stay as they are.
            Assert.Equal(new object[] { "0", "0", "2" }, new[] { dt.Rows[0]["measure_flag"], dt.Rows[1]["measure_flag"], dt.Rows[2]["measure_flag"] });
            Assert.Equal(new object[] { "1", "1", "0" }, new[] { dt.Rows[0]["item_stock"], dt.Rows[1]["item_stock"], dt.Rows[2]["item_stock"] });
        }

        [Fact]
        public void CloudMemberBalanceKeepsItsCents()
        {
            // A new folder for each run keeps members stored by other tests out of the queries.
            LocalStore.Folder = Path.Combine(Path.GetTempPath(), "cloudvip-" + Guid.NewGuid().ToString("N"));
            var dt = Sheet("t_rm_vip_info", "card_id,card_no,card_type,branch_no,vip_name,vip_sex,mobile,social_id,oper_id,acc_num,now_acc_num,residual_amt,sav_start_date,sav_end_date,birthday,oper_date",
                new object[] { "M1", "M1", "01", "0000", "张三", "女", "", "", "1001", "0", "0", "12.34", "", "", "", "" },
                new object[] { "M2", "M2", "01", "0000", "李四", "男", "", "", "1001", "0", "0", "0.5", "", "", "", "" });
            var tool = WithTable("t_rm_vip_info");
            // This importer takes the version through the field _CurrentProductVersion; together
            // with the product code it makes Validation store members in the cloud store.
            tool._ProductCode = "ESXN6";
            tool._CurrentProductVersion = 20211214;
            Call(tool, "Validation", "会员数据", dt);

            Assert.Equal(1234L, CloudMemberService.QueryMchMember("M1").dataInfo.accountBalance);
            // residual_amt is stored in cents: 12.34 gives 1234 and 0.5 gives 50.
            Assert.Equal(50L, CloudMemberService.QueryMchMember("M2").dataInfo.accountBalance);
        }
    }
}
