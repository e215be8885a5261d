/*
 * Extends the failure report with the steps that surround saving and offline use. SaveBOAsync
 * relies on TakeNextReferenceAsync for the number and on AddPhotoIfNeededAsync for photos, in that
 * order, so photos are linked under the final WOR#ReportNo. The photo scripts only add attachments
 * with a URL; uploading, removing and downloading them works on the same Attachments list. The
 * local storage methods reuse ExecuteInsert and ExecuteFetch on an Sqlite connection, and each
 * attachment copies or deletes its own document and link.
 */
using System;
using System.Data;
using System.Linq;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using Csla;
using Csla.Data;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.BO.DM;
using JALRATO.Database;
using JALRATO.Database.Sqlite;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using JALRATO.Helper.Transform;
using JALRATO.Helper.Extension;
using JALRATO.Services.UI;
using System.Collections;
using JALRATO.BO.PDA;
using JALRATO.CORE.Answers;
using JALRATO.UI;
using System.Data.Common;
using JALRATO.Services;
using System.ComponentModel;
using JALRATO.Services.Device;
using JALRATO.BO.RE;
using JALRATO.Services.Storage;
using JALRATO.Query;
using System.IO;

#nullable enable

namespace JALRATO.BO.EAM
{
    public partial class FREP 
    {
        #region ISupportAutoReference

        /// <summary>
        /// A number is only taken for a new report with a work type whose SeqNumbering is set.
        /// </summary>
        async Task ISupportAutoReference.TakeNextReferenceAsync()
        {
            if (IsNew && !string.IsNullOrEmpty(WorkType))
            {
                var wot = WOTInfoList.GetWOTInfo(WorkType, true);
                if (!string.IsNullOrEmpty(wot.SeqNumbering))
                {
                    // An empty number or a placeholder such as "?" or "?NEW" is replaced; a number
                    // the user typed is kept.
                    if (ReportNo == "" || ReportNo.StartsWith("?"))
                    {
                        ReportNo = await SEQ.TakeNumberAsync(wot.SeqNumbering);
                    }
                }
            }
        }

        #endregion

        #region IRequireDataType

        /// <summary>
        /// Returns the work type's subform, or the type itself when the subform is empty. An
        /// unknown type makes the user pick among failure-reporting types.
        /// </summary>
        async Task<string> IRequireDataType.AskForDataTypeAsync(string pType)
        {
            var wot = WOTInfoList.GetWOTInfo(pType, false);
            if (wot != null)
                return Str.Nz(wot.GetSubForm(), pType);

            // Only types flagged IsFailureReporting are offered; the list is non-generic so it can
            // be passed to ValueSelector.
            IList list = ((IEnumerable<WOTInfo>)WOTInfoList.GetInfoList(null)).Where(wt => wt.IsFailureReporting).ToList();
            var selectDT = string.Empty;
            // With no such type the user is told to define one, and pType is returned unchanged.
            if (list.Count == 0)
            {
                await ConfirmService.ConfirmAsync(Voca.Translate("Please define at least one workorder type with function JALRATO.BO.EAM.WOT"));
            }
            else if (list.Count == 1)
            {
                // With exactly one type it is taken without asking.
                foreach (var item in list)
                {
                    selectDT = item.ToString();
                    break;
                }
            }
            else
            {
                selectDT = await ValueSelector.SelectAsync(list, ResStrConst.SelectItemText("Event Type"), "");
            }

            // The choice is mapped to its subform the same way a known pType is.
            if (!string.IsNullOrEmpty(selectDT))
                return Str.Nz(WOTInfoList.GetWOTInfo(selectDT, false).GetSubForm(), selectDT);

            return pType;
        }

        /// <summary>
        /// Names the property holding the chosen type, which must stay in step with the WorkType
        /// property name.
        /// </summary>
        string IRequireDataType.DataTypeFieldName()
        {
            return "WorkType";
        }

        string IRequireDataType.GetSubform()
        {
            return Str.Nz(WOTInfoList.GetWOTInfo(WorkType, true).GetSubForm(), WorkType);
        }

        #endregion

        #region ISupportQueryInfoList

        async Task<IEnumerable> ISupportQueryInfoList.GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return await FREPInfoList.GetInfoListAsync(pFilters);
        }

        #endregion

        /// <summary>
        /// Replaces stored-file keys in attachment URLs with local file paths; URLs that are
        /// already paths stay as they are.
        /// </summary>
        public async Task DownloadImageFromDBIfNeededAsync()
        {
            foreach (var item in Attachments)
            {
                // The pattern matches a dot or a slash. "C:/pics/a.jpg" is therefore skipped,
                // while a bare key with neither character is looked up; an empty result leaves the
                // URL unchanged.
                if (!item.Url.MatchesRegExp("\\.|\\/", true))
                {
                    var localFile = await FileStorageService.GetFileAsync(item.Url, Ctx.EntityInfo.CurrentBECode);
                    if (!string.IsNullOrEmpty(localFile))
                        item.Url = localFile;
                }
            }
        }

        #region ISupportDocumentDataSet

