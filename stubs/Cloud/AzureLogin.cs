// Stand-in for the product's cloud sign-in (AzureLogin): checks a subscriber's id and password against the cloud's
// data file (CloudStore) and, when they match, signs the subscriber in on this device.
using System.Threading.Tasks;
using JALRATO.Services;

namespace JALRATO.Security
{
    public static class AzureLogin
    {
        /// <summary>
        /// Signs in with the subscriber id (an e-mail address) and password. When they match: <c>Csla.ApplicationContext.User</c>
        /// is a <see cref="Principal"/> whose <see cref="Identity"/> is authenticated, and <c>Ctx.UserInfo</c> holds the subscriber's
        /// information (Name, Email, SubscriberId, AzureAccount, PhoneNo, Language, IsBuyer, UserCode, EmplCode, UserGroup,
        /// LanletecOd, DefaultEntity). Otherwise nobody is signed in (the caller tells the user).
        /// </summary>
        public static Task LoginWithSubscriberId(string pSubscriberId, string pPassword)
        {
            var subscriber = Cloud.CloudStore.Read(d => d.FindSubscriber(pSubscriberId));
            if (subscriber == null || !Login.CheckPassword(pPassword, subscriber.PasswordHash))
            {
                Csla.ApplicationContext.User = null;
                TextLogger.Log("Cloud sign-in refused for " + pSubscriberId);
                return Task.CompletedTask;
            }

            Cloud.CloudStore.SessionSubscriberId = subscriber.SubscriberId;
            var info = Ctx.UserInfo.GetUserInfos();
            info["SubscriberId"] = subscriber.SubscriberId;
            info["AzureAccount"] = subscriber.SubscriberId;
            info["Email"] = subscriber.SubscriberId;
            info["Name"] = subscriber.Name;
            info["PhoneNo"] = subscriber.PhoneNo;
            info["Language"] = subscriber.Language;
            info["IsBuyer"] = subscriber.IsBuyer ? "Y" : "N";
            info["UserCode"] = subscriber.UserCode;
            info["EmplCode"] = subscriber.EmplCode;
            info["UserGroup"] = subscriber.UserGroup;
            info["LanletecOd"] = subscriber.LanletecOd;
            info["DefaultEntity"] = subscriber.DefaultEntity;
            // the device keeps a hash of the password taken, for the offline sign-in (JALRATO.Security.Login.LoginToLocalSQlite)
            info["PasswordHash"] = Login.HashPassword(pPassword);

            Csla.ApplicationContext.User = new Principal(new Identity(subscriber.SubscriberId, "Cloud", true), subscriber.UserGroup);
            return Task.CompletedTask;
        }
    }
}
