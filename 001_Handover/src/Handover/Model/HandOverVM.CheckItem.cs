/*
 * Holds one check-list line of a hand-over, copied from a HOCHI record and kept linked to that
 * record and its HOCHK header so that later actions can write status changes back. GetFromHOCHI
 * builds a new item and UpdateFrom refreshes an existing one with the same mapping, and
 * CreateNewFREPAsync reads both links they set. MarkAsCompletedAsync and MarkAsUnCompletedAsync
 * change a status stored on the record and mirror it in Checked or InternalChecked, chosen by
 * IsPerformedByBuyer. CorrectiveWOAsync either runs the CreateCorrectiveWO command or opens an
 * existing FREP, in both cases through RunURLService with a HOCHI "Update" sub-command attached.
 */
using System;
using System.Threading.Tasks;
using Csla;
using JALRATO;
using JALRATO.BO.RE;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Services.UI;

namespace Handover.Model
{
    public partial class HandOverVM 
    {
        [Serializable]
        public class CheckItem : BusinessBase<CheckItem>
        {
            #region Properties

            public static readonly PropertyInfo<string> LineNoProperty = RegisterProperty<string>(c => c.LineNo);

            public string LineNo
            {
                get { return GetProperty(LineNoProperty); }
                set => SetProperty(LineNoProperty, value);
            }

            /// <summary>
            /// The registered property is CheckGroup even though the field is GroupNameProperty, so
            /// anything that looks the property up by name must use CheckGroup.
            /// </summary>
            public static readonly PropertyInfo<string> GroupNameProperty = RegisterProperty<string>(c => c.CheckGroup);
            public string CheckGroup
            {
                get => GetProperty(GroupNameProperty);
                set => SetProperty(GroupNameProperty, value);
            }

            public static readonly PropertyInfo<string> ItemNameProperty = RegisterProperty<string>(c => c.ItemName);
            public string ItemName
            {
                get => GetProperty(ItemNameProperty);
                set => SetProperty(ItemNameProperty, value);
            }

            /// <summary>
            /// InternalChecked mirrors HOCHI.InternalStatus and Checked mirrors HOCHI.Status; each
            /// is true only when that text is exactly "Done".
            /// </summary>
            public static readonly PropertyInfo<bool> InternalCheckedProperty = RegisterProperty<bool>(c => c.InternalChecked);
            public bool InternalChecked
            {
                get => GetProperty(InternalCheckedProperty);
                set => SetProperty(InternalCheckedProperty, value);
            }

            public static readonly PropertyInfo<bool> CheckedProperty = RegisterProperty<bool>(c => c.Checked);
            public bool Checked 
            { 
                get => GetProperty(CheckedProperty);
                set => SetProperty(CheckedProperty, value);
            }

            public static readonly PropertyInfo<bool> HasCorrectiveWOProperty = RegisterProperty<bool>(c => c.HasCorrectiveWO);
            public bool HasCorrectiveWO
            {
                get => GetProperty(HasCorrectiveWOProperty);
                set => SetProperty(HasCorrectiveWOProperty, value);
            }

            public static readonly PropertyInfo<bool> IsInternalWOProperty = RegisterProperty<bool>(c => c.IsInternalWO);
            public bool IsInternalWO
            {
                get => GetProperty(IsInternalWOProperty);
                set => SetProperty(IsInternalWOProperty, value);
            }

            public static readonly PropertyInfo<string> WoNumProperty = RegisterProperty<string>(c => c.WoNum);
            public string WoNum
            {
                get => GetProperty(WoNumProperty);
                set => SetProperty(WoNumProperty, value);
            }

