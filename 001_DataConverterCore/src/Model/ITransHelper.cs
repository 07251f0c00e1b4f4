/*
 * Defines the shared context given to conversion code: user settings, table and data-type
 * conversion lists, message, log and error reporting, and a branch-number conversion applied to a
 * DataTable.
 */
using DataConverter.Core.Model;
using System;
using System.Collections.Generic;

namespace DataConverter.Core.Model
{
    public interface ITransHelper
    {
        Dictionary<string, TransTableInfo> TrasTableList { get; set; }

        UserSetting UserSettingInfo { get; set; }

        void ReportMessage(string message);

        void ReportLog(string log);

        void ReportErr(Exception ex);

        //数据类型转换信息
        Dictionary<string,DataType> TrasDataTypeList { get; set; }

        //数据转换通用方法
        void TranTargetBranchNo(System.Data.DataTable dt, bool onlyTrunStock = false, bool noFindIsDel = false);

    }
}
