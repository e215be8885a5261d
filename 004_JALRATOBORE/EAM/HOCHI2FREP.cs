using JALRATO.BO.Rules;

namespace JALRATO.BO.EAM
{
    /// <summary>
    /// The program's transform from a hand-over check item (<see cref="JALRATO.BO.RE.HOCHI"/>) to the failure report of its
    /// corrective work order (<see cref="FREP"/>), that <see cref="Commands.CreateCorrectiveWO"/> applies: what was observed
    /// is the checking notes (else the item's description) and the supervisor the person in charge.
    /// </summary>
    public class HOCHI2FREP : TransformProfile
    {
        public HOCHI2FREP() : base("HOCHI2FREP", "JALRATO.BO.RE.HOCHI", typeof(FREP).ToString())
        {
            Map(nameof(FREP.Observation), "CheckingNotes", "Notes");
            Map(nameof(FREP.Supervisor), "PersonInCharge");
        }
    }
}
