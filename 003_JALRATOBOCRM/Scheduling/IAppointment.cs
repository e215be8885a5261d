using JALRATO.SmartData;

namespace JALRATO.BO.CRM
{
    /// <summary>An appointment as a time table books it: its date and its time from .. to.</summary>
    public interface IAppointment
    {
        SmartDate AppointmentDate { get; set; }
        SmartTime FromTime { get; set; }
        SmartTime ToTime { get; set; }
    }
}