        Task<string> ISupportDocumentDataSet.GetTemplateCodeAsync()
        {
            return RD.GetOneLayoutAsync("EAM_FREP");
        }

        /// <summary>
        /// Builds a dataset with the report as the single row of table FREPInfo and its photo links
        /// as a second table.
        /// </summary>
        async Task<DataSet> ISupportDocumentDataSet.GetDataSetAsync()
        {
            var keyColumn = "ReportNo";
            WaitingService.Wait(ResStrConst.LoadingItem("Failure Report"), "...");
            var master = List2Table.CreateTableFromSingleObject(this, "FREPInfo");
            var ds = new DataSet("FailureReport");
            ds.Tables.Add(master);

            WaitingService.Wait(ResStrConst.LoadingItem("Attachements"), "...");
            // The reference is written out by hand here and must match GetDocLinkRef.
            var photos = await FREPInfoList.BuildDOLInfoTableAsync("WOR#" + ReportNo, null);
            ds.Tables.Add(photos);

            new DataRelation(keyColumn, master.Columns[keyColumn], photos.Columns[keyColumn], true);
            WaitingService.Done();
            return ds;
        }

        #endregion

        #region Child state

        [Browsable(false)]
        public override bool IsValid
        {
            // The report is only valid when every attachment is valid too.
            get { return base.IsValid && Attachments.IsValid; }
        }

        [Browsable(false)]
        public override bool IsDirty
        {
            // Changes to the photo list alone make the report dirty, which lets SaveBOAsync save
            // it.
            get { return base.IsDirty || Attachments.IsDirty; }
        }

        /// <summary>
        /// Csla marks the report old after a save or fetch; the loop carries that state to each
        /// photo so they are not treated as new next time.
        /// </summary>
        protected override void MarkOld()
        {
            base.MarkOld();
            foreach (var item in Attachments)
            {
                item.MarkAsOld();
            }
        }

        #endregion

        #region Photos

        /// <summary>
        /// Moves locally stored photos to the database and links them to this report, then removes
        /// the local copies. Failures are gathered and shown together at the end instead of
        /// stopping the loop.
        /// </summary>
        internal async Task UpLoadDoclinksAsync()
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dic.InsertUpdate("transtype", (this as IDocLink).GetDocType());
            dic.InsertUpdate("reference", (this as IDocLink).GetDocLinkRef());

            var totalFiles = Attachments.Count;
            var idx = 1;
            var failures = new List<string>();
            foreach (var item in Attachments)
            {
                try
                {
                    var doc = await BO.DM.DOC.GetDOCFromLocalStorageAsync(item.DocId);
                    // The local id is kept because item.DocId is overwritten below, while the
                    // local clean-up needs the old value.
                    var localDocId = item.DocId;
                    AI.Wait(ResStrConst.UploadingItem("Photo"), string.Format("{0}/{1}", idx++, totalFiles));
                    await Task.Delay(50);

                    // A Guid URL is a locally stored file: it is copied to the database, and a
                    // copy of the document with the new URL is saved and linked.
                    if (Guid.TryParse(item.Url, out _))
                    {
                        var url = await SQLFileStreamService.CopyFromLocalStorageToDBAsync(item.Url, "");
                        if (!string.IsNullOrEmpty(url))
                        {
                            doc.Url = url;
                            doc = await ((BusinessBase<BO.DM.DOC>)doc.CopyBO("")).SaveAsync();
                            await BO.DM.DOL.CreateLinkAsync(doc, dic);
                            item.DocId = doc.Id;
                        }
                        else
                        {
                            // An empty URL from the copy counts as a failure, and continue skips
                            // the clean-up so the local copy stays for another try.
                            failures.Add(item.Url);
                            continue;
                        }
                    }
                    else
                    {
                        // Any other URL is submitted as a local file, which yields the new
                        // document id.
                        var submitted = await BO.DM.DOC.SubmitOneLocalFileAsync(dic, item.Url, false, false);
                        item.DocId = submitted.Id;
                    }

                    // The local document and its link are removed only after a successful upload.
                    await (doc as ISupportLocalStorage).DeleteInLocalStorageAsync(localDocId);
                    await (await BO.DM.DOL.GetDOLFromLocalStorageAsync(item.LinkId) as ISupportLocalStorage).DeleteInLocalStorageAsync(item.LinkId);
                }
                catch (Exception ex)
                {
                    // The message is recorded and the loop carries on with the next photo.
                    failures.Add(ex.Message);
                    TextLogger.Log(ex);
                }
            }

