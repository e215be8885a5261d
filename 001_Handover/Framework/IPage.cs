namespace Handover.Interfaces
{
    /// <summary>A page that knows the page it was opened from (to close itself or refresh its caller).</summary>
    public interface IPage
    {
        string CallerPageId { get; set; }
    }
}
