/*
 * Keeps one SqlLiteHelper bound to the file dts.db in the application's startup folder: dbOpen
 * sets its connection string and calls OpenLite, while dbClose and Dispose call CloseLite.
 */
using System;
using System.Data.SQLite;
using System.Text;
using System.Windows.Forms;

namespace DataConverter.Core.DBHelper
{
    public class SqlLiteDalBase
    {

        private SqlLiteHelper _db = new SqlLiteHelper();

        public SqlLiteHelper DB
        {
            get { return _db; }
        }


        private string _dbFileName = Application.StartupPath + "\\dts.db";

        public void Dispose()
        {
            dbClose();
        }
        public bool dbOpen()
        { 
            try
            {
                _db.ConnectionString = "Data Source=" + _dbFileName + ";Emulator=True;Encoding=UTF8;";

                _db.OpenLite();
            }
            catch (SQLiteException sqliteEx)
            {
                if (_db != null) _db.CloseLite();
                // Both catch branches close the helper and throw a new plain Exception whose
                // message keeps the original text.
                throw (new Exception("打开本地资料库失败！请联系系统管理员！\r\n" + sqliteEx.Message));
            }
            catch (Exception ex)
            {
                _db.CloseLite();
                throw (new Exception("打开本地资料库失败！请联系系统管理员！\r\n" + ex.Message));
            }
            return true;
        }

        public void dbClose()
        {
            _db.CloseLite();
        }



    }
}
