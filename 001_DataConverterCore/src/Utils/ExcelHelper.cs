/*
 * Reads the first sheet of an Excel file into a string-typed DataTable, and writes DataTables or
 * typed lists out as .xls sheets. Reading is driven by a list of caption-to-column mappings. The
 * header row fixes each mapping's cell index, a required-column check runs, then data rows below
 * the header are copied, filtered by the static batch and limit settings. OpenExcel picks the
 * workbook kind from the file's header bytes. Both export methods build a header row, then one row
 * per item with every value written as text, auto-size the columns and overwrite the file.
 */
using NPOI;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.OpenXml4Net.OPC;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using SiXun.eShop.CloudVIpService.Attributes;
using EVMETOR.Core;

namespace DataConverter.Core.Utils
{
    /// <summary>
    /// Links a header caption in the sheet to a DataTable column name. ReadExcelToDataTable fills
    /// Index from the header row, and ReadData uses it to pick the cell.
    /// </summary>
    public class ExcelColumnMapping
    {
        public string Caption { get; set; }
        public int Index { get; set; }//-1表示在模板文件中不存在该列
        public string ColumnName { get; set; }
        /// <summary>
        /// Only matched captions ever get Index set, so a mapping list reused for a second file
        /// keeps the indexes found in the first one unless they are reset.
        /// </summary>
        public ExcelColumnMapping()
        {
            Index = -1;
        }
    }

    public class ExcelHelper
    {
        /// <summary>
        /// 是否启用导入条数上限
        /// </summary>
        public static bool IsLimt { get; set; }
        /// <summary>
        /// 导入上限数
        /// </summary>
        public static int LimitNum { get; set; }

        /// <summary>
        /// 是否启用批次
        /// </summary>
        public static bool IsItemBatch = false;

        /// <summary>
        /// Returns null after adding a message to errMsgList when the file is missing, the first
        /// sheet or the header row is absent, or a needed caption is missing; a returned table may
        /// still have no rows. The mappings passed in are changed in place, with each matched one
        /// getting its Index.
        /// </summary>
        public static DataTable ReadExcelToDataTable(string filePath, IList<ExcelColumnMapping> excelColumns, ref List<string> errMsgList, ref List<string> infoMsgList, int headerIndex = 0)
        {
            if (!File.Exists(filePath))
            {
                errMsgList.Add(string.Format("文件：{0}不存在！", filePath));
                return null;
            }

            DataTable dataTable = new DataTable();

            // OpenExcel throws for files it can't identify, so such a file ends in an exception
            // rather than an errMsgList entry.
            var workbook = OpenExcel(filePath);
            ISheet sheet = workbook.GetSheetAt(0);

            if (sheet == null)
            {
                errMsgList.Add(string.Format("文件：{0}没有任何数据！", filePath));
                return null;
            }

            // Every column is a string column capped at 1000 characters, whatever the cell types
            // in the sheet. Numbers and dates returned by GetCellValue are converted to string on
            // assignment, and longer text makes the assignment throw.
            var columns = excelColumns.Select(c => new DataColumn(c.ColumnName, typeof(string)) { MaxLength = 1000 }).ToArray();
            dataTable.Columns.AddRange(columns);

            IRow headrow = sheet.GetRow(headerIndex);
            if (headrow == null)
            {
                errMsgList.Add(string.Format("文件：{0}中不存在列标题！", filePath));
                return null;
            }
            //获取excel列对应的索引
            for (int i = headrow.FirstCellNum; i < headrow.LastCellNum; i++)
            {
                var cell = headrow.GetCell(i);
                if (cell != null && (cell.CellType == CellType.String || cell.CellType == CellType.Formula && cell.CachedFormulaResultType == CellType.String) && cell.StringCellValue != null)
                {
                    string caption = cell.StringCellValue.Trim();
                    // Captions are compared after trimming the header text, with exact,
                    // case-sensitive matching. SingleOrDefault throws if two mappings share one
                    // caption, and a header cell with no mapping is ignored.
                    var excelColumn = excelColumns.Where(c => c.Caption.Equals(caption)).SingleOrDefault();
                    if (excelColumn != null)
                    {
                        excelColumn.Index = i;
                    }
                }
            }

            //检查导入的文件是否存在系统需要的字段
            List<string> checkColumnCaption = new List<string>();
            checkColumnCaption.Add("库管类型");
            checkColumnCaption.Add("进项税");
            checkColumnCaption.Add("销项税");
            checkColumnCaption.Add("商品类型");
            checkColumnCaption.Add("flow_no"); //水卡流水号(专卖会员充值) 
            checkColumnCaption.Add("card_type");//水卡卡型(专卖会员充值) 
            checkColumnCaption.Add("card_no");//水卡卡号 (专卖会员充值)  
            checkColumnCaption.Add("oper_date");//水卡交易时间 (专卖会员充值)  

            // The first mapping still at Index -1 whose caption is not one of the optional captions
            // listed above is reported; missing optional captions alone let reading go on.
            var missingColumn = excelColumns.Where(x => x.Index < 0 && !checkColumnCaption.Contains(x.Caption)).FirstOrDefault();
            if (missingColumn != null)
            {
                errMsgList.Add(string.Format("请更换最新的 导入模板-ALL(模板在本工具目录下)导入的文件缺少: \"{0}\"", missingColumn.Caption));
                return null;
            }
            // Data starts on the row right after the header, so with headerIndex 0 the first data
            // row is row 1.
            ReadData(sheet, headerIndex + 1, excelColumns, ref dataTable, ref errMsgList, ref infoMsgList);

            return dataTable;
        }

