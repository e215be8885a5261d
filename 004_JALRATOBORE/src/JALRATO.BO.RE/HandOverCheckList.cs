/*
 * Serves a grid of check items for one handover header, loaded once from the header's line number
 * and cached. SetParameters must set the line number before GetBOListAsync fetches the HOCHK
 * header and exposes its CheckItems, which later calls reuse until InvalidateCache clears them.
 * Row selection callbacks fill _selected and _current, and the two scripted actions read them.
 * "Complete" marks items done and saves the header, while "CorrectiveWO" either starts a
 * corrective work order that also updates the item or opens the order already linked. Grid
 * captions, highlighting and command permissions are supplied here as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.UI;
using Csla;
using Csla.Serialization;
using JALRATO.Interfaces;
using System.Diagnostics.CodeAnalysis;
using JALRATO.Services.UI;
using JALRATO.Helper.Transform;
using System.Threading.Tasks;
using JALRATO.Security;
using JALRATO.Services;
using JALRATO.CORE;

namespace JALRATO.BO.RE
{
    [LanletecCommandAttribute(Desc ="HandOver Check List (RE)",Hide = true)]
    [Serializable()]
    public class HandOverCheckList : BaseQueryBO, ISupportScripts, ISupportDynamicCaption
    {
        /// <summary>
        /// Header line number taken from the "LineNo" parameter. When it is zero or less, no header
        /// is loaded and an empty list is created instead.
        /// </summary>
        private int _handOverLineNo;
        /// <summary>
        /// Loaded header, null until GetBOListAsync runs with a positive line number. Complete and
        /// CreateNewFREPAsync read header fields from it.
        /// </summary>
        private HOCHK _handOver;

        // return PropertyCode to show on Desktop Title
        public string PropertyCode
        {
            get
            {
                if (_handOver == null)
                    return "";
                return this._handOver.PropertyCode;
            }
        }
        
        /// <summary>
        /// Cached item list. Null means the next GetBOListAsync call reloads from the header.
        /// </summary>
        private HOCHIs _list;

        public override async Task<IList> GetBOListAsync()
        {
            if (_list == null)
            {
                // The wait indicator opens only when the cache is empty, and AI.Done below closes
                // it.
                AI.Wait(ResStrConst.LoadingItem("Handover Check List"), "...");

                if (_handOverLineNo > 0)
                {
                    _handOver = await HOCHK.GetHOCHKAsync(_handOverLineNo.ToString());
                    // The list is the header's own CheckItems collection, so changes Complete
                    // makes to these items are saved through _handOver.
                    _list = _handOver.CheckItems;

                    //推送更新PropertyCode 屬性值到Desktop 的Controller
                    OnPropertyChanged("PropertyCode");
                }
                else
                {
                    // With no line number, _handOver stays null, so Complete skips its saving
                    // branch.
                    _list = DataPortal.Create<HOCHIs>();
                }

                AI.Done();
            }
            return _list;
        }

        public override Type ChildrenType => typeof(HOCHI);

        public override Csla.Core.IObservableBindingList ItemsSource
        {
            get
            {
                if (_itemSource == null)
                {
                    _itemSource = new Csla.Core.ObservableBindingList<HOCHI>();
                }
                return _itemSource;
            }
        }

        protected override string APICommand => "pbs_bo_re_HandoverCheckList";
        public override void SetParameters(Dictionary<string, string> pDic)
        {
            // The current value is the default, so a missing "LineNo" keeps the previous number.
            // For example, {"LineNo":"125"} sets 125.
            _handOverLineNo = pDic.GetValueByKey("LineNo", _handOverLineNo.ToString()).ToInteger();
        }

        protected override Dictionary<string, string> GetParams()
        {
            // The API receives the same number under the key "HeaderNo".
            return new Dictionary<string, string>()
            {
                {"HeaderNo", _handOverLineNo.ToString()}
            };
        }
        private List<HOCHI> _selected = new List<HOCHI>();

        private HOCHI _current;

        public override void UpdateSelectedLines(IEnumerable pLines)
        {
            // The list is cleared first, so _selected always mirrors the latest selection rather
            // than growing across calls.
            _selected.Clear();
            foreach (var v in pLines)
            {
                _selected.Add(v as HOCHI);
            }
        }

        public override void UserSelectItem(object pLine)
        {
            _current = pLine as HOCHI;
        }

        public override void InvalidateCache()
        {
            // Nulling _list forces a reload on the next GetBOListAsync. AI.Done closes any wait
            // indicator left open, such as the "Saving" one opened by Complete.
            _list = null;
            _selected.Clear();
            _current = null;
            AI.Done();
        }

        public override string GetTitle()
        {
            return Voca.Translate("HandOver Check List");
        }

        public override string GetDoubleClickCommand()
        {
            return "JALRATO.BO.RE.HOCHI?LineNo=[LineNo]&$Action=View&$NoBO=Y";
        }

        protected override bool? CanExecute(string cmd)
        {
            // "act_" is stripped first, so "act_Complete" and "Complete" are checked alike.
            // MailMerge and Pivot are refused before permissions are consulted.
            cmd = cmd.RegExpReplace("^act_", String.Empty, true);
            if (cmd.MatchesRegExp("MailMerge|Pivot"))
            {
                return false;
            }
            return Permission.CanAccess(typeof(HandOverCheckList).ToString(), cmd);
        }



        private async Task CorrectiveWO()
        {
            // An empty WoNum means no order exists yet and a non-empty one opens the existing
            // order. A null WoNum matches neither branch, so nothing happens.
            if (_current != null && _current.WoNum == "")
            {
                await CreateNewFREPAsync(_current);
            }
            else if (_current != null && _current.WoNum != "")
            {
                await OpenFREPAsync(_current);
            }
        }

        private async Task CreateNewFREPAsync(HOCHI pCheckItem)
        {
            var cmd = new CmdArg("JALRATO.BO.EAM.Commands.CreateCorrectiveWO")
            {
                Action = "Run",
            };
            cmd.Merge("WorkType", Settings.GetSettings().CorrectiveWOType);
            cmd.Merge(JALRATO.Helper.Transform.Convert.Obj2Dictionary(pCheckItem, false));
            cmd.Merge("HandOverLineNo", _handOverLineNo.ToString());
            cmd.Merge("PropertyCode", _handOver.PropertyCode);
            cmd.Merge("ContractNo", _handOver.ContractNo);
            cmd.Merge("EmplCode", _handOver.EmplCode);
            cmd.Merge("CheckListNo", _handOver.CheckListNo);
            // Builds Notes from the item's fields. For example, SortingNo "3", CheckGroup
            // "Kitchen" and CheckItem "Sink" give "3.Kitchen.Sink".
            var notes = string.Concat(pCheckItem.SortingNo, ".", pCheckItem.CheckGroup, ".", pCheckItem.CheckItem);
            cmd.Merge("Notes", notes);


            // The item update is attached as a sub-command of the work-order creation. Its WoNum
            // is the literal "[ReportNo]" token, not a known number.
            var hochicmd = CreateUpdateHOCHICommand(pCheckItem);
            cmd.MySubCmdArgs.Add(hochicmd);
            await RunURLService.RunAsync(cmd);
        }

        private static async Task OpenFREPAsync(HOCHI pCheckItem)
        {
            // Opens the existing report in Amend mode, using the item's WoNum as ReportNo.
            await RunURLService.RunAsync(new CmdArg("JALRATO.BO.EAM.FREP?ReportNo=" + pCheckItem.WoNum)
            {
                Action = "Amend",
            });
        }

        private static CmdArg CreateUpdateHOCHICommand(HOCHI pCheckItem)
        {
            var cmdArg = new CmdArg(typeof(HOCHI).ToString())
            {
                Action = "Update",
            };
            cmdArg.Merge("LineNo", pCheckItem.LineNo);
            cmdArg.Merge("WoNum", "[ReportNo]");
            cmdArg.Merge("CheckingDate", "T");
            cmdArg.Merge("CheckingTime", "N");
            cmdArg.Merge("Status", "Corrective");
           
            return cmdArg;
        }

        private UITasks CorrectiveWO_Imp()
        {
            // Registered under "CorrectiveWO" in GetScriptDictionary. AddCallMethod names the
            // private CorrectiveWO method.
            UITasks u = new UITasks(this);
            u.CaptionKey = "Create Corrective WO";
            u.IconName = "Setup/PageSetup";
            u.AddCallMethod(10, "CorrectiveWO");
            u.RefreshUIWhenActive = true;
            return u;
        }

        /// <summary>
        /// Blanks WoNum on every item of the loaded header and saves only when IsSavable.
        /// Exceptions are logged and not rethrown. _handOver is replaced by the saved result, but
        /// _list keeps the earlier collection until InvalidateCache runs.
        /// </summary>
        public async Task ClearAllCorrectiveWOsAsync()
        {
            try
            {
                if (_handOver != null && _handOver.CheckItems.Count > 0)
                {
                    foreach (var p in _handOver.CheckItems)
                    {
                        p.WoNum = "";
                    }
                    if (_handOver.IsSavable)
                    {
                        var rtn = await _handOver.SaveBOAsync();
                        _handOver = rtn as HOCHK;
                    }
                }
            }
            catch (System.Exception ex)
            {
                TextLogger.Log(ex);
            }
        }

        private UITasks Complete_Imp()
        {
            UITasks u = new UITasks(this);
            u.CaptionKey = "Mark As Complete";
            u.IconName = "F:OK";
            u.AddCallMethod(10, "Complete");
            u.RefreshUIWhenFinish = true;
            return u;
        }

        private async Task Complete()
        {
            if (_selected == null)
            {
                _selected = new List<HOCHI>();
            }
            // With no multi-selection, the focused row is used as a one-item selection.
            if (_selected.Count == 0 && _current != null)
            {
                _selected.Add(_current);
            }

            // Nothing is changed unless a header is loaded and the line number is positive.
            // _selected is still cleared at the end either way.
            if (_handOverLineNo > 0 && _selected != null && _selected.Count > 0 && _handOver != null)
            {
                foreach (var c in _selected)
                {
                    c.ActualDate = "T";
                    c.Status = "Done";
                    c.CheckingDate = "T";
                    c.CheckingTime = "N";
                }
                if (_handOver.IsSavable)
                {
                    AI.Wait(Voca.Translate("Saving"), "...");
                    var m = await _handOver.SaveBOAsync();
                    // The saved result replaces the header. InvalidateCache then drops the cached
                    // list so the next load fetches fresh items, and it also closes the "Saving"
                    // indicator.
                    _handOver = m as HOCHK;
                    InvalidateCache();
                }
            }
            _selected.Clear();
        }

        // Implemented to make BO work easy for group processing
        public override Dictionary<string, UITasks> GetScriptDictionary()
        {
            // Script keys match regardless of case, so "complete" finds the "Complete" task.
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase)
            {
                {"Complete", Complete_Imp() },
                {"CorrectiveWO", CorrectiveWO_Imp() },
            };
        }

        public string GetCaption(string key)
        {
            // Each listed field uses its own key as its caption, WoNum gets a translated label,
            // and any other key gets an empty caption.
            switch (key)
            {
                case "CheckGroup":
                case "CheckItem":
                case "SortingNo":
                case "CheckingDate":
                case "CheckingTime":
                case "CheckingNotes":
                case "Status":
                    return key;
                case "WoNum":
                    return Voca.Translate("Corrective Work-Order");
            }
            return String.Empty;
        }

        public string GetToolTips(string key)
        {
            return string.Empty;
        }

        public bool HighLight(string key)
        {
            // Only the CheckingDate and Status columns are highlighted.
            if (key == "CheckingDate" || key == "Status")
            {
                return true;
            }
            return false;
        }
    }
}
