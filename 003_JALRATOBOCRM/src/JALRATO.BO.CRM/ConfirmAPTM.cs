/*
 * Confirms one appointment given by LineNo, using the Comment argument or a prompted comment. It
 * requires the appointment to exist, a non-empty comment and a status of "Appointment" or empty.
 * It then sets Status to "Confirmed", prepends a timestamped comment to Notes and saves. It
 * reports through args.AlertText and args.APIReturnCode, with a toast on some failures.
 */
using JALRATO.Helper;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using System;
using System.Threading.Tasks;

namespace JALRATO.BO.CRM
{
  /*
  JALRATO:RUN JALRATO.BO.CRM.ConfirmAPTM

  &LineNo = Appointment No..... Attached as Argument
   */
  public class ConfirmAPTM : IRunable
  {
    String Notes
    {
      get
      {
        return Voca.Translate("Ask the user to enter comments if needed. Then mark the appointment as confirmed. " +
          "If using option &Comment= some user comment... Program will not ask user to comment", c: "");
      }
    }

    public async Task RunAsync(JALRATO.CmdArg args)
    {
      // LineNo defaults to "0" when missing.
      String theAppointmentId = args.GetValueByKey("LineNo", "0");
      String theComment = args.GetValueByKey("Comment", String.Empty);
      if (String.IsNullOrWhiteSpace(theComment))
      {
        // The user is prompted only when no Comment argument was given, and the "$Approved:"
        // marker is stripped from the reply.
        theComment = await MemoEditService.GetStringAsync("Appointment Comment".Translate(), "");
        theComment = theComment.Replace("$Approved:", String.Empty);
      }

      if (await JALRATO.BO.CRM.APTM.ExistsAsync(theAppointmentId))
      {
        if (!String.IsNullOrEmpty(theComment))
        {
          var lAppointment = await JALRATO.BO.CRM.APTM.GetAPTMAsync(theAppointmentId);
          // Any other status, including "Confirmed" or the "Cancel" and "Done" values set by the
          // sibling commands, is rejected with 900. ERROR. The match is exact and case-sensitive.
          if (lAppointment.Status.Equals("Appointment") || String.IsNullOrEmpty(lAppointment.Status))
          {
            lAppointment.Status = "Confirmed";
            // The newest "timestamp: comment" entry is placed ahead of the existing notes.
            lAppointment.Notes = String.Format("{0}: {1}{2}", DateTime.Now, theComment, Environment.NewLine) + lAppointment.Notes;
            // SetOutput receives the object returned by the save, not the pre-save instance.
            lAppointment = await lAppointment.SaveBOAsync() as JALRATO.BO.CRM.APTM;
            args.SetOutput(lAppointment);
            String lMessage = String.Format("Appointment# {0} has been confirmed".Translate(), theAppointmentId);
            args.AlertText = lMessage;
            args.APIReturnCode = "100. OK";
          }
          else
          {
            String lMessage = "You can confirm only appointment with status equal Appointment or empty".Translate();
            args.AlertText = lMessage;
            args.APIReturnCode = "900. ERROR";
            AlertService.Toast(lMessage);
          }
        }
        else
        {
          // An empty comment blocks confirmation and, unlike the status and existence failures,
          // shows no toast.
          String lMessage = "You should enter the comment for the confirmation".Translate();
          args.AlertText = lMessage;
          args.APIReturnCode = "900. ERROR";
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
  }
}
