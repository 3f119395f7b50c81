/*
 * Turns a control into a drop target for files and passes the dropped paths to the caller's
 * handler.
 */
using System;
using System.Windows.Forms;

namespace EVVIVAN.util.events
{
    public static class DragAndDrop
    {
        public static void RegisterFileDrop(Control ctrl, EventHandler<DataHandledEventArgs<string[]>> handler)
        {
            ctrl.AllowDrop = true;
            // Only file-drop data gets the Copy effect; None rejects other data, so DragDrop does
            // not fire for it.
            ctrl.DragEnter += (s, e) =>
            {
                if (e.Data != null)
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop))
                        e.Effect = DragDropEffects.Copy;
                    else
                        e.Effect = DragDropEffects.None;
                }
            };
            ctrl.DragDrop += (s, e) =>
            {
                string[]? paths = (string[]?)e.Data?.GetData(DataFormats.FileDrop);
                if (paths != null)
                {
                    // The Handled flag on these arguments is never read back.
                    handler.Invoke(s, new DataHandledEventArgs<string[]>(paths));
                }
            };
        }
    }
}
