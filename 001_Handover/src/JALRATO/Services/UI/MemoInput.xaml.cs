/*
 * Shows a modal memo-entry page and lets callers await the text the user enters. AskUserAsync
 * builds the page with a title and default text, then pushes it modally on the app's current page.
 * It then blocks a thread-pool thread on an auto-reset wait handle, which the page's Disappearing
 * event sets. The OK button stores the editor text in Value and the close button sets it to null
 * before popping the page. The awaited result is therefore the entered text, or null on cancel or
 * when there is no current page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.Services.UI
{
    /// <summary>
    /// 提供備忘錄或短文內容建置的頁面
    /// </summary>
    public partial class MemoInput : ContentPage
    {
        /// <summary>
        /// Read by AskUserAsync after the page disappears; it stays null if the page is dismissed
        /// without the OK button.
        /// </summary>
        private string Value;
        public MemoInput()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 確定輸入備忘錄的內容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Clicked(object sender, EventArgs e)
        {
            //得到內容輸入值
            Value = MemoValue.Text;
            Navigation.PopModalAsync();//關閉此畫面
        }
        /// <summary>
        /// 取消輸入備忘錄的內容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            Value = null;
            Navigation.PopModalAsync();//關閉此畫面
        }
        /// <summary>
        /// 請求用戶輸入一段備忘錄的文字
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        internal static async Task<string> AskUserAsync(string Title, string DefaultValue)
        {
            //建立等待輸入結束的Handle，當備忘錄的頁面忘關閉的時候足觸發果Event來解除執行暫停
            var waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
            //建立Dlg實體畫面
            var dlg = new MemoInput();
            dlg.MemoValue.Text = DefaultValue;
            dlg.MemoValue.IsReadOnly = false;
            dlg.Title = Title;//將傳入的Title文字設定到頁面標題中
            //當畫面消失的時候會操作Event
            dlg.Disappearing += (sender, e) =>
            {
                //接收到Event關閉訊號
                waitHandle.Set();
            };

            //顯示此volatile的對話盒
            if (!await ShowDialogAsync(dlg)) return null; //沒有可顯示的頁面時直接回傳取消結果
            // Blocks a pool thread rather than the caller so the UI thread keeps running until
            // Disappearing sets the handle.
            await Task.Run(() =>
            {
                return waitHandle.WaitOne();//進入暫停狀況，等待訊號回傳
            });

            //回傳文字
            return dlg.Value;
        }

        /// <summary>
        /// 顯示特別的volatileDlg，由於此頁面一經關閉即會清除掉資料
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        private static async Task<bool> ShowDialogAsync(MemoInput page)
        {
            if (page == default) return false;

            Page currentPage = (Xamarin.Forms.Application.Current as JALRATO.Interfaces.IMainApp)?.GetCurrentPage(); ;
            if (currentPage != default)
            {
                if (MainThread.IsMainThread)
                    await currentPage.Navigation.PushModalAsync(page);
                else
                    Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                    {
                        return currentPage.Navigation.PushModalAsync(page);
                    })
                    .TaskFireAndAlertIfError();
            }
            // False only when no current page was found; off the main thread, true is returned
            // before the modal push has completed.
            return currentPage != default;
        }
    }
}
