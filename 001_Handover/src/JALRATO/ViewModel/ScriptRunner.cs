/*
 * Runs a UI script as a chain of tasks against a command router. It starts at the entry task,
 * gives each task the router's binding context, runs it, and then asks the script for the next
 * task by number. Each task's URL command is filled from the caller's parameters and the current
 * layout code. It is then dispatched by task type to a method call, a URL run or a router action.
 * An error in one task is logged and shown without stopping the chain. The exception is
 * ExitScriptException, which ends the whole script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Services;
using JALRATO.Security;
using JALRATO.Services.Storage;
using JALRATO.Services.UI;
using JALRATO.Helper.Exceptions;
using JALRATO.BO.SQLBuilder;
using JALRATO.BO.PS;
using JALRATO.Helper.Extension;
using JALRATO.UI;

namespace JALRATO.ViewModel
{
    public static class ScriptRunner
    {
        public static async Task RunTasksAsync(ICommandRouter part, UITasks script, Dictionary<string, string> para = null)
        {
            var theTask = script.GetEntryTask();
            // Optional refresh hooks bracket the run: one before the first task and one after the
            // loop ends.
            if (script.RefreshUIWhenActive)
            {
                await part.ForceRefreshWhenActive();
            }
            // Numbers of tasks already run. A repeated number means the chain has looped back; for
            // example 1→2→1 stops before task 1 runs a second time.
            List<int> TaskPassed = new List<int>();
            while (theTask != null)
            {
                if (theTask.TaskNo == 0) break;
                if (TaskPassed.Contains(theTask.TaskNo)) break; // endless loop
                // The cast expects the router to be a Xamarin.Forms VisualElement; its current
                // BindingContext becomes the task's context object.
                theTask._contextObject = (part as Xamarin.Forms.VisualElement).BindingContext;
                await ScriptRunner.RunOneTaskAsync(part, theTask, para);
                TaskPassed.Add(theTask.TaskNo);
                theTask = script.GetNextTaskOf(theTask.TaskNo);
            }
            if (script.RefreshUIWhenFinish)
            {
                await part.RefreshAfterRunCmd();
            }
        }

        private static async Task RunOneTaskAsync(ICommandRouter pCmdRouter, UITask pTask, Dictionary<string, string> para)
        {
            try
            {
                if (pCmdRouter == null) return;
                TextLogger.Debug("Running task {0}({1})-{2}", pTask.TaskNo, pTask.TskType(), pTask.URLCommand);
                TextLogger.Debug("with parameters: {0}", para.ToParametersString(false));
                string theUrl = pTask.URLCommand.DecorateWithDictionary(para);
                // if layout is specified at caller, then layout at callee is replaced.
                if (string.IsNullOrEmpty(Ctx.EditingFormCode))
                {
                    // With no editing form code, the layout placeholder is removed along with its
                    // slash, so "a/{layout}/b" becomes "a/b". With code F1 it becomes "a/F1/b".
                    // The "#layout#" form is treated the same way.
                    theUrl = theUrl.Replace("/{layout}", string.Empty);
                    theUrl = theUrl.Replace("/#layout#", string.Empty);
                }
                else
                {
                    theUrl = theUrl.Replace("/{layout}", "/" + Ctx.EditingFormCode);
                    theUrl = theUrl.Replace("/#layout#", "/" + Ctx.EditingFormCode);
                }
                CmdArg oTask = new CmdArg(theUrl);
                switch (pTask.TskType())
                {
                    case TaskType.SrvMethod:
                    case TaskType.DBMethod:
                        // Both method types go through the task's RunMethodAsync, using a
                        // callmethod command whose $id is the first shortcut segment of the
                        // decorated URL.
                        await pTask.RunMethodAsync(new CmdArg("callmethod?$id=" + oTask.GetShortCutSegment(0)));
                        break;
                    case TaskType.RunURL:
                        await RunURLService.RunAsync(oTask);
                        TextLogger.Debug("Running URL: {0}", pTask.URLCommand);
                        break;
                    case TaskType.Amend:
                        await pCmdRouter.LaunchActionAsync("Amend");
                        break;
                    case TaskType.Close:
                        await pCmdRouter.LaunchActionAsync("Close");
                        break;
                    case TaskType.ActiveControl:
                        // ActiveControl only shows an alert: the command's default parameter,
                        // filled from the parameters.
                        AlertService.Alert(oTask.GetDefaultParameter().
                            DecorateWithDictionary(para));
                        break;
                    case TaskType.NewRecord:
                    case TaskType.EditRecord:
                    // These types, and any other value, do nothing.
                    case TaskType.Undefined:
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // ExitScriptException passes up so RunTasksAsync stops. Any other exception is
                // logged and shown, and the loop goes on to the next task.
                if (e is ExitScriptException)
                    throw;
                TextLogger.Log(e);
                AlertService.ShowError(e);
            }
            finally
            {
                // Runs after every task, whether it succeeded, failed or returned early because
                // the router was null.
                WaitingService.Done();
            }
        }

    }
}
