/*
 * Shows one failure report (FREP) on a Xamarin.Forms page, where it can be edited and photo
 * attachments added or removed. The CmdArg constructor either binds the FREP it is given or binds
 * a placeholder and remembers the report number, and OnAppearing then fetches the real report.
 * Button and list events become text commands that LaunchActionAsync runs. Save persists the
 * report, rebinds the page to the result, runs any linked sub-commands with the saved values, and
 * then asks for the page to be closed. Every method reaches the report through BindingContext, so
 * when OnAppearing or save rebinds, all later steps use the new object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Handover.Interfaces;
using Handover.Localization;
using JALRATO;
using JALRATO.BO.EAM;
using JALRATO.BO.RE;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Csla;
using JALRATO.Helper.Extension;
using JALRATO.Services.Device;

namespace Handover.Functions {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Defect : ContentPage, ICommandRouter, IPage, IHasActivityIndicator {
        string IPage.CallerPageId { get; set; }

        /// <summary>
        /// Defaults to true; the CmdArg constructor turns it off when the action is "View".
        /// </summary>
        public static readonly BindableProperty CanEditProperty = BindableProperty.Create(
            propertyName: nameof(CanEdit),
            returnType: typeof(bool),
            declaringType: typeof(Defect),
            defaultValue: true);

        public bool CanEdit {
            get => (bool) GetValue(CanEditProperty);
            set => SetValue(CanEditProperty, value);
        }

        /// <summary>
        /// Report number used by OnAppearing to fetch the report when no FREP came with the
        /// argument.
        /// </summary>
        private string _ReportNo = "";
        /// <summary>
        /// Set by Button_Clicked; while it is empty, "viewphoto" returns without running anything.
        /// </summary>
        private string _selectPhoto = "";

        public Defect() {
            InitializeComponent();
            BindingContext = DataPortal.Create<FREP>();
        }

        /// <summary>
        /// Stays null with the parameterless constructor, so save then skips the sub-command loop.
        /// </summary>
        private JALRATO.CmdArg _arg;

        public Defect(JALRATO.CmdArg arg) {
            InitializeComponent();
            _arg = arg;
            FREP model = arg._bo as FREP;
            // Without a FREP in the argument, an empty placeholder is bound so bindings have a
            // target until the fetch in OnAppearing.
            if (model == null) {
                // no need to create a new bo (not in creation mode) - just create a place-holder bo keep reportno for later call
                _ReportNo = arg.GetValueByKey("ReportNo");
                model = DataPortal.Create<FREP>();
            }
            else
                _ReportNo = model.ReportNo;

            if (arg.Action == "View") {
                CanEdit = false;
            }
            BindingContext = model;
        }

        /// <summary>
        /// Read on each use, so it follows later BindingContext swaps; it is null if the context is
        /// not a FREP.
        /// </summary>
        private FREP model => BindingContext as FREP;
        ActivityIndicatorModel IHasActivityIndicator.AI => model.AI;


        protected override async void OnAppearing() {
            try {
                // Only a new report with an empty ReportNo starts a fetch; a supplied report with
                // a number is shown as it is.
                if (model.IsNew && model.ReportNo == "") {
                    //first time enter the page, do load
                    model.AI.Wait(ResStrConst.LoadingItem(Voca.Translate("Failure Report")));
                    FREP bo = await FREP.GetFREPAsync(_ReportNo);
                    // Caption is set from the unit info for the report's location before the
                    // report is bound.
                    bo.Caption = PROInfoList.GetPROInfo(bo.Location).GetUnitCaption();
                    BindingContext = bo;
                    // The image download is not awaited, so its errors never reach this catch.
                    TasksExtensions.TaskFireAndForget(bo.DownloadImageFromDBIfNeededAsync());
                }

                TasksExtensions.TaskFireAndForget(DefectPage.TranslateAsync());
                // Set after any fetch so the title shows the loaded report's number.
                Title = Voca.Translate("Defect") + "# " + model.ReportNo;
                pagetitle.Text = Title;
            }
            catch (Exception ex) {
                model.AI.Done();
                AlertService.ShowError(ex);
            }
            finally {
                // Runs whether the load worked or failed.
                base.OnAppearing();
            }
        }

        Task ICommandRouter.ForceRefreshWhenActive() {
            return Task.CompletedTask;
        }

        public async Task LaunchActionAsync(string Cmd) {
            try {                
                // Lowercased so that "Save" and "save" match the same case; unknown commands fall
                // through and only the finally block runs.
                Cmd = Cmd.ToLower();
                switch (Cmd) {                    
                    case "viewphoto":
                        if (string.IsNullOrEmpty(_selectPhoto))
                            return;
                        await RunURLService.RunAsync(new CmdArg(_selectPhoto));
                        return;
                    case "back":
                        MessagingCenter.Send(this as ICommandRouter, "ClosePageAsync", this.Id.ToString());
                        return;
                    case "save":
                        // If IsSavable is false, the broken rules are shown and the page stays
                        // open.
                        if (model.IsSavable) {
                            RefreshCallerWhenActive();
                            //persist bo
                            IEditable bo = await model.SaveBOAsync();
                            //reset bindcontext -> since save trim info from the original bo
                            BindingContext = bo;
                            //Now to handle other sub cmd bo send over e.g QuickClosing send BO over with dict{"CheckItem" as linenumber as key}
                            if (_arg != null) {
                                // For each sub-argument, LineNo is read with "" as the default;
                                // for example "3" becomes 3 and that command runs, while a
                                // missing, empty or zero value is skipped.
                                if (_arg.MySubCmdArgs != null) {
                                    foreach (var subCmdArg in _arg.MySubCmdArgs) {
                                        int ln = subCmdArg.GetValueByKey("LineNo", "").ToInteger();
                                        if (ln > 0) {
                                            //valid ln << do linkedto save
                                            model.AI.Wait(Voca.Translate("Link Failure Report to Check Item"), $"{model.ReportNo}<->Check Item# {ln}");
                                            // The model here is already the saved object, because
                                            // BindingContext was replaced above, so its values are
                                            // merged into the sub-command URL.
                                            await RunURLService.RunAsync(new CmdArg(subCmdArg.ToUrlCommandString(false).DecorateWithDictionary(
                                                JALRATO.Helper.Transform.Convert.Obj2Dictionary(model, false))));
                                        }
                                    }
                                }
                            }

                            // Sent only after every linked sub-command has been awaited.
                            MessagingCenter.Send(this as ICommandRouter, "ClosePageAsync", this.Id.ToString());
                        }
                        else {
                            AlertService.Alert(model.GetBrokenRules().ToString());
                        }

                        return;
                    case "takephoto":
                        await DoTakePhotoAsync();
                        return;
                    case "pickphoto":
                        await DoPickPhotoAsync();
                        return;
                    case "removephoto":
                        await DoRemoveSelectedPhotoAsync();
                        return;
                }
            }
            catch (Exception ex) {
                AlertService.ShowError(ex);
            }
            finally {
                // Calls Done on AI after every command, including those that never called Wait.
                model.AI.Done();
            }
        }

        Task ICommandRouter.RefreshAfterRunCmd() {
            return Task.CompletedTask;
        }

        private void RefreshCallerWhenActive() {
            CmdArg arg = new CmdArg("RefreshCaller");
            // _bo carries the caller page id here, not a business object.
            arg._bo = ((IPage)this).CallerPageId;
            arg.Action = "Refresh";
            //ping caller for refresh
            MessagingCenter.Send(this as ICommandRouter, "RouteCommand", arg);
        }

        private void Button_Clicked(object sender, EventArgs e) {
            ImageButton imgbtn = sender as ImageButton;
            if (imgbtn != null && imgbtn.CommandParameter != null) {
                // A parameter containing a dot, such as "a.jpg", is treated as a photo path to
                // view; any other value is run as a command name.
                if (imgbtn.CommandParameter.ToString().Contains(".")) {
                    _selectPhoto = imgbtn.CommandParameter.ToString();
                    TasksExtensions.TaskFireAndForget(LaunchActionAsync("viewphoto"));
                    return;
                }

                TasksExtensions.TaskFireAndForget(LaunchActionAsync(imgbtn.CommandParameter.ToString()));
                return;
            }

            // Other views send their AutomationId as the command.
            View v = sender as View;
            if (v != null) {
                TasksExtensions.TaskFireAndForget(LaunchActionAsync(v.AutomationId));
            }
        }

        private async Task DoTakePhotoAsync() {
            string imgpath = await MediaService.TakePhotoAsync();
            // Only a non-empty path creates an attachment, which gets the path as Url and DocId
            // "0".
            if (!string.IsNullOrEmpty(imgpath)) {
                FREP.Attachment att = DataPortal.Create<FREP.Attachment>();
                att.Url = imgpath;
                att.DocId = "0";
                model.Attachments.Add(att);
            }
        }

        private async Task DoPickPhotoAsync() {
            string imgpath = await MediaService.PickPhotoAsync();
            // Unlike taking a photo, only null is rejected here, so an empty path would still add
            // an attachment.
            if (imgpath != null) {
                FREP.Attachment att = DataPortal.Create<FREP.Attachment>();
                att.Url = imgpath;
                att.DocId = "0";
                model.Attachments.Add(att);
            }
        }

        private async Task DoRemoveSelectedPhotoAsync() {
            List<FREP.Attachment> tobeRemoved = new List<FREP.Attachment>();
            // The selection is copied first, so the removal works on a fixed list rather than on
            // the live selection.
            foreach (FREP.Attachment a in PhotoLinks.SelectedItems) {
                tobeRemoved.Add(a);
            }

            // With nothing selected, no removal is made.
            if (tobeRemoved.Count > 0) {
                await (BindingContext as FREP).RemoveAttachmentsAsync(tobeRemoved);
            }
        }

        private void SfListView_ItemDoubleTapped(object sender, Syncfusion.ListView.XForms.ItemDoubleTappedEventArgs e) {
            var a = e.ItemData as FREP.Attachment;
            // A double-tapped attachment is opened through RunURLService using its Url.
            if (a != null) {
                TasksExtensions.TaskFireAndForget(RunURLService.RunAsync(new CmdArg(a.Url)));
            }
        }
    }
}
