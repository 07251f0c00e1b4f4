/*
 * Describes the status of one POS tool installation: flow id, tool version and name, port, machine
 * identity (MAC address, disk ID, host name and IP), dates, approval and store fields. Unlike the
 * operator record, oper_date and last_time are held as strings, so their format is whatever the
 * writer stores.
 */
using System;

namespace DataConverter.Core.Model
{
    [Serializable]
    public class t_sys_tool_status
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public Int32 flow_id { get; set; }

        /// <summary>
        /// POS机工具软件版本号
        /// </summary>
        public string toolver_id { get; set; }

        /// <summary>
        /// 工具软件名称
        /// </summary>
        public string toolver_name { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        public string tool_id { get; set; }

        /// <summary>
        /// POS机MAC地址
        /// </summary>
        public string pos_mac { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string user_desc { get; set; }

        /// <summary>
        /// 用户IP
        /// </summary>
        public string host_ip { get; set; }

        /// <summary>
        /// POS机磁盘ID
        /// </summary>
        public string comput_id { get; set; }

        /// <summary>
        /// 机器名
        /// </summary>
        public string host_name { get; set; }

        /// <summary>
        /// 当前日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public string last_time { get; set; }

        public string last_cashier { get; set; }

        public string status { get; set; }

        public string other { get; set; }

        public string approve_flag { get; set; }

        public string client_version { get; set; }

        public string pos_store { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public t_sys_tool_status()
        {
            // Only these five fields start as empty strings. The other strings, such as pos_mac,
            // host_ip and oper_date, stay null until they are assigned, and flow_id starts at 0.
            tool_id = "";
            user_desc = "";
            other = "";
            approve_flag = "";
            pos_store = "";
        }
    }
}
