/*
 * Maintains a single customer group record: a code plus a name, a data access group, a sequence
 * code and a tax-code duplication flag. The static factories build a Criteria and pass it to the
 * CSLA data portal, which calls the private DataPortal_ methods here. Each group is stored as one
 * row in a shared table, keyed by the entity code (DTB), the table code "CUG" and the trimmed
 * code. All other fields are packed into a compressed XML blob. Saving goes through SaveBOAsync,
 * which checks state and duplicates before SaveAsync and then drops the CustomerGroupInfoList
 * cache so lists reread the table.
 */
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.CORE.Context;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Expections;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Services;
using System;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using JALRATO.Interfaces;

namespace JALRATO.BO.CRM
{
    [Serializable]
    [LanletecCommandAttribute(Desc = "Customer Group")]
    [DB(TableName = "pbs_RFMSC/CUG")]
    public class CustomerGroup : EBO<CustomerGroup>, JALRATO.Interfaces.IEditable
    {
        /// <summary>
        /// Table code written with every row; CustomerGroupInfoList also passes it when reading all
        /// groups.
        /// </summary>
        public const string PBS_TB = "CUG";
        /// <summary>
        /// Reads and writes the base EntityCode, so assigning it changes which entity's rows this
        /// object reads and writes.
        /// </summary>
        string DTB
        {
            get { return EntityCode; }
            set { SetEntity(value); }
        }

        /// <summary>
        /// Code is the record key and can only be set inside the class: by the create handler, the
        /// reader or a copy.
        /// </summary>
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        [DataObjectField(true, false)]
        public string Code
        {
            get { return GetProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }


        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        [Rule(Required = true)]
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }


        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        [CellInfo("DA", CellDataType.String, "", default(CtrlType), Tips = "Data Access Group")]
        public string Dag
        {
            get { return GetProperty(DagProperty); }
            set { SetProperty(DagProperty, value); }
        }


        public static readonly PropertyInfo<string> SeqCodeProperty = RegisterProperty<string>(c => c.SeqCode);
        /// <summary>
        /// 新建客户，自动引用的序列号代码
        /// </summary>
        [CellInfo("JALRATO.BO.SEQ", CellDataType.String, "", default(CtrlType), Tips = "Select the Sequence code for new customer")]
        public string SeqCode
        {
            get { return GetProperty(SeqCodeProperty); }
            set { SetProperty(SeqCodeProperty, value); }
        }


        /// <summary>
        /// The backing value is a string: the setter writes "Y" for true and "N" for false, and the
        /// getter turns it back with ToBoolean.
        /// </summary>
        public static readonly PropertyInfo<string> AllowTaxCodeDuplicationProperty = RegisterProperty<string>(c => c.AllowTaxCodeDuplication);
        /// <summary>
        /// 是否允许重复Tax code
        /// </summary>
        [CellInfo(Tips = "Customer of this group will not check the taxcode duplication")]
        public bool AllowTaxCodeDuplication
        {
            get { return GetProperty(AllowTaxCodeDuplicationProperty).ToBoolean(); }
            set { SetProperty(AllowTaxCodeDuplicationProperty, value ? "Y" : "N"); }
        }

        #region Overrides

        /// <summary>
        /// 方便重载例程认证是哪个类型
        /// </summary>
        public override string ToString()
        {
            // Trailing spaces are cut, e.g. "VIP   " gives "VIP"; this trimmed value is what
            // insert writes as KEY_FIELDS.
            return Code.TrimEnd();
        }
        #endregion


        #region Static Factory Methods

