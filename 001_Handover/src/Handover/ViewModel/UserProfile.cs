/*
 * Holds the signed-in subscriber's profile as CSLA managed properties. GetUserProfileAsync fills
 * them from the subscriber record for the current SubscriberId, and SaveUserProfileAsync writes
 * name, phone and language back to that record. Save looks the subscriber up by UserId, so it
 * relies on a prior load having set it.
 */
using System;
using System.Threading.Tasks;
using Csla;
using JALRATO.CORE;
using JALRATO.Services;
using JALRATO.Helper;
using JALRATO.Set.FileSys;
using JALRATO.Cloud.Members;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using static JALRATO.Ctx;
using JALRATO.Services.UI;
using System.Net.Http;
using Newtonsoft.Json;

namespace Handover.ViewModel
{
	[Serializable]
	public class UserProfile :EBO<UserProfile>

	{


		public static readonly PropertyInfo<string> UserIdProperty = RegisterProperty<string>(c => c.UserId, "");

		public string UserId
		{
			get { return GetProperty(UserIdProperty); }
			set { SetProperty(UserIdProperty, value); }
		}

		public static readonly PropertyInfo<string> FullNameProperty = RegisterProperty<string>(c => c.FullName, "");

		public string FullName
		{
			get { return GetProperty(FullNameProperty); }
			set { SetProperty(FullNameProperty, value); }
		}

		public static readonly PropertyInfo<string> OperatorCodeProperty = RegisterProperty<string>(c => c.OperatorCode, "");

		public string OperatorCode
		{
			get { return GetProperty(OperatorCodeProperty); }
			set { SetProperty(OperatorCodeProperty, value); }
		}


		public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email, "");
		public string Email
		{
			get { return GetProperty(EmailProperty); }
			set { SetProperty(EmailProperty, value); }
		}

		public static readonly PropertyInfo<string> PhoneNoProperty = RegisterProperty<string>(c => c.PhoneNo, "");
		public string PhoneNo
		{
			get { return GetProperty(PhoneNoProperty); }
			set { SetProperty(PhoneNoProperty, value); }
		}
		public static readonly PropertyInfo<string> LanguageProperty = RegisterProperty<string>(c => c.Language, "");
		public string Language
		{
			get { return GetProperty(LanguageProperty); }
			set { SetProperty(LanguageProperty, value); }
		}

		public static readonly PropertyInfo<string> ImageCodeProperty = RegisterProperty<string>(c => c.ImageCode, "");
		public string ImageCode
		{
			// Nz gives "NoImage" as the fallback for the stored code. The only setter is private,
			// and GetUserProfileAsync fills it with HashTextToBase36 of the subscriber id.
			get { return GetProperty(ImageCodeProperty).Nz("NoImage"); }
			private set { SetProperty(ImageCodeProperty, value); }
		}


		public string ValidationMessage { get; internal set; }


		#region UserProfile

		internal async Task GetUserProfileAsync()
		{
			AI.Wait(ResStrConst.ReadItem("User Account"), UserInfo.GetInfo("SubscriberId"));
			var subscriber = await Subscriber.GetSubscriberAsync(UserInfo.GetInfo("SubscriberId"));
			UserId = subscriber.SubscriberId;
			// OperatorCode comes from the local user info, not from the subscriber record, and
			// Email below is filled from SubscriberId rather than from a separate field.
			OperatorCode = UserInfo.GetInfo("LanletecOd");
			FullName = subscriber.Name;
			Email = subscriber.SubscriberId;
			PhoneNo = subscriber.PhoneNo;
			Language = subscriber.Language;
			ImageCode = subscriber.SubscriberId.HashTextToBase36();
		}

		internal async Task SaveUserProfileAsync()
		{
			// Nothing is written unless the profile has unsaved changes and CSLA reports it
			// savable. Email, ImageCode and OperatorCode are never sent back.
			if (this.IsDirty && IsSavable)
			{
				AI.Wait(Voca.Translate("Updating..."), "...");
				var _subs = await Subscriber.GetSubscriberAsync(UserId);
				_subs.Name = FullName;
				// Description is kept equal to FullName.
				_subs.Description = FullName;
				_subs.PhoneNo = PhoneNo;
				_subs.Language = Language;
				// The fetched subscriber is saved only when its own IsSavable holds, and the
				// result of SaveBOAsync replaces the local reference.
				if (_subs.IsSavable)
				{
					_subs = (await _subs.SaveBOAsync()) as Subscriber;

				}

			}
		}

		#endregion UserProfile


		[Csla.RunLocalAttribute]
		[Csla.Create]
		private void Create()
		{
		}
	}
}
