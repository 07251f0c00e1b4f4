/*
 * Runs both importer classes on data that never reaches a database: a tab-separated export file is
 * parsed and patched, item rows are split into fixed-size pieces, price-level names are mapped to
 * codes, and amounts are encrypted. Private steps are reached through the shared reflection helper
 * Call. Every importer gets a connection string whose server cannot answer, so the last test
 * checks that the progress and import calls report failure in their return values rather than
 * throwing.
 */
using System;
using System.Data;
using System.IO;
using DataConverter.Core.Common;
using Xunit;
using Tool = EVMETOR.DataImportTool.Utils.DataImportTooler;
using Service = EVMETOR.DataImportSevice.DataImportTooler;
using static DataConverter.Tests.ServiceImportTests;

namespace DataConverter.Tests
{
    public class ImportTests
    {
        // 端口 1 上没有 SQL Server：数据库步骤都走各自的出错分支
        const string NoServer = "Data Source=127.0.0.1,1;Connect Timeout=1";

        [Fact]
        public void ExportedCustomerFileBecomesCustomerRowsWithPriceLevelCodes()
        {
            // Each run gets its own folder, so the file name, which decides the data kind, cannot
            // clash with another run's file.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "t_bd_supcust_info1.txt");
            // A header line, then two rows; every field after the second row's number is empty, so
            // the blank name and blank price level are both checked.
            File.WriteAllText(file, "supcust_no\tsup_name\tacc_level\nC01\t张三\t批发价3\nC02\t\t\n");
            var service = new Service(NoServer, dir);
            // The trailing 1 after the table name still resolves to the customer kind, as the
            // first assertion requires.
            var kind = Gfunc2.GetTableNameTrun(Path.GetFileNameWithoutExtension(file));
            var data = (DataTable)Call(service, "TXTToDataTable", file, kind);
            Call(service, "PatchDefaultData", kind, data);

            Assert.Equal("客户数据", kind);
            Assert.Equal(2, data.Rows.Count);
            Assert.Equal("张三", data.Rows[0]["sup_name"]);
            Assert.Equal("", data.Rows[1]["sup_name"]);
            // A named price level becomes its code and a blank one becomes 1, the same blank rule
            // the CustInfoByImport test checks.
            Assert.Equal(new[] { "C", "1" }, new[] { data.Rows[0]["acc_level"], data.Rows[1]["acc_level"] });
            Assert.Equal("C", data.Rows[1]["supcust_flag"]);
            Assert.NotEqual(DBNull.Value, data.Rows[1]["UUID"]);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ItemRowsAreSplitIntoPiecesOfAtMostTheGivenSizeEachRowOnce()
        {
            var data = new DataTable("t_bd_item_info");
            data.Columns.Add("item_no");
            for (int i = 0; i < 2500; i++) data.Rows.Add(i.ToString());
            // 2500 rows in pieces of 1000 give 1000, 1000 and 500; row 499 of the last piece is
            // source row 2000 + 499, so no row is lost or repeated.
            var pieces = (DataSet)Call(new Service(NoServer, "."), "SplitDataTable", data, 1000);

            Assert.Equal(new[] { 1000, 1000, 500 }, new[] { pieces.Tables[0].Rows.Count, pieces.Tables[1].Rows.Count, pieces.Tables[2].Rows.Count });
            Assert.Equal("2499", pieces.Tables[2].Rows[499]["item_no"]);
        }

        [Fact]
        public void CustInfoByImportMapsPriceLevelNamesBlankToOneAndKeepsUnknown()
        {
            var data = new DataTable();
            data.Columns.Add("acc_level");
            foreach (var v in new[] { "进货价", "会员价5", "约定价格", " ", "其它" }) data.Rows.Add(v);
            new Tool(NoServer).CustInfoByImport(data);
            Assert.Equal(new object[] { "0", "L", "Y", "1", "其它" }, new[] { data.Rows[0][0], data.Rows[1][0], data.Rows[2][0], data.Rows[3][0], data.Rows[4][0] });
        }

        [Fact]
        public void EncryptAmountIsUndoneByUtilsDecryptAndRejectsText()
        {
            var tool = new Tool(NoServer);
            Assert.Equal(12.5m, DataConverter.Core.Utils.Utils.Decrypt(tool.EncryptAmount(" 12.5 ")));
            Assert.Equal("", tool.EncryptAmount("abc"));
        }

        [Fact]
        public void IsHasChineseFindsOneIdeograph()
        {
            var tool = new Tool(NoServer);
            Assert.True(tool.IsHasChinese("ab会c"));
            Assert.False(tool.IsHasChinese("abc１２"));
        }

        [Fact]
        public void ProgressCallsReportFailureWithoutThrowingWhenNoServerAnswers()
        {
            var tool = new Tool(NoServer);
            Assert.Null(tool.ReadUIMessage(0));
            Assert.StartsWith("error", tool.ClearProgress());
            Assert.Equal("end", tool.ImportTable("0", "商品类别数据", "t_bd_item_cls", new DataTable(), "0", "ESHOP6"));
        }
    }
}
