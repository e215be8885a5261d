/*
 * Holds the running flag, title and detail that a page binds to, and raises PropertyChanged every
 * time a setter runs, even when the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace JALRATO.CORE
{
    /// <summary>What a page shows while it works: running or not, a title and a detail line.</summary>
    [Serializable]
    public class ActivityIndicatorModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The event field is left out of serialization, so the handlers do not travel with the
        /// object, and a deserialized copy starts with no subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isRunning;
        private string _title = string.Empty;
        private string _detail = string.Empty;

        public static ActivityIndicatorModel NewAI() => new ActivityIndicatorModel();

        public bool IsRunning
        {
            get => _isRunning;
            set { _isRunning = value; Changed(nameof(IsRunning)); }
        }

        public string Title
        {
            get => _title;
            set { _title = value; Changed(nameof(Title)); }
        }

        public string Detail
        {
            get => _detail;
            set { _detail = value; Changed(nameof(Detail)); }
        }

        /// <summary>
        /// The text is set before the flag, so the indicator appears with its text already in
        /// place.
        /// </summary>
        public void Wait(string pTitle, string pDetail = "")
        {
            Title = pTitle;
            Detail = pDetail;
            IsRunning = true;
        }

        /// <summary>
        /// The flag is cleared first, so the indicator hides before its text empties.
        /// </summary>
        public void Done()
        {
            IsRunning = false;
            Title = string.Empty;
            Detail = string.Empty;
        }

        private void Changed(string pName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pName));
    }
}
