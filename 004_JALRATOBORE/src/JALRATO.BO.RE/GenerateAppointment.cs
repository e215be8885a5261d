/*
 * Turns selected handover checklist records into planned appointments and either saves them in the
 * background or passes them to the appointment screen for planning. RunAsync takes the records
 * from the command argument, or loads them from its dictionary, and hands them to
 * CreateAppointmentsAsync. That method skips records with status "Done" and calls
 * CreateAppointmentAsync for each remaining one. CreateAppointmentAsync searches up to 31 days for
 * the first free time slot of a usable handover person that fits the estimated duration.
 */
using JALRATO.BO.CRM;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using JALRATO.SmartData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JALRATO.BO.RE {
    [Serializable()]
    [LanletecCommand(Desc = "Generate Appointment for HandOver (RE)", Hide = true)]
    public class GenerateAppointment : IRunable {
        public string Notes {
            get { return Voca.Translate("Create Appointments from selected HandOver List"); }
        }

        public async Task RunAsync(CmdArg args) {

            List<APTMInfo> TheList;
            //get from argument
            string theHODefaultPIC = args.GetValueByKey("HandOverPerson", "");

            // The `as` cast gives null when _bo is not a List<HOCHKInfo>, and the records are then
            // loaded from the argument dictionary instead.
            if((args._bo as List<HOCHKInfo>)!=null) {
                TheList = await CreateAppointmentsAsync(args._bo as List<HOCHKInfo>, theHODefaultPIC);
            }
            else {
                TheList = await CreateAppointmentsAsync(HOCHKInfoList.GetInfoList(args.GetDictionary()).ToList(), theHODefaultPIC);
            }

            if (TheList != null && TheList.Count() > 0) {

                // In background mode each planned appointment is created directly, and only the
                // non-null results are counted for the output.
                if (args.GetValueBySystemKey("$background", string.Empty).ToBoolean()) {
                    int theAffect = 0;

                    foreach(APTMInfo aInfo in TheList) {
                        if(await aInfo.CreateAPTMAsync(true) != null) {
                            theAffect++;
                        }
                    }

                    if(theAffect > 0) {
                        //add result.
                        args.SetOutput(theAffect);
                    }
                }
                else {
                    
                    //need to transfer to RAPTM for planning
                    CmdArg theArgs = new CmdArg(typeof(RE.APTM).ToString()) { Action = "TransferIn" };

                    //Copy Subform Layout, if any
                    theArgs.SetSubform(args.GetSubform());

                    // Otherwise the appointments are built with CreateAPTMAsync(false) and passed
                    // through _bo to the TransferIn action of RE.APTM.
                    List<APTM> theEditList = new List<APTM>();

                    foreach(APTMInfo anInfo in TheList) {
                        theEditList.Add(await anInfo.CreateAPTMAsync(false));
                    }

                    theArgs._bo = theEditList;
                    await RunURLService.RunAsync(theArgs);
                }
            }
        }

        /// <summary>
        /// An empty or null list returns an empty result without showing progress.
        /// </summary>
        internal static async Task<List<APTMInfo>> CreateAppointmentsAsync(List<HOCHKInfo> pList, string pHandOverPerson) {

            //refresh all HandOver Person first!
            HandOverPersonInfoList.InvalidateCache();

            List<APTMInfo> ret = new List<APTMInfo>();

            if(pList == null || pList.Count() == 0) {
                return ret;
            }

            // idx also counts the skipped "Done" records, so the progress text shows the position
            // in the full list, e.g. "3/10".
            int idx = 0, total = pList.Count();


            //package w/ HO Person
            foreach(var aHO in pList) {
                idx++;

                //only for not yet done handovers
                if (aHO.Status != "Done") {
                    WaitingService.Wait(ResStrConst.ProcessItem("HandOver") + string.Format("{0}/{1}",idx, total), @"...");

                    APTMInfo newAPTM = await CreateAppointmentAsync(aHO, pHandOverPerson);

                    if (newAPTM != null) {
                        ret.Add(newAPTM);
                    }
                }
            }

            WaitingService.Done();
            //collect all appointment information.
            return ret;
         }

        internal static async Task<APTMInfo> CreateAppointmentAsync(HOCHKInfo pInfo, string pHandOverPerson) {

            if(pInfo == null) {
                return null;
            }

            // The record's own PersonInCharge is combined with pHandOverPerson through Nz.
            string thePerson = pInfo.PersonInCharge.Nz(pHandOverPerson);


            //start from the client preferred date, but not before today
            DateTime startDate = pInfo.GetPreferredDate().Date;
            if (startDate < DateTime.Today) {
                startDate = DateTime.Today;
            }


            //Start To Search 30 maxLoop
            int maxLoop = 30, loopIdx = 0;

            // loopIdx runs from 0 to 30 inclusive, so 31 days are tried; a preferred date three
            // days ago starts at today and ends at today+30.
            while(loopIdx <= maxLoop) {
                DateTime theDate = startDate.AddDays(loopIdx); //create a new Date but will not changing "startDate"
                
                WaitingService.Wait(ResStrConst.SearchItem("Time-slots"), String.Format(Voca.Translate("In date {0}"), new SmartDate(theDate).DateViewFormat()));

                // The list is fetched again for each day, after the cache was invalidated at the
                // start of CreateAppointmentsAsync.
                List<ISchedulingResource> infoList = HandOverPersonInfoList.GetUsableHandOverPersonInfoList(thePerson);
              
                //if we don't have enough HandOver Person....
                if (infoList.Count() == 0) {
                    // With no usable person for this code, the search stops with a business-rule
                    // error and no date is tried.
                    ExceptionThower.BusinessRuleStop(Voca.Translate("HandOver Person with Code '{0}' is not defined yet"), thePerson);
                }

                foreach (var RInfo in infoList) {

                    TimeTable theTimeTable = await RInfo.GetTimeTableAtAsync(theDate.ToSunDate().ToString());

                    //Loop each timeSlot in "Client Preference Date"
                    foreach (var TS in theTimeTable.GetUsableTimeSlots(pInfo.GetEstimatedHandOverTime())) {
                        //if the required duration can be supported?
                        if (TS.Duration >= pInfo.GetEstimatedHandOverTime().TotalMinutes) {
                            string T1 = TS.From, T2 = "{0:HH:mm}".FormatWith(TS.SFrom.Date.AddMinutes(pInfo.GetEstimatedHandOverTime().TotalMinutes));

                            APTMInfo newAPTM = APTMInfo.PlanningAPTMInfo(pInfo, RInfo.ResourceCode, pInfo.PropertyCode, T1, T2);

                            ((IAppointment)newAPTM).AppointmentDate = theDate.ToSunDate();
                            // The day's timetable records the new appointment before the method
                            // returns with the first match.
                            theTimeTable.AddAppointment(newAPTM);

                            return newAPTM;
                        }
                    }


                }

                loopIdx++;
            }


            // A null result means no slot was found in the 31 days, and CreateAppointmentsAsync
            // leaves it out.
            return null;
        }

    }
}
