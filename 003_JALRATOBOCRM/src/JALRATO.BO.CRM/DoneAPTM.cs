/*
 * Marks one appointment as Done, either as a runnable command driven by the LineNo argument or
 * through the static MarkAPTMAsDoneAsync helper. Both skip appointments already in "Done" status.
 * Otherwise they set the status, prepend a timestamped, translated "Done" line to Notes and save.
 * Only RunAsync reports results through args and toasts.
 */
using JALRATO.Helper;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using System;
using System.Threading.Tasks;

namespace JALRATO.BO.CRM
{
  /*
  JALRATO:CONSOLE JALRATO.BO.CRM.DoneAPTM

  &LineNo = Appointment No..... Attached as Argument
  Set the appointment status to Done.
   */
  public class DoneAPTM : IRunable
  {
    String Notes
    {
      get
      {
        return Voca.Translate("Ask the user to enter comments if needed. Then mark the appointment as Done.", c: "");
      }
    }
    public async Task RunAsync(JALRATO.CmdArg args)
    {
      // No comment is asked for here, and LineNo defaults to "0".
      String theAppointmentId = args.GetValueByKey("LineNo", "0");

      if (await JALRATO.BO.CRM.APTM.ExistsAsync(theAppointmentId))
      {
          var lAppointment = await JALRATO.BO.CRM.APTM.GetAPTMAsync(theAppointmentId);
          // The match is exact and case-sensitive. An appointment already Done yields 900. ERROR
          // and a toast instead of a second note.
          if (!lAppointment.Status.Equals("Done"))
          {
            lAppointment.Status = "Done";
            // The note text is the translated word "Done", placed before the existing notes so the
            // newest entry comes first.
            lAppointment.Notes = String.Format("{0}: {1}{2}", DateTime.Now, "Done".Translate(), Environment.NewLine) + lAppointment.Notes;
            lAppointment = await lAppointment.SaveBOAsync() as JALRATO.BO.CRM.APTM;
            args.SetOutput(lAppointment);
            String lMessage = String.Format("Appointment# {0} has been marked as Done".Translate(), theAppointmentId);
            args.AlertText = lMessage;
            args.APIReturnCode = "100. OK";
          }
          else
          {
            String lMessage = String.Format("Appointment# {0} already completed".Translate(), theAppointmentId);
            args.AlertText = lMessage;
            args.APIReturnCode = "900. ERROR";
            AlertService.Toast(lMessage);
          }
      }
      else
      {
        String lMessage = String.Format("Appointment# {0} does not exists".Translate(), args.GetValueByKey("LineNo", "0"));
        args.AlertText = lMessage;
        args.APIReturnCode = "201. NOT_EXISTS";
        AlertService.Toast(lMessage);
      }
    }

    /// <summary>
    /// Variant that reports nothing: a missing or already Done appointment is left unchanged, and
    /// the saved result is neither returned nor passed to any output.
    /// </summary>
    public static async Task MarkAPTMAsDoneAsync(string theAppointmentId)
    {
      if (await JALRATO.BO.CRM.APTM.ExistsAsync(theAppointmentId))
      {
        var lAppointment = await JALRATO.BO.CRM.APTM.GetAPTMAsync(theAppointmentId);
        if (!lAppointment.Status.Equals("Done"))
        {
          lAppointment.Status = "Done";
          lAppointment.Notes = String.Format("{0}: {1}{2}", DateTime.Now, "Done".Translate(), Environment.NewLine) + lAppointment.Notes;
          lAppointment = await lAppointment.SaveBOAsync() as JALRATO.BO.CRM.APTM;
        }
      }
    }
  }
}
