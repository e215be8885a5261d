/*
 * A content page that builds a grid of tiles from a tile view definition. Each appearance calls
 * LoadTilesAsync, which fetches the definition named by the "Code" argument only while the root
 * layout is empty and keeps its parsed TileModel in a field. It then rebuilds one captioned,
 * wrapping group of tiles per model group. Errors are logged or toasted rather than thrown, and
 * the waiting indicator is released in finally blocks.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.ViewModel;
using JALRATO.View.Control;
using JALRATO.BO.Mobile;
using JALRATO.BO.CRM;
using JALRATO.BO.CommonLookups;
using JALRATO.Extensions;
using JALRATO.Views;
using JALRATO.Cloud;
using JALRATO.BO.RE;
using JALRATO.View.Board;
using JALRATO.View.Control.Board.BoardElement;

namespace JALRATO.View
{
	public partial class TileView : ContentPage, IPageView
	{
		private CmdArg _args;

		/// <summary>
		/// Created on first read and kept, so PageId stays the same for the page's lifetime.
		/// </summary>
		private string _pageGeneratedId;
		string IPageView.PageId
		{
			get
			{
				if (string.IsNullOrEmpty(_pageGeneratedId))
				{
					_pageGeneratedId = Guid.NewGuid().ToString();
				}
				return _pageGeneratedId;
			}
		}

		public TileView(CmdArg args)
		{
			InitializeComponent();

			// Null args become an empty CmdArg so later key lookups still run, and a missing Code
			// falls back to "".
			_args = args ?? new CmdArg("");
		}

		#region -- Property --
		#region -- IPageView --

		string IPageView.Title
		{
			get { return this.Title; }
			set { this.Title = value; }
		}

		void IPageView.ShowWaiting(string pText, string pDetail)
		{
			ai.IsRunning = true;
			WaitingText.Text = pText;
			DetailText.Text = pDetail;
		}
		void IPageView.WaitingDone()
		{
			ai.IsRunning = false;
		}
		#endregion

		#region -- const && variant --

		/// <summary>
		/// The parsed layout is kept across appearances, so returning to the page redraws it
		/// without another fetch.
		/// </summary>
		private TileModel theModel;
		#endregion
		#endregion

		//-------------------------------------------------------------------------------------------//
		#region -- Event & Command Execute--


		protected override async void OnAppearing()
		{
			try
			{
				// Exceptions are only logged here, and base.OnAppearing still runs in finally.
				await LoadTilesAsync();
			}
			catch (Exception ex)
			{
				TextLogger.Log(ex);
			}
			finally
			{
				base.OnAppearing();
				WaitingService.Done();
			}
		}

		#endregion
		//-------------------------------------------------------------------------------------------//
		#region -- Private func(.) --

		private async Task LoadTilesAsync()
		{
			try
			{
				// The definition is fetched only on the first build. If the model had no groups,
				// the root stays empty and the next appearance fetches again.
				if (Tileroot.Children == null || Tileroot.Children.Count == 0)
				{
					var f = await JALRATO.BO.Mobile.TileView.GetTileViewAsync(_args.GetValueByKey("Code", ""));

					this.Title = f.Name;

					theModel = TileModel.GetTileModel(f.TileLayout);
				}

				// A null model leaves the page as it was.
				if (theModel != null)
				{
					// Clearing before rebuilding keeps groups from piling up on each appearance.
					Tileroot.Children.Clear();

					foreach (var group in theModel.TileGroups)
					{
						StackLayout stackLayout = new StackLayout();
						stackLayout.Margin = 0;
						Tileroot.Children.Add(stackLayout);

						stackLayout.Children.Add(new Label
						{
							Text = group.Caption,
							FontAttributes = FontAttributes.Bold,
							FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
							Margin = new Thickness(10, 20, 0, 0),
						});

						// A row direction with wrapping lets tiles flow onto new lines as the
						// width runs out.
						FlexLayout flexLayout = new FlexLayout
						{
							Direction = FlexDirection.Row,
							Wrap = FlexWrap.Wrap,
							Padding = new Thickness(10),
						};
						stackLayout.Children.Add(flexLayout);

						foreach (var tile in group.Tiles)
						{
							flexLayout.Children.Add(new Views.Tile(tile));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Load failures show their message as a toast instead of reaching OnAppearing.
				AlertService.Toast(ex.Message);
			}
			finally
			{
				WaitingService.Done();
			}
		}
		#endregion
	}
}
