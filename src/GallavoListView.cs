/*
 * Turns a WinForms ListView into a grid with one focussed cell. That cell is tracked in
 * focussedSubitem, apart from the native selection. Embedded controls and picture boxes sit over
 * cells, and DrawSubItem and setAllEOBounds repaint and reposition them. Four order arrays map
 * original item and column indices to displayed positions and back, and handlers rebuild them
 * through isOrderNonNull before translating. Key, mouse and embedded-control handlers move the
 * focussed cell, revert or commit edits and raise this class's own events. A 300 ms timer tick
 * then follows up: it resyncs after column drags, hands focus to nextTabControl and focuses the
 * control at the focussed cell.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Drawing.Text;


namespace BranoNex
{
    /// <summary>
    /// Keeps two index spaces apart. Items and Columns positions are what the user sees; TlvItems
    /// and SubItems indices are the original ones. The arrays Colord, Roword and their inverses
    /// convert between them, and a stale array shifts every translated cell.
    /// </summary>
    public class GallavoListView : ListView
    {

        /// <summary>
        /// Asks the native list for its columns in display order; GetColumnOrder sends it with the
        /// column count and an unmanaged buffer.
        /// </summary>
        private const int LVM_GETCOLUMNORDERARRAY = LVM_FIRST + 59;
        /// <summary>
        /// This overload, with IntPtr parameters and an int result, is the one GetColumnOrder and
        /// ScrollH resolve to.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// This overload, with int parameters and an IntPtr result, is used for the header handle
        /// and for the page scrolls in ScrollV.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hwnd, int message, int wParam, int lParam);

        /// <summary>
        /// Read through HScrollPos and VScrollPos, with bar 0 for horizontal and 1 for vertical.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int GetScrollPos(IntPtr hWnd, int nBar);

        [DllImport("user32.dll")]
        static extern bool LockWindowUpdate(IntPtr Handle);

        [DllImport("user32.dll")]
        static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);



        /// <summary>
        /// Wrapper rows parallel to Items. The index of a row here is its original index, which
        /// stays fixed while sorting moves the row's position in Items; Roword maps the first to
        /// the second.
        /// </summary>
        public TLVItems TlvItems;
        /// <summary>
        /// Set only while d_OnCancel pushes the cell text back into a control, so that an Accept
        /// raised during that step is ignored by d_OnAccept.
        /// </summary>
        private bool cancelling = false;
        /// <summary>
        /// Per-column settings; GetListViewSorter reads each column's SortType from here.
        /// </summary>
        public TLVColumns TlvColumns;

        /// <summary>
        /// Set when columns are dragged or reordered in code; timerTick counts it down and clears
        /// it once the native order differs from Colord.
        /// </summary>
        private Flag columnsreorderedflag;
        /// <summary>
        /// Set by arrow keys, accept, cancel and refocusing; while set, timerTick moves focus into
        /// the control at the focussed cell, or into the list itself.
        /// </summary>
        private Flag arrowkeydownflag;
        /// <summary>
        /// Set when Tab leaves the grid; while set, timerTick keeps pushing focus to nextTabControl
        /// until it holds it.
        /// </summary>
        private Flag lostfocusflag;
        /// <summary>
        /// Set by every handled key but Tab; timerTick treats it like arrowkeydownflag when
        /// deciding whether to focus the cell's control.
        /// </summary>
        private Flag anykeydownflag;






        [DllImport("User32.Dll", EntryPoint = "PostMessageA")]
        static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);


        /// <summary>
        /// One entry per control placed over a cell, holding the original row and column indices.
        /// TlvItems is handed the same list in the constructor, and addEmbeddedObj adds at most one
        /// entry per row and column pair.
        /// </summary>
        private readonly System.Collections.Generic.List<EmbeddedObject> embeddedobjects = new System.Collections.Generic.List<EmbeddedObject>();

        /// <summary>
        /// The control that last took a handled key or click. listView_MouseDown hands it to
        /// checkAndRevertGallavoControl so an edit left unfinished there is reverted before the new
        /// click is processed.
        /// </summary>
        private System.Windows.Forms.Control lastcontrol = null;

        public Control LastControl {
            get {
                return lastcontrol;
            }
        }

        /// <summary>
        /// Colord[display position] is the original column index shown there, as the native column
        /// order reports it. For example, {2,0,1} means column 2 is shown first.
        /// </summary>
        private int[] Colord = null;
        /// <summary>
        /// Roword[TlvItems index] is that row's current position in Items. For example, after
        /// sorting TlvItems A,B,C into the displayed order C,A,B it is {1,2,0}.
        /// </summary>
        private int[] Roword = null;
        /// <summary>
        /// ReverseColord[original column] is its display position, the inverse of Colord; for
        /// Colord {2,0,1} it is {1,2,0}.
        /// </summary>
        private int[] ReverseColord = null;
        /// <summary>
        /// ReverseRoword[Items position] is the TlvItems index of the row shown there;
        /// focussedSubitem.row is turned into a TlvItems index through it.
        /// </summary>
        private int[] ReverseRoword = null;

        private System.Windows.Forms.ImageList _imagelist = null;

        /// <summary>
        /// Drives timerTick every 300 ms for as long as the list exists; Dispose stops it.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Turns presses on IGallavoClickControl controls into its MouseClick and DoubleClick
        /// events; embeddedObject_Click feeds it through MousePress.
        /// </summary>
        private Click click = new Click();

        /// <summary>
        /// The control that Tab hands the focus to. When it is null, Tab only marks the grid as
        /// unfocussed.
        /// </summary>
        private System.Windows.Forms.Control nexttabcontrol = null;
        // The header as a control: under Mono; on Windows it is none.
        private System.Windows.Forms.Control headercontrol = null;

        private bool once = false;
        /// <summary>
        /// The last mouse-down arguments, from the list or an embedded control; they are passed on
        /// with the DoubleClick and MouseDown events of this class.
        /// </summary>
        private MouseEventArgs Mea = null;
        /// <summary>
        /// The embedded control clicked before eolastcontrol; embeddedObject_Click shifts it along
        /// on each click.
        /// </summary>
        private Control b4lastcontrol = null;
        /// <summary>
        /// The embedded control last clicked or moved to by key. embeddedObject_Click reverts an
        /// unfinished edit in it when another control is clicked.
        /// </summary>
        private Control eolastcontrol = null;
        private System.ComponentModel.IContainer components = null;

        private const int LVM_FIRST = 0x1000;
        /// <summary>
        /// LVM_SCROLL carries the horizontal pixel amount in wParam and the vertical one in lParam;
        /// WndProc reads which one is nonzero to choose the scroll event.
        /// </summary>
        private static int LVM_SCROLL = LVM_FIRST + 20;
        private static int LVM_GETHEADER = LVM_FIRST + 31;

        /// <summary>
        /// Page, top and bottom scrolls go out through this message with the SB_ codes below as
        /// wParam.
        /// </summary>
        private static int WM_VSCROLL = 0x0115;
        private const int WM_HSCROLL = 0x114;

        private const int SB_PAGEUP = 2;
        private const int SB_PAGELEFT = 2;
        private const int SB_PAGEDOWN = 3;
        private const int SB_PAGERIGHT = 3;
        private const int SB_THUMBTRACK = 5;
        private static int SB_THUMBPOSITION = 4;
        private static int SB_TOP = 6;
        private static int SB_LEFT = 6;
        private static int SB_BOTTOM = 7;
        private static int WM_MOUSEWHEEL = 0x020A;

        /// <summary>
        /// The page and end scrolls that ScrollV(scrollvmode) turns into WM_VSCROLL messages.
        /// </summary>
        public enum scrollvmode {
            pageup,
            pagedown,
            home,
            end

        }


        /// <summary>
        /// The handler gets a subitem and its index and returns the control to embed there, or null
        /// for none.
        /// </summary>
        public delegate IGallavoCustomControl ReturnControlEventHandler(object sender, SIEventArgs args);
        private event ReturnControlEventHandler returncontrol;
        [System.ComponentModel.Browsable(false)]
        public event ReturnControlEventHandler ProcessEmbeddedObjectsInColumns {
            add {
                returncontrol += value;
                SIEventArgs args = new SIEventArgs();
                args.subItemIndex = 0;
                args.subItem = null;
                OnControlReturnEvent(args);
            }
            remove {
                returncontrol -= value;
            }
        }
        protected void OnControlReturnEvent(SIEventArgs e) {

        }


        public delegate void TlvItemsEventHandler(object sender, TlvSIEventArgsNC args, string json);
        public delegate void TlvItemsNCEventHandler(object sender, TlvSIEventArgsNC args);
        public delegate void ItemEventHandler(object sender, TlvSIEventArgsNC args);
        public delegate void TlvItemsCancelEventHandler(object sender, TlvSIEventArgs args, string json);
        public delegate void CancelEventHandler(object sender, EventArgs args, clearIncompleteEditSignal clear = clearIncompleteEditSignal.notActivated);
        public delegate void JsonEventHandler(object sender, EventArgs e, string json = "");
        public delegate void MouseEventHandlerExtra(object sender, MouseEventArgs e, bool setFocussedCoords = false);

        /// <summary>
        /// Raised by d_OnAccept after an embedded control accepts, unless an
        /// AfterLabelEditCancelOrAccept handler set cancelled.
        /// </summary>
        public event TlvItemsEventHandler AfterLabelEdit;
        /// <summary>
        /// Raised by d_OnBefore before a click control is swapped in for editing.
        /// </summary>
        public event TlvItemsNCEventHandler BeforeLabelEdit;
        /// <summary>
        /// Raised by SendActionedEvent with the focussed cell: on a second Return, or on a
        /// double-click that no handler cancelled.
        /// </summary>
        public event ItemEventHandler ActionSelection;
        /// <summary>
        /// Raised first on accept. A handler that sets cancelled restores the cell's previous text
        /// and stops AfterLabelEdit.
        /// </summary>
        public event TlvItemsCancelEventHandler AfterLabelEditCancelOrAccept;

        public delegate void PBTlvItemsEventHandler(object sender, PBTlvSIEventArgs args);
        public event PBTlvItemsEventHandler SetPictureBoxProperties;

        public delegate void TlvScrollEventHandler(object sender, TlvScrollEventArgs args);
        /// <summary>
        /// Raised from WndProc after the native list has scrolled, so the positions passed are the
        /// new ones.
        /// </summary>
        public event TlvScrollEventHandler VerticalScroll;
        public event TlvScrollEventHandler HorizontalScroll;


        public delegate void DoubleClickEventHandler(object sender, TlvSIEventArgs args, MouseEventArgs e);
        /// <summary>
        /// Hides Control.DoubleClick with a signature that carries the cell; setting cancelled on
        /// the args stops the ActionSelection that would follow.
        /// </summary>
        public event DoubleClickEventHandler DoubleClick;


        public delegate void MouseDownEventHandler(object sender, TlvSIEventArgsNCisTC args, MouseEventArgs e);
        /// <summary>
        /// Hides Control.MouseDown. The constructor subscribes to base.MouseDown, and this event is
        /// raised from listView_MouseDown and d_OnGallavoMouseDown with the cell hit.
        /// </summary>
        public event MouseDownEventHandler MouseDown;

        public delegate GallavoListView GallavoListViewEventHandler();
        public event GallavoListViewEventHandler gallavoListView;


        public delegate ListViewItem.ListViewSubItem GallavoSubItemEventHandler();
        public event GallavoSubItemEventHandler gallavoSubItem;


        public event CancelEventHandler Cancel;


        /// <summary>
        /// Wires painting, mouse and key handlers, forces the native selection mode and starts the
        /// timer. The Flag objects are set up last.
        /// </summary>
        public GallavoListView() {
            InitializeComponent();


            // TlvItems gets the same embeddedobjects list this class repositions and paints.
            TlvItems = new TLVItems(this, embeddedobjects, null);
            TlvColumns = new TLVColumns(this);


            DrawSubItem += new DrawListViewSubItemEventHandler(gallavoListView_DrawSubItem);
            DrawItem += new DrawListViewItemEventHandler(gallavoListView_DrawItem);
            DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(gallavoListView_DrawColumnHeader);
            ColumnClick += new ColumnClickEventHandler(tronlistView_ColumnClick);

            // Goes through base because the MouseDown event of this class hides the inherited one.
            base.MouseDown += new MouseEventHandler(listView_MouseDown);

            this.KeyDown += new System.Windows.Forms.KeyEventHandler(d_OnTLVKeyDown);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(TLV_PreviewKeyDown);

            ColumnReordered += new ColumnReorderedEventHandler(TLV_ColumnReordered);


            // The Click helper reports its decoded clicks back here, and these handlers forward
            // them to the click control.
            click.DoubleClick += new MouseEventHandler(ClickDoubleClick);
            click.MouseClick += new MouseEventHandler(ClickMouseClick);
            click.MouseDown += new MouseEventHandler(ClickMouseDown);

            // Owner drawing is required, because gallavoListView_DrawSubItem positions the embedded
            // controls while cells are painted. Selection is forced to a single full row, because
            // the focused cell is tracked separately.
            base.OwnerDraw = true;
            base.MultiSelect = false;
            base.FullRowSelect = true;

            // The timer runs from construction on; timerTick returns early until the order arrays
            // can be built.
            timer.Interval = 300;
            timer.Enabled = true;
            timer.Tick += new EventHandler(timerTick);
            MouseMove += new MouseEventHandler(ListView_MouseMove);

            // columnsreorderedflag is given 10 and the key flags 3. The names listed for each flag
            // are the method names that the callers pass through
            // MethodBase.GetCurrentMethod().Name, so renaming one of those methods means renaming
            // it here too.
            columnsreorderedflag = new Flag(10, MethodBase.GetCurrentMethod().Name);
            columnsreorderedflag.AddPermittedMethod("TLV_ColumnReordered", MethodBase.GetCurrentMethod().Name);
            columnsreorderedflag.AddPermittedMethod("timerTick", MethodBase.GetCurrentMethod().Name);
            columnsreorderedflag.AddPermittedMethod("setColumnDisplayOrder", MethodBase.GetCurrentMethod().Name);

            arrowkeydownflag = new Flag(3, MethodBase.GetCurrentMethod().Name);
            arrowkeydownflag.AddPermittedMethod("timerTick", MethodBase.GetCurrentMethod().Name);
            arrowkeydownflag.AddPermittedMethod("d_OnTLVKeyDown", MethodBase.GetCurrentMethod().Name);
            arrowkeydownflag.AddPermittedMethod("d_OnGallavoKeyDown", MethodBase.GetCurrentMethod().Name);
            arrowkeydownflag.AddPermittedMethod("d_OnCancel", MethodBase.GetCurrentMethod().Name);
            arrowkeydownflag.AddPermittedMethod("d_OnAccept", MethodBase.GetCurrentMethod().Name);

            lostfocusflag = new Flag(3, MethodBase.GetCurrentMethod().Name);
            lostfocusflag.AddPermittedMethod("timerTick", MethodBase.GetCurrentMethod().Name);
            lostfocusflag.AddPermittedMethod("d_OnTLVKeyDown", MethodBase.GetCurrentMethod().Name);
            lostfocusflag.AddPermittedMethod("d_OnGallavoKeyDown", MethodBase.GetCurrentMethod().Name);

            anykeydownflag = new Flag(3, MethodBase.GetCurrentMethod().Name);
            anykeydownflag.AddPermittedMethod("timerTick", MethodBase.GetCurrentMethod().Name);
            anykeydownflag.AddPermittedMethod("d_OnTLVKeyDown", MethodBase.GetCurrentMethod().Name);
            anykeydownflag.AddPermittedMethod("d_OnGallavoKeyDown", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Raised from Event_MouseAction while the pointer is over the header. It passes the
        /// original column index through Colord and the index of the header hit.
        /// </summary>
        public delegate void MouseEventHandlerColumnInHeader(object sender, MouseEventArgs e, MouseEventArgs eLV, int column, int columnsorted);
        public event MouseEventHandlerColumnInHeader MouseMoveHeaderLV;


        /// <summary>
        /// Raised from Event_MouseAction while the pointer is within the list's area, with inheader
        /// telling whether it was also over the header.
        /// </summary>
        public delegate void MouseEventHandlerColumn(object sender, MouseEventArgs e, MouseEventArgs eLV, int column, int columnsorted, bool inheader);
        public event MouseEventHandlerColumn MouseMoveListView;


        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);
        /// <summary>
        /// Receives screen coordinates from ListView_MouseMove and compares them with the header's
        /// screen rectangle from GetWindowRect. It finds the column hit by adding column widths
        /// from the header's left edge, in the order of the Columns collection, and raises the two
        /// mouse-move events.
        /// </summary>
        private void Event_MouseAction(object sender, MouseEventArgs e) {
            if (IsDisposed) {
                return;
            }
            // The hit column is reported through Colord, so nothing is raised until the order
            // arrays exist.
            if (Colord == null) {
                return;
            }
            IntPtr header = IntPtr.Zero;
            try {
                // Reading Handle or sending the message may fail while the control is being torn
                // down; any failure ends the call quietly.
                header = SendMessage(Handle, LVM_GETHEADER, 0, 0);
            }
            catch {
                return;
            }
            if (header == IntPtr.Zero) {
                return;
            }
            RECT rc;
            GetWindowRect(header, out rc);
            ColumnHeader hitColumn = null;
            bool inheader = false;
            int x = e.X;
            int y = e.Y;
            // For example, header left 200 and widths 50 and 80: X 240 hits the first column and X
            // 260 the second.
            if (x >= rc.left && x <= rc.right) {
                int sum = rc.left;

                foreach (ColumnHeader col in Columns) {
                    sum += col.Width;
                    if (e.X < sum) {
                        hitColumn = col;
                        break;
                    }
                }
            }
            // The difference between the parent's client height and its full height. It is used to
            // shift the vertical position by the parent's frame.
            int scroll = Parent.ClientRectangle.Height - Parent.Height;
            // eLV turns the screen position into one relative to the parent and this list. For
            // example, screen X 150 with Parent.Left 100 and Left 10 gives 40.
            int X = -Parent.Left - Left + e.X;
            int Y = -Parent.Top - Top + scroll + e.Y;
            MouseEventArgs eLV = new MouseEventArgs(e.Button, e.Clicks, X, Y, e.Delta);
            if (x >= rc.left && x <= rc.right && y >= rc.top && y <= rc.bottom) {
                MouseMoveHeaderLV?.Invoke(sender, e, eLV, (hitColumn != null ? Colord[hitColumn.Index] : -1), (hitColumn != null ? hitColumn.Index : -1));
                inheader = true;
            }
            int headerheight = rc.bottom - rc.top;
            // The list test uses the list's own offsets within the parent, and the header height
            // is taken off its lower bound.
            if (x >= Parent.Left + Left && x <= Parent.Left + Left + Width && y >= Parent.Top + Top - scroll && y <= Parent.Top + Top - scroll - headerheight + Height) {
                MouseMoveListView?.Invoke(sender, e, eLV, (hitColumn != null ? Colord[hitColumn.Index] : -1), (hitColumn != null ? hitColumn.Index : -1), inheader);
            }
        }
        /// <summary>
        /// Hands the pointer's moves over the list and over its header to Event_MouseAction, in
        /// screen coordinates.
        /// </summary>
        private void ListView_MouseMove(object sender, MouseEventArgs e) {
            Event_MouseAction(sender, new MouseEventArgs(e.Button, e.Clicks, MousePosition.X, MousePosition.Y, e.Delta));
        }

        /// <summary>
        /// Windows' list view wants every arrow key but Alt ones; Mono's only the bare ones, and
        /// would leave the rest to the form, which moves the focus out of the grid.
        /// </summary>
        protected override bool IsInputKey(Keys keyData) {
            Keys key = keyData & Keys.KeyCode;
            return (keyData & Keys.Alt) == 0 && (key == Keys.Up || key == Keys.Down || key == Keys.Left || key == Keys.Right) || base.IsInputKey(keyData);
        }

        /// <summary>
        /// The header is only found here, once the native handle exists, and it is found again
        /// whenever the handle is recreated.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            // Control.FromHandle yields a Control only when the header window belongs to a
            // WinForms control, as it does under Mono, per headercontrol's comment.
            headercontrol = Control.FromHandle(SendMessage(Handle, LVM_GETHEADER, 0, 0));
            if (headercontrol != null) {
                // Removing the handler before adding it keeps a recreated handle from subscribing
                // the same header twice.
                headercontrol.MouseMove -= new MouseEventHandler(ListView_MouseMove);
                headercontrol.MouseMove += new MouseEventHandler(ListView_MouseMove);
            }
        }

        public int HScrollPos {
            get {
                return GetScrollPos(this.Handle, 0);
            }
        }
        public int VScrollPos {
            get {
                return GetScrollPos(this.Handle, 1);
            }
        }


        [System.ComponentModel.Browsable(false)]
        public bool MultiSelect { get; set; }
        [System.ComponentModel.Browsable(false)]
        public bool FullRowSelect { get; set; }
        [System.ComponentModel.Browsable(false)]
        public bool LabelEdit { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool OwnerDraw { get; set; }

        [System.ComponentModel.Browsable(false)]
        public System.Windows.Forms.ImageList gallavoImageList {
            get {
                return _imagelist;
            }
            set {
                _imagelist = value;
            }
        }


        public System.Windows.Forms.Control nextTabControl {
            get {
                return nexttabcontrol;
            }
            set {
                nexttabcontrol = value;
            }
        }
        /// <summary>
        /// Builds the inverse of a permutation: inverted[forward[i]] = i. For example, {2,0,1}
        /// gives {1,2,0}. A null input gives null, and any slot that no value points at stays 0.
        /// </summary>
        private int[] invert(int[] forward) {
            if (forward == null) {
                return null;
            }
            int[] inverted = new int[forward.Length];
            for (int i = 0; i < forward.Length; i++) {
                for (int j = 0; j < inverted.Length; j++) {
                    if (forward[i] == j) {
                        inverted[j] = i;
                    }
                }
            }

            return inverted;
        }

        /// <summary>
        /// Rebuilds all four order arrays from the native state. GetRowOrder or GetColumnOrder may
        /// return null, and then that array's inverse is null too, which isOrderNonNull reports.
        /// </summary>
        public void updateOrderArrays() {
            Colord = this.GetColumnOrder();
            Roword = this.GetRowOrder();
            ReverseColord = invert(Colord);
            ReverseRoword = invert(Roword);


        }

        /// <summary>
        /// Repeats left for timer-driven repositioning; setAllEOBounds(-1) from timerTick uses one
        /// per tick.
        /// </summary>
        private int timerEOBCount = 0;

        /// <summary>
        /// Moves every embedded control and picture box onto its cell. The argument also sets how
        /// many later timer ticks repeat the move. 0, the default, sets 5 repeats, which is about
        /// 1.5 s at 300 ms. -1 uses up one repeat and does nothing once none are left. 1 to 10 sets
        /// that many repeats, and any other value repositions without touching the count.
        /// </summary>
        public void setAllEOBounds(int count = 0) {
            // needed because a click after mouse was held on scroll bar changes the bounds of a user control.  just trying to repair the bounds...
            if (count == 0 || count == -1) {
                if (count == -1) {
                    if (timerEOBCount > 0) {
                        timerEOBCount--;
                    }
                    else {
                        return;
                    }
                }
                else {
                    if (count == 0) {
                        timerEOBCount = 5;
                    }
                }
            }
            else {
                if (count > 0 && count <= 10) {
                    timerEOBCount = count;
                }
            }

            foreach (EmbeddedObject eo in embeddedobjects) {
                if (eo.control != null) {
                    // eo.column is an original column index, which getSubItmBound turns into a
                    // display position through Colord.
                    eo.control.Bounds = EditorBounds(getSubItmBound(eo.item, eo.column));
                }
            }
            for (int i = 0; i < TlvItems.Count; i++) {
                TLVItem tlvitem = TlvItems[i];
                for (int j = 0; j < tlvitem.SubItems.Count; j++) {
                    TLVSubitem tlvsubitemv = tlvitem.SubItems[j];
                    if (tlvsubitemv.pb != null) {
                        //compensate for .net not keeping up.
                        tlvsubitemv.pb.Bounds = EditorBounds(getSubItmBound(tlvsubitemv.LvItem, tlvsubitemv.Index));
                    }
                }
            }
        }

        /// <summary>
        /// Where an editor or picture stands over its cell, the same after a scroll and after a
        /// repaint: 2 pixels inside it with GridLines on, so the grid lines stay visible. Rows whose
        /// top lies within one row height of the client top, under the header, are moved up by
        /// two heights. For example, height 17 and Y 10 gives Y -24. Where the header is a control
        /// (under Mono), taller than a row, the rows whose top lies above its bottom.
        /// </summary>
        private Rectangle EditorBounds(Rectangle r) {
            if (r.Y < Math.Max(r.Height, headercontrol != null ? headercontrol.Bottom : 0)) {
                r.Y -= (r.Height * 2);
            }
            return GridLines ? new Rectangle(r.X + 2, r.Y, r.Width - 2, r.Height - 2) : r;
        }

        /// <summary>
        /// Only marks the reorder. timerTick later rebuilds the order arrays once the native order
        /// differs from Colord, and this first repositioning still uses the old arrays.
        /// </summary>
        private void TLV_ColumnReordered(object sender, ColumnReorderedEventArgs e) {
            columnsreorderedflag.SetFlag(MethodBase.GetCurrentMethod().Name);

            setAllEOBounds();

        }

        /// <summary>
        /// Negative values scroll left. The message goes through WndProc, which also repositions
        /// the controls and raises HorizontalScroll.
        /// </summary>
        public void ScrollH(int pixelsToScroll) {
            SendMessage(Handle, LVM_SCROLL, new IntPtr(pixelsToScroll), IntPtr.Zero);
            setAllEOBounds();
        }

        /// <summary>
        /// Sends the matching WM_VSCROLL code; a mode outside the four sends nothing but still
        /// repositions the controls.
        /// </summary>
        public void ScrollV(scrollvmode scrollvmode) {
            if (scrollvmode == scrollvmode.pagedown) {
                //User has scrolled down one page.
                SendMessage(Handle, WM_VSCROLL, SB_PAGEDOWN, 0);
            }
            else {
                if (scrollvmode == scrollvmode.pageup) {
                    SendMessage(Handle, WM_VSCROLL, SB_PAGEUP, 0);
                }
                else {
                    if (scrollvmode == scrollvmode.end) {
                        SendMessage(Handle, WM_VSCROLL, SB_BOTTOM, 0);
                    }
                    else {
                        if (scrollvmode == scrollvmode.home) {
                            SendMessage(Handle, WM_VSCROLL, SB_TOP, 0);
                        }
                    }
                }
            }
            setAllEOBounds();
        }

        /// <summary>
        /// Sends the pixel amount as lParam. WndProc sees the message, repositions the controls and
        /// raises VerticalScroll because lParam is nonzero.
        /// </summary>
        public void ScrollV(int pixelsToScroll) {
            SendMessage(Handle, LVM_SCROLL, 0, pixelsToScroll);
        }

        /// <summary>
        /// Repositions before the native list acts and raises the events after it, so handlers read
        /// the new scroll positions. The repositioning also arms 5 timer repeats, which follow up
        /// once the native scroll has settled.
        /// </summary>
        protected override void WndProc(ref Message m) {
            if (m.Msg == WM_HSCROLL || m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL || m.Msg == LVM_SCROLL) {
                setAllEOBounds();
            }


            base.WndProc(ref m);
            // The wheel counts as vertical, and LVM_SCROLL counts in each direction whose amount
            // is nonzero; one message can raise both events.
            if (m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL || (m.Msg == LVM_SCROLL && m.LParam != IntPtr.Zero)) {
                VerticalScroll?.Invoke(this, new TlvScrollEventArgs { verticalScrollPosition = VScrollPos, horizontalScrollPosition = HScrollPos });
            }
            if (m.Msg == WM_HSCROLL || (m.Msg == LVM_SCROLL && m.WParam != IntPtr.Zero)) {
                HorizontalScroll?.Invoke(this, new TlvScrollEventArgs { verticalScrollPosition = VScrollPos, horizontalScrollPosition = HScrollPos });
            }
        }

        /// <summary>
        /// Lets handlers style a picture box made for a subitem with an image. The sender is the
        /// subitem, subItemIndex is its OriginalColumn, and itemindex is its current position in
        /// Items.
        /// </summary>
        public void setPictureBoxProperties(PictureBox pb, TLVSubitem subitem) {
            if ( SetPictureBoxProperties != null) {
                PBTlvSIEventArgs Tea = new PBTlvSIEventArgs();
                Tea.item = subitem.TlvItem;
                Tea.itemindex = subitem.LvItem.Index;
                Tea.subItem = subitem;
                Tea.subItemIndex = subitem.OriginalColumn;
                Tea.pictureBox = pb;
                SetPictureBoxProperties?.Invoke(subitem, Tea);

            }
        }

        /// <summary>
        /// Searches by reference through every row and returns the first wrapper whose LvSubItem is
        /// the given one, or null.
        /// </summary>
        public TLVSubitem getTlvSubitem(System.Windows.Forms.ListViewItem.ListViewSubItem lvsubitem) {
            foreach (TLVItem tlvi in TlvItems) {
                foreach (TLVSubitem tlvsi in tlvi.SubItems) {
                    if (lvsubitem == tlvsi.LvSubItem) {
                        return tlvsi;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Call this method if all you want to do is to move controls into listview
        /// subitems.  Just use this method and the ProcessEmbeddedObjectsInColumns event.
        /// 
        /// No relationship between listview items and the controls will be built, so you
        /// can't send/receive any information to/from a control.  
        /// </summary>
        /// <param name="lvi"></param>
        public void addControlsToItem(ListViewItem lvi) {
            // Each subitem index is offered to returncontrol; with several handlers, C# keeps only
            // the last handler's return value.
            int ct = lvi.SubItems.Count;
            for (int i = 0; i < ct; i++) {
                SIEventArgs siea = new SIEventArgs();
                siea.subItemIndex = i;
                siea.subItem = lvi.SubItems[i];
                if (returncontrol != null) {
                    IGallavoCustomControl controlreturned = returncontrol(this, siea);
                    if (controlreturned != null) {
                        Control c = controlreturned as Control;
                        if (c != null) {
                            int column = i;
                            // lvi.Index is also used by addEmbeddedObj as the TlvItems index, so
                            // the item must sit at the same position in Items and TlvItems when
                            // this runs.
                            int row = lvi.Index;
                            addEmbeddedObj(row, column, c);
                            // Loads the cell text into the new control and clears its
                            // incompleteEdit; controls that are not IGallavoCustomControl are left
                            // as they are.
                            d_OnCancel(c, EventArgs.Empty, clearIncompleteEditSignal.activated);
                        }
                    }
                }
            }
        }

        private void GallavoListView_Load(object sender, EventArgs e) {

        }

        private event EventHandler Load {
            add {
            }
            remove {
            }
        }

        /// <summary>
        /// Gives the rectangle of an original column within a row, in client coordinates. It starts
        /// at the row's left edge, which is negative when scrolled, and adds the widths of the
        /// columns displayed before it. For example, with Colord {2,0,1} and widths 50, 60 and 70
        /// for columns 0 to 2, column 1 starts 120 pixels in and is 60 wide.
        /// </summary>
        public Rectangle getSubItmBound(System.Windows.Forms.ListViewItem item, int column) {
            // The result is empty while Colord is missing or no longer matches the column count,
            // which happens between adding or removing columns and the next rebuild.
            if (item == null || column < 0 || Colord == null || Columns == null || Columns.Count != Colord.Length) {
                return default(Rectangle);
            }

            Rectangle rect = item.GetBounds(ItemBoundsPortion.Entire);
            int szsofar = rect.Left;
            int columnfound = -1;

            for (int i = 0; i < Columns.Count; i++) {
                columnfound = Columns[Colord[i]].Index;

                int itemwidth = this.Columns[Colord[i]].Width;

                if (columnfound == column) {
                    break;
                }
                else {
                    szsofar += itemwidth;
                }
            }
            // columnfound stays -1 only when there are no columns.
            if (columnfound == -1) {
                return default(Rectangle);
            }
            return new Rectangle(szsofar, rect.Top, this.Columns[columnfound].Width, rect.Height);
        }




        /// <summary>
        /// displayorder[i] is the display position of column i, as set through
        /// ColumnHeader.DisplayIndex; this is the inverse of the form Colord uses. It returns false
        /// unless the array is a permutation of 0 to n-1. For example, {1,2,0} shows column 2
        /// first.
        /// </summary>
        public bool setColumnDisplayOrder(int[] displayorder) {
            if (Columns.Count != displayorder.Length) {
                return false;
            }
            for (int j = 0; j < displayorder.Length; j++) {
                // With the lengths equal, finding each of 0 to n-1 proves the array is a
                // permutation.
                if (!displayorder.Contains(j)) {
                    return false;
                }
            }

            int i = 0;
            foreach (ColumnHeader clmnHeader in Columns) {
                clmnHeader.DisplayIndex = displayorder[i];
                i += 1;
            }
            // Colord is not updated here; timerTick picks up the new native order on a later tick
            // and moves the focussed column along with it.
            columnsreorderedflag.SetFlag(MethodBase.GetCurrentMethod().Name);
            this.Invalidate();
            return true;
        }

        private void gallavoListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
            // Headers keep the native look; only the cells are drawn by this class.
            e.DrawDefault = true;
            return;
        }

        /// <summary>
        /// Left empty: in Details view, cells are painted by DrawSubItem.
        /// </summary>
        private void gallavoListView_DrawItem(object sender, DrawListViewItemEventArgs e) {
        }


        /// <summary>
        /// Matches a ListViewItem reference and an original column. An entry whose column is at or
        /// past the current column count ends the search with null.
        /// </summary>
        public EmbeddedObject getEmbeddedObjectBasedOnItem(ListViewItem item, int column) {
            foreach (EmbeddedObject eo in embeddedobjects) {
                if (eo.column >= Colord.Length) {
                    return null;
                }
                if (eo.item == item && eo.column == column) {
                    return eo;
                }
            }
            return null;
        }

        /// <summary>
        /// Puts the back colour of each embedded control and picture box back to its subitem's
        /// colour, undoing SelectControls.
        /// </summary>
        public void ClearSelectedControls() {
            foreach (EmbeddedObject eo in embeddedobjects) {
                if (eo.control != null) {
                    eo.control.BackColor = eo.tlvsubitem.LvSubItem.BackColor;
                }
            }

            foreach (TLVItem lvi in TlvItems) {
                int cols = lvi.SubItems.Count;
                for (int j = 0; j < cols; j++) {
                    PictureBox pb = lvi.SubItems[j].pb;
                    if (pb != null) {
                        pb.BackColor = lvi.SubItems[j].LvSubItem.BackColor;
                    }
                }
            }
        }

        /// <summary>
        /// line is a position in Items. The controls of that row are painted Aqua, and in the
        /// per-cell branch the picture box of the same column is painted Aqua too.
        /// </summary>
        private void SelectControls(int line) {
            if (line >= Items.Count || line < 0) {
                return;
            }
            foreach (EmbeddedObject eo in embeddedobjects) {
                // This reads the FullRowSelect of this class, which is false unless set, not the
                // base property that the constructor forces to true.
                if (FullRowSelect) {
                    if (eo.item == Items[line]) {
                        eo.control.BackColor = Color.Aqua;
                    }
                }
                else {
                    // The native order is read again here rather than through Colord.
                    int[] colord = GetColumnOrder();
                    if (eo.column < colord.Length) {
                        if (eo.item == Items[line]) {
                            eo.control.BackColor = Color.Aqua;
                        }
                        TLVItem tlvi = TlvItems.GetTLVItem(Items[line]);
                        if (eo.column < tlvi.SubItems.Count) {
                            PictureBox pb = tlvi.SubItems[eo.column].pb;
                            if (pb != null) {
                                pb.BackColor = Color.Aqua;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The native event is also used as a repaint hook: the FocussedsubitemSelected setter and
        /// several handlers call this directly. Embedded colours are reset each time, and the
        /// focussed row is highlighted when it is selected.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e) {
            base.OnSelectedIndexChanged(e);

            if (focussedSubitem.selected == false) {

                ClearSelectedControls();

                return;
            }
            ClearSelectedControls();
            if (this.focussedSubitem.selected) {
                SelectControls(focussedSubitem.row);
            }
        }


        /// <summary>
        /// A row or column of -1 means no cell. selected means the row was chosen with Return or
        /// Alt-click. focussed becomes false after Tab leaves the grid and true again once the grid
        /// has focus.
        /// </summary>
        public class FocussedSubitem
        {
            //these values refer to the re-ordered list already
            public bool selected = false;
            public int row = -1;
            public int column = -1;
            public bool focussed = true;
        }
        [System.ComponentModel.Browsable(false)]
        public FocussedSubitem Focussedsubitem {
            get {
                return focussedSubitem;
            }
        }

        FocussedSubitem focussedSubitem = new FocussedSubitem();

        [System.ComponentModel.Browsable(false)]
        public string FocussedSubitemText {
            get {
                if (focussedSubitem.row < 0 || focussedSubitem.column < 0) {
                    return "";
                }

                // The column is a display position, so Colord turns it into the subitem index.
                return Items[focussedSubitem.row].SubItems[Colord[focussedSubitem.column]].Text;
            }
        }

        /// <summary>
        /// Returns null when nothing is selected, or when the stored row no longer exists because
        /// the IndexOutOfRange is caught.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ListViewItem SelectedItem {
            get {
                if (focussedSubitem.selected) {
                    ListViewItem lvi;
                    try {
                        lvi = this.Items[focussedSubitem.row];
                    }
                    catch {
                        lvi = null;
                    }
                    return lvi;
                }
                else {
                    return null;
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public TLVItem SelectedTlvItem {
            get {
                if (focussedSubitem.selected) {
                    TLVItem lvi;
                    try {
                        // focussedSubitem.row is a position in Items, and ReverseRoword turns it
                        // into the TlvItems index; a stale or null array ends in the catch and
                        // returns null.
                        lvi = this.TlvItems[ReverseRoword[focussedSubitem.row]];
                    }

                    catch {
                        lvi = null;
                    }
                    return lvi;
                }
                else {
                    return null;
                }
            }
        }


        private bool FocussedsubitemSelected {
            get {
                return focussedSubitem.selected;

            }
            // Setting this also runs OnSelectedIndexChanged so the embedded controls are
            // recoloured right away.
            set {
                focussedSubitem.selected = value;
                OnSelectedIndexChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Compares element by element. Either array being null counts as different, so timerTick
        /// treats a missing Colord as a reorder.
        /// </summary>
        private bool compareArrays(int[] first, int[] second) {
            if (first == null || second == null) {
                return false;
            }
            if (first.Length != second.Length) {
                return false;
            }
            for (int i = 0; i < first.Length; i++) {
                if (first[i] != second[i]) {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Runs every 300 ms, and can also be called by any Control. It is the follow-up step for
        /// handlers that only set flags: repositioning, column resync, handing focus to
        /// nextTabControl and focusing the control at the focussed cell. The order of its stages
        /// matters, since each later stage can return early.
        /// </summary>
        public void timerTick(object sender, EventArgs e) {
            if (!(sender is Timer) && !(sender is Control)) {
                return;
            }
            if (!isOrderNonNull()) {
                return;
            }
            // Uses one of the repeats left by setAllEOBounds, if any.
            setAllEOBounds(-1);


            if (columnsreorderedflag.IsFlagSet()) {
                columnsreorderedflag.CountFlagDown(MethodBase.GetCurrentMethod().Name);
                // The flag is counted down on every tick, and the resync runs once the native
                // order differs from the stored one. For example, with Colord {0,1,2}, focus on
                // display column 1, and column 1 dragged to the front, the native order is
                // {1,0,2}; original column 1 is now at ReverseColord[1] = 0, so focus follows it.
                if (compareArrays(Colord, GetColumnOrder()) == false) {
                    //not equal
                    if (isOrderNonNull()) {
                        columnsreorderedflag.ClearFlag(MethodBase.GetCurrentMethod().Name);
                    }

                    int displayColumn = Focussedsubitem.column;
                    int originalColumn = -1;
                    if (Colord != null && displayColumn >= 0 && displayColumn < Colord.Length) {
                        originalColumn = Colord[displayColumn];
                    }

                    updateOrderArrays();
                    if (ReverseColord != null && originalColumn >= 0 && displayColumn >= 0 && originalColumn < ReverseColord.Length) {
                        Focussedsubitem.column = ReverseColord[originalColumn];
                    }


                    setAllEOBounds();

                    ClearSelectedControls();
                    ensureVisible();

                    this.Invalidate();

                }
            }

            // Focusing the parent first and then nextTabControl is repeated on each tick until
            // nextTabControl reports focus; then the flag is cleared.
            if (lostfocusflag.IsFlagSet() && nextTabControl != null) {
                if (!nextTabControl.Focused) {
                    Parent.Focus();
                    nextTabControl?.Focus();
                    lostfocusflag.CountFlagDown(MethodBase.GetCurrentMethod().Name);
                    return;
                }
                else {
                    lostfocusflag.ClearFlag(MethodBase.GetCurrentMethod().Name);
                }
            }

            // The grid took focus back after Tab. Marking a key so that the steps below focus the
            // cell's control, and falling back to cell 0,0, restores keyboard editing.
            if (focussedSubitem.focussed == false && this.Focused) {
                arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                focussedSubitem.focussed = true;
                Invalidate();
                if (focussedSubitem.row == -1 || focussedSubitem.column == -1) {
                    focussedSubitem.row = 0;
                    focussedSubitem.column = 0;
                }
            }
            else {
                // The grid is still left by Tab and not focused, so nothing below runs.
                if (focussedSubitem.focussed == false) {
                    return;
                }
            }

            if (!DoCellCoordinatesExist()) {
                return;
            }

            // Once a cell exists, the native selection is cleared on every tick that gets this
            // far; this class paints selection itself.
            if (SelectedItems.Count > 0) {
                SelectedItems.Clear();
            }

            foreach (EmbeddedObject eo in embeddedobjects) {
                // Only an embedded control standing at the focussed cell ends the tick here. It is
                // given focus only while a key flag is set, and the caret of a text box not yet
                // focused is put at the start.
                if (Roword[eo.row] == focussedSubitem.row && Colord[eo.column] == focussedSubitem.column) {
                    if (arrowkeydownflag.IsFlagSet() || anykeydownflag.IsFlagSet()) {
                        arrowkeydownflag.CountFlagDown(MethodBase.GetCurrentMethod().Name);
                        anykeydownflag.CountFlagDown(MethodBase.GetCurrentMethod().Name);
                        TextBox tb = eo.control as TextBox;
                        if (tb != null && !tb.Focused) {
                            tb.Select(0, 0);
                        }
                        if (eo.control.Focused == false) {
                            eo.control.Focus();
                        }
                    }
                    return;
                }
            }
            // With no embedded control at the cell, the list itself and the focussed row's item
            // take focus.
            if (arrowkeydownflag.IsFlagSet() || anykeydownflag.IsFlagSet()) {
                arrowkeydownflag.CountFlagDown(MethodBase.GetCurrentMethod().Name);
                anykeydownflag.CountFlagDown(MethodBase.GetCurrentMethod().Name);
                if (!this.Focused) {
                    this.Focus();
                }
                if (!Items[focussedSubitem.row].Focused) {
                    Items[focussedSubitem.row].Focused = true;
                }
            }
            return;
        }

        /// <summary>
        /// Back colour of a cell's picture box when that cell is focussed and the grid has focus.
        /// </summary>
        private Color colorimagefocus = Color.LightGreen;

        public Color Colorimagefocus {
            get {
                return colorimagefocus;
            }
            set {
                colorimagefocus = value;
            }
        }

        /// <summary>
        /// Back colour of the focussed cell's picture box while the grid is left by Tab.
        /// </summary>
        private Color colorimagenotfocus = Color.LightGray;

        public Color Colorimagenotfocus {
            get {
                return colorimagenotfocus;
            }
            set {
                colorimagenotfocus = value;
            }
        }

        /// <summary>
        /// Back colour of the other picture boxes in the focussed row once that row is selected.
        /// </summary>
        private Color colorimageselect = Color.Aqua;
        public Color Colorimageselect {
            get {
                return colorimageselect;
            }
            set {
                colorimageselect = value;
            }
        }

        /// <summary>
        /// Back colour of the embedded control at the focussed cell while the grid is left by Tab.
        /// </summary>
        private Color coloreonotfocus = Color.LightGray;
        public Color Coloreonotfocus {
            get {
                return coloreonotfocus;
            }
            set {
                coloreonotfocus = value;
            }
        }

        /// <summary>
        /// Given to the original control of an IGallavoClickControl at the focussed cell.
        /// </summary>
        private Color coloreoccfocus = Color.LightSalmon;
        public Color Coloreoccfocus {
            get {
                return coloreoccfocus;
            }
            set {
                coloreoccfocus = value;
            }
        }

        /// <summary>
        /// Given to a focussed IGallavoCustomControl whose incompleteEdit is set, so an unfinished
        /// edit stands out.
        /// </summary>
        private Color colorcustcontfocusincedit = Color.LightPink;
        public Color Colorcustcontfocusincedit {
            get {
                return colorcustcontfocusincedit;
            }
            set {
                colorcustcontfocusincedit = value;
            }
        }

        /// <summary>
        /// Given to a focussed IGallavoCustomControl with no unfinished edit.
        /// </summary>
        private Color colorcustcontfocus = Color.LightGreen;
        public Color Colorcustcontfocus {
            get {
                return colorcustcontfocus;
            }
            set {
                colorcustcontfocus = value;
            }
        }

        /// <summary>
        /// Given to the click controls in a selected row other than the focussed cell.
        /// </summary>
        private Color colorccselect = Color.Yellow;
        public Color Colorccselect {
            get {
                return colorccselect;
            }
            set {
                colorccselect = value;
            }
        }

        /// <summary>
        /// Given to the other embedded controls in a selected row other than the focussed cell.
        /// </summary>
        private Color colornotccselect = Color.Aqua;
        public Color Colornotccselect {
            get {
                return colornotccselect;
            }
            set {
                colornotccselect = value;
            }
        }

        /// <summary>
        /// Paints one cell and, in the same step, places and colours the picture box or embedded
        /// control over it. The two GridLines branches run the same steps, because EditorBounds
        /// applies the grid-line inset itself. A cell with an image shows its picture box and hides
        /// any embedded control.
        /// </summary>
        private void gallavoListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
            Control snder = sender as Control;
            if (snder == null) {
                return;
            }
            if (e == null || e.Item == null || Colord == null || ReverseColord == null) {
                return;
            }
            int row = e.Item.Index;
            int column = e.ColumnIndex;
            // e.ColumnIndex is an original column index; the focussed column is a display
            // position, so the comparisons below use this converted value.
            int displayColumn = ReverseColord[e.ColumnIndex];
            if (column < 0) {
                return;
            }


            if (TlvItems == null) {
                return;
            }

            EmbeddedObject eo = getEmbeddedObjectBasedOnItem(e.Item, e.ColumnIndex);

            TLVItem tlvItem = TlvItems.GetTLVItem(e.Item);
            if (tlvItem == null || column >= tlvItem.SubItems.Count) {
                return;
            }
            // An ImageIndex of 0 or more marks a picture cell.
            int imageIndex = tlvItem.SubItems[e.ColumnIndex].ImageIndex;


            if (GridLines == true) {

                if (imageIndex >= 0) {

                    PictureBox pb = tlvItem.SubItems[e.ColumnIndex].pb;

                    if (pb != null) {

                        // Placing the picture box during paint keeps it on the cell after scrolls
                        // that setAllEOBounds may have missed.
                        pb.Bounds = EditorBounds(e.Bounds);

                        pb.Visible = true;
                        if (eo != null) {
                            eo.control.Visible = false;
                        }

                        if (focussedSubitem.row == row && column < Colord.Length && focussedSubitem.column == displayColumn) {
                            if (focussedSubitem.focussed == true) {
                                pb.BackColor = Colorimagefocus;
                            }
                            else {
                                pb.BackColor = Colorimagenotfocus;
                            }
                        }

                        else {
                            if (focussedSubitem.row == row && focussedSubitem.selected && focussedSubitem.focussed) {
                                pb.BackColor = Colorimageselect;
                            }
                        }



                    }
                }
                else {
                    if (eo != null) {
                        eo.control.Visible = true;
                        eo.control.Bounds = EditorBounds(e.Bounds);
                        if (focussedSubitem.row == row && column < Colord.Length && focussedSubitem.column == displayColumn) {
                            if (focussedSubitem.focussed == false) {
                                eo.control.BackColor = coloreonotfocus;
                            }
                            else {
                                // Click controls are coloured through originalcontrol, which stays
                                // the control the cell was created with while the click control is
                                // swapped in.
                                if (eo.control is IGallavoClickControl) {
                                    eo.originalcontrol.BackColor = coloreoccfocus;
                                    eo.originalcontrol.Invalidate();
                                }
                                else {
                                    var cc = eo.originalcontrol as IGallavoCustomControl;
                                    if (cc != null) {
                                        if (cc.incompleteEdit) {
                                            eo.control.BackColor = colorcustcontfocusincedit;
                                        }
                                        else {
                                            eo.control.BackColor = colorcustcontfocus;
                                        }
                                        eo.control.Invalidate();
                                    }
                                }
                            }
                        }
                        else {
                            if (focussedSubitem.row == row && focussedSubitem.selected && focussedSubitem.focussed) {
                                if (eo.originalcontrol is IGallavoClickControl) {
                                    eo.control.BackColor = colorccselect;
                                }
                                else {
                                    eo.control.BackColor = colornotccselect;
                                }
                            }

                        }
                    }
                    else {
                        //Draw the subitem text manually to preserve the 
                        //default GridLine drawing.
                        if (((focussedSubitem.row == row && column < Colord.Length && focussedSubitem.column == displayColumn) || (focussedSubitem.row == row && focussedSubitem.selected))) {
                            // Only the focussed cell and the cells of a selected row are painted
                            // here; the other cells keep DrawDefault, so the native grid lines
                            // stay as drawn.
                            Rectangle bounds;
                            if (column == 0) {
                                // Column 0's own SubItem.Bounds spans the whole row in a ListView,
                                // so its cell rectangle is computed instead.
                                bounds = GetSubItemBoundsColumnZero(e.Item);
                            }
                            else {
                                bounds = e.SubItem.Bounds;
                            }
                            if (focussedSubitem.row == row && column < Colord.Length && focussedSubitem.column == displayColumn) {
                                if (focussedSubitem.focussed == false) {
                                    // LightGray marks the focussed cell while the grid is left by
                                    // Tab, and LightBlue marks it while the grid has focus.
                                    e.Graphics.FillRectangle(new SolidBrush(Color.LightGray), bounds);
                                    e.Graphics.DrawString(e.SubItem.Text, this.Font, new SolidBrush(e.SubItem.ForeColor), bounds);
                                }
                                else {
                                    e.Graphics.FillRectangle(new SolidBrush(Color.LightBlue), bounds);
                                    e.Graphics.DrawString(e.SubItem.Text, this.Font, new SolidBrush(e.SubItem.ForeColor), bounds);
                                }

                            }
                            else {
                                //show that the subitem is selected even though it will be focussed.
                                if (focussedSubitem.row == row && focussedSubitem.selected) {
                                    e.Graphics.FillRectangle(new SolidBrush(SystemColors.Highlight), bounds);
                                    e.Graphics.DrawString(e.SubItem.Text, this.Font, new SolidBrush(e.SubItem.ForeColor), bounds);
                                }
                                else {
                                    e.Graphics.FillRectangle(new SolidBrush(Color.LightBlue), bounds);
                                    e.Graphics.DrawString(e.SubItem.Text, this.Font, new SolidBrush(e.SubItem.ForeColor), bounds);
                                }
                            }
                        }
                        else {

                            e.DrawDefault = true;

                        }
                    }
                }
            }
            else {
                if (imageIndex >= 0) {
                    PictureBox pb = tlvItem.SubItems[e.ColumnIndex].pb;
                    if (pb != null) {
                        pb.Bounds = EditorBounds(e.Bounds);

                        pb.Visible = true;
                        if (eo != null) {
                            eo.control.Visible = false;
                        }

                        if (focussedSubitem.row == row && column < Colord.Length && focussedSubitem.column == displayColumn) {
                            if (focussedSubitem.focussed == true) {
                                pb.BackColor = Colorimagefocus;
                            }
                            else {
                                pb.BackColor = Colorimagenotfocus;
                            }
                        }
                        else {
                            if (focussedSubitem.row == row && focussedSubitem.selected && focussedSubitem.focussed) {
                                pb.BackColor = Colorimageselect;
                            }
                        }
                    }
                }
                else {
                    if (eo != null) {
                        eo.control.Visible = true;
                        eo.control.Bounds = EditorBounds(e.Bounds);

                        if (focussedSubitem.row == row && column < Colord.Length && focussedSubitem.column == displayColumn) {
                            if (focussedSubitem.focussed == false) {
                                eo.control.BackColor = coloreonotfocus;
                            }
                            else {
                                if (eo.control is IGallavoClickControl) {
                                    eo.originalcontrol.BackColor = coloreoccfocus;
                                    eo.originalcontrol.Invalidate();
                                }
                                else {
                                    var cc = eo.originalcontrol as IGallavoCustomControl;
                                    if (cc != null) {
                                        if (cc.incompleteEdit) {
                                            eo.control.BackColor = colorcustcontfocusincedit;
                                        }
                                        else {
                                            eo.control.BackColor = colorcustcontfocus;
                                        }
                                        eo.control.Invalidate();
                                    }
                                }
                            }
                        }
                        else {
                            if (focussedSubitem.row == row && focussedSubitem.selected && focussedSubitem.focussed) {
                                if (eo.originalcontrol is IGallavoClickControl) {
                                    eo.control.BackColor = colorccselect;
                                }
                                else {
                                    eo.control.BackColor = colornotccselect;
                                }
                            }

                        }
                    }
                    else {
                        //Draw the subitem text manually to preserve the 
                        //default GridLine drawing.
                        if (((focussedSubitem.row == row && column < Colord.Length && focussedSubitem.column == displayColumn) || (focussedSubitem.row == row && focussedSubitem.selected))) {
                            Rectangle bounds;
                            if (column == 0) {
                                bounds = GetSubItemBoundsColumnZero(e.Item);
                            }
                            else {
                                bounds = e.SubItem.Bounds;
                            }
                            if (focussedSubitem.row == row && column < Colord.Length && focussedSubitem.column == displayColumn) {
                                if (focussedSubitem.focussed == false) {
                                    e.Graphics.FillRectangle(new SolidBrush(Color.LightGray), bounds);
                                    e.Graphics.DrawString(e.SubItem.Text, this.Font, new SolidBrush(e.SubItem.ForeColor), bounds);
                                }
                                else {
                                    e.Graphics.FillRectangle(new SolidBrush(Color.LightBlue), bounds);
                                    e.Graphics.DrawString(e.SubItem.Text, this.Font, new SolidBrush(e.SubItem.ForeColor), bounds);
                                }

                            }
                            else {
                                //show that the subitem is selected even though it will be focussed.
                                if (focussedSubitem.row == row && focussedSubitem.selected) {
                                    e.Graphics.FillRectangle(new SolidBrush(SystemColors.Highlight), bounds);
                                    e.Graphics.DrawString(e.SubItem.Text, this.Font, new SolidBrush(e.SubItem.ForeColor), bounds);
                                }
                                else {
                                    e.Graphics.FillRectangle(new SolidBrush(Color.LightBlue), bounds);
                                    e.Graphics.DrawString(e.SubItem.Text, this.Font, new SolidBrush(e.SubItem.ForeColor), bounds);
                                }
                            }
                        }
                        else {


                            e.DrawDefault = true;
                        }
                    }
                }

            }


        }

        /// <summary>
        /// Gives column 0 a rectangle of one cell. Its left edge is the row's left plus the widths
        /// of the columns displayed before column 0, found by walking Colord. An item of null gives
        /// Rectangle.Empty.
        /// </summary>
        private Rectangle GetSubItemBoundsColumnZero(ListViewItem Item) {
            Rectangle subItemRect = Rectangle.Empty;
            if (Item == null) {
                return subItemRect;
            }
            // Get the bounds of the whole item, including all of its subitems.
            Rectangle itemRect = Item.GetBounds(ItemBoundsPortion.Entire);
            int szsofar = itemRect.Left;
            ColumnHeader columnfound = this.Columns[Colord[0]];
            for (int i = 0; i < Colord.Length; i++) {
                ColumnHeader col = this.Columns[Colord[i]];
                // The subitems get a left coordinate that includes the total width 
                // of the columns displayed before column zero.

                if (col.Index == 0) {
                    break;
                }
                else {
                    szsofar += col.Width;
                }
            }

            subItemRect = new Rectangle(szsofar, itemRect.Top, columnfound.Width, itemRect.Height);

            return subItemRect;
        }



        /// <summary>
        /// Gives each TlvItems row's position in Items. It returns null when either collection is
        /// missing, or when any wrapper's item is not in Items.
        /// </summary>
        public int[] GetRowOrder() {
            if (TlvItems == null || Items == null) {
                return null;
            }

            int[] order = new int[TlvItems.Count];
            int j = 0;
            foreach (TLVItem lvi in TlvItems) {
                order[j] = Items.IndexOf(lvi.LvItem);
                if (order[j] < 0) {
                    return null;// might be sorted in between
                }
                j++;
            }
            return order;
        }

        /// <summary>
        /// Fills an unmanaged buffer of one int per column through LVM_GETCOLUMNORDERARRAY. The
        /// buffer is freed on both paths, and a zero reply gives null.
        /// </summary>
        public int[] GetColumnOrder() {
            if (Columns == null) {
                return null;
            }
            int[] order = new int[Columns.Count];
            IntPtr lPar = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * Columns.Count);
            if (SendMessage(Handle, LVM_GETCOLUMNORDERARRAY, new IntPtr(Columns.Count), lPar) == 0) {
                Marshal.FreeHGlobal(lPar);
                return null;
            }
            Marshal.Copy(lPar, order, 0, Columns.Count);
            Marshal.FreeHGlobal(lPar);
            return order;
        }


        /// <summary>
        /// row and col are the original indices, and row is used for Items and TlvItems alike. A
        /// second control for a cell that already has one is dropped, and the first one stays.
        /// </summary>
        public void addEmbeddedObj(int row, int col, Control control) {
            int[] colord = GetColumnOrder();
            if (getEmbeddedObject(row, col) != null) {
                return;
            }

            EmbeddedObject eo = new EmbeddedObject();
            eo.row = row;
            eo.column = col;
            eo.control = control;
            eo.originalcontrol = control;
            eo.item = Items[row];
            eo.tlvitem = TlvItems[row];
            eo.tlvsubitem = TlvItems[row].SubItems[col];

            // The click control stays hidden until embeddedObject_helper swaps it in for editing.
            IGallavoClickControl cc = control as IGallavoClickControl;
            if (cc != null) {
                eo.clickcontrol = cc.clickcontrol;
                eo.clickcontrol.Visible = false;
                // Mono's read-only text box raises DoubleClick for the second press; .NET a Click.
                control.DoubleClick += new EventHandler(embeddedObject_Click);
            }

            embeddedobjects.Add(eo);
            // Every embedded control reaches embeddedObject_Click on a click, which moves the
            // focussed cell to it.
            control.Click += new EventHandler(embeddedObject_Click);
            if (eo.clickcontrol != null) {
                // When the click control loses focus, cc_lostfocus cancels the edit and swaps the
                // original control back.
                eo.clickcontrol.LostFocus += new EventHandler(cc_lostfocus);
            }
            // This first placement has no EditorBounds inset; the next paint or setAllEOBounds
            // corrects it.
            control.Bounds = getSubItmBound(eo.item, eo.column);

            this.Controls.Add(control);
            this.Controls.Add(eo.clickcontrol);

            IGallavoCustomControl ctc = control as IGallavoCustomControl;
            if (ctc != null) {
                // Wires the control's editing events back to this list. Only IGallavoCustomControl
                // implementers can report accept, cancel and keys.
                ctc.Accept += new JsonEventHandler(d_OnAccept);
                ctc.Cancel += new CancelEventHandler(d_OnCancel);
                ctc.GallavoKeyDown += new KeyEventHandler(d_OnGallavoKeyDown);
                ctc.GallavoDoubleClick += new MouseEventHandler(d_OnDoubleClick);
                ctc.GallavoSpace += new EventHandler(d_OnSpace);
                ctc.GallavoBefore += new EventHandler(d_OnBefore);
                ctc.GallavoMouseDown += new MouseEventHandlerExtra(d_OnGallavoMouseDown);
                ctc.gallavoListView += new GallavoListViewEventHandler(d_GallavoListView);

            }



        }

        /// <summary>
        /// Lets an embedded control ask which list it sits in.
        /// </summary>
        protected GallavoListView d_GallavoListView() {
            return this;
        }

        /// <summary>
        /// Finds the entry by its current control and raises BeforeLabelEdit with the control's own
        /// cell and the focussed display cell. embeddedObject_helper calls it before switching
        /// eo.control to the click control, because afterwards this lookup would not match the
        /// original sender.
        /// </summary>
        protected void d_OnBefore(object sender, EventArgs e) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }
            EmbeddedObject eo = null;
            foreach (EmbeddedObject localeo in embeddedobjects) {
                if (localeo.control == control) {
                    eo = localeo;
                    break;
                }
            }
            if (eo == null) {
                return;
            }


            if (BeforeLabelEdit != null) {
                TlvSIEventArgsNC siea = new TlvSIEventArgsNC();

                siea.item = TlvItems[eo.row];
                siea.itemindex = eo.row;

                siea.reorderedItemindex = focussedSubitem.row;



                siea.subItem = TlvItems[eo.row].SubItems[eo.column];
                siea.subItemIndex = eo.column;
                siea.reorderedSubItemIndex = focussedSubitem.column;


                BeforeLabelEdit?.Invoke(control, siea);
            }
        }
        /// <summary>
        /// Space in an embedded control acts like a click on it.
        /// </summary>
        protected void d_OnSpace(object sender, EventArgs e) {
            embeddedObject_Click(sender, e);
        }
        /// <summary>
        /// Selects the focussed row and raises DoubleClick with the indices of the clicked
        /// control's own cell. Unless a handler cancels, ActionSelection follows for the focussed
        /// cell.
        /// </summary>
        public void d_OnDoubleClick(object sender, MouseEventArgs e) {

            Control control = sender as Control;
            if (control == null) {
                return;
            }


            EmbeddedObject eo = null;
            foreach (EmbeddedObject localeo in embeddedobjects) {
                if (localeo.control == control || localeo.originalcontrol == control) {
                    eo = localeo;
                    break;
                }
            }
            if (eo == null) {
                return;
            }
            // Without a focussed cell nothing is raised, even for a control of a known cell.
            if (focussedSubitem.row == -1 || focussedSubitem.column == -1) {
                return;
            }
            focussedSubitem.selected = true;
            OnSelectedIndexChanged(EventArgs.Empty);
            Invalidate();
            bool cancelled = false;
            if (DoubleClick != null) {
                TlvSIEventArgs siea = new TlvSIEventArgs();
                siea.item = TlvItems[eo.row];
                siea.itemindex = eo.row;
                siea.reorderedItemindex = focussedSubitem.row;
                siea.subItem = TlvItems[eo.row].SubItems[eo.column];
                siea.subItemIndex = eo.column;
                siea.reorderedSubItemIndex = focussedSubitem.column;
                siea.cancelled = false;
                DoubleClick?.Invoke(control, siea, e);
                cancelled = siea.cancelled;
            }

            if (cancelled == false) {
                this.SendActionedEvent(control);
            }
        }
        protected override void OnDoubleClick(EventArgs e) {
            base.OnDoubleClick(e);
            ListView_DoubleClick(this, e);
        }
        /// <summary>
        /// Selects the focussed row and raises DoubleClick for the focussed cell, translated to
        /// original indices. It passes the last mouse-down arguments, because plain EventArgs carry
        /// no position.
        /// </summary>
        public void ListView_DoubleClick(object sender, EventArgs e) {
            if (!isOrderNonNull()) {
                return;
            }
            if (focussedSubitem.row == -1 || focussedSubitem.column == -1) {
                return;
            }
            focussedSubitem.selected = true;

            OnSelectedIndexChanged(EventArgs.Empty);
            Invalidate();

            bool cancelled = false;
            if (DoubleClick != null) {

                TlvSIEventArgs siea = new TlvSIEventArgs();
                siea.item = TlvItems[ReverseRoword[focussedSubitem.row]];
                siea.itemindex = ReverseRoword[focussedSubitem.row];

                siea.reorderedItemindex = focussedSubitem.row;
                siea.subItem = TlvItems[ReverseRoword[focussedSubitem.row]].SubItems[Colord[focussedSubitem.column]];
                siea.subItemIndex = Colord[focussedSubitem.column];
                siea.reorderedSubItemIndex = focussedSubitem.column;
                siea.cancelled = false;
                DoubleClick?.Invoke(this, siea, Mea);
                cancelled = siea.cancelled;
            }
            if (cancelled == false) {
                this.SendActionedEvent(this);
            }

        }


        /// <summary>
        /// Handles keys pressed in the list itself. Navigation moves the focussed cell: Up and Down
        /// by row, Left and Right by display column, both clamped to the edges. Page keys only
        /// scroll. Return selects the row first and raises ActionSelection on the second press, and
        /// Tab leaves the grid. Every other key, and any Ctrl or Alt combination, is left to the
        /// native list.
        /// </summary>
        protected void d_OnTLVKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {

            Control control = sender as Control;
            if (control == null) {
                return;
            }

            if (e.KeyCode == Keys.ShiftKey) {
                return;
            }
            if (e.KeyCode == Keys.ControlKey) {
                return;
            }

            if (e.KeyCode == Keys.Alt) {
                return;
            }
            //those keys we don't need to catch...
            if ((e.KeyData & Keys.Shift) == Keys.Shift && e.KeyCode != Keys.Tab && e.KeyCode != Keys.F1 && e.KeyCode != Keys.F2) {
                return;
            }
            if ((e.KeyData & Keys.Control) == Keys.Control) {
                return;

            }
            if ((e.KeyData & Keys.Alt) == Keys.Alt) {
                return;

            }
            if ((e.KeyData & Keys.Shift) != Keys.Shift) {
                if (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down && e.KeyCode != Keys.Left && e.KeyCode != Keys.Right && e.KeyCode != Keys.Next && e.KeyCode != Keys.Prior && e.KeyCode != Keys.End && e.KeyCode != Keys.Home && e.KeyCode != Keys.Return && e.KeyCode != Keys.Tab && e.KeyCode != Keys.Space) {
                    return;
                }
            }


            // Tab is excluded so that timerTick does not pull focus back into a cell after the
            // grid was left.
            if (e.KeyCode != Keys.Tab) {
                anykeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
            }

            // The first handled key with no focussed cell only places focus on cell 0,0, and the
            // key itself has no other effect.
            if (focussedSubitem.row == -1 || focussedSubitem.column == -1) {
                focussedSubitem.row = 0;
                focussedSubitem.column = 0;
                SelectedIndices.Clear();
                return;
            }
            // One Control was selected after clicking mouse....
            if (e.KeyCode != Keys.Return) {
                SelectedItems.Clear();
            }


            int previousrow = focussedSubitem.row;

            int[] roword = GetRowOrder();
            int[] colord = GetColumnOrder();
            ListViewItem lvi = Items[focussedSubitem.row];
            int rowct = Items.Count;
            int colct = lvi.SubItems.Count;

            if (e.KeyCode == Keys.Up) {
                // Clamped at the edges. For example, Up on row 0 stays at 0, and Down on the last
                // of 10 rows stays at 9.
                focussedSubitem.row = focussedSubitem.row > 0 ? focussedSubitem.row - 1 : 0;
                e.Handled = true;
                arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                // Reverts an unfinished edit held by the sender, which for the list itself changes
                // nothing.
                checkAndRevertGallavoControl(null, control);

                lastcontrol = control;
            }
            else {
                if (e.KeyCode == Keys.Down) {
                    focussedSubitem.row = focussedSubitem.row < rowct - 1 ? focussedSubitem.row + 1 : rowct - 1;
                    e.Handled = true;
                    arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                    checkAndRevertGallavoControl(null, control);

                    lastcontrol = control;
                }
                else {
                    if (e.KeyCode == Keys.Left) {
                        focussedSubitem.column = focussedSubitem.column > 0 ? focussedSubitem.column - 1 : 0;
                        e.Handled = true;
                        arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                        checkAndRevertGallavoControl(null, control);

                        lastcontrol = control;
                    }
                    else {
                        if (e.KeyCode == Keys.Right) {
                            // The column limit comes from the subitem count of the current row.
                            // For example, with 4 subitems, Right from display column 3 stays at
                            // 3.
                            focussedSubitem.column = focussedSubitem.column < colct - 1 ? focussedSubitem.column + 1 : colct - 1;
                            e.Handled = true;
                            arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                            checkAndRevertGallavoControl(null, control);

                            lastcontrol = control;
                        }
                        else {
                            // Page and end keys scroll the view without moving the focussed cell,
                            // and return before the steps below.
                            if (e.KeyCode == Keys.Next) {
                                ScrollV(scrollvmode.pagedown);
                                e.Handled = true;
                                return;
                            }
                            else {
                                if (e.KeyCode == Keys.Prior) {
                                    ScrollV(scrollvmode.pageup);
                                    e.Handled = true;
                                    return;
                                }
                                else {
                                    if (e.KeyCode == Keys.End) {
                                        ScrollV(scrollvmode.end);
                                        e.Handled = true;
                                        return;
                                    }
                                    else {
                                        if (e.KeyCode == Keys.Home) {
                                            ScrollV(scrollvmode.home);
                                            e.Handled = true;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Any key but Return drops the selection of the row; selecting and actioning are
            // Return's job.
            if (e.KeyCode != Keys.Return) {
                FocussedsubitemSelected = false;
                ClearSelectedControls();

                SelectedItems.Clear();
            }

            // The final Focus at the end of this method takes focus back into the grid.
            // lostfocusflag is what makes timerTick keep handing focus to nextTabControl
            // afterwards.
            if (e.KeyCode == Keys.Tab) {
                ClearSelectedControls();
                focussedSubitem.focussed = false;
                Invalidate();
                if (nextTabControl != null) {
                    lostfocusflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                    Focus();
                    nextTabControl.Focus();
                }
            }


            if (e.Shift == true && e.KeyCode == Keys.F2) {
                GallavoListViewInfo();
                e.Handled = true;
                return;
            }
            if (e.Shift == true && e.KeyCode == Keys.F3) {
                e.Handled = true;
                return;
            }
            // The first Return marks the row selected, both in focussedSubitem and in the native
            // list. A Return on a row that is already selected raises ActionSelection.
            if (e.KeyCode == Keys.Return) {
                if (focussedSubitem.selected == false) {
                    FocussedsubitemSelected = true;
                    if (Items[focussedSubitem.row].Selected == false || SelectedItems.Count > 1) {
                        SelectedItems.Clear();
                    }
                    if (Items[focussedSubitem.row].Selected == false) {
                        Items[focussedSubitem.row].Selected = true;
                    }

                }
                else {
                    SendActionedEvent(sender);
                }
                e.Handled = true;
            }
            if (e.KeyCode == Keys.Space) {
                // Marked handled so the native list does not act on Space.
                e.Handled = true;
            }


            //This code makes sure the highlighted cell is always visible and the user can see all of the cell
            if (focussedSubitem.row != -1 && focussedSubitem.column != -1) {
                ensureVisible();
            }

            //Focus unfocussed gallavo control 
            foreach (EmbeddedObject eo in embeddedobjects) {
                // The indices from this method's own fresh order arrays find the embedded control
                // at the new cell, which then takes focus; otherwise the list keeps it. The old
                // and new rows are repainted to move the highlight.
                if (roword[eo.row] == focussedSubitem.row && colord[eo.column] == focussedSubitem.column) {
                    lastcontrol = eolastcontrol = eo.control;
                    eo.control.Focus();
                    eo.control.Invalidate();
                    RedrawItems(previousrow, focussedSubitem.row);
                    return;
                }
            }
            this.Focus();
            RedrawItems(previousrow, focussedSubitem.row);
        }




        /// <summary>
        /// Scrolls the focussed row into view vertically, then scrolls sideways until its cell
        /// shows with a margin, and then repositions the controls for the new offsets.
        /// </summary>
        public void ensureVisible() {
            if (focussedSubitem.row < 0 || focussedSubitem.column < 0) {
                return;
            }
            this.EnsureVisible(focussedSubitem.row);
            Rectangle r = Items[focussedSubitem.row].SubItems[Colord[focussedSubitem.column]].Bounds;
            // The width is taken from the column, because column 0's SubItem.Bounds spans the
            // whole row.
            r.Width = Columns[Colord[focussedSubitem.column]].Width;
            ScrollHorizontalToBounds(r);
            setAllEOBounds();
        }

        /// <summary>
        /// Keeps a 25 pixel margin around the cell. For example, X -40 scrolls by -65. X 300 and
        /// width 100 in a list 350 wide scrolls by 75. A cell wider than the list is aligned by its
        /// left edge only.
        /// </summary>
        private void ScrollHorizontalToBounds(Rectangle bounds) {

            //free space to the left can be seen by scrolling.
            int bdslft = bounds.X - 25;
            //scrollable free space to the right can be seen by scrolling 
            int bdsrt = bounds.X + 25 + bounds.Width;
            if (bdslft < 0) {
                ScrollH(bdslft);
            }
            else {
                if (bdsrt > this.Bounds.Width) {
                    ScrollH(bdsrt - this.Bounds.Width);
                }
            }
        }




        /// <summary>
        /// Checks the focussed cell against the current item count and the subitem count of that
        /// row, so it can be checked before Items is indexed.
        /// </summary>
        public bool DoCellCoordinatesExist() {
            if (focussedSubitem.row < 0 || focussedSubitem.column < 0 || focussedSubitem.row >= Items.Count || focussedSubitem.column >= Items[focussedSubitem.row].SubItems.Count) {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Raises ActionSelection for the focussed cell with its original and display indices. It
        /// does nothing without a Control sender, the order arrays or a valid cell.
        /// </summary>
        protected void SendActionedEvent(object sender) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }

            if (!isOrderNonNull()) {
                return;
            }

            if (!DoCellCoordinatesExist()) {
                return;
            }

            TlvSIEventArgsNC siea = new TlvSIEventArgsNC();

            siea.item = TlvItems[ReverseRoword[focussedSubitem.row]];
            siea.itemindex = ReverseRoword[focussedSubitem.row];

            siea.reorderedItemindex = focussedSubitem.row;
            siea.subItem = TlvItems[ReverseRoword[focussedSubitem.row]].SubItems[Colord[focussedSubitem.column]];
            siea.subItemIndex = Colord[focussedSubitem.column];
            siea.reorderedSubItemIndex = focussedSubitem.column;

            ActionSelection?.Invoke(control, siea);
        }
        /// <summary>
        /// Tab is made an input key so KeyDown sees it, instead of the form moving focus before the
        /// grid can clear its own state.
        /// </summary>
        protected void TLV_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e) {
            if (e.KeyCode == Keys.Tab) {
                e.IsInputKey = true;
            }
        }


        /// <summary>
        /// Handles keys reported by embedded controls, with the same filter as d_OnTLVKeyDown.
        /// Arrows move the cell only while one is focussed. Return on a row that is already
        /// selected raises ActionSelection right away. Tab returns once nextTabControl has focus.
        /// </summary>
        public void d_OnGallavoKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }


            if (e.KeyCode == Keys.ShiftKey) {
                return;
            }
            if (e.KeyCode == Keys.ControlKey) {
                return;
            }

            if (e.KeyCode == Keys.Alt) {
                return;
            }
            //those keys we don't need to catch...
            if ((e.KeyData & Keys.Shift) == Keys.Shift && e.KeyCode != Keys.Tab && e.KeyCode != Keys.F1 && e.KeyCode != Keys.F2) {
                return;
            }
            if ((e.KeyData & Keys.Control) == Keys.Control) {
                return;

            }
            if ((e.KeyData & Keys.Alt) == Keys.Alt) {
                return;

            }
            if ((e.KeyData & Keys.Shift) != Keys.Shift) {
                if (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down && e.KeyCode != Keys.Left && e.KeyCode != Keys.Right && e.KeyCode != Keys.Next && e.KeyCode != Keys.Prior && e.KeyCode != Keys.End && e.KeyCode != Keys.Home && e.KeyCode != Keys.Return && e.KeyCode != Keys.Tab && e.KeyCode != Keys.Space) {
                    return;
                }
            }


            // As in d_OnTLVKeyDown, Tab does not arm the refocusing done by timerTick.
            if (e.KeyCode != Keys.Tab) {
                anykeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
            }


            int previousrow = focussedSubitem.row;
            if (focussedSubitem.row != -1 && focussedSubitem.column != -1) {
                ListViewItem lvi = Items[focussedSubitem.row];
                int rowct = Items.Count;
                int colct = lvi.SubItems.Count;

                if (e.KeyCode == Keys.Up) {
                    focussedSubitem.row = focussedSubitem.row > 0 ? focussedSubitem.row - 1 : 0;
                    e.Handled = true;
                    arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                    checkAndRevertGallavoControl(null, control);

                    lastcontrol = control;

                }
                else {
                    if (e.KeyCode == Keys.Down) {
                        focussedSubitem.row = focussedSubitem.row < rowct - 1 ? focussedSubitem.row + 1 : rowct - 1;
                        e.Handled = true;
                        arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                        checkAndRevertGallavoControl(null, control);
                        lastcontrol = control;

                    }
                    else {
                        if (e.KeyCode == Keys.Left) {
                            focussedSubitem.column = focussedSubitem.column > 0 ? focussedSubitem.column - 1 : 0;
                            e.Handled = true;
                            arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                            checkAndRevertGallavoControl(null, control);
                            lastcontrol = control;

                        }
                        else {
                            if (e.KeyCode == Keys.Right) {
                                focussedSubitem.column = focussedSubitem.column < colct - 1 ? focussedSubitem.column + 1 : colct - 1;
                                e.Handled = true;
                                arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                                checkAndRevertGallavoControl(null, control);
                                lastcontrol = control;
                            }
                            else {
                                if (e.KeyCode == Keys.Next) {
                                    ScrollV(scrollvmode.pagedown);
                                    e.Handled = true;
                                    return;
                                }
                                else {
                                    if (e.KeyCode == Keys.Prior) {
                                        ScrollV(scrollvmode.pageup);
                                        e.Handled = true;
                                        return;
                                    }
                                    else {
                                        if (e.KeyCode == Keys.End) {
                                            ScrollV(scrollvmode.end);
                                            e.Handled = true;
                                            return;
                                        }
                                        else {
                                            if (e.KeyCode == Keys.Home) {
                                                ScrollV(scrollvmode.home);
                                                e.Handled = true;
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }

            if (e.Shift == true && e.KeyCode == Keys.F2) {
                GallavoListViewInfo();
                e.Handled = true;
                return;
            }
            if (e.KeyCode == Keys.Return) {
                // The focussed row is assumed to exist here.
                if (Items[focussedSubitem.row].Selected == true) {
                    SendActionedEvent(sender);
                    e.Handled = true;
                    return;
                }
            }
            // Without nextTabControl, Tab only marks the grid unfocussed and then goes on like any
            // other key.
            if (e.KeyCode == Keys.Tab) {
                ClearSelectedControls();
                focussedSubitem.focussed = false;


                Invalidate();
                if (nextTabControl != null) {
                    this.Parent.Focus();
                    nextTabControl.Focus();
                    lostfocusflag.SetFlag(MethodBase.GetCurrentMethod().Name);
                    e.Handled = true;
                    return;
                }
            }
            // One Control was selected after clicking mouse....
            if (e.KeyCode != Keys.Return) {
                FocussedsubitemSelected = false;
                ClearSelectedControls();

                SelectedItems.Clear();
            }

            if (e.KeyCode == Keys.Return) {
                if (focussedSubitem.selected == false) {
                    FocussedsubitemSelected = true;
                    if (Items[focussedSubitem.row].Selected == false || SelectedItems.Count > 1) {
                        SelectedItems.Clear();
                    }
                    if (Items[focussedSubitem.row].Selected == false) {
                        Items[focussedSubitem.row].Selected = true;
                    }

                }
                else {
                    SendActionedEvent(sender);
                }
                e.Handled = true;
            }


            //This code makes sure the highlighted cell is always visible and the user can see all of the cell
            if (focussedSubitem.row != -1 && focussedSubitem.column != -1) {


                // The same steps as ensureVisible.
                this.EnsureVisible(focussedSubitem.row);

                Rectangle r = Items[focussedSubitem.row].SubItems[Colord[focussedSubitem.column]].Bounds;
                r.Width = Columns[Colord[focussedSubitem.column]].Width;
                ScrollHorizontalToBounds(r);
                setAllEOBounds();
            }
            //Focus unfocussed gallavo control 
            foreach (EmbeddedObject eo in embeddedobjects) {
                // Here the column match is made by original index, by comparing eo.column with
                // Colord at the focussed display column.
                if (Roword[eo.row] == focussedSubitem.row && eo.column == Colord[focussedSubitem.column]) {
                    lastcontrol = eolastcontrol = eo.control;
                    RedrawItems(previousrow, focussedSubitem.row);

                    eo.control.Invalidate();
                    eo.control.Focus();
                    return;
                }
            }
            this.Focus();

            RedrawItems(previousrow, focussedSubitem.row);
        }


        /// <summary>
        /// Tells whether the control, whether original or swapped in, sits at the focussed cell;
        /// the cell is translated to original indices through ReverseRoword and Colord.
        /// </summary>
        public bool isSubitemFocussed(System.Windows.Forms.Control control) {
            if (focussedSubitem.row != -1 && focussedSubitem.column != -1) {
                foreach (EmbeddedObject eo in embeddedobjects) {
                    if (eo.originalcontrol == control || eo.control == control) {
                        if (ReverseRoword[focussedSubitem.row] == eo.row && Colord[focussedSubitem.column] == eo.column) {
                            return true;
                        }
                    }
                }
                return false;
            }
            else {
                return false;
            }
        }


        /// <summary>
        /// Repaints only the focussed row, or the whole list when no cell is focussed.
        /// </summary>
        public void RedrawItem() {
            RedrawItems(focussedSubitem.row, focussedSubitem.row);

        }
        /// <summary>
        /// A negative index repaints everything. Otherwise the smaller index goes first, because
        /// base.RedrawItems expects start no greater than end; for example, 5 and 2 become 2 to 5.
        /// </summary>
        protected void RedrawItems(int startindex, int endindex) {
            if (startindex < 0 || endindex < 0) {
                Invalidate();
                return;
            }
            if (endindex > startindex) {
                base.RedrawItems(startindex, endindex, true);
            }
            else {
                base.RedrawItems(endindex, startindex, true);
            }
        }




        /// <summary>
        /// Runs when an embedded control accepts an edit. It raises AfterLabelEditCancelOrAccept
        /// and then AfterLabelEdit, swaps a click control back, and marks a key so that timerTick
        /// returns focus to the cell.
        /// </summary>
        protected void d_OnAccept(object sender, EventArgs e, string json = "") {
            Control control = sender as Control;
            if (control == null) {
                return;
            }

            EmbeddedObject eo = null;
            foreach (EmbeddedObject localeo in embeddedobjects) {
                if (localeo.control == control) {
                    eo = localeo;
                    break;
                }
            }
            if (eo == null) {
                return;
            }


            // An accept raised while d_OnCancel restores the text is dropped.
            if (this.cancelling == true) {
                return;
            }
            if (!DoCellCoordinatesExist()) {
                // An editor's click may accept before it focuses its cell: the edited cell is its own.
                if (!isOrderNonNull()) {
                    return;
                }
                focussedSubitem.row = Roword[eo.row];
                focussedSubitem.column = ReverseColord[eo.column];
            }
            IGallavoCustomControl cc = eo.originalcontrol as IGallavoCustomControl;
            if (cc != null) {
                // The cell's current text is kept before setTLVText is handed the subitem, so a
                // handler that sets cancelled gets it put back.
                String text = TlvItems[eo.row].SubItems[eo.column].Text;
                cc.setTLVText(TlvItems[eo.row].SubItems[eo.column].LvSubItem);
                bool cancellabeleditcalled = false;
                if (AfterLabelEditCancelOrAccept != null && eo != null && !cancelling) {
                    TlvSIEventArgs siea1 = new TlvSIEventArgs();

                    siea1.item = eo.tlvitem;
                    siea1.itemindex = eo.row;

                    siea1.reorderedItemindex = focussedSubitem.row;
                    siea1.subItem = eo.tlvsubitem;
                    siea1.subItemIndex = eo.column;
                    siea1.reorderedSubItemIndex = focussedSubitem.column;

                    siea1.cancelled = false;
                    AfterLabelEditCancelOrAccept(control, siea1, json);
                    cancellabeleditcalled = siea1.cancelled;
                    if (cancellabeleditcalled) {
                        TlvItems[eo.row].SubItems[eo.column].Text = text;
                    }
                }
                if (cancellabeleditcalled == false) {
                    if (AfterLabelEdit != null && eo != null && !cancelling) {
                        TlvSIEventArgsNC siea1 = new TlvSIEventArgsNC();

                        siea1.item = eo.tlvitem;
                        siea1.itemindex = eo.row;

                        siea1.reorderedItemindex = focussedSubitem.row;
                        siea1.subItem = eo.tlvsubitem;
                        siea1.subItemIndex = eo.column;
                        siea1.reorderedSubItemIndex = focussedSubitem.column;

                        AfterLabelEdit?.Invoke(control, siea1, json);

                    }
                }
            }
            // The click control used for the edit is hidden again, and the original control
            // returns to the cell.
            if (eo.clickcontrol != null && eo.clickcontrol == eo.control) {
                revertclickcontrol(eo.control, EventArgs.Empty);
            }

            arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
            Invalidate();
        }

        /// <summary>
        /// activated makes d_OnCancel clear the control's incompleteEdit as well as reloading its
        /// text.
        /// </summary>
        public enum clearIncompleteEditSignal {
            activated, notActivated
        }

        /// <summary>
        /// Reloads the cell's text into the control through getTLVText, swaps a click control back,
        /// and marks a key so that timerTick refocuses. A sender that is not an embedded control
        /// only toggles cancelling.
        /// </summary>
        public void d_OnCancel(object sender, EventArgs e, clearIncompleteEditSignal clear = clearIncompleteEditSignal.notActivated) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }
            // Set before getTLVText, so any Accept it triggers is ignored.
            cancelling = true;

            EmbeddedObject eo = null;
            foreach (EmbeddedObject localeo in embeddedobjects) {
                if (localeo.control == control) {
                    eo = localeo;
                    break;
                }
            }
            if (eo == null) {
                cancelling = false;
                return;
            }
            IGallavoCustomControl cc = eo.originalcontrol as IGallavoCustomControl;
            if (cc != null) {
                cc.getTLVText(TlvItems[eo.row].SubItems[eo.column].LvSubItem);
                if (clear == clearIncompleteEditSignal.activated) {
                    cc.incompleteEdit = false;
                }
            }

            cancelling = false;
            if (eo.clickcontrol != null && eo.clickcontrol == eo.control) {
                revertclickcontrol(eo.control, EventArgs.Empty);
            }
            arrowkeydownflag.SetFlag(MethodBase.GetCurrentMethod().Name);
            Invalidate();
        }

        /// <summary>
        /// Looks up by original row and column and gives the first match, or null.
        /// </summary>
        public EmbeddedObject getEmbeddedObject(int row, int column) {
            foreach (EmbeddedObject eo in embeddedobjects) {
                if (eo.row == row && eo.column == column) {
                    return eo;
                }
            }
            return null;
        }

        /// <summary>
        /// Cancels the edit of the click control that lost focus, unless the newly focused control
        /// is a child of it.
        /// </summary>
        private void cc_lostfocus(object sender, EventArgs e) {

            Control control = sender as Control;
            if (control == null) {
                return;
            }

            EmbeddedObject eo = null;
            foreach (EmbeddedObject localeo in embeddedobjects) {
                if (control == localeo.control) {
                    eo = localeo;
                    break;
                }
            }

            // Under Mono a click moves the focus into a combo's own text box; that is no leaving.
            if (eo != null && FindFocusedControl(control.FindForm())?.Parent != control) {
                d_OnCancel(eo.control, EventArgs.Empty, clearIncompleteEditSignal.notActivated);
            }

        }

        /// <summary>
        /// Hides the click control, shows the original and makes the original current again; a
        /// control that is not currently a swapped-in click control is left as it is.
        /// </summary>
        private void revertclickcontrol(object sender, EventArgs e) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }

            EmbeddedObject eo = null;
            foreach (EmbeddedObject localeo in embeddedobjects) {
                if (control == localeo.control) {
                    eo = localeo;
                    break;
                }
            }

            if (eo != null && eo.clickcontrol != null && eo.control == eo.clickcontrol) {
                eo.clickcontrol.Visible = false;
                eo.originalcontrol.Visible = true;
                eo.control = eo.originalcontrol;
            }
        }

        /// <summary>
        /// Runs on a press in the list itself. It reverts any unfinished edit in the previous
        /// control, then moves the focussed cell to the cell under the pointer. Pressing empty
        /// space clears it. MouseDown is raised with the outcome.
        /// </summary>
        protected void listView_MouseDown(object sender, MouseEventArgs e) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }

            checkAndRevertGallavoControl(null, lastcontrol);
            lastcontrol = control;
            Mea = e;
            if (!isOrderNonNull()) {
                return;
            }



            ListViewHitTestInfo lvhi = HitTest(e.X, e.Y);
            if (lvhi == null) {
                return;
            }


            TlvSIEventArgsNCisTC siea = null;

            if (lvhi.Item == null) {
                FocussedsubitemSelected = false;
                focussedSubitem.row = -1;
                focussedSubitem.column = -1;
                ClearSelectedControls();
                this.Invalidate();
            }
            else {
                focussedSubitem.focussed = true;

                int row = lvhi.Item.Index;
                int colval = -1;

                // Finds the subitem's index by reference. That index is the original column, and
                // ReverseColord turns it into the display position stored as the focussed column.
                for (int i = 0; i < lvhi.Item.SubItems.Count; i++) {
                    if (lvhi.SubItem == lvhi.Item.SubItems[i]) {
                        colval = i;
                        break;
                    }
                }
                if (colval != -1) {
                    focussedSubitem.row = row;
                    focussedSubitem.column = ReverseColord[colval];
                    FocussedsubitemSelected = false;
                    Invalidate();
                    // Only Alt alone selects the row right away; Shift, Ctrl or no modifier leave
                    // it unselected until Return.
                    if ((ModifierKeys & Keys.Shift) != Keys.Shift) {
                        if ((ModifierKeys & Keys.Control) != Keys.Control) {
                            if ((ModifierKeys & Keys.Alt) == Keys.Alt) {
                                FocussedsubitemSelected = true; // set it selected now instead of clicking enter to select it.
                                Items[focussedSubitem.row].Focused = true;
                                Items[focussedSubitem.row].Selected = true;
                                this.Invalidate();
                            }
                        }
                    }
                    siea = new TlvSIEventArgsNCisTC();

                    siea.item = TlvItems[ReverseRoword[focussedSubitem.row]];
                    siea.itemindex = ReverseRoword[focussedSubitem.row];

                    siea.reorderedItemindex = focussedSubitem.row;
                    siea.subItem = TlvItems[ReverseRoword[focussedSubitem.row]].SubItems[Colord[focussedSubitem.column]];
                    siea.subItemIndex = Colord[focussedSubitem.column];
                    siea.reorderedSubItemIndex = focussedSubitem.column;
                    siea.isGallavoCustomControl = false;
                    ensureVisible();
                }
            }
            // A press outside any cell still raises MouseDown, with -1 indices and null items.
            if (siea == null) {
                siea = new TlvSIEventArgsNCisTC();
                siea.item = null;
                siea.itemindex = -1;
                siea.reorderedItemindex = focussedSubitem.row;
                siea.subItem = null;
                siea.subItemIndex = -1;
                siea.reorderedSubItemIndex = focussedSubitem.column;
                siea.isGallavoCustomControl = false;
            }
            if (MouseDown != null)
                MouseDown?.Invoke(this, siea, Mea);
        }




        /// <summary>
        /// Matches either the current or the original control, so it also finds an entry while its
        /// click control is swapped in.
        /// </summary>
        public EmbeddedObject getEmbeddedObject(Control control) {
            if (control == null) {
                return null;
            }
            foreach (EmbeddedObject eo in embeddedobjects) {
                if (eo.control == control || eo.originalcontrol == control) {
                    return eo;
                }
            }
            return null;
        }

        /// <summary>
        /// Reverts the unfinished edit of LastControl when focus moves to a different control. The
        /// cell's text is reloaded into it, its incompleteEdit is cleared and its row is repainted.
        /// Click controls are skipped, because cc_lostfocus and d_OnCancel handle them.
        /// </summary>
        private void checkAndRevertGallavoControl(Control control, Control LastControl) {
            if (LastControl == control) {
                //We are keeping it.
                return;
            }
            if (LastControl is IGallavoClickControl) {
                return;
            }
            IGallavoCustomControl lastcustomcontrol = LastControl as IGallavoCustomControl;
            if (lastcustomcontrol != null && lastcustomcontrol.incompleteEdit) {

                EmbeddedObject eofrom = getEmbeddedObject(LastControl);
                if (eofrom == null) {
                    return;
                }
                lastcustomcontrol.getTLVText(eofrom.tlvsubitem.LvSubItem);

                lastcustomcontrol.incompleteEdit = false;




                //Pump listview to code to paint the cell background correctly
                RedrawItems(eofrom.tlvsubitem.LvItem.Index, eofrom.tlvsubitem.LvItem.Index);



                // The target row is repainted too, when the target is an embedded control; a null
                // target ends here.
                EmbeddedObject eoto = getEmbeddedObject(control);
                if (eoto == null) {
                    return;
                }
                RedrawItems(eoto.tlvsubitem.LvItem.Index, eoto.tlvsubitem.LvItem.Index);
            }
        }
        /// <summary>
        /// Turns a press inside an embedded control into this class's MouseDown, with the control's
        /// cell in original and display form. When setFocussedCoords is true, the focussed cell
        /// moves there as well.
        /// </summary>
        protected void d_OnGallavoMouseDown(object sender, MouseEventArgs e, bool setFocussedCoords = false) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }

            Mea = e;
            int row = -1;
            int col = -1;
            EmbeddedObject eo = null;
            // No break here, so the last matching entry wins.
            foreach (EmbeddedObject localeo in embeddedobjects) {
                if (control == localeo.control || control == localeo.originalcontrol) {
                    row = localeo.row;
                    col = localeo.column;
                    eo = localeo;
                }
            }
            if (row == -1 || col == -1) {
                //if control is a picturebox it's one created in TLVitems and not in embedded object.
                foreach (TLVItem tlvi in TlvItems) {
                    foreach (TLVSubitem tlvsubitem in tlvi.SubItems) {
                        if (control == tlvsubitem.pb) {
                            row = tlvi.Index;
                            col = tlvsubitem.Index;
                        }
                    }
                }
            }

            int returnedrow = -1;
            int returnedcolumn = -1;
            if (eo == null) {
                return;
            }

            TlvSIEventArgsNCisTC siea = null;
            // For example, with Roword {1,2,0} and ReverseColord {1,2,0}, a control at row 2 and
            // column 0 reports display row 0 and display column 1.
            if (row != -1 && col != -1) {

                returnedrow = Roword[row];
                returnedcolumn = ReverseColord[col];

                if (setFocussedCoords) {
                    focussedSubitem.row = returnedrow;
                    focussedSubitem.column = returnedcolumn;
                }

                siea = new TlvSIEventArgsNCisTC();

                siea.item = TlvItems[ReverseRoword[returnedrow]];
                siea.itemindex = ReverseRoword[returnedrow];

                siea.reorderedItemindex = returnedrow;
                siea.subItem = TlvItems[ReverseRoword[returnedrow]].SubItems[Colord[returnedcolumn]];
                siea.subItemIndex = Colord[returnedcolumn];
                siea.reorderedSubItemIndex = returnedcolumn;
                siea.isGallavoCustomControl = true;
            }
            else {
                siea = new TlvSIEventArgsNCisTC();
                siea.item = null;
                siea.itemindex = -1;
                siea.reorderedItemindex = returnedrow;
                siea.subItem = null;
                siea.subItemIndex = -1;
                siea.reorderedSubItemIndex = returnedcolumn;
                siea.isGallavoCustomControl = false;
            }




            if (MouseDown != null)
                MouseDown?.Invoke(this, siea, Mea);

        }

        /// <summary>
        /// Rebuilds the order arrays only when one of them is missing; stale but present arrays are
        /// refreshed elsewhere, after sorting and column drags.
        /// </summary>
        private bool isOrderNonNull() {
            if (Roword == null || Colord == null || ReverseRoword == null || ReverseColord == null) {
                updateOrderArrays();
            }
            if (Roword == null || Colord == null || ReverseRoword == null || ReverseColord == null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves the focussed cell to the clicked picture box's cell, found by reference among the
        /// subitems. Alt-click selects the row; any other click unselects it and gives the picture
        /// box focus.
        /// </summary>
        public void pictureBoxObject_Click(object sender, System.EventArgs e) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }


            if (!(sender is System.Windows.Forms.PictureBox)) {
                return;
            }
            if (!isOrderNonNull()) {
                return;
            }
            int row = -1;
            int col = -1;
            System.Windows.Forms.PictureBox pb = null;
            if (row == -1 || col == -1) {
                //if control is a picturebox it's one created in TLVitems and not in embedded object.
                foreach (TLVItem tlvi in TlvItems) {
                    foreach (TLVSubitem tlvsubitem in tlvi.SubItems) {
                        if (control == tlvsubitem.pb) {
                            row = tlvi.Index;
                            col = tlvsubitem.Index;
                            pb = tlvsubitem.pb;
                        }
                    }
                }
            }
            if (row != -1 && col != -1) {

                focussedSubitem.row = Roword[row];
                focussedSubitem.column = ReverseColord[col];

            }
            ClearSelectedControls();
            SelectedItems.Clear();
            if ((ModifierKeys & Keys.Shift) != Keys.Shift) {
                if ((ModifierKeys & Keys.Control) != Keys.Control) {
                    if ((ModifierKeys & Keys.Alt) == Keys.Alt) {
                        if (row < Items.Count && row < Roword.Length) {
                            FocussedsubitemSelected = true; // set it selected now instead of clicking enter to select it.
                            Items[Roword[row]].Focused = true;
                            this.Invalidate();
                            return;
                        }
                    }
                }
            }

            FocussedsubitemSelected = false;
            OnSelectedIndexChanged(EventArgs.Empty);


            if (pb != null) {
                this.Invalidate();
                pb.Focus();
                return;
            }

        }



        /// <summary>
        /// mode decides which kind of click moves the focus into the cell. A single click does so
        /// for cancelDoubleclickClick and cancelNoClick. The control gets the click either way.
        /// </summary>
        private void ClickMouseClick(object sender, MouseEventArgs e) {
            IGallavoClickControl tcc = sender as IGallavoClickControl;
            if (tcc != null) {
                clickControlCancelClickMode mode = tcc.clickControlCancelClick();
                if (mode == clickControlCancelClickMode.cancelDoubleclickClick || mode == clickControlCancelClickMode.cancelNoClick) {
                    embeddedObject_helper(sender, e);
                }
                tcc.ClickControlMouseClick(sender, e);
            }
        }

        /// <summary>
        /// A double-click moves focus into the cell for cancelMouseclickClick and cancelNoClick,
        /// and the control gets it either way.
        /// </summary>
        private void ClickDoubleClick(object sender, MouseEventArgs e) {
            IGallavoClickControl tcc = sender as IGallavoClickControl;
            if (tcc != null) {
                clickControlCancelClickMode mode = tcc.clickControlCancelClick();
                if (mode == clickControlCancelClickMode.cancelMouseclickClick || mode == clickControlCancelClickMode.cancelNoClick) {
                    embeddedObject_helper(sender, e);
                }
                tcc.ClickControlDoubleClick(sender, e);
            }
        }

        private void ClickMouseDown(object sender, MouseEventArgs e) {

        }


        /// <summary>
        /// Runs for clicks on any embedded control, and for Space through d_OnSpace. It first
        /// reverts an unfinished edit in the previously clicked control, then records this one.
        /// Click controls go through the Click helper so single and double clicks can be told
        /// apart; other controls move focus into the cell right away.
        /// </summary>
        protected void embeddedObject_Click(object sender, EventArgs e) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }

            if (!isOrderNonNull()) {
                return;
            }


            checkAndRevertGallavoControl(control, eolastcontrol);

            if (b4lastcontrol == null && eolastcontrol == null) {
                b4lastcontrol = control;
                eolastcontrol = control;
            }

            b4lastcontrol = eolastcontrol;
            eolastcontrol = control;
            lastcontrol = control;




            if (control is IGallavoClickControl) {
                click.MousePress(sender, null);
                return;
            }



            embeddedObject_helper(sender, e);
        }
        /// <summary>
        /// Moves the focussed cell to the control's cell and clears the selection. Alt-click
        /// selects the row instead. A plain control takes focus itself. For a control with a click
        /// control, BeforeLabelEdit is raised and the click control is swapped in for editing.
        /// </summary>
        protected void embeddedObject_helper(object sender, EventArgs e) {
            Control control = sender as Control;
            if (control == null) {
                return;
            }


            if (!isOrderNonNull()) {
                return;
            }

            focussedSubitem.focussed = true;
            Invalidate();
            int row = -1;
            int col = -1;
            EmbeddedObject eo = null;
            // The last matching entry wins.
            foreach (EmbeddedObject localeo in embeddedobjects) {
                if (control == localeo.control || control == localeo.originalcontrol) {
                    row = localeo.row;
                    col = localeo.column;
                    eo = localeo;
                }
            }
            if (eo == null) {
                return;
            }
            if (row != -1 && col != -1) {

                focussedSubitem.row = Roword[eo.row];
                focussedSubitem.column = ReverseColord[eo.column];
            }
            else {
                focussedSubitem.row = -1;
                focussedSubitem.column = -1;
                return;
            }
            ClearSelectedControls();
            SelectedItems.Clear();

            if ((ModifierKeys & Keys.Shift) != Keys.Shift) {
                if ((ModifierKeys & Keys.Control) != Keys.Control) {
                    if ((ModifierKeys & Keys.Alt) == Keys.Alt) {
                        if (eo.row < Items.Count && eo.row < Roword.Length) {
                            FocussedsubitemSelected = true; // set it selected now instead of clicking enter to select it.
                            Items[Roword[eo.row]].Focused = true;
                            return;
                        }
                    }
                }
            }
            FocussedsubitemSelected = false;
            OnSelectedIndexChanged(EventArgs.Empty);


            // Without a click control, the embedded control itself takes focus.
            if (eo.clickcontrol == null) {
                eo.control.Focus();
                ensureVisible();
                return;
            }


            // Must run before the swap below, because d_OnBefore looks the entry up by eo.control,
            // which still holds the original control here.
            d_OnBefore(sender, e);

            eo.control = eo.clickcontrol; //switch views
            eo.originalcontrol.Visible = false;
            eo.clickcontrol.Visible = true;
            eo.clickcontrol.Focus();
            ensureVisible();

        }



        #region generated code

        /// <summary>
        /// ListView has no scaling properties of its own; this one and AutoScaleMode only store
        /// what InitializeComponent assigns.
        /// </summary>
        public System.Drawing.SizeF AutoScaleDimensions {
            get;
            set;
        }

        public System.Windows.Forms.AutoScaleMode AutoScaleMode {
            get; set;
        }
        #endregion


        /// <summary>
        /// Sorts by the clicked column unless that column's sort type opts out. The TlvItems index
        /// of the focussed row is kept before sorting, so the focus follows the same row to its new
        /// position. For example, a focus on position 0 holding TlvItems row 2 moves to Roword[2]
        /// after the sort.
        /// </summary>
        protected void tronlistView_ColumnClick(object sender, ColumnClickEventArgs e) {


            ListViewItemComparer comparer = GetListViewSorter(e.Column);
            if (comparer.ColumnType == TLVColumn.sorttype.stNoLibrarySort) {
                return;
            }
            ListViewItemSorter = comparer;

            int previousrow = Focussedsubitem.row;
            int tlvrow = -1;
            if (previousrow >= 0 && previousrow < ReverseRoword.Length) {
                tlvrow = ReverseRoword[previousrow];
            }

            Sort();

            // Sorting moves rows in Items, so Roword and ReverseRoword are rebuilt before they are
            // used again.
            updateOrderArrays();

            if (tlvrow >= 0 && previousrow >= 0 && tlvrow < Roword.Length) {
                Focussedsubitem.row = Roword[tlvrow];
            }

            this.setAllEOBounds();
            ClearSelectedControls();
            this.ensureVisible();

            Invalidate();

        }

        /// <summary>
        /// Reuses the sorter already set, so the direction flips on every column click, also when
        /// another column is clicked. Any direction other than Ascending becomes Ascending.
        /// </summary>
        protected ListViewItemComparer GetListViewSorter(int columnIndex) {
            ListViewItemComparer s = (ListViewItemComparer)ListViewItemSorter;
            if (s == null) {
                s = new ListViewItemComparer();
            }

            s.ColumnIndex = columnIndex;
            s.ColumnType = TlvColumns[columnIndex].SortType;

            if (s.SortDirection == SortOrder.Ascending) {
                s.SortDirection = SortOrder.Descending;
            }
            else {
                s.SortDirection = SortOrder.Ascending;
            }
            return s;
        }


        /// <summary>
        /// Opens the help form modally and disposes it once it closes; Shift+F2 in the grid calls
        /// it.
        /// </summary>
        public static void GallavoListViewInfo() {
            FormHelp f = new FormHelp();
            f.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            f.ShowDialog();
            f.Dispose();

        }

        /// <summary>
        /// The time shown is taken from the assembly version: the build is counted as days and the
        /// revision as two-second steps from a fixed start. The version itself follows it.
        /// </summary>
        public static string GallavoListViewVersion() {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            DateTime builddate = new DateTime(2000, 1, 1).Add(new TimeSpan(
            TimeSpan.TicksPerDay * version.Build + // days since 1 January 2000
            TimeSpan.TicksPerSecond * 2 * version.Revision)); // seconds since midnight, (multiply by 2 to get original) 
            return "Version " + builddate.ToString("yyyy-MM-dd HH:mm:ss") + " " + version;
        }

        public Control FindFocusedControl() {
            return FindFocusedControl(this);
        }
        /// <summary>
        /// Follows ActiveControl down through nested container controls. It returns the deepest
        /// one, the given control itself when it is not a container, or null when a container has
        /// no active control.
        /// </summary>
        public static Control FindFocusedControl(Control control) {

            IContainerControl container = control as IContainerControl;
            while (container != null) {
                control = container.ActiveControl;
                container = control as IContainerControl;
            }
            return control;
        }

        /// <summary>
        /// generated code
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // The timer is disposed so timerTick stops once the list is disposed.
            if (disposing) {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// generated code
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // GallavoListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "GallavoListView";
            this.Load += new System.EventHandler(this.GallavoListView_Load);
            this.ResumeLayout(false);

        }

    }
}
