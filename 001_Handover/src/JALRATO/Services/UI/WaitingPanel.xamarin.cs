/*
 * Shows and hides a busy indicator, preferring the current page's own indicator and falling back
 * to the Acr.UserDialogs loading overlay. Wait shows it and Done clears it, and each passes the
 * work to the main thread when called from another thread.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using JALRATO.Interfaces;
using JALRATO.Services;

namespace JALRATO.Services.UI
{
    public class WaitingPanel : IWaitingPanel
    {
        private static object WLock = new object();

        void IWaitingPanel.Done()
        {
            try
            {
                if (MainThread.IsMainThread) Done();
                else MainThread.InvokeOnMainThreadAsync(() => { Done(); });
            }
            catch (Exception ex)
            {
                TextLogger.Log(ex);
            }
        }

        void IWaitingPanel.Wait(string Title, string Message)
        {
            // The lock covers only the check and the dispatch. Off the main thread the UI work is
            // queued without awaiting, so it may run after the lock is released.
            lock (WLock)
            {
                if (MainThread.IsMainThread) ShowWaiting(Title, Message);
                else MainThread.InvokeOnMainThreadAsync(() => { ShowWaiting(Title, Message); });
            }
        }

        private void ShowWaiting(string pText, string pDetail)
        {
            IMainApp CurrentApp = Application.Current as IMainApp;
            if (CurrentApp != null)
            {
                // Pages with an activity indicator come first. IPageView pages get the loading
                // overlay hidden first so only one indicator shows. Any other page gets the
                // overlay with the title only, and the detail is dropped.
                IHasActivityIndicator _page = CurrentApp.GetCurrentPage() as IHasActivityIndicator;
                if (_page != null)
                {
                    _page.AI.Wait(pText, pDetail);
                }
                else
                {
                    IPageView PageView = CurrentApp.GetCurrentPage() as IPageView;
                    if (PageView != null)
                    {
                        UserDialogs.Instance.HideLoading();
                        PageView.ShowWaiting(pText, pDetail);
                    }
                    else UserDialogs.Instance.ShowLoading(pText);
                }
            }
        }

        private void Done()
        {
            IMainApp CurrentApp = Application.Current as IMainApp;
            if (CurrentApp != null)
            {
                IHasActivityIndicator _page = CurrentApp.GetCurrentPage() as IHasActivityIndicator;
                if (_page != null)
                {
                    _page.AI.Done();
                }
                else
                {
                    IPageView PageView = CurrentApp.GetCurrentPage() as IPageView;
                    if (PageView != null)
                    {
                        UserDialogs.Instance.HideLoading();
                        PageView.WaitingDone();
                    }
                }
            }

            // Called unconditionally, so an overlay from the fallback path is cleared even when
            // the current page is of neither kind or the application is not an IMainApp.
            UserDialogs.Instance.HideLoading();
        }
    }
}
