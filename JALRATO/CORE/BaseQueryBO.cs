using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using JALRATO.API;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.UI;

namespace JALRATO.CORE
{
    /// <summary>
    /// The base of a query screen: a list of rows (<see cref="ChildrenType"/>) read with the screen's parameters
    /// (<see cref="SetParameters(Dictionary{string, string})"/>) by <see cref="GetBOListAsync"/>, shown through
    /// <see cref="ItemsSource"/> (filled by <see cref="LoadAsync"/>), with the scripts the screen offers and its activity indicator.
    /// </summary>
    [Serializable]
    public abstract class BaseQueryBO : ISupportScripts, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The list the page binds to (<see cref="ItemsSource"/> makes it).</summary>
        [NonSerialized]
        protected Csla.Core.IObservableBindingList _itemSource;

        private ActivityIndicatorModel _ai;

        /// <summary>What the screen shows while it reads.</summary>
        public ActivityIndicatorModel AI => _ai ?? (_ai = ActivityIndicatorModel.NewAI());

        /// <summary>The product's API command that gives the rows, when the API server is used.</summary>
        protected abstract string APICommand { get; }

        /// <summary>The class of the rows.</summary>
        public abstract Type ChildrenType { get; }

        public abstract Csla.Core.IObservableBindingList ItemsSource { get; }

        /// <summary>Whether the last read gave no row (the page's "nothing to show" note).</summary>
        public bool NoData => ItemsSource.Count == 0;

        public abstract void SetParameters(Dictionary<string, string> pParameters);

        /// <summary>Sets the parameters again, keeping those given before (the page refreshing).</summary>
        public void SetParameters() => SetParameters(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));

        /// <summary>The parameters the rows are read with.</summary>
        protected virtual Dictionary<string, string> GetParams() => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The rows: through the API command (there is no API server here: the subclasses read the database).</summary>
        public virtual async Task<IList> GetBOListAsync()
        {
            var reader = await RESTDataPortal.FetchAsync<APIListReader>(APICommand, GetParams());
            var list = new List<object>();
            foreach (var data in reader?.Data ?? new List<Dictionary<string, object>>())
            {
                var row = Activator.CreateInstance(ChildrenType, true);
                JALRATO.BO.Serializer.JsonSerialization.PopulateObjectData(row, data);
                list.Add(row);
            }
            return list;
        }

        /// <summary>Reads the rows into <see cref="ItemsSource"/>.</summary>
        public virtual async Task LoadAsync()
        {
            var rows = await GetBOListAsync();
            var items = ItemsSource;
            items.Clear();
            foreach (var row in rows ?? new List<object>()) items.Add(row);
            OnPropertyChanged(nameof(NoData));
        }

        /// <summary>The rows the user has selected.</summary>
        public virtual void UpdateSelectedLines(IEnumerable pLines) { }

        /// <summary>The row the user has picked.</summary>
        public virtual void UserSelectItem(object pLine) { }

        /// <summary>The command URL a double click on the picked row runs ("" none).</summary>
        public virtual string GetDoubleClickCommand() => string.Empty;

        /// <summary>Forgets the rows read, so that the next read goes to the database.</summary>
        public virtual void InvalidateCache() { }

        public virtual string GetTitle()
        {
            var desc = GetType().GetCustomAttribute<LanletecCommandAttribute>()?.Desc;
            return Voca.Translate(string.IsNullOrEmpty(desc) ? GetType().Name : desc);
        }

        /// <summary>The scripts (buttons) the screen offers, by name.</summary>
        public virtual Dictionary<string, UITasks> GetScriptDictionary() => new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Whether the screen allows a command: null when the screen does not decide.</summary>
        protected virtual bool? CanExecute(string cmd) => null;

        protected void OnPropertyChanged(string pPropertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));

        // The period and date navigation scripts of the screens: each calls the screen's method of that name.
        protected UITasks NextPeriod_Imp() => CallMethod("Next Period", "Scheduling/Next", "NextPeriod");
        protected UITasks SelectPeriod_Imp() => CallMethod("Select Period", "Scheduling/Calendar", "SelectPeriod");
        protected UITasks PreviousPeriod_Imp() => CallMethod("Previous Period", "Scheduling/Previous", "PreviousPeriod");
        protected UITasks NextDate_Imp() => CallMethod("Next Date", "Scheduling/Next", "NextDate");
        protected UITasks SelectDate_Imp() => CallMethod("Select Date", "Scheduling/Calendar", "SelectDate");
        protected UITasks PreviousDate_Imp() => CallMethod("Previous Date", "Scheduling/Previous", "PreviousDate");

        private UITasks CallMethod(string pCaption, string pIcon, string pMethod)
        {
            var t = new UITasks(this) { CaptionKey = pCaption, IconName = pIcon, RefreshUIWhenFinish = true };
            t.AddCallMethod(frmCmdMode.EDIT, pMethod);
            return t;
        }
    }
}