            public static readonly PropertyInfo<bool> IsPerformedByBuyerProperty = RegisterProperty<bool>(c => c.IsPerformedByBuyer);
            public bool IsPerformedByBuyer
            {
                get => GetProperty(IsPerformedByBuyerProperty);
                set
                {
                    // IsChecked has no backing field and depends on this flag, so its change
                    // notice is raised here by hand. Setting Checked or InternalChecked raises
                    // none for it, which is why the loaders and status methods call
                    // OnPropertyChanged for IsChecked themselves.
                    SetProperty(IsPerformedByBuyerProperty, value);
                    OnPropertyChanged("IsChecked");
                }
            }

            public bool IsChecked
            {
                // Example: a record with Status "Done" and InternalStatus "" gives true for a
                // buyer-performed item and false for any other item.
                get { return IsPerformedByBuyer ? Checked : InternalChecked; }
            }
            #endregion

            #region Methods

            /// <summary>
            /// The empty handler lets DataPortal.Create&lt;CheckItem&gt;() run locally with default
            /// values; the loaders fill the fields afterwards.
            /// </summary>
            [RunLocal, Create]
            void Create()
            {
            }

            #endregion

            #region Data Access

            #region Get

            /// <summary>
            /// HasCorrectiveWO is derived, not read: a null or empty WoNum gives false.
            /// IsPerformedByBuyer is not set, so it stays false and IsChecked follows
            /// InternalChecked until a caller sets it.
            /// </summary>
            internal static CheckItem GetFromHOCHI(HOCHI item, HOCHK ho)
            {
                var theCheckItem = DataPortal.Create<CheckItem>();
                theCheckItem.LineNo = item.LineNo;
                theCheckItem.CheckGroup = item.CheckGroup;
                theCheckItem.ItemName = item.CheckItem;
                theCheckItem.WoNum = item.WoNum;
                theCheckItem.Checked = item.Status == "Done";
                theCheckItem.InternalChecked = item.InternalStatus == "Done";
                theCheckItem.HasCorrectiveWO = !string.IsNullOrEmpty(item.WoNum);
                theCheckItem.IsInternalWO = item.IsInternalWo;
                theCheckItem._hochi = item;
                theCheckItem._handOver = ho;
                theCheckItem.OnPropertyChanged(nameof(CheckItem.IsChecked));
                return theCheckItem;
            }

            /// <summary>
            /// Same mapping as GetFromHOCHI applied to an existing instance, so anything bound to
            /// it stays attached; IsPerformedByBuyer keeps its current value.
            /// </summary>
            internal void UpdateFrom(HOCHI item, HOCHK ho)
            {
                this.LineNo = item.LineNo;
                this.CheckGroup = item.CheckGroup;
                this.ItemName = item.CheckItem;
                this.WoNum = item.WoNum;
                this.Checked = item.Status == "Done";
                this.InternalChecked = item.InternalStatus == "Done";
                this.HasCorrectiveWO = !string.IsNullOrEmpty(item.WoNum);
                this.IsInternalWO = item.IsInternalWo;
                this._hochi = item;
                this._handOver = ho;
                this.OnPropertyChanged(nameof(CheckItem.IsChecked));
            }
            #endregion

            internal async Task MarkAsCompletedAsync()
            {
                // The record is reloaded by LineNo instead of using the cached _hochi, so the save
                // works on current data; the cached link is not replaced by this copy.
                HOCHI theHOCHI = await HOCHI.GetHOCHIAsync(LineNo);

                if (IsPerformedByBuyer)
                {
                    await theHOCHI.ResetStatusAsync("Done");
                    this.Checked = true;
                } else
                {
                    await theHOCHI.ResetInternalStatusAsync("Done");
                    this.InternalChecked = true;
                }
                this.OnPropertyChanged(nameof(CheckItem.IsChecked));

                // These fixed codes are written on every completion and match the ones the update
                // sub-command in CreateUpdateHOCHICommand sends.
                theHOCHI.ActualDate = "T";
                theHOCHI.CheckingDate = "T";
                theHOCHI.CheckingTime = "N";

                // The save only runs when the object reports IsSavable, so an unchanged or invalid
                // record is not sent.
                if (theHOCHI.IsSavable)
                {
                    var theResult = await theHOCHI.SaveBOAsync();
                    theHOCHI = theResult as HOCHI;
                }
            }