        /// <summary>
        /// Walks rows up to LastRowNum inclusive. Rows that NPOI holds no record for are skipped
        /// and are neither added nor counted.
        /// </summary>
        private static void ReadData(ISheet sheet, int startIndex, IList<ExcelColumnMapping> excelColumns, ref DataTable dataTable, ref List<string> errMsgList, ref List<string> infoMsgList)
        {
            int i = startIndex;
            int rowCount = sheet.LastRowNum;
            // rowsHandled counts the non-null rows handled so far, including rows left out as batch
            // items, and drives the row limit.
            int rowsHandled = 1;
            for (; i <= rowCount; i++)
            {
                var row = sheet.GetRow(i);
                DataRow dataRow = dataTable.NewRow();
                if (row != null)
                {
                    foreach (var column in excelColumns)
                    {
                        // Uses the index found from the header; a caption the sheet lacks
                        // (Index -1) or a cell missing from this row becomes DBNull.
                        var cell = column.Index < 0 ? null : row.GetCell(column.Index);
                        if (cell == null)
                        {
                            dataRow[column.ColumnName] = DBNull.Value;
                            continue;
                        }
                        var value = GetCellValue(cell, column, dataTable);
                        dataRow[column.ColumnName] = value;
                    }

                    // With batching on, every row is kept. Otherwise a row whose stock_type is
                    // exactly "P" is left out and reported in infoMsgList by its item_name, which
                    // requires an item_name column whenever a stock_type column exists.
                    if (IsItemBatch)
                    {
                        dataTable.Rows.Add(dataRow);
                    }
                    else
                    {
                        if (dataTable.Columns.Contains("stock_type") && dataRow["stock_type"].ToString() == "P")
                        {
                            infoMsgList.Add(string.Format("{0}：商品为批次商品,不可导入，如需导入，请启用后台管理系统-系统-系统设置-商品批次管理。", dataRow["item_name"].ToString()));
                        }
                        else
                        {
                            dataTable.Rows.Add(dataRow);
                        }
                    }

                    // The limit is checked after the row is handled. With LimitNum 3 the method
                    // returns after the third non-null row, and a LimitNum of 0 or less still
                    // reads one row.
                    if ((IsLimt) && (rowsHandled >= LimitNum))
                    {
                        return;
                    }
                    rowsHandled++;
                }
            }
        }

        /// <summary>
        /// Maps a cell to a value by its cell type; dataTable is used only to look up the target
        /// column's type in the fallback case.
        /// </summary>
        private static object GetCellValue(ICell cell, ExcelColumnMapping column, DataTable dataTable)
        {
            DataColumn dataColumn = dataTable.Columns[column.ColumnName];
            switch (cell.CellType)
            {
                case CellType.String:
                case CellType.Blank:
                    return cell.StringCellValue;
                case CellType.Numeric:
                    // Numeric cells with no format or a General format become text through
                    // double.ToString under the current culture. Formats starting with "@" or
                    // "0.00" keep the raw double, date formats give a DateTime, and any other
                    // format gives the raw double.
                    double value = cell.NumericCellValue;
                    string dataFormat = cell.CellStyle.GetDataFormatString();
                    if (dataFormat == null)
                    {
                        return value.ToString();
                    }
                    if (dataFormat.StartsWith("General", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return value.ToString();
                    }
                    if (dataFormat.StartsWith("@") || dataFormat.StartsWith("0.00"))
                    {
                        return value;
                    }
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        return cell.DateCellValue;
                    }
                    return value;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    // Formula, error and other cell types land here. Since ReadExcelToDataTable
                    // creates only string columns, on that path they always become DBNull.
                    if (dataColumn.DataType == typeof(DateTime))
                    {
                        return cell.DateCellValue;
                    }
                    else
                    {
                        return DBNull.Value;
                    }
            }
        }

        /// <summary>
        /// Writes an .xls workbook whatever the file extension, with one sheet, a header row of
        /// column names and every value as text; DBNull becomes an empty string through ToString.
        /// File.Create overwrites an existing file, and the method returns true unless an exception
        /// is thrown.
        /// </summary>
        public static bool ExportExcel(string filePath, DataTable data)
        {
            var hssfWorkbook = new HSSFWorkbook();
            var sheet = hssfWorkbook.CreateSheet("异常数据");

            int rowIndex = 0;
            int columnIndex = 0;
            var rowHead = sheet.CreateRow(rowIndex);
            foreach (DataColumn column in data.Columns)
            {
                var cell = rowHead.CreateCell(columnIndex, CellType.String);
                cell.SetCellValue(column.ColumnName);
                columnIndex++;
            }

            rowIndex++;

            foreach (DataRow row in data.Rows)
            {
                columnIndex = 0;
                var rowdata = sheet.CreateRow(rowIndex);
                foreach (DataColumn column in data.Columns)
                {
                    var cell = rowdata.CreateCell(columnIndex, CellType.String);
                    cell.SetCellValue(row[column].ToString());
                    columnIndex++;
                }

                rowIndex++;
            }
            columnIndex = 0;
            foreach (var column in data.Columns)
            {
                // Auto-sizing runs after all rows exist because it measures the cells already
                // written.
                sheet.AutoSizeColumn(columnIndex);
                columnIndex++;
            }

            using (var fs = File.Create(filePath))
            {
                hssfWorkbook.Write(fs);
                return true;
            }

        }

