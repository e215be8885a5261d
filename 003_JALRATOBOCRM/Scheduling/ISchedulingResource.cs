using System.Threading.Tasks;

namespace JALRATO.BO.CRM
{
    /// <summary>A resource appointments are booked with (a hand-over person): its code and its time table on a date.</summary>
    public interface ISchedulingResource
    {
        string ResourceCode { get; }
        TimeTable GetTimeTableAt(string pDate);
        Task<TimeTable> GetTimeTableAtAsync(string pDate);
    }
}