            /// <summary>
            /// By case: no WoNum and editable creates a new one with the caller's flag; a WoNum
            /// with an employee caller or a non-internal order opens it (Amend if editable, else
            /// View); a WoNum on an internal order with a non-employee caller creates a new
            /// non-employee one when editable; each remaining non-editable case only shows a toast.
            /// </summary>
            internal async Task CorrectiveWOAsync(bool CalledByEmployee, bool IsEditable)
            {
                if (string.IsNullOrWhiteSpace(WoNum))
                {
                    if (!IsEditable)
                    {
                        AlertService.Toast(Voca.Translate("This Checklist is not editable now"));
                    }
                    else
                        await CreateNewFREPAsync(CalledByEmployee);
                }
                else
                {
                    if (CalledByEmployee || !IsInternalWO)
                    {
                        await OpenFREPAsync(this._hochi, IsEditable);
                    }
                    else
                    {
                        if (IsEditable)
                            await CreateNewFREPAsync(false);
                        else
                        {
                            AlertService.Toast(Voca.Translate("This Checklist is not editable now"));
                        }
                    }
                }
            }

            internal async Task MarkAsUnCompletedAsync()
            {
                // _hochi is loaded on demand because the item may not have come through a loader;
                // once set it stays cached for later calls.
                if (_hochi == null)
                    _hochi = await HOCHI.GetHOCHIAsync(this.LineNo);
                
                // The choice uses the record's WoNum, not this item's WoNum, so an order number
                // saved on the record after the item was loaded still counts.
                if (!string.IsNullOrEmpty(_hochi.WoNum))
                {
                    if (IsPerformedByBuyer)
                    {
                        // A buyer-performed line with an order falls back to "Corrective" on both
                        // statuses, while any other line changes only the internal status.
                        await _hochi.ResetStatusAsync("Corrective");
                        await _hochi.ResetInternalStatusAsync("Corrective");
                        this.Checked = false;
                        this.InternalChecked = false;
                    }
                    else
                    {
                        await _hochi.ResetInternalStatusAsync("Corrective");
                        this.InternalChecked = false;
                    }

                    this.HasCorrectiveWO = true;
                }
                else
                {
                    if (IsPerformedByBuyer)
                    {
                        // With no order the status is cleared to an empty string and the other
                        // status is left as it was.
                        await _hochi.ResetStatusAsync("");
                        this.Checked = false;
                    }
                    else
                    {
                        await _hochi.ResetInternalStatusAsync("");
                        this.InternalChecked = false;
                    }

                    this.HasCorrectiveWO = false;
                }
                this.OnPropertyChanged(nameof(CheckItem.IsChecked));
            }

            /// <summary>
            /// Set by the loaders: _hochi feeds record data to the commands and _handOver feeds
            /// header fields. Neither is null-checked in CreateNewFREPAsync.
            /// </summary>
            private HOCHI _hochi;
            private HOCHK _handOver;

            #region Employee

