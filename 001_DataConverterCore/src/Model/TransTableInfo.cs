/*
 * Builds the set of tables a conversion run can move, keyed by target table name, and decides for
 * each run which ones are switched on and which source table each reads from. GetTrasTableList
 * first adds a fixed group of entries, plus extra ones chosen by substrings of the source and
 * target version names. It then switches on every entry whose Type equals the Name of a data type
 * that is both IsTrans and IsShow, calling SetSourceName for each. Version-specific overrides run
 * last, so they win over the user's data type selection.
 */
using DataConverter.Core.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DataConverter.Core.Model
{
    public class TransTableInfo
    {
        public string Name { get { return _Name; } set { _Name = value; } }

        public string SourceName { get { return _SourceName; } set { _SourceName = value; } }

        public string ZWName { get { return _ZWName; } set { _ZWName = value; } }

        /// <summary>
        /// Backed by _DataType. The selection pass in GetTrasTableList compares that field with
        /// DataType.Name by exact string equality, so an entry joins the selection only when the
        /// two strings are identical.
        /// </summary>
        public string Type { get { return _DataType; } set { _DataType = value; } }
        /// <summary>
        /// Within GetTrasTableList it is set first by the selection pass and then by the version
        /// overrides; the overrides run last and so take precedence.
        /// </summary>
        public bool IsTrans { get { return _IsTrans; } set { _IsTrans = value; } }

        public bool IsSameKey { get { return _IsSameKey; } set { _IsSameKey = value; } }

        public string Comment { get { return _Comment; } set { _Comment = value; } }

        public Dictionary<string, TransColumnInfo> ColumnList { get { return _ColumnList; } set { _ColumnList = value; } }

        public Dictionary<string, TransColumnInfo> KeyColumnList { get { return _KeyColumnList; } set { _KeyColumnList = value; } }


        /// <summary>
        /// SetSourceName compares against this constant, while GetTrasTableList adds the same key
        /// as a literal, so the two texts must stay equal for the remaps to apply.
        /// </summary>
        public const string T_RM_VIP_INFO = "t_rm_vip_info";

        #region  Private Fields 和  构造函数
        private string _Name = string.Empty;
        private string _SourceName = string.Empty;
        private string _ZWName = string.Empty;
        private string _DataType = string.Empty;
        private bool _IsTrans = false;
        private bool _IsSameKey = true;
        private string _Comment = string.Empty;

        private Dictionary<string, TransColumnInfo> _ColumnList = new Dictionary<string, TransColumnInfo>();

        private Dictionary<string, TransColumnInfo> _KeyColumnList = new Dictionary<string, TransColumnInfo>();
        #endregion

        /// <summary>
        /// Returns a new dictionary on every call, with each key equal to its entry's Name. Only
        /// the values of TrasDataTypeList are read. setting.SourceDB and setting.TargetDB must both
        /// be non-null, because their VersionName is read without checks.
        /// </summary>
        public static Dictionary<string, TransTableInfo> GetTrasTableList(Dictionary<string, DataType> TrasDataTypeList, UserSetting setting)
        {
            Dictionary<string, TransTableInfo> dictionary = new Dictionary<string, TransTableInfo>();
            // Every unconditional entry below is present in each result, which is what lets the
            // overrides further down index the dictionary directly.
            dictionary.Add("t_bd_base_code", new TransTableInfo
            {
                Name = "t_bd_base_code",
                ZWName = "基础代码",
                Type = "基础代码"
            });
            dictionary.Add("t_bd_item_cls", new TransTableInfo
            {
                Name = "t_bd_item_cls",
                ZWName = "商品类别",
                Type = "类别"
            });
            // The explicit false equals the field default. The entry still becomes transferable if
            // its Type is selected, and an override below forces it on for any source version that
            // does not gate in the t_rm_giftcert_* group.
            dictionary.Add("t_bd_item_brand", new TransTableInfo
            {
                Name = "t_bd_item_brand",
                ZWName = "商品品牌",
                Type = "品牌",
                IsTrans = false
            });
            dictionary.Add("t_bd_branch_info", new TransTableInfo
            {
                Name = "t_bd_branch_info",
                ZWName = "分店信息",
                Type = "分店"
            });
            dictionary.Add("t_bd_supcust_cls", new TransTableInfo
            {
                Name = "t_bd_supcust_cls",
                ZWName = "供应商/客户区域",
                Type = "供应商和客户"
            });
            dictionary.Add("t_bd_supcust_info", new TransTableInfo
            {
                Name = "t_bd_supcust_info",
                ZWName = "供应商信息",
                Type = "供应商和客户"
            });
            dictionary.Add("t_bd_item_info", new TransTableInfo
            {
                Name = "t_bd_item_info",
                ZWName = "商品信息",
                Type = "商品"
            });
            dictionary.Add("t_bd_item_barcode", new TransTableInfo
            {
                Name = "t_bd_item_barcode",
                ZWName = "一码多品信息",
                Type = "商品"
            });
            dictionary.Add("t_bd_item_combsplit", new TransTableInfo
            {
                Name = "t_bd_item_combsplit",
                ZWName = "组合商品",
                Type = "商品"
            });
            // The selection pass can switch this entry on, but the if/else further down always
            // assigns IsTrans again, so only the version pair test there decides it.
            dictionary.Add("t_bd_item_element", new TransTableInfo
            {
                Name = "t_bd_item_element",
                ZWName = "混售商品成分",
                Type = "商品",
                IsTrans = false
            });
            dictionary.Add("t_bd_supcust_item", new TransTableInfo
            {
                Name = "t_bd_supcust_item",
                ZWName = "供应商商品关系",
                Type = "供应商商品关系"
            });
            dictionary.Add("t_bd_branch_area", new TransTableInfo
            {
                Name = "t_bd_branch_area",
                ZWName = "分店区域",
                Type = "分店区域"
            });
            dictionary.Add("t_pc_branch_price", new TransTableInfo
            {
                Name = "t_pc_branch_price",
                ZWName = "门店价格",
                Type = "门店价格",
                IsTrans = false
            });
            dictionary.Add("t_sys_role", new TransTableInfo
            {
                Name = "t_sys_role",
                ZWName = "用户角色",
                Type = "操作员"
            });
            dictionary.Add("t_sys_operator", new TransTableInfo
            {
                Name = "t_sys_operator",
                ZWName = "操作员信息",
                Type = "操作员"
            });
            dictionary.Add("t_sys_oper_roles", new TransTableInfo
            {
                Name = "t_sys_oper_roles",
                ZWName = "操作员角色",
                Type = "操作员"
            });
            dictionary.Add("t_sys_oper_data_grant", new TransTableInfo
            {
                Name = "t_sys_oper_data_grant",
                ZWName = "操作员类别品牌数据权限",
                Type = "操作员"
            });
            dictionary.Add("t_rm_saleman", new TransTableInfo
            {
                Name = "t_rm_saleman",
                ZWName = "营业员表",
                Type = "营业员"
            });
            dictionary.Add("t_rm_vip_type", new TransTableInfo
            {
                Name = "t_rm_vip_type",
                ZWName = "会员类型",
                Type = "会员"
            });
            dictionary.Add("t_rm_vip_info", new TransTableInfo
            {
                Name = "t_rm_vip_info",
                ZWName = "会员信息",
                Type = "会员"
            });
            dictionary.Add("t_rm_vip_info_spec_mombaby", new TransTableInfo
            {
                Name = "t_rm_vip_info_spec_mombaby",
                ZWName = "会员孕婴信息",
                Type = "会员"
            });
            dictionary.Add("t_rm_tend_vip_item_info", new TransTableInfo
            {
                Name = "t_rm_tend_vip_item_info",
                ZWName = "会员储值类型",
                Type = "项目储值"
            });
            dictionary.Add("t_rm_tend_vip_info", new TransTableInfo
            {
                Name = "t_rm_tend_vip_info",
                ZWName = "会员储值项目",
                Type = "项目储值"
            });
            dictionary.Add("t_rm_tend_luggage_info", new TransTableInfo
            {
                Name = "t_rm_tend_luggage_info",
                ZWName = "寄存",
                Type = "寄存"
            });
            // Each version gate uses string.Contains, which is ordinal and case-sensitive and
            // matches a substring anywhere in the name. Several gates can match the same version
            // name and add their entries together.
            if (setting.SourceDB.VersionName.Contains("eShop4"))
            {
                dictionary.Add("t_rm_giftcert_baseinfo", new TransTableInfo
                {
                    Name = "t_rm_giftcert_baseinfo",
                    ZWName = "购物券类型",
                    Type = "购物券"
                });
                dictionary.Add("t_rm_giftcert_sendbranch", new TransTableInfo
                {
                    Name = "t_rm_giftcert_sendbranch",
                    ZWName = "限定发放门店",
                    Type = "购物券"
                });
                dictionary.Add("t_rm_giftcert_usebranch", new TransTableInfo
                {
                    Name = "t_rm_giftcert_usebranch",
                    ZWName = "限定使用门店",
                    Type = "购物券"
                });
                dictionary.Add("t_rm_giftcert_limitgoods", new TransTableInfo
                {
                    Name = "t_rm_giftcert_limitgoods",
                    ZWName = "商品限制范围",
                    Type = "购物券"
                });
                dictionary.Add("t_rm_gift_certificate", new TransTableInfo
                {
                    Name = "t_rm_gift_certificate",
                    ZWName = "购物券 ",
                    Type = "购物券"
                });
            }
            // One of these two substrings is also tested alone by the PLUS block below and inside
            // the later nested gate, so a single version name can add tables from all three
            // blocks.
            if (setting.SourceDB.VersionName.Contains("孕婴童") || setting.SourceDB.VersionName.Contains("爱贝"))
            {
                dictionary.Add("t_rm_vip_stored", new TransTableInfo
                {
                    Name = "t_rm_vip_stored",
                    ZWName = "计次查询",
                    Type = "会员计次"
                });
                dictionary.Add("t_rm_vip_storedinfo", new TransTableInfo
                {
                    Name = "t_rm_vip_storedinfo",
                    ZWName = "计次方案",
                    Type = "会员计次"
                });
                dictionary.Add("t_rm_vip_specsav", new TransTableInfo
                {
                    Name = "t_rm_vip_specsav",
                    ZWName = "专项储值",
                    Type = "专项储值"
                });

            }
            if (setting.SourceDB.VersionName.Contains("专卖"))
            {
                dictionary.Add("t_rm_vip_stored", new TransTableInfo
                {
                    Name = "t_rm_vip_stored",
                    ZWName = "计次查询",
                    Type = "会员计次"
                });
            }
            if (setting.SourceDB.VersionName.Contains("爱贝"))
            {
                dictionary.Add("t_rm_vip_plus", new TransTableInfo
                {
                    Name = "t_rm_vip_plus",
                    ZWName = "PLUS会员方案",
                    Type = "PLUS会员"
                });
                dictionary.Add("t_rm_vip_plusinfo", new TransTableInfo
                {
                    Name = "t_rm_vip_plusinfo",
                    ZWName = "PLUS会员信息",
                    Type = "PLUS会员"
                });
                dictionary.Add("t_rm_vip_plusflow", new TransTableInfo
                {
                    Name = "t_rm_vip_plusflow",
                    ZWName = "PLUS购买记录",
                    Type = "PLUS会员"
                });
            }
            // Both conditions are needed: the source must match one of these substrings and the
            // target must contain the inner marker before t_rm_gift_certificate is added here.
            if (setting.SourceDB.VersionName.Contains("专卖9") || setting.SourceDB.VersionName.Contains("专卖10") || setting.SourceDB.VersionName.Contains("孕婴童3") || setting.SourceDB.VersionName.Contains("爱贝") || setting.SourceDB.VersionName.Contains("孕婴童专业版"))
            {
                if (setting.TargetDB.VersionName.Contains("考拉"))
                {
                    dictionary.Add("t_rm_gift_certificate", new TransTableInfo
                    {
                        Name = "t_rm_gift_certificate",
                        ZWName = "购物券",
                        Type = "购物券"
                    });
                }
            }
            if (setting.TargetDB.VersionName.Contains("考拉母婴6"))
            {
                dictionary.Add("t_rm_salespe_info", new TransTableInfo
                {
                    Name = "t_rm_salespe_info",
                    ZWName = "定金",
                    Type = "定金"
                });
            };
            // Selection pass: for each data type that is both IsTrans and IsShow, every entry
            // whose _DataType equals the type's Name gets its SourceName resolved and is switched
            // on. For example, a selected type named 商品 switches on t_bd_item_info,
            // t_bd_item_barcode, t_bd_item_combsplit and t_bd_item_element. Within this method,
            // unmatched entries keep the SourceName they started with.
            foreach (DataType dataType in TrasDataTypeList.Values.Where((DataType p) => p.IsTrans && p.IsShow))
            {
                foreach (TransTableInfo tableInfo in from p in dictionary.Values
                                                     where p._DataType == dataType.Name
                                                     select p)
                {
                    // SetSourceName depends only on Name and setting, so resolving the same entry
                    // more than once yields the same SourceName.
                    tableInfo.SetSourceName(setting);
                    tableInfo.IsTrans = true;
                }
            }
            // The overrides start here. For a source version without this marker, t_bd_item_brand
            // is forced on, and t_pc_branch_price, t_bd_supcust_cls, t_sys_role and
            // t_sys_oper_roles are forced off, whether or not their types were selected.
            if (!setting.SourceDB.VersionName.Contains("eShop4"))
            {
                dictionary["t_bd_item_brand"].IsTrans = true;
                dictionary["t_pc_branch_price"].IsTrans = false;
                dictionary["t_bd_supcust_cls"].IsTrans = false;
                dictionary["t_sys_role"].IsTrans = false;
                dictionary["t_sys_oper_roles"].IsTrans = false;
            }
            // Uses the Extensions.Contains helper with a true third argument rather than
            // string.Contains. Because it runs after the previous block, a matching source and
            // target pair switches the two role tables back on after they may have been forced
            // off.
            if (Extensions.Contains(setting.SourceDB.VersionName, "eshop5", true) || Extensions.Contains(setting.SourceDB.VersionName, "esxn6", true))
            {
                if (setting.TargetDB.VersionName.Contains("考拉母婴") || Extensions.Contains(setting.TargetDB.VersionName, "eybaby6", true))
                {
                    dictionary["t_sys_role"].IsTrans = true;
                    dictionary["t_sys_oper_roles"].IsTrans = true;
                }
            }
            // A source matching the first pair turns off only t_bd_branch_info. The longer list is
            // tested only when that pair fails, and it turns off t_bd_branch_area instead, so no
            // version loses both.
            if (setting.SourceDB.VersionName.Contains("领鲜8") || setting.SourceDB.VersionName.Contains("SXPosv8"))
            {
                dictionary["t_bd_branch_info"].IsTrans = false;
            }
            else if (setting.SourceDB.VersionName.Contains("便利店8") || setting.SourceDB.VersionName.Contains("storev8") || setting.SourceDB.VersionName.Contains("商云8") || setting.SourceDB.VersionName.Contains("hbposv8") || setting.SourceDB.VersionName.Contains("商云X") || setting.SourceDB.VersionName.Contains("hbposv10") || setting.SourceDB.VersionName.Contains("商锐") || setting.SourceDB.VersionName.Contains("hbposev") || setting.SourceDB.VersionName.Contains("商业之星7") || setting.SourceDB.VersionName.Contains("hbposv7"))
            {
                dictionary["t_bd_branch_area"].IsTrans = false;
            }
            // Both branches assign, so t_bd_item_element ends true only when the source matches
            // one of the five substrings and the target contains the inner marker. Every other
            // combination ends false, regardless of the selection pass.
            if ((setting.SourceDB.VersionName.Contains("称心3") || setting.SourceDB.VersionName.Contains("isszmbalv3") || setting.SourceDB.VersionName.Contains("eShop4") || setting.SourceDB.VersionName.Contains("称心8") || setting.SourceDB.VersionName.Contains("isszmbalv8")) && setting.TargetDB.VersionName.Contains("eWeight5"))
            {
                dictionary["t_bd_item_element"].IsTrans = true;
            }
            else
            {
                dictionary["t_bd_item_element"].IsTrans = false;
            }
            // As the last override, this block has the final say on these five tables for the two
            // matching source versions. All five keys are always added above, so each ContainsKey
            // guard passes as the code stands.
            if (setting.SourceDB.VersionName.Contains("佳为") || setting.SourceDB.VersionName.Contains("智百威"))
            {
                if (dictionary.ContainsKey("t_bd_item_combsplit"))
                {
                    dictionary["t_bd_item_combsplit"].IsTrans = false;
                }
                if (dictionary.ContainsKey("t_bd_supcust_item"))
                {
                    dictionary["t_bd_supcust_item"].IsTrans = false;
                }
                if (dictionary.ContainsKey("t_sys_oper_data_grant"))
                {
                    dictionary["t_sys_oper_data_grant"].IsTrans = false;
                }
                if (dictionary.ContainsKey("t_rm_saleman"))
                {
                    dictionary["t_rm_saleman"].IsTrans = false;
                }
                if (dictionary.ContainsKey("t_rm_vip_info_spec_mombaby"))
                {
                    dictionary["t_rm_vip_info_spec_mombaby"].IsTrans = false;
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Resolves SourceName from Name and the source version name alone, in three stages run in
        /// order. First, an if/else-if chain where the first matching branch wins and the final
        /// else copies Name. Next, independent ifs that overwrite the result for two tables. Last,
        /// two blocks that overwrite it again for their own lists of Names.
        /// </summary>
        public void SetSourceName(UserSetting setting)
        {
            // Example: Name t_sys_oper_data_grant with a source version containing any substring
            // in this list gives t_sys_data_grant. The same Name with a source matching none of
            // them falls to the else and keeps t_sys_oper_data_grant.
            if ((setting.SourceDB.VersionName.Contains("便利店8") || setting.SourceDB.VersionName.Contains("storev8") || setting.SourceDB.VersionName.Contains("商业之星7") || setting.SourceDB.VersionName.Contains("hbposv7") || setting.SourceDB.VersionName.Contains("商云8") || setting.SourceDB.VersionName.Contains("hbposv8") || setting.SourceDB.VersionName.Contains("商云X") || setting.SourceDB.VersionName.Contains("hbposv10") || setting.SourceDB.VersionName.Contains("孕婴童3") || setting.SourceDB.VersionName.Contains("issyytv3") || setting.SourceDB.VersionName.Contains("称心3") || setting.SourceDB.VersionName.Contains("isszmbalv3") || setting.SourceDB.VersionName.Contains("领鲜8") || setting.SourceDB.VersionName.Contains("SXPosv8") || setting.SourceDB.VersionName.Contains("商锐") || setting.SourceDB.VersionName.Contains("hbposev") || setting.SourceDB.VersionName.Contains("专卖") || setting.SourceDB.VersionName.Contains("isszmv") || setting.SourceDB.VersionName.Contains("称心8") || setting.SourceDB.VersionName.Contains("isszmbalv8")) && Name == "t_sys_oper_data_grant")
            {
                SourceName = "t_sys_data_grant";
            }
            else if (!setting.SourceDB.VersionName.Contains("eShop4") && !setting.SourceDB.VersionName.Contains("eShop4") && Name == "t_rm_tend_vip_item_info")
            {
                // Reached only when the first branch failed. A source version without the marker
                // maps t_rm_tend_vip_item_info to t_rm_tend_vip_type; one with the marker reaches
                // the else and uses Name.
                SourceName = "t_rm_tend_vip_type";
            }
            else if (!setting.SourceDB.VersionName.Contains("eShop4") && !setting.SourceDB.VersionName.Contains("eShop4") && Name == "t_rm_tend_luggage_info")
            {
                SourceName = "t_rm_saleflow_jc_master";
            }
            else if (setting.SourceDB.VersionName.Contains("爱贝") && Name == "t_rm_cert_cls")
            {
                SourceName = "t_rm_gift_class";
            }
            else if (setting.SourceDB.VersionName.Contains("爱贝") && Name == "t_rm_giftcert_baseinfo")
            {
                SourceName = "t_rm_gift_type";
            }
            else if (setting.SourceDB.VersionName.Contains("爱贝") && Name == "t_vip_certbags_set")
            {
                SourceName = "t_bd_item_info";
            }
            else
            {
                // Default: the source and target tables share a name. Each later stage overwrites
                // this only for specific Names.
                SourceName = Name;
            }
            // Runs whatever the chain chose. The chain never matches t_rm_vip_storedinfo, so here
            // it moves from the default to t_rm_vip_stored_flow.
            if ((setting.SourceDB.VersionName.Contains("孕婴童") || setting.SourceDB.VersionName.Contains("爱贝")) && Name == "t_rm_vip_storedinfo")
            {
                SourceName = "t_rm_vip_stored_flow";
            }
            // Gives the same result the chain already gives t_rm_tend_luggage_info for any source
            // without the marker, so it changes the outcome only for a version name that matches
            // both.
            if ((setting.SourceDB.VersionName.Contains("孕婴童3") || setting.SourceDB.VersionName.Contains("issyytv3")) && Name == "t_rm_tend_luggage_info")
            {
                SourceName = "t_rm_saleflow_jc_master";
            }
            // Names are checked with separate ifs, and t_bd_item_cls, t_bd_branch_info and
            // t_rm_vip_type all map to the same source table, jlqtab. This block overwrites
            // whatever the earlier stages chose.
            if (setting.SourceDB.VersionName.Contains("佳为"))
            {
                if (Name == "t_bd_item_cls")
                {
                    SourceName = "jlqtab";
                }
                if (Name == "t_bd_supcust_info")
                {
                    SourceName = "jbrtab";
                }
                if (Name == "t_bd_item_info")
                {
                    SourceName = "jsptab";
                }
                if (Name == "t_bd_item_barcode")
                {
                    SourceName = "s_sp1";
                }
                if (Name == "t_bd_branch_info")
                {
                    SourceName = "jlqtab";
                }
                if (Name == "t_pc_branch_price")
                {
                    SourceName = "gfdjg";
                }
                if (Name == "t_rm_vip_type")
                {
                    SourceName = "jlqtab";
                }
                if (Name == T_RM_VIP_INFO)
                {
                    SourceName = "jhdjtab";
                }
            }
            // Same pattern for another source version. It runs after the previous block, so a
            // version name containing both substrings ends with this block's mapping for Names
            // that appear in both lists.
            if (setting.SourceDB.VersionName.Contains("智百威"))
            {
                if (Name == "t_bd_item_cls")
                {
                    SourceName = "bi_t_item_cls";
                }
                if (Name == "t_bd_supcust_info")
                {
                    SourceName = "bi_t_supcust_info";
                }
                if (Name == "t_bd_item_info")
                {
                    SourceName = "bi_t_item_info";
                }
                if (Name == "t_bd_item_barcode")
                {
                    SourceName = "bi_t_item_barcode";
                }
                if (Name == "t_bd_branch_info")
                {
                    SourceName = "bi_t_branch_info";
                }
                if (Name == "t_bd_branch_area")
                {
                    SourceName = "bi_t_region_info";
                }
                if (Name == "t_pc_branch_price")
                {
                    SourceName = "bi_t_item_price";
                }
                if (Name == "t_rm_vip_type")
                {
                    SourceName = "pos_t_vip_type";
                }
                if (Name == T_RM_VIP_INFO)
                {
                    SourceName = "pos_t_vip_info";
                }
                if (Name == "t_sys_operator")
                {
                    SourceName = "sa_t_operator_i";
                }
                if (Name == "t_im_branch_stock")
                {
                    SourceName = "ic_t_branch_stock";
                }
            }
        }
    }
}