        /// <summary>
        /// Chooses the reader from the stream's header bytes first, so a file's real format wins
        /// over its extension: an OLE2 header gives HSSF and an OOXML header gives XSSF.
        /// </summary>
        public static IWorkbook OpenExcel(string filePath)
        {
            using (var inputStream = OpenResource(filePath))
            {
                if (POIFSFileSystem.HasPOIFSHeader(inputStream))
                {
                    return new HSSFWorkbook(inputStream);
                }
                if (POIXMLDocument.HasOOXMLHeader(inputStream))
                {
                    return new XSSFWorkbook(OPCPackage.Open(inputStream));
                }

                // The extension matters only when neither header is recognized, and then a .xlsx path
                // gets one more XSSF attempt and a .xls path one more HSSF attempt.
                if (filePath.EndsWith(".xlsx"))
                {
                    return new XSSFWorkbook(inputStream);
                }
                else if (filePath.EndsWith(".xls"))
                {
                    return new HSSFWorkbook(inputStream);
                }
                throw new Exception("Your InputStream was neither an OLE2 stream, nor an OOXML stream");
            }
        }

        private static Stream OpenResource(string filePath)
        {
            // FileMode.Open with read access throws if the file is missing and never changes the
            // file.
            var inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            return inputStream;
        }

        public static int GetExcelRowCount(string filePath)
        {
            int rowCount = 0;
            var workbook = OpenExcel(filePath);
            if (workbook == null)
            {
                return rowCount;
            }
            ISheet sheet = workbook.GetSheetAt(0);
            if (sheet == null)
            {
                return rowCount;
            }
            // LastRowNum is zero-based and includes the header and any blank rows in between. A
            // header on row 0 with data on rows 1 to 9 gives 10.
            rowCount = sheet.LastRowNum + 1;
            return rowCount;
        }

        #region [ 导出Excel ]
        /// <summary>
        /// 指定类型导出excel
        /// 导出的类需要设置导出描述
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool ExportExcel<T>(string filePath, IList<T> data, string sheetName = "")
        {
            // A blank or whitespace sheet name falls back to Sheet1.
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                sheetName = "Sheet1";
            }
            // Null or empty data returns false before any existing file is touched; otherwise an
            // existing file is deleted first.
            if (data == null || data.Count == 0)
            {
                return false;
            }

            if (File.Exists(filePath)) File.Delete(filePath);

            var hssfWorkbook = new HSSFWorkbook();
            var sheet = hssfWorkbook.CreateSheet(sheetName);

            int rowIndex = 0;
            int columnIndex = 0;
            var rowHead = sheet.CreateRow(rowIndex);

            // Only public properties marked with ExcelColumnAttribute become columns. The sort on
            // Order is stable, so properties with equal Order values keep the order GetProperties
            // returned.
            var properties = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ExcelColumnAttribute), false)).ToList();   //选择具有 ExcelColumnAttribute 特性的属性

            var attsWithProps = (from p in properties
                                 let attr = p.GetCustomAttribute<ExcelColumnAttribute>(false, false)
                                 select new
                                 {
                                     prop = p,
                                     attr = attr
                                 })
                                    .OrderBy(c => c.attr.Order)
                                    .ToList();

            foreach (var item in attsWithProps)
            {
                var cell = rowHead.CreateCell(columnIndex, CellType.String);
                cell.SetCellValue(item.attr.Caption);
                columnIndex++;
            }

            rowIndex++;

            foreach (var entity in data)
            {
                columnIndex = 0;
                var rowdata = sheet.CreateRow(rowIndex);
                foreach (var item in attsWithProps)
                {
                    var cell = rowdata.CreateCell(columnIndex, CellType.String);
                    var value = item.prop.GetValue(entity);
                    // A null property value becomes empty cell text, and any other value uses its
                    // ToString.
                    cell.SetCellValue(value == null ? string.Empty : value.ToString());
                    columnIndex++;
                }

                rowIndex++;
            }

            columnIndex = 0;
            foreach (var column in attsWithProps)
            {
                sheet.AutoSizeColumn(columnIndex);
                columnIndex++;
            }

            // Always writes .xls format through HSSF and returns true once the workbook is
            // written.
            using (var fs = File.Create(filePath))
            {
                hssfWorkbook.Write(fs);
                return true;
            }

        }
        #endregion
    }
}