            if (failures.Count > 0)
                await MemoEditService.GetStringAsync(Voca.Translate("Unsuccessful uploading files:"), string.Join(Environment.NewLine, failures));
        }

        private async Task AddPhotoIfNeededAsync()
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dic.InsertUpdate("transtype", (this as IDocLink).GetDocType());
            dic.InsertUpdate("reference", (this as IDocLink).GetDocLinkRef());

            // The query is lazy and is evaluated twice, once by Count and once by foreach. Setting
            // DocId inside the loop does not change the list, so each pending photo is still
            // visited once.
            var pending = Attachments.Where(row => row.DocId.ToInteger() == 0);
            var totalFiles = pending.Count();
            var idx = 1;
            foreach (var item in pending)
            {
                try
                {
                    AI.Wait(ResStrConst.UploadingItem("Photo"), string.Format("{0}/{1}", idx++, totalFiles));
                    await Task.Delay(20);
                    var doc = await BO.DM.DOC.SubmitOneLocalFileAsync(dic, item.Url, false, false);
                    item.DocId = doc.Id;
                }
                catch (Exception ex)
                {
                    // A failed photo is only logged; its DocId stays 0, so the next save retries
                    // it.
                    TextLogger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Each photo leaves the list and then has its link and document rows deleted in the
        /// report's entity code.
        /// </summary>
        public async Task RemoveAttachmentsAsync(List<Attachment> pList)
        {
            foreach (var item in pList)
            {
                Attachments.Remove(item);
                await item.DeleteLinkAsync(DTB);
            }
        }

        #endregion

        #region ISupportScripts

        /// <summary>
        /// A photo that was taken becomes a new attachment holding only its file URL; it is
        /// uploaded on the next save.
        /// </summary>
        private async Task Photo()
        {
            var file = await MediaService.TakePhotoAsync();
            if (!string.IsNullOrEmpty(file))
                Attachments.AddNew().Url = file;
        }

        /// <summary>
        /// The string "Photo" must match the method name above, since the task refers to it by
        /// name.
        /// </summary>
        private UITasks Photo_Imp()
        {
            var ret = new UITasks(this);
            ret.AddCallMethod(20, "Photo");
            ret.ButtonLocation = ScriptButtonLocation.Default;
            return ret;
        }

        /// <summary>
        /// A null or empty pick adds nothing; each picked file becomes one new attachment.
        /// </summary>
        private async Task PickPhotos()
        {
            var files = await MediaService.PickPhotosAsync();
            if (files != null && files.Count > 0)
            {
                foreach (var file in files)
                {
                    Attachments.AddNew().Url = file;
                }
            }
        }

        private UITasks PickPhotos_Imp()
        {
            var ret = new UITasks(this);
            ret.AddCallMethod(20, "PickPhotos");
            ret.ButtonLocation = ScriptButtonLocation.Default;
            return ret;
        }

        /// <summary>
        /// Script names are matched without regard to case.
        /// </summary>
        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
        {
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase)
            {
                { "Photo", Photo_Imp() },
                { "PickPhotos", PickPhotos_Imp() }
            };
        }

        #endregion

        #region ISupportLocalStorage Members

        /// <summary>
        /// Writes the row to local storage through ExecuteInsert, which also stamps today's date
        /// and the current user, then lets each photo copy its document and link.
        /// </summary>
        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                ExecuteInsert(cn);
            }

            foreach (var item in Attachments)
            {
                await (item as ISupportLocalStorage).CopyToLocalStorageAsync();
            }
        }

        /// <summary>
        /// Runs on a throwaway instance; a separate report is created from the criteria and filled
        /// from the local row.
        /// </summary>
        async Task<ISupportLocalStorage?> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            var criteria = new Criteria { DB = Ctx.EntityInfo.CurrentBECode, ReportNo = pObjectId };
            var ret = DataPortal.Create<FREP>(criteria);
            ret.DTB = Ctx.EntityInfo.CurrentBECode;
            using (var cn = SqliteProvider.GetConnection())
            {
                // If no local row matches, the report keeps its created defaults with ReportNo
                // from pObjectId.
                ret.ExecuteFetch(cn, criteria);
            }

            // A report that already exists is marked old and dirty, so saving updates it;
            // otherwise it is saved as new.
            if (await ExistsAsync(pObjectId))
            {
                ret.MarkOld();
                ret.MarkDirty();
            }
            else
                ret.MarkNew();

            ret.BusinessRules.CheckRules();
            return ret;
        }

        /// <summary>
        /// Photos are removed first, then the report row in the current entity code.
        /// </summary>
        async Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            foreach (var item in Attachments)
            {
                await (item as ISupportLocalStorage).DeleteInLocalStorageAsync(item.DocId);
            }

            var criteria = new Criteria { DB = Ctx.EntityInfo.CurrentBECode, ReportNo = pObjectId };
            using (var cn = SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_EAM_WO" + criteria.DB + " WHERE WO_NUM = '" + criteria.ReportNo?.Replace("'", "''") + "' ";
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads a locally stored report, then fills the required Observation and WorkType with
        /// Str.DNz: Observation from WoNotes and then a fixed sentence, WorkType from "FREP".
        /// </summary>
        public static async Task<FREP> GetFREPFromLocalStorageAsync(string pObjectId)
        {
            var ret = await (DataPortal.Create<FREP>() as ISupportLocalStorage).FetchFromLocalStorageAsync(pObjectId) as FREP;
            ret.Observation = Str.DNz(ret.Observation, ret.WoNotes).Trim();
            ret.Observation = Str.DNz(ret.Observation, "Defects observed in handover session");
            ret.WorkType = Str.DNz(ret.WorkType, "FREP");
            return ret;
        }

        #endregion
    }
}
