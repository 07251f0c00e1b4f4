/*
 * Covers the settings and spreadsheet helpers: saving the connection string into the running
 * program's config, reading .xls and .xlsx sheets through caption-to-column mappings, exporting
 * tables and lists and reading them back, mapping between table names and data kinds, storing the
 * user setting file, and building the version and transfer lists. Workbooks go to one shared temp
 * folder. The config test changes the file next to the test host and puts its text back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using DataConverter.Core;
using DataConverter.Core.Common;
using DataConverter.Core.Model;
using DataConverter.Core.Model.CloudVip;
using DataConverter.Core.Utils;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DataConverter.Tests
{
    public class SettingsExcelTests
    {
        /// <summary>
        /// Created once, when the class is first used; every test writes its workbooks here, and
        /// later runs overwrite the same file names.
        /// </summary>
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SettingsExcelTests")).FullName;

        // Config works on the running program's .config; under xunit that is DataConverter.Tests.dll.config.
        // A reload (RefreshSection) stands for the next start of the program.
        [Fact]
        public void ConfigSavesTheConnectionStringIntoTheProgramsConfigAndLoadsItBack()
        {
            string path = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            // The text is kept so the finally block can restore it, letting later runs start from
            // the same config.
            string before = File.ReadAllText(path);
            try
            {
                var config = Config.LoadConfig();
                config.DbConnectionString = "Data Source=shop;Initial Catalog=eShop5;";
                Assert.True(config.SaveConfig());
                // ConfigurationManager caches sections, so without this refresh LoadConfig would
                // return the cached value rather than the one just saved.
                ConfigurationManager.RefreshSection("connectionStrings");
                Assert.Equal("Data Source=shop;Initial Catalog=eShop5;", Config.LoadConfig().DbConnectionString);
                // Reads the file directly to check that saving the connection string left an
                // unrelated appSetting at its earlier value.
                Assert.Equal("30", ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None).AppSettings.Settings["TransferSaleHistoryDays"].Value);
            }
            finally
            {
                File.WriteAllText(path, before);
                ConfigurationManager.RefreshSection("connectionStrings");
            }
        }

        /// <summary>
        /// infos is thrown away. Because errors is a parameter passed on by ref, the caller sees
        /// only entries added to the list it passed, never a replacement list.
        /// </summary>
        static DataTable Read(string file, IList<ExcelColumnMapping> mapping, List<string> errors)
        {
            var infos = new List<string>();
            return ExcelHelper.ReadExcelToDataTable(file, mapping, ref errors, ref infos);
        }

        /// <summary>
        /// Every value becomes a string cell in a sheet named Sheet1, and array row r becomes sheet
        /// row r, so the first array is the caption row.
        /// </summary>
        static string WriteSheet(IWorkbook book, string file, params string[][] rows)
        {
            var sheet = book.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
            file = Path.Combine(Dir, file);
            using (var fs = File.Create(file)) book.Write(fs);
            return file;
        }

        // PLUS购买记录's first caption, flow_no, is one the sheet may leave out; its column then stays empty.
        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void AnImportSheetWithoutAnOptionalCaptionIsReadThroughItsColumnMapping(string ext)
        {
            var mapping = Gfunc2.GetColumnMapping("PLUS购买记录", "ESXN6");
            var captions = mapping.Value.Select(m => m.Caption).Where(c => c != "flow_no").ToArray();
            // The same test runs for both the older binary format and the newer one, picking the
            // NPOI workbook class by extension.
            IWorkbook book = ext == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            // The remaining captions keep their mapping order, so the data row holds v0 under the
            // first of them and v9 under the tenth, which the asserts tie to plus_no and
            // oper_date.
            string file = WriteSheet(book, "plus" + ext, captions, captions.Select((c, i) => "v" + i).ToArray());
            var errors = new List<string>();
            var table = Read(file, mapping.Value, errors);
            Assert.Equal("t_rm_vip_plusflow", mapping.Key);
            Assert.Empty(errors);
            // The column for the left-out caption is still present in the result, holding DBNull.
            Assert.Equal(DBNull.Value, table.Rows[0]["flow_no"]);
            Assert.Equal("v0", table.Rows[0]["plus_no"]);
            Assert.Equal("v9", table.Rows[0]["oper_date"]);
        }

        [Fact]
        public void ASheetWithoutARequiredCaptionIsRefused()
        {
            var mapping = Gfunc2.GetColumnMapping("商品类别数据", "eShop5").Value;
            var errors = new List<string>();
            // A sheet with only the category-number caption lacks the required name caption, so
            // reading returns null and gives exactly one error naming it.
            Assert.Null(Read(WriteSheet(new XSSFWorkbook(), "cls.xlsx", new[] { "类别编号" }, new[] { "01" }), mapping, errors));
            Assert.Contains("类别名称", errors.Single());

            // PLUS购买记录 without its optional first caption flow_no and without the required 会员ID
            var plus = Gfunc2.GetColumnMapping("PLUS购买记录", "ESXN6").Value;
            var captions = plus.Select(m => m.Caption).Where(c => c != "flow_no" && c != "会员ID").ToArray();
            errors = new List<string>();
            // The caption row is reused as the data row, so the refusal comes only from the
            // missing member-ID caption.
            Assert.Null(Read(WriteSheet(new XSSFWorkbook(), "plus-noid.xlsx", captions, captions), plus, errors));
            Assert.Contains("会员ID", errors.Single());
        }

        [Fact]
        public void ExportedTableAndListAreReadBack()
        {
            var data = new DataTable();
            data.Columns.Add("card_no");
            data.Columns.Add("up_error");
            data.Rows.Add("8001", "手机号错误");
            data.Rows.Add("8002", null);
            string table = Path.Combine(Dir, "table.xls"), list = Path.Combine(Dir, "list.xls");
            Assert.True(ExcelHelper.ExportExcel(table, data));
            Assert.Equal(3, ExcelHelper.GetExcelRowCount(table));
            // Mapping each caption to a column of the same name reads the exported table back by
            // its own headers.
            var byName = data.Columns.Cast<DataColumn>().Select(c => new ExcelColumnMapping { Caption = c.ColumnName, ColumnName = c.ColumnName }).ToList();
            var back = Read(table, byName, new List<string>());
            // The null cell comes back as an empty string, not DBNull.
            Assert.Equal(new object[] { "8002", "" }, back.Rows[1].ItemArray);

            Assert.True(ExcelHelper.ExportExcel(list, new List<ModifyErrorInfo> { new ModifyErrorInfo { cardNo = "8001", up_error = "卡不存在" } }, "异常数据"));
            // Reading the list back works only if the export wrote these two captions for the card
            // number and the result.
            var read = Read(list, new List<ExcelColumnMapping> { new ExcelColumnMapping { Caption = "会员卡号", ColumnName = "cardNo" }, new ExcelColumnMapping { Caption = "导入结果", ColumnName = "up_error" } }, new List<string>());
            Assert.Equal(new object[] { "8001", "卡不存在" }, read.Rows[0].ItemArray);
        }

        [Fact]
        public void TableNamesMapBothWaysAndToTempTables()
        {
            // Names match regardless of case and kind names map back to table names. An unknown
            // table gives the text no, the temp-name lookup trims spaces, and an unknown kind
            // makes it throw.
            Assert.Equal("商品数据", Gfunc2.GetTableNameTrun("T_BD_ITEM_INFO"));
            Assert.Equal("t_rm_vip_plusinfo", Gfunc2.GetTableNameTrun("PLUS会员"));
            Assert.Equal("no", Gfunc2.GetTableNameTrun("t_unknown"));
            Assert.Equal("temp_customer", Gfunc2.GetTempTableName(" 客户数据 "));
            Assert.Throws<ArgumentException>(() => Gfunc2.GetTempTableName("未知"));
        }

        // The setting file lies in TransSetting under the current folder (the test host's bin folder).
        [Fact]
        public void UserSettingIsSavedEncryptedLoadedBackAndChecked()
        {
            var setting = new UserSetting
            {
                IsCreateHQStock = false,
                SourceDB = new DBSetting { VersionName = "专卖9", DBIP = "shop-old", DBPort = "1500", DBName = "isszmv9", DBAccount = "sa", DBPassWord = "pw1" },
                TargetDB = new DBSetting { VersionName = "eShop商业5", DBIP = "shop-new", DBName = "eShop5", DBAccount = "sa", DBPassWord = "pw2" }
            };
            Assert.True(setting.SaveUserSetting().Success);
            // The source host name must not appear as plain text in the saved file.
            Assert.DoesNotContain("shop-old", File.ReadAllText(Path.Combine("TransSetting", "UserSetting.bat")));
            var loaded = (UserSetting)UserSetting.LoadUserSetting().Data;
            Assert.False(loaded.IsCreateHQStock);
            Assert.Equal("Data Source=shop-old,1500;Initial Catalog=isszmv9;User ID=sa;Password=pw1;", loaded.SourceDB.GetDBConnectString());
            // The blank target port becomes 1433, and the master connection string names the
            // master database rather than the chosen one.
            Assert.Equal("Data Source=shop-new,1433;Initial Catalog=master;User ID=sa;Password=pw2;", loaded.TargetDB.GetMasterConnectString());
            Assert.True(loaded.CheckUserSetting().Success);
            loaded.TargetDB.DBPort = "70000";
            // 70000 is outside 1 to 65535, so the check fails with this message.
            Assert.Equal("“目标源数据库端口”需在1~65535之间。", loaded.CheckUserSetting().Message);
        }

        // tests/App.config switches on 专卖9 (IsTrans_isszmv9) and the eShop5 targets (IsSupportEShop5).
        [Fact]
        public void VersionListsFollowTheAppSettingSwitches()
        {
            var setting = new UserSetting();
            setting.Init();
            Assert.Equal(new[] { "--请选择--", "专卖9" }, setting.SourceVersionList.Select(v => v.VersionName));
            Assert.Equal(new[] { "", "eShop5", "ESXN6" }, setting.TargetVersionList.Select(v => v.DBName));
        }

        [Fact]
        public void TransferListsOfASourceVersionGiveItsKindsAndTables()
        {
            var setting = new UserSetting
            {
                SourceDB = new DBSetting { VersionName = "爱贝", DBName = "issabmyv7" },
                TargetDB = new DBSetting { VersionName = "考拉母婴6", DBName = "EYBaby6" }
            };
            // Kinds are keyed by DataType constants and each carries an IsTrans flag; the table
            // list built from them is keyed by target table name and gives each table's source
            // table.
            var kinds = DataType.GetTrasList(setting);
            Assert.Contains(DataType.PLUS_VIP, kinds.Keys);
            Assert.Contains(DataType.VIP_INFO_NAME, kinds.Keys);
            Assert.Contains(DataType.FRONT_MONEY, kinds.Keys);
            Assert.False(kinds[DataType.HISTORY_SALEDATA].IsTrans);
            var tables = TransTableInfo.GetTrasTableList(kinds, setting);
            Assert.True(tables["t_rm_vip_plusinfo"].IsTrans);
            Assert.Equal("t_rm_vip_stored_flow", tables["t_rm_vip_storedinfo"].SourceName);
            Assert.False(tables["t_pc_branch_price"].IsTrans);

            // a setting without a source database still gets the kinds that need no version
            Assert.Contains(DataType.BRANCH_NAME, DataType.GetTrasList(new UserSetting()).Keys);
        }

        [Fact]
        public void PriceCodeRoundTripsAndPriceLevelsMap()
        {
            // The code must differ from the fixed string checked below and decode back to exactly
            // 12.5m; KLEncrypt gives the same code for this input.
            string code = Utils.Encrypt("12.5");
            Assert.NotEqual("125000.0", code);
            Assert.Equal(12.5m, Utils.Decrypt(code));
            Assert.Equal(code, Utils.KLEncrypt("12.5"));
            Assert.Equal("2", Utils.GetAccLevel("5"));
            Assert.Equal("I", Utils.GetAccLevelForCust("B"));
        }
    }
}
