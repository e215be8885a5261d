/*
 * Starts drags from record rows: a Grid bound to a cREData that is not marked IsDisableEdit puts
 * the record in the drag data under "REMSText" and in _DragdropREMS, which drop completion clears.
 */
using Acr.UserDialogs;
using JALRATO.BO;
using JALRATO.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using JALRATO.Interfaces;
using JALRATO.Handlers;
using Handover.HTML;

namespace Handover.Functions
{
    public partial class EApartment : ContentPage , ICommandRouter,IHasActivityIndicator
    {
        #region Record
        public void RecordOnDragStartingAsync(object sender, DragStartingEventArgs e)
        {
            if (sender is not Grid gR
                || gR.BindingContext is not cREData _RE)
                return;


            // bAI keeps whether the dragged record is locked, and a locked record ends the drag
            // setup here.
            bAI = _RE.IsDisableEdit == true;

            if (bAI == true)
            {
                return;
            }

            e.Data.Properties.Add("REMSText", _RE);
            _DragdropREMS = _RE;
        }
        public void RecordOnDropCompleted(object sender, DropCompletedEventArgs e)
        {
            if (sender is not Grid gR
                || gR.BindingContext is not cREData _SOItems)
                return;
            // Cleared whether or not the drop succeeded, as long as the source row is still bound
            // to a cREData.
            _DragdropREMS = null;
        }
        public async void RecordOnDragLeave(object sender, DragEventArgs e)
        {
            // Only waits one millisecond, so leaving or hovering changes nothing.
            await Task.Delay(1);
        }
        public async void RecordOnDragOver(object sender, DragEventArgs e)
        {
            await Task.Delay(1);
        }
        #endregion
    }
}