            /// <summary>
            /// Needs both _hochi and _handOver to be set. The command receives the work type from
            /// settings, every property of the record as name/value pairs, then the header and line
            /// keys.
            /// </summary>
            private async Task CreateNewFREPAsync(bool CalledByEmployee = false)
            {
                CmdArg theCmd = new CmdArg("JALRATO.BO.EAM.Commands.CreateCorrectiveWO") { Action = "Run" };
                theCmd.Merge("WorkType", Settings.GetSettings().CorrectiveWOType, true);
                theCmd.Merge(JALRATO.Helper.Transform.Convert.Obj2Dictionary(_hochi, false), true);

                // Additional parameters that should be passed:
                theCmd.Merge("CalledByEmployee", CalledByEmployee ? "Y" : "N", true);
                theCmd.Merge("HandOverLineNo", _handOver.LineNo, true);
                theCmd.Merge("PropertyCode", _handOver.PropertyCode, true);
                theCmd.Merge("ContractNo", _handOver.ContractNo, true);
                theCmd.Merge("EmplCode", _handOver.EmplCode, true);
                theCmd.Merge("CheckListNo", _handOver.CheckListNo, true);
                theCmd.Merge("LineNo", this.LineNo, true);
                // Example: SortingNo 3, group Kitchen and item Sink give the Notes text
                // 3.Kitchen.Sink.
                string theDescription = _hochi.SortingNo + "." + this.CheckGroup + "." + this.ItemName;
                theCmd.Merge("Notes", theDescription, true);

                // arguments for Subcommand
                var theSubCmd = CreateUpdateHOCHICommand(_hochi, CalledByEmployee);
                // Attaching the sub-command sends the record update along with the create command
                // in the same RunAsync call.
                theCmd.MySubCmdArgs.Add(theSubCmd);
                await RunURLService.RunAsync(theCmd);
            }

            /// <summary>
            /// Builds a FREP address with the record's WoNum as ReportNo. The sub-command gets
            /// CalledByEmployee = !IsPerformedByBuyer, so a buyer line marks both statuses
            /// Corrective and any other line only the internal one.
            /// </summary>
            private async Task OpenFREPAsync(HOCHI pCheckItem, bool IsEditable)
            {
                // FREP task URL
                CmdArg theCmd = new CmdArg(string.Format("{0}?{1}={2}", "JALRATO.BO.EAM.FREP", "ReportNo", pCheckItem?.WoNum))
                    { Action = IsEditable ? "Amend" : "View" };

                // arguments for Subcommand
                var theSubCmd = UpdateStatusHOCHICommand(pCheckItem, !IsPerformedByBuyer);
                theCmd.MySubCmdArgs.Add(theSubCmd);

                await RunURLService.RunAsync(theCmd);
            }
            #endregion

            #region reuseable Methods
            /// <summary>
            /// Update sent with a new order: WoNum is the literal token [ReportNo] rather than a
            /// number, and IsInternalWo is the bool's text, "True" or "False".
            /// </summary>
            private static CmdArg CreateUpdateHOCHICommand(HOCHI pCheckItem, bool CalledByEmployee = false)
            {
                CmdArg SubCmd = new CmdArg(typeof(HOCHI).ToString());
                SubCmd.Action = "Update";

                SubCmd.Merge("LineNo", pCheckItem.LineNo, true);
                SubCmd.Merge("WoNum", "[ReportNo]", true);
                SubCmd.Merge("CheckingDate", "T", true);
                SubCmd.Merge("CheckingTime", "N", true);
                SubCmd.Merge("IsInternalWo", CalledByEmployee.ToString(), true);

                if (CalledByEmployee)
                {
                    SubCmd.Merge("InternalStatus", "Corrective", true);
                } else
                {
                    SubCmd.Merge("Status", "Corrective", true);
                    SubCmd.Merge("InternalStatus", "Corrective", true);
                }

                return SubCmd;
            }

            /// <summary>
            /// Like CreateUpdateHOCHICommand but for an existing order: it leaves WoNum, the date
            /// fields and IsInternalWo alone and only moves the statuses to Corrective.
            /// </summary>
            private static CmdArg UpdateStatusHOCHICommand(HOCHI pCheckItem, bool CalledByEmployee = false)
            {
                CmdArg SubCmd = new CmdArg(typeof(HOCHI).ToString());
                SubCmd.Action = "Update";

                SubCmd.Merge("LineNo", pCheckItem.LineNo, true);

                if (CalledByEmployee)
                {
                    SubCmd.Merge("InternalStatus", "Corrective", true);
                } else
                {
                    SubCmd.Merge("Status", "Corrective", true);
                    SubCmd.Merge("InternalStatus", "Corrective", true);
                }

                return SubCmd;
            }
            #endregion
            #endregion
        }
    }
}
