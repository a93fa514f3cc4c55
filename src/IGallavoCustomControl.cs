/*
 * Contracts for editors embedded in a GallavoListView cell. IGallavoCustomControl moves a
 * sub-item's text into and out of the editor and declares the events the owner listens to.
 * IGallavoClickControl is for editors whose clicks land on a separate control, returned by
 * clickcontrol. IClickThread lists three mouse handlers.
 */
using System;
using System.Windows.Forms;

namespace BranoNex
{
    public interface IGallavoClickControl
    {
        Control clickcontrol { get; }
        void ClickControlMouseClick(object sender, MouseEventArgs e);
        void ClickControlDoubleClick(object sender, MouseEventArgs e);
        void clickControlMouseDown(object sender, MouseEventArgs e);
        clickControlCancelClickMode clickControlCancelClick();
    }
    public interface IGallavoCustomControl
    {
        /// <summary>
        /// getTLVText loads the editor from the cell, and setTLVText writes the editor's value back
        /// into it.
        /// </summary>
        void getTLVText(ListViewItem.ListViewSubItem subitem);
        void setTLVText(ListViewItem.ListViewSubItem subitem);
        bool incompleteEdit { get; set; }
        event GallavoListView.GallavoListViewEventHandler gallavoListView;
        event GallavoListView.JsonEventHandler Accept;
        event GallavoListView.CancelEventHandler Cancel;
        event KeyEventHandler GallavoKeyDown;
        event MouseEventHandler GallavoDoubleClick;
        event EventHandler GallavoSpace;
        event EventHandler GallavoBefore;
        event GallavoListView.MouseEventHandlerExtra GallavoMouseDown;
    }
    public interface IClickThread
    {
        void ClickMouseClick(object sender, MouseEventArgs e);
        void ClickDoubleClick(object sender, MouseEventArgs e);
        void ClickMouseDown(object sender, MouseEventArgs e);
    }
}
