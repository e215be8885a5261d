// Stand-in for the product's cloud subscriber account (JALRATO.Cloud.Members.Subscriber): the signed-in subscriber's
// record in the cloud's data file (CloudStore), read and changed by its owner only.
using System;
using System.Threading.Tasks;
using Csla;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;

namespace JALRATO.Cloud.Members
{
    /// <summary>
    /// Editable record of one subscriber account. GetSubscriberAsync loads it through the data
    /// portal's fetch, and SaveBOAsync writes it back: it requires the object to be dirty and
    /// savable, applies the edit, and DataPortal_Update then copies the four editable fields into
    /// the stored record. Every read and change first calls CloudStore.EnsureOwner with the account
    /// id, and a missing record goes to ExceptionThower.BusinessRuleStop. UpdatePhoneNoAsync
    /// changes the stored phone directly, with spaces removed, and leaves any loaded object
    /// untouched.
    /// </summary>
    [Serializable]
    public class Subscriber : BusinessBase<Subscriber>, IEditable
    {
        public static readonly PropertyInfo<string> SubscriberIdProperty = RegisterProperty<string>(c => c.SubscriberId, "Subscriber Id", string.Empty);
        /// <summary>The account's id: its e-mail address.</summary>
        public string SubscriberId
        {
            get => GetProperty(SubscriberIdProperty);
            private set => LoadProperty(SubscriberIdProperty, value);
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name, "Name", string.Empty);
        public string Name
        {
            get => GetProperty(NameProperty);
            set => SetProperty(NameProperty, value ?? string.Empty);
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description, "Description", string.Empty);
        public string Description
        {
            get => GetProperty(DescriptionProperty);
            set => SetProperty(DescriptionProperty, value ?? string.Empty);
        }

        public static readonly PropertyInfo<string> PhoneNoProperty = RegisterProperty<string>(c => c.PhoneNo, "Phone No", string.Empty);
        public string PhoneNo
        {
            get => GetProperty(PhoneNoProperty);
            set => SetProperty(PhoneNoProperty, value ?? string.Empty);
        }

        public static readonly PropertyInfo<string> LanguageProperty = RegisterProperty<string>(c => c.Language, "Language", string.Empty);
        public string Language
        {
            get => GetProperty(LanguageProperty);
            set => SetProperty(LanguageProperty, value ?? string.Empty);
        }

        public override string ToString() => SubscriberId;

        /// <summary>The account <paramref name="pSubscriberId"/>; only its owner, signed in, may read it.</summary>
        public static Task<Subscriber> GetSubscriberAsync(string pSubscriberId)
        {
            return DataPortal.FetchAsync<Subscriber>(pSubscriberId ?? string.Empty);
        }

        /// <summary>Sets the phone number of the account (after the phone was verified); only its owner, signed in, may.</summary>
        public static Task UpdatePhoneNoAsync(string pSubscriberId, string pPhoneNo)
        {
            CloudStore.EnsureOwner(pSubscriberId);
            CloudStore.Change(d =>
            {
                var record = d.FindSubscriber(pSubscriberId);
                if (record == null) ExceptionThower.BusinessRuleStop($"The account {pSubscriberId} does not exist");
                record.PhoneNo = (pPhoneNo ?? string.Empty).Replace(" ", string.Empty);
                return record;
            });
            return Task.CompletedTask;
        }

        /// <summary>Writes the changes (name, description, phone, language) to the cloud.</summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            ApplyEdit();
            return await SaveAsync();
        }

        private void DataPortal_Fetch(string pSubscriberId)
        {
            CloudStore.EnsureOwner(pSubscriberId);
            var record = CloudStore.Read(d => d.FindSubscriber(pSubscriberId));
            if (record == null) ExceptionThower.BusinessRuleStop($"The account {pSubscriberId} does not exist");
            LoadProperty(SubscriberIdProperty, record.SubscriberId);
            LoadProperty(NameProperty, record.Name);
            LoadProperty(DescriptionProperty, record.Description);
            LoadProperty(PhoneNoProperty, record.PhoneNo);
            LoadProperty(LanguageProperty, record.Language);
        }

        protected override void DataPortal_Update()
        {
            CloudStore.EnsureOwner(SubscriberId);
            CloudStore.Change(d =>
            {
                var record = d.FindSubscriber(SubscriberId);
                if (record == null) ExceptionThower.BusinessRuleStop($"The account {SubscriberId} does not exist");
                record.Name = Name;
                record.Description = Description;
                record.PhoneNo = PhoneNo;
                record.Language = Language;
                return record;
            });
        }
    }
}
