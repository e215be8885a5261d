/*
 * Helpers for Xamarin.Forms pages: one checks whether a page is on its navigation's modal stack,
 * and the other runs the loading step of each IGadget child of a page.
 */
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;

using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JALRATO.Helper.Extension
{
  public static class PageExtensions
  {
    public static bool IsModalPage(this Page page)
    {
      for (int i = 0; i < page.Navigation.ModalStack.Count(); ++i)
        if (page == page.Navigation.ModalStack[i])
          return true;
      return false;
    }
    public static async Task LoadingPartsAsync(this Page page)
    {
      if (page != null)
      {
        // Each gadget's OnLoading is awaited before the next one starts. A null page does nothing.
        foreach (IGadget part in page.GetChildrenItems<IGadget>())
        {
          await part.OnLoading();
        }
      }
    }
  }
}
