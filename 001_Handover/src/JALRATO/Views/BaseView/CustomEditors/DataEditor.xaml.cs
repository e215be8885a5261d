/*
 * A Xamarin.Forms editor that shows one property of a CSLA business object as a caption, a text
 * entry and an optional lookup button. IGadget.OnLoading fills a missing caption, picks the lookup
 * icon and then runs OnBinding, which binds EditValue to the DataName path of the BindingContext
 * and fills boxed variables in LookupUrl. Values typed or picked are assigned to EditValue, whose
 * setter writes them into the business object through DataMapper and reads the stored value back.
 * SetDisplayTextAsync then shows either the raw value or a looked-up display text. The lookup
 * button tries an ILookupProvider list, then the provider's URL, and then the editor's own
 * LookupUrl.
 */
using Csla.Core;
using Newtonsoft.Json.Linq;
using JALRATO.BO.LA;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using JALRATO.Report.Tags;
using JALRATO.Services.UI;
using JALRATO.View.BindingConverters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Convert = JALRATO.Helper.Transform.Convert;

namespace JALRATO.Views.BaseView.CustomEditors
{
	public partial class DataEditor : ContentView, IEditor, IGadget
	{
		/// <summary>
		/// Title for the dialog opened by the editor's own LookupUrl; when empty, Nz falls back to
		/// ResStrConst.SelectItemText(DataName).
		/// </summary>
		public string _SurveyDialogTitle = "";
		/// <summary>
		/// Prefix joined to DataName with a dot to build the translation key when the caption is
		/// derived in OnLoading.
		/// </summary>
		string IEditor.TranslationContext { get; set; }

