/*
 * A Xamarin.Forms page that shows a handover's check items in a grouped list view and turns button
 * taps into commands. The constructor builds a new view model from the caller's "LineNo" and
 * "AppointmentNo" keys and makes it the binding context. OnAppearing loads the checklist once, and
 * reloads later only when a refresh has been flagged. Commands containing "?" act on one check
 * item, while the others ("back", "submit") act on the page. Submit counts open items, sets the
 * unit status, swaps this page for a follow-up page and logs the submit.
 */
using Csla;
using Handover.Helpers.Converter;
using Handover.Interfaces;
using Handover.Localization;
using Handover.Model;
using JALRATO;
using JALRATO.BO.RE;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Handover.Functions
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class CheckList : ContentPage, ICommandRouter, IPage, IHasActivityIndicator
   {
      private CmdArg _arg;
      /// <summary>
      /// Cleared in OnAppearing's finally block, so a first load that throws is not retried on the
      /// next appearance.
      /// </summary>
      private bool _firstLoad = true;

      /// <summary>
      /// Set by ForceRefreshWhenActive and consumed on the next OnAppearing.
      /// </summary>
      private bool _refresh;
      /// <summary>
      /// Holds the check item last matched by an item-level command.
      /// </summary>
      private HandOverVM.CheckItem _current;
      public CheckList(CmdArg arg)
      {

         InitializeComponent();

         _arg = arg; // caller

         // Keys missing from the argument default to "0".
         var m = DataPortal.Create<HandOverVM>();
         m.IsPerformedByBuyer = true;

         m.HandOverNo = arg.GetValueByKey("LineNo", "0");
         m.AppointmentNo = arg.GetValueByKey("AppointmentNo", "0");
         BindingContext = m;
      }

      /// <summary>
      /// Evaluates to null if BindingContext is replaced by anything other than a HandOverVM.
      /// </summary>
      HandOverVM model => BindingContext as HandOverVM;

      ActivityIndicatorModel IHasActivityIndicator.AI => model.AI;
      string IPage.CallerPageId { get; set; }

      /// <summary>
      /// Runs as async void, so every failure is caught here. The finally block stops the activity
      /// indicator and clears both flags even when loading fails.
      /// </summary>
      protected async override void OnAppearing()
      {
         try
         {

            if (_firstLoad)
            {
               // Create / Refresh

               model.AI.Wait("CheckList".LoadingItem(), model.HandOverNo);

               // The checklist is loaded before the parts, and both are awaited in this order.
               await model.GetCheckListAsync();

               await this.LoadingPartsAsync();

            }

            if (_refresh)
            {
               await model.ReLoadAsync();
            }
            // Translation is started but not awaited.
            this.TranslateAsync().TaskFireAndForget();
         }
         catch (Exception ex)
         {
            AlertService.ShowError(ex);
         }
         finally
         {
            _refresh = false;
            _firstLoad = false;


            model.AI.Done();
            base.OnAppearing();
         }

      }


      /// <summary>
      /// An ImageButton with a CommandParameter sends that parameter. Any other View sends its
      /// AutomationId as the command string.
      /// </summary>
      private void Button_Clicked(object sender, EventArgs e)
      {
         if (sender is ImageButton btn && btn.CommandParameter != null)
         {
            LaunchActionAsync(btn.CommandParameter.ToString()).TaskFireAndForget();
         }
         else if (sender is View view)
         {
            LaunchActionAsync(view.AutomationId).TaskFireAndForget();
         }
      }


      /// <summary>
      /// Toggles the first list group whose key, as a string, equals the tapped view's
      /// AutomationId. Failures are only logged.
      /// </summary>
      private void GroupHeader_Tapped(object sender, EventArgs e)
      {
         if (sender is View view)
         {
            try
            {
               var key = view.AutomationId;

               var groups = CheckItems.DataSource.Groups;

               foreach (var grp in groups)
               {
                  if (grp.Key?.ToString() == key)
                  {
                     if (grp.IsExpand)
                     {
                        CheckItems.CollapseGroup(grp);
                     }
                     else
                     {
                        CheckItems.ExpandGroup(grp);
                     }
                     break;
                  }
               }
            }
            catch (Exception ex)
            {
               TextLogger.Log(ex);
            }
         }
      }

      /// <summary>
      /// Only sets the flag, so the reload waits until the page appears again.
      /// </summary>
      Task ICommandRouter.ForceRefreshWhenActive()
      {
         _refresh = true;
         return Task.CompletedTask;
      }
      async Task ICommandRouter.RefreshAfterRunCmd()
      {
         // Run from Other Action
         await model.ReLoadAsync();
      }
      /// <summary>
      /// If no LineNo matches, _current keeps any item matched by an earlier command.
      /// </summary>
      public async Task LaunchActionAsync(string Cmd)
      {
         try
         {
            if (Cmd.Contains("?"))
            {
               // CheckItem level task

               var arg = new CmdArg(Cmd);

               var lineNo = arg.GetValueByKey("LineNo", "");

               if (!string.IsNullOrEmpty(lineNo))
               {
                  foreach (HandOverVM.CheckItem item in model.CheckItems)
                  {
                     if (item.LineNo == lineNo)
                     {
                        _current = item;
                        break;
                     }
                  }
               }

               if (_current != null)
               {
                  if (arg.ShortCut == "UnComplete")
                  {

                     // GuardStatus throws before the indicator is shown when the checklist is not
                     // editable.
                     GuardStatus();
                     model.AI.Wait("Mark as in-complete".Translate(), "No " + _current.LineNo);

                     await _current.MarkAsUnCompletedAsync();
                  }
                  else if (arg.ShortCut == "Complete")
                  {

                     GuardStatus();
                     model.AI.Wait("Mark as complete".Translate(), "No " + _current.LineNo);

                     await _current.MarkAsCompletedAsync();
                  }
                  else if (arg.ShortCut == "CorrectiveWO")
                  {

                     // Corrective work orders skip GuardStatus and instead pass CanSubmitPhase2 to
                     // the item.
                     await _current.CorrectiveWOAsync(false, model.CanSubmitPhase2);

                  }

               }


            }
            else
            {
               // Lowercased, so "Submit" and "SUBMIT" both reach the submit case.
               Cmd = Cmd.ToLower();

               switch (Cmd)
               {

                  case ("back"):
                     MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", Id.ToString());
                     break;

                  case ("submit"):
                     {
                        GuardStatus();
                        // An open item with a corrective work order is not counted as unchecked
                        // but is collected separately. For example, with one checked item, one
                        // open item with a work order and one open item without, _unChecked is 1,
                        // so only the alert is shown.
                        var _unChecked = 0;
                        var _hasWOCounter = new List<HandOverVM.CheckItem>();
                        foreach (HandOverVM.CheckItem item in model.CheckItems)
                        {
                           if (!item.Checked && !item.HasCorrectiveWO)
                           {
                              _unChecked++;
                           }

                           if (item.HasCorrectiveWO && !item.Checked)
                           {
                              _hasWOCounter.Add(item);
                           }
                        }

                        if (_unChecked > 0)
                        {
                           AlertService.Alert("There are {0} unchecked item(s)".Translate(), _unChecked);
                        }
                        else if (model.Prop != null)
                        {
                           // The caller is asked to refresh before the unit status is saved.
                           RefreshCallerWhenActive();
                           model.AI.Wait("Update Status".Translate(), model.PropertyCode);
                           var unit = model.Prop;

                           // Any open item with a work order selects the defect path and
                           // DefectRound2; otherwise the unit is completed and DoneRound2 follows.
                           if (_hasWOCounter.Count > 0)
                           {
                              await UpdatePROStatusWithCorrectiveWO(unit);
                              NavigateToInsertedPage(new DefectRound2());
                           }
                           else
                           {
                              await UpdatePROStatusOnComplete(unit);
                              model.ClearAllCorrectiveWOsAsync().TaskFireAndForget();
                              NavigateToInsertedPage(new DoneRound2());
                           }


                           // Runs after the page swap has already been requested.
                           await model.MarkRelatedAppointmentAsDoneAsync();
                        }
                        // Logging runs on every submit that passes GuardStatus, including the
                        // unchecked-items alert and a null Prop.
                        HandOverStatus.ExecuteLoggingAsync("HOSubmitC2", model.Handover).TaskFireAndForget();

                        break;
                     }

               }


            }

         }
         catch (Exception ex)
         {
            // Exceptions of this type appear as a toast with their message, and all others as an
            // error dialog. The finally block still runs after the return.
            if (ex is LanletecException)
            {
               AlertService.Toast(ex.Message);
               return;
            }
            AlertService.ShowError(ex);
         }
         finally
         {
            model.AI.Done();

         }

         return;



      }

      private void RefreshCallerWhenActive()
      {
         // Routes a "Refresh" action to the page whose id was stored in CallerPageId.
         var cmdArg = new CmdArg("RefreshCaller") { _bo = (this as IPage).CallerPageId, Action = "Refresh" };
         MessagingCenter.Send<ICommandRouter, CmdArg>(this, "RouteCommand", cmdArg);
      }

      /// <summary>
      /// A unit in "S1" moves to "R2", and any other status becomes "CL". It is saved only when
      /// IsSavable is true.
      /// </summary>
      internal static async Task UpdatePROStatusOnComplete(PRO unit)
      {
         if (unit.Status == "S1")
         {
            unit.Status = "R2";

            if (unit.IsSavable)
            {
               await unit.SaveBOAsync();
            }
         }
         else
         {
            unit.Status = "CL";

            if (unit.IsSavable)
            {
               await unit.SaveBOAsync();
            }
         }
      }

      /// <summary>
      /// A unit in "S1" moves to "D1", and any other status becomes "D2". It is saved only when
      /// IsSavable is true.
      /// </summary>
      internal static async Task UpdatePROStatusWithCorrectiveWO(PRO unit)
      {
         if (unit.Status == "S1")
         {
            unit.Status = "D1";

            if (unit.IsSavable)
            {
               await unit.SaveBOAsync();
            }
         }
         else
         {
            unit.Status = "D2";

            if (unit.IsSavable)
            {
               await unit.SaveBOAsync();
            }
         }
      }

      private void NavigateToInsertedPage(ContentPage newPage2)
      {
         NavigationPage.SetHasNavigationBar(newPage2, false);
         // Inserting the new page beneath this one and then closing this page leaves the new page
         // on top, without a back step to the checklist.
         Navigation.InsertPageBefore(newPage2, this);
         MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", Id.ToString());

      }

      /// <summary>
      /// Does nothing when there is no model. Otherwise it stops the current action with a
      /// business-rule exception when CanSubmitPhase2 is false.
      /// </summary>
      private void GuardStatus()
      {
         if (model != null)
         {
            if (!model.CanSubmitPhase2)
            {
               ExceptionThower.BusinessRuleStop("This Checklist is not editable now".Translate());
            }
         }
      }
   }
}
