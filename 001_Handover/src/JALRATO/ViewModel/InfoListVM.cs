/*
 * Holds a titled list of IInfo records for a class chosen through filter parameters. SetParamaters
 * must run before LoadAsync. LoadAsync reads the "$ClassId" key from the stored filters, looks the
 * class up among the editable types, takes the title from that type, and refills Items from
 * BOFactory using the same filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JALRATO.Services;
using JALRATO.Properties;
using JALRATO.BO.SCR;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.CORE;
using System.Collections;
using JALRATO.Helper;
using Csla;

namespace JALRATO.ViewModel
{
    [Serializable()]
    public class InfoListVM : EBO<InfoListVM>, IViewModel
    {
        [Csla.RunLocal]
        [Csla.Create]
        private void Create()
        {
            // Items is assigned only here, so LoadAsync needs an instance made through NewVM.
            Items = new ObservableCollection<IInfo>();
        }

        public static InfoListVM NewVM()
        {
            return DataPortal.Create<InfoListVM>();
        }

        public static readonly Csla.PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title, "");
        public string Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }

        private Dictionary<string, string> _filters;

        public ObservableCollection<IInfo> Items;

        async Task IViewModel.LoadAsync()
        {
            _className = _filters.GetSystemKey("$ClassId");
            // An empty or unknown class id leaves Title and Items unchanged.
            if (!string.IsNullOrEmpty(_className) && JALRATOTypes.GetEditableTypes().TryGetValue(_className, out Type Bo))
            {
                Title = Bo.LanletecCommandDesc();
                AI.Wait(ResStrConst.LoadingItem(Title));

                var theList = await BOFactory.GetInfoListAsync(Bo.ToString(), _filters) as IEnumerable;
                // The collection is cleared and refilled in place rather than replaced, so
                // bindings to it see the new rows.
                Items.Clear();
                foreach (IInfo item in theList)
                {
                    Items.Add(item);
                }
                AI.Done();
            }
        }

        private string _className = "";
        void IViewModel.SetParamaters(Dictionary<string, string> pParam)
        {
            _filters =pParam;
        }
    }
}