		public static readonly BindableProperty CaptionProperty = BindableProperty.Create(nameof(Caption), typeof(string), typeof(DataEditor), string.Empty, BindingMode.OneWay);
		public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(DataEditor), string.Empty, BindingMode.OneWay);
		public static readonly BindableProperty CaptionWidthProperty = BindableProperty.Create(nameof(CaptionWidth), typeof(int), typeof(DataEditor), 120, BindingMode.OneWay);
		public static readonly BindableProperty DataNameProperty = BindableProperty.Create(nameof(DataName), typeof(string), typeof(DataEditor), string.Empty, BindingMode.OneWay);
		public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(DataEditor), false, BindingMode.OneWay);
		public static readonly BindableProperty EditValueProperty = BindableProperty.Create(nameof(EditValue), typeof(string), typeof(DataEditor), string.Empty, BindingMode.OneWay);
		public static readonly BindableProperty LookupUrlProperty = BindableProperty.Create(nameof(LookupUrl), typeof(string), typeof(DataEditor), string.Empty, BindingMode.OneWay);
		public static readonly BindableProperty DisplayProperty = BindableProperty.Create(nameof(Display), typeof(string), typeof(DataEditor), string.Empty, BindingMode.OneWay);

		/// <summary>
		/// Instead of Binding Caption, populated here the Caption
		/// </summary>
		public string Caption
		{
			get
			{
				return (string)GetValue(CaptionProperty);
			}
			set
			{
				SetValue(CaptionProperty, value.Nz(""));
			}
		}

		/// <summary>
		/// Instead of PlaceHolder, populated here the Place Holder
		/// </summary>
		public string PlaceHolder
		{
			get
			{
				return (string)GetValue(PlaceHolderProperty);
			}
			set
			{
				SetValue(PlaceHolderProperty, value.Nz(""));
			}
		}

		/// <summary>
		/// Instead of CaptionWidth, populated here the Caption Width
		/// </summary>
		public int CaptionWidth
		{
			get
			{
				// The stored value is read back through ToString().ToInteger() rather than a
				// direct cast.
				return GetValue(CaptionWidthProperty).ToString().ToInteger();
			}
			set
			{
				SetValue(CaptionWidthProperty, value);
			}
		}

		/// <summary>
		/// Instead of DataName, populated here the DataName
		/// </summary>
		public string DataName
		{
			get
			{
				return (string)GetValue(DataNameProperty);
			}
			set
			{
				SetValue(DataNameProperty, value.Nz(""));
			}
		}

		/// <summary>
		/// Instead of IsPassword, populated here the IsPassword
		/// </summary>
		public bool IsPassword
		{
			get
			{
				return (bool)GetValue(IsPasswordProperty);
			}
			set
			{
				SetValue(IsPasswordProperty, value);
			}
		}

		/// <summary>
		/// Instead of EditValue, populated here the EditValue
		/// </summary>
		public string EditValue
		{
			get
			{
				return (string)GetValue(EditValueProperty);
			}
			set
			{
				// Only direct assignments run this setter. A binding set in OnBinding writes
				// through SetValue and does not push the value back to the business object.
				SetValue(EditValueProperty, value.Nz(""));
				UpdateValue();
			}
		}

		/// <summary>
		/// Instead of LookupUrl, populated here the Lookup Url
		/// </summary>
		public string LookupUrl
		{
			get
			{
				return (string)GetValue(LookupUrlProperty);
			}
			set
			{
				SetValue(LookupUrlProperty, value.Nz(""));
				// Refreshes the button icon so it matches the new URL.
				UpdateLookupImage();
			}
		}

		/// <summary>
		/// Instead of Display, populated here the Display
		/// </summary>
		public string Display
		{
			get
			{
				return (string)GetValue(DisplayProperty);
			}
			set
			{
				SetValue(DisplayProperty, value.Nz(""));
			}
		}
		public DataEditor()
		{
			InitializeComponent();
			// Handlers are wired once, here: focus shows the raw value, and unfocus commits the
			// edit.
			btnLookup.Clicked += BtnLookup_Clicked;
			TextEntry.Focused += TextEntry_Focused;
			TextEntry.Unfocused += TextEntry_Unfocused;
		}

		/// <summary>
		/// Writes EditValue into the property named by DataName, but only when the context is a
		/// BusinessBase and DataName is set.
		/// </summary>
		private void UpdateValue()
		{
			if (BindingContext is BusinessBase bo && !string.IsNullOrEmpty(DataName))
			{
				// Assigning "!!" re-enters the setter, so the nested call writes "!!" first, then
				// this call writes it again.
				if (EditValue == "!")  // reset!!
					EditValue = "!!";

				DataMapper.SetPropertyValue(bo, DataName, EditValue);
				// Reading back through DataMapper shows what the object actually stored. SetValue
				// is used instead of the setter so this call does not recurse.
				SetValue(EditValueProperty, DataMapper.GetPropertyValue(bo, DataName, EditValue).DNz());
			}
		}

		async Task IGadget.OnLoading()
		{
			// A caption is derived only when none was given. For DataName "AnalB3" the pattern
			// matches, Category becomes "B3", and an NDInfo description, if found, becomes the
			// caption.
			if (string.IsNullOrEmpty(Caption)) // try to use DataName as a caption, and translate it
			{
				bool isNDDefined = false;
				if (DataName.MatchesRegExp("Anal[A-Z][0-9]")) // Analysis Category, check NDInfoList
				{
					string Category = DataName.Replace("Anal", "");
					NDInfo x = await NDInfoList.GetNDInfoAsync(Category);
					if (x != null)
					{
						Caption = x.Description;
						isNDDefined = true;
					}
					// If no LookupUrl was set, the category code itself is used as the URL.
					LookupUrl = LookupUrl.Nz(Category);
				}
				if (!isNDDefined)  // Not a ND Category
				{
					// With no NDInfo match, the translated DataName is used, prefixed with the
					// translation context when one is set.
					if (string.IsNullOrEmpty((this as IEditor).TranslationContext))
						Caption = Voca.Translate(DataName, "en");
					else
						Caption = Voca.Translate((this as IEditor).TranslationContext + "." + DataName, "en");
				}
			}
			// The icon is set before binding, and the LookupUrl setter refreshes it again if
			// OnBinding rewrites the URL.
			UpdateLookupImage();
			await (this as IEditor).OnBinding();
		}
		
		private void UpdateLookupImage()
		{
			if (string.IsNullOrEmpty(LookupUrl))
			{
				btnLookup.Source = null;
				return;
			}
			if (LookupUrl.MatchesRegExp("Year"))
				btnLookup.Source = ImageConverter.GetEmbededImage("Year");
			else
			if (LookupUrl.MatchesRegExp("Calendar|Period"))
				btnLookup.Source = ImageConverter.GetEmbededImage("Calendar");
			else
			if (LookupUrl.MatchesRegExp("Hour|Time"))
				btnLookup.Source = ImageConverter.GetEmbededImage("Clock");
			else
			if (LookupUrl.MatchesRegExp(@"\.EMP$") )
				btnLookup.Source = ImageConverter.GetEmbededImage("Person");
			else
				btnLookup.Source = ImageConverter.GetEmbededImage("LookupSign");
		}
		async Task IEditor.OnBinding()
		{
			if (BindingContext != null)
			{
				if (!string.IsNullOrEmpty(DataName))   // Binding Data Value
				{
					// The binding keeps the property's default OneWay mode, so values flow from
					// the object to the editor only.
					Binding b = new Binding();
					b.Source = BindingContext;
					b.Path = DataName;
					SetBinding(EditValueProperty, b);
				}

				if (BindingContext is ISupportDynamicCaption x)
				{
					var caption = x.GetCaption(DataName);
					// A dynamic caption of "!" hides the whole editor. An empty caption keeps the
					// current one through Nz.
					if (caption == "!")
						this.IsVisible = false;

					Caption = caption.Nz(Caption);
				}

				if (!string.IsNullOrEmpty(LookupUrl))
				{
					// Boxed variables in the URL are replaced with property values of the
					// BindingContext. The result replaces LookupUrl, so this substitution happens
					// once per binding.
					if (LookupUrl.GetBoxedVariables().Count > 0)
					{
						LookupUrl = LookupUrl.DecorateWithDictionary(Convert.Obj2Dictionary(BindingContext));
					}
				}
			}
			// Runs even without a BindingContext, so the entry text always reflects EditValue.
			await SetDisplayTextAsync();
		}

		void IEditor.SetReadOnly(bool pReadOnly)
		{
			TextEntry.IsReadOnly = pReadOnly;
			// The lookup button shows only when the editor is editable and has its own LookupUrl.
			if (pReadOnly || string.IsNullOrEmpty(LookupUrl))
				btnLookup.IsVisible = false;
			else
				btnLookup.IsVisible = true;

		}
		void IEditor.SetErrorMessage(string Message)
		{
			ErrorLabel.Text = Message.Trim();
			// A message that is blank after trimming hides the label.
			ErrorLabel.IsVisible = !string.IsNullOrEmpty(ErrorLabel.Text);
		}

		async Task IEditor.ReloadEditorValue()
		{
			if (BindingContext is BusinessBase bo && !string.IsNullOrEmpty(DataName))
			{
				// Re-reads the object's current value without writing back, then refreshes the
				// text.
				SetValue(EditValueProperty, DataMapper.GetPropertyValue(bo, DataName, EditValue).DNz());
				await SetDisplayTextAsync();
			}
		}
		private async Task SetDisplayTextAsync()
		{
			if (!string.IsNullOrEmpty(DataName))
			{
				string v = EditValue;
				// Display "-", no URL, or a date or time style URL such as "Month" shows the raw
				// value. Any other URL resolves display text through SLookup_Imp.
				if ((Display=="-" ||string.IsNullOrEmpty(LookupUrl) || LookupUrl.MatchesRegExp("Calendar|Date|Period|Month|Time|Hour|Year|Quarter")))
					TextEntry.Text = v;  // not using lookup, just assigning the value to the text box.
				else
					TextEntry.Text = await SLookup_Imp.LookForSingleValueAsync(LookupUrl, v, Display);
			}
		}

		private async void TextEntry_Unfocused(object sender, FocusEventArgs e)
		{
			// Disabled or read-only editors never commit text.
			if (!IsEnabled || TextEntry.IsReadOnly) return;

			// Focus put the raw EditValue into the entry, so unchanged text is not written back.
			if (TextEntry.Text != EditValue)
			{
				EditValue = TextEntry.Text.Trim();
				await SetDisplayTextAsync();
			}
		}

		private void TextEntry_Focused(object sender, FocusEventArgs e)
		{
			// Replaces the looked-up display text with the raw value, so the user edits the value
			// itself.
			TextEntry.Text = EditValue;
		}

		private async void BtnLookup_Clicked(object sender, EventArgs e)
		{
			// Without a property name there is nothing to look up or write.
			if (DataName == "") return;
			bool NotUseLookupProvider = true;

			if (BindingContext != null && (BindingContext is ILookupProvider lp))  // first, Check if BindingContext support ILookupProvider
			{
				// First choice: a list of items supplied by the context for this property.
				var lookupingObjects = await lp.GetLookupListForPropertyAsync(DataName);

				if (lookupingObjects != null)
				{
					NotUseLookupProvider = false;
					string d = await ValueSelector.SelectAsync(lookupingObjects as IList, ResStrConst.SelectItemText(DataName), EditValue);
					// An empty selection, such as a cancelled dialog, leaves the value unchanged.
					if (!string.IsNullOrEmpty(d))
					{
						EditValue = d;
						await SetDisplayTextAsync();
					}
				}
				else
				{
					// Second choice: a lookup URL supplied by the context.
					if (!string.IsNullOrEmpty(lp.GetLookupURL(DataName))) // Second, Check if BindingContext contains the lookuList URL
					{
						NotUseLookupProvider = false;
						string d = await ValueSelector.SelectAsync(lp.GetLookupURL(DataName), ResStrConst.SelectItemText(DataName), EditValue);
						if (!string.IsNullOrEmpty(d))
						{
							EditValue = d;
							await SetDisplayTextAsync();
						}
					}
					else
					{
						NotUseLookupProvider = true;
					}
				}

			}

			// Last choice: the editor's own LookupUrl, with boxed variables filled from the
			// context's values at click time.
			if (NotUseLookupProvider && !string.IsNullOrEmpty(LookupUrl))  // finally using the Prop of the editor.
			{
				string dialog_title = this._SurveyDialogTitle.Nz(ResStrConst.SelectItemText(DataName));
				string d = await ValueSelector.SelectAsync(LookupUrl.DecorateWithDictionary(Convert.Obj2Dictionary(BindingContext)), dialog_title, EditValue);
				if (!string.IsNullOrEmpty(d))
				{
					EditValue = d;
					await SetDisplayTextAsync();
				}
			}
		}

	}
}
