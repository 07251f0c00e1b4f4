/*
 * Holds one operator account record: identity, password, status, permission flags, branch and
 * discount limits, with several flags kept as "1"/"0" text as the existing comments describe. It
 * is marked Serializable and implements ICloneable, and Clone returns a shallow copy made by
 * MemberwiseClone.
 */
using System;

namespace DataConverter.Core.Model
{
    [Serializable]
    public class t_sys_operator : ICloneable
    {
        public t_sys_operator()
        {

        }

        /// <summary>
        /// 操作员工号
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string oper_pw { get; set; }

        public string oper_status { get; set; }

        /// <summary>
        /// 操作员权限
        /// </summary>
        public string oper_type { get; set; }

        /// <summary>
        /// 上次登陆时间
        /// </summary>
        public DateTime? last_time { get; set; }

        /// <summary>
        /// 库存输出比例
        /// </summary>
        public decimal? output_rate { get; set; }

        public string branch_no { get; set; }

        /// <summary>
        /// 收银员标志 1是收银员 0不是
        /// </summary>
        public string cashier_flag { get; set; }

        public string data_grant { get; set; }

        public string confirm_pw { get; set; }
        /// <summary>
        /// 收银权限 1:可隔日结款 0:不可隔日结款
        /// </summary>
        public string cash_grant { get; set; }

        public decimal? limit_discount { get; set; }

        public decimal? save_discount { get; set; }

        public string contral_center { get; set; }
        /// <summary>
        /// 改价权限  0：不可以改价1：可以改价
        /// </summary>
        public string price_grant { get; set; }

        /// <summary>
        /// Every property is a string or a nullable value type, so the shallow copy shares no
        /// mutable state and edits to the copy leave the original unchanged.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