        /// <summary>
        /// Refuses a code already present in the current entity, then lets the portal run
        /// DataPortal_Create locally to build an unsaved object.
        /// </summary>
        public static async Task<CustomerGroup> NewCustomerGroupAsync(string pCode)
        {
            if (await ExistsAsync(pCode))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(CustomerGroup).ToString(), pCode));
            }
            return await DataPortal.CreateAsync<CustomerGroup>(new Criteria { DB = GetDTB(), Code = pCode });
        }

        /// <summary>
        /// Loads one group of the current entity; if no row matches, FetchObject reads nothing and
        /// the object keeps its defaults.
        /// </summary>
        public static async Task<CustomerGroup> GetCustomerGroupAsync(string pCode)
        {
            return await DataPortal.FetchAsync<CustomerGroup>(new Criteria { DB = GetDTB(), Code = pCode });
        }

        /// <summary>
        /// Returns the object produced by SaveAsync; callers should keep using that returned object
        /// rather than this instance.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // An unchanged object is stopped here, and below so is one that is not savable, before
            // any database work.
            if (!IsDirty)//对象未修改
            {
                JALRATO.Helper.Exceptions.ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            }

            if (!IsSavable)
            {
                JALRATO.Helper.Exceptions.ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
            }

            // Only new objects are checked for a duplicate code; an existing object overwrites its
            // own row.
            if (IsNew)
            {
                if ( await ExistsAsync(Code))
                {
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
                }
            }
            // Commits any open edit level, since SaveAsync refuses an object that is still being
            // edited.
            ApplyEdit();
            var _b = await SaveAsync();
            //this is not efficient, but is not aim to update a lot of records in memory !
            if (!Ctx.IsBatchSavingMode)
            {
                // Drops the cached list and dictionary so the next read reflects this save; in
                // batch saving mode this step is skipped.
                CustomerGroupInfoList.InvalidateCache();//actually datetimestamp key check is enough
            }
            return _b;
        }

        /// <summary>
        /// Removes the row by entity and code without loading it first, and hands the code back to
        /// the caller.
        /// </summary>
        public static async Task<string> DeleteCustomerGroupAsync(string pCode)
        {
            await DataPortal.DeleteAsync<CustomerGroup>(
                  new Criteria { DB = GetDTB(), Code = pCode });
            return pCode;
        }

        /// <summary>
        /// Null or empty codes count as absent; any other code is looked up in the CUG table of the
        /// current entity.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pCode)
        {
            if (string.IsNullOrEmpty(pCode))
            {
                return false;
            }
            return await RFMSCRepository.KeyDuplicatedAsync(GetDTB(), PBS_TB, pCode);
        }

        /// <summary>
        /// Copies this group under a new code in the current entity; the copy is returned unsaved
        /// and still has to go through SaveBOAsync.
        /// </summary>
        public async Task<CustomerGroup> CopyBOAsync(string pCode)
        {
             if (await ExistsAsync(pCode))
            {
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));
            }

            // Clone gives a deep copy, so edits to the copy leave the source object untouched.
            var _New = this.Clone();
            // Retargets the copy to the current entity, which can differ from the entity the
            // source was loaded from.
            _New.DTB = GetDTB();
            _New.Code = pCode;
            _New.MarkNew(); //因为datetimestamp复制过来时候有改动 这里再置为new
            _New.BusinessRules.CheckRules(); //markdirty 之后再CheckRule，试验过，相当于复制时候按此Code 从DB中获取信息
            _New.ApplyEdit();
            return _New;
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Select criteria
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Criteria carries DB from its base class plus the key code.
            /// </summary>
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
            public string Code
            {
                get { return ReadProperty(CodeProperty); }
                set { LoadProperty(CodeProperty, value); }
            }
            /// <summary>
            /// Trimmed value used as the key in the fetch and delete commands, matching the key
            /// that insert wrote.
            /// </summary>
            public override string ToString()
            {
                return Code.TrimEnd();
            }
        }
        #endregion

        #region Data Access
        /// <summary>
        /// RunLocal keeps creation on the client: no database is touched, only starting values are
        /// set.
        /// </summary>
        [RunLocal]
        private void DataPortal_Create(Criteria criteria)
        {
            // Property checks are bypassed so the assignments do not fire rules one by one; a
            // single CheckRules pass follows.
            using (BypassPropertyChecks)
            {
                SetDefaultValues();//基类中设置默认值
                DTB = criteria.DB;
                Code = criteria.Code;
                Name = string.Empty;
                Dag = string.Empty;
                SeqCode = string.Empty;
                AllowTaxCodeDuplication = false;
            }
            // Runs all rules once on the freshly set values, so the broken-rule state is current
            // before the object is returned.
            BusinessRules.CheckRules();
        }


        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be set before ExecuteFetch, which builds its command from it.
            DTB = criteria.DB;
            using (IDbConnection connection = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(connection, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (IDbCommand command = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
            {
                using (var dataReader = new SafeDataReader(command.ExecuteReader()))
                {
                   FetchObject(dataReader);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Only the first row is read; if there is no row, the object keeps the values it
            // already had.
            if (dr.Read())
            {
                using (BypassPropertyChecks)
                {
                    // The code comes from the key column, not from the XML, although the XML also
                    // holds a Code entry.
                    LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());

                    var _data = dr.GetString("PSM_DATA").TrimEnd();
                    if (!string.IsNullOrWhiteSpace(_data))
                    {
                        try
                        {
                            // PSM_DATA holds compressed XML, which is decompressed and parsed
                            // here; an exception in this block is caught and ignored, leaving any
                            // fields not yet read as they were.
                            var _XML = System.Xml.Linq.XElement.Parse(Compressor.Decompress(_data));
                            Name = _XML.GetString("Name").TrimEnd();
                            Dag = _XML.GetString("Dag").TrimEnd();
                            SeqCode = _XML.GetString("SeqCode").TrimEnd();
                            AllowTaxCodeDuplication = _XML.GetString("AllowTaxCodeDuplication").ToBoolean();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        protected override void DataPortal_Insert()
        {
            using (IDbConnection connection = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(connection);
            }
        }

        /// <summary>
        /// Insert and update share this one insert-or-update command.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn)
        {
            using (IDbCommand command = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                AddInsertParameters(command);
                command.ExecuteNonQuery();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            var _XML = new System.Xml.Linq.XElement("data");
            _XML.AddWithValue("Code", ReadProperty(CodeProperty).TrimEnd());
            _XML.AddWithValue("Name", ReadProperty(NameProperty).TrimEnd());
            _XML.AddWithValue("Dag", ReadProperty(DagProperty).TrimEnd());
            _XML.AddWithValue("SeqCode", ReadProperty(SeqCodeProperty).TrimEnd());
            // Writes the raw stored string ("Y" or "N"), which FetchObject reads back with
            // ToBoolean.
            _XML.AddWithValue("AllowTaxCodeDuplication", ReadProperty(AllowTaxCodeDuplicationProperty).TrimEnd());

            cm.Parameters.AddWithValue("@PBS_DB", DTB);
            cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
            // The key is the trimmed Code from ToString, the same form Criteria uses for fetch and
            // delete.
            cm.Parameters.AddWithValue("@KEY_FIELDS", ToString());
            // The lookup column is always written empty for groups.
            cm.Parameters.AddWithValue("@LOOKUP", string.Empty);
            // The update stamp holds only today's date, converted with ToSunDate.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@PSM_DATA", Compressor.Compress(_XML.ToString()));
        }

        protected override void DataPortal_Update()
        {
            // Update reuses the insert path, because the command behind it handles both insert and
            // update.
            DataPortal_Insert();
        }

        private void DataPortal_Delete(Criteria criteria)
        {
            // Deletes by the criteria's entity and trimmed code, independent of any loaded object.
            using (IDbConnection connection = ConnectionFactory.GetDBConnection(true))
            using (IDbCommand command = connection.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString()))
            {
                command.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
