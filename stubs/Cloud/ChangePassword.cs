// Stand-in for the product's cloud password change (JALRATO.Cloud.Members.ChangePassword): checks the signed-in
// subscriber's current password against the cloud's data file (CloudStore) and writes the new one's hash there.
using System;
using System.Threading.Tasks;
using Csla;
using Csla.Rules;
using Csla.Rules.CommonRules;
using JALRATO.CORE;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;

namespace JALRATO.Cloud.Members
{
    [Serializable]
    public class ChangePassword : EBO<ChangePassword>
    {
        public static readonly PropertyInfo<string> UserNameProperty = RegisterProperty<string>(c => c.UserName, "User Name", string.Empty);
        /// <summary>The signed-in subscriber, whose password changes.</summary>
        public string UserName
        {
            get => GetProperty(UserNameProperty);
            private set => LoadProperty(UserNameProperty, value);
        }

        public static readonly PropertyInfo<string> OldPasswordProperty = RegisterProperty<string>(c => c.OldPassword, "Current Password", string.Empty);
        public string OldPassword
        {
            get => GetProperty(OldPasswordProperty);
            set => SetProperty(OldPasswordProperty, value ?? string.Empty);
        }

        public static readonly PropertyInfo<string> NewPasswordProperty = RegisterProperty<string>(c => c.NewPassword, "New Password", string.Empty);
        public string NewPassword
        {
            get => GetProperty(NewPasswordProperty);
            set => SetProperty(NewPasswordProperty, value ?? string.Empty);
        }

        public static readonly PropertyInfo<string> ReTypeNewPasswordProperty = RegisterProperty<string>(c => c.ReTypeNewPassword, "Re-type New Password", string.Empty);
        public string ReTypeNewPassword
        {
            get => GetProperty(ReTypeNewPasswordProperty);
            set => SetProperty(ReTypeNewPasswordProperty, value ?? string.Empty);
        }

        public override string ToString() => UserName;

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            BusinessRules.AddRule(new Required(OldPasswordProperty));
            BusinessRules.AddRule(new Required(NewPasswordProperty));
            BusinessRules.AddRule(new SameAs(ReTypeNewPasswordProperty, NewPasswordProperty));
        }

        /// <summary>Broken when the property's value differs from the other's.</summary>
        [Serializable]
        private class SameAs : BusinessRule
        {
            private readonly Csla.Core.IPropertyInfo _other;

            public SameAs(Csla.Core.IPropertyInfo pPrimary, Csla.Core.IPropertyInfo pOther) : base(pPrimary)
            {
                _other = pOther;
                InputProperties.Add(pOther);
            }

            protected override void Execute(IRuleContext context)
            {
                var value = context.InputPropertyValues[PrimaryProperty]?.ToString() ?? string.Empty;
                var other = context.InputPropertyValues[_other]?.ToString() ?? string.Empty;
                if (value != other) context.AddErrorResult("The re-typed password does not match the new password");
            }
        }

        [RunLocal]
        [Create]
        private void Create()
        {
            LoadProperty(UserNameProperty, Ctx.UserInfo.GetInfo("SubscriberId"));
            BusinessRules.CheckRules();
        }

        /// <summary>Changes the password: refused when the current password is wrong, or when the entries are not valid.</summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsValid) ExceptionThower.BusinessRuleStop(GetBrokenRules().ToString());
            ApplyEdit();
            return await SaveAsync();
        }

        protected override void DataPortal_Insert() => Change();

        protected override void DataPortal_Update() => Change();

        private void Change()
        {
            CloudStore.EnsureOwner(UserName);
            CloudStore.Change(d =>
            {
                var record = d.FindSubscriber(UserName);
                if (record == null) ExceptionThower.BusinessRuleStop($"The account {UserName} does not exist");
                if (!Security.Login.CheckPassword(OldPassword, record.PasswordHash)) ExceptionThower.BusinessRuleStop("The current password is not correct");
                record.PasswordHash = Security.Login.HashPassword(NewPassword);
                return record;
            });
        }
    }
}
