/*
 * Wraps a WinForms list view (GallavoListView) in parallel collections of columns, items and
 * subitems that hold extra per-cell state: a column sort type, an optional PictureBox image, and
 * embedded controls recorded in a shared EmbeddedObject list. Each wrapper keeps its own list
 * beside the matching list view collection, and the Add methods write to both before asking the
 * list view to attach controls and refresh its order arrays. Clearing items disposes the subitems'
 * picture boxes and the embedded controls, then resets the focused cell. The subitem Text, Checked
 * and Value setters write the cell text and, when the cell has an embedded control, pass it to
 * d_OnCancel. Also defines event argument holders and a countdown Flag whose changes are allowed
 * only for registered method-name strings.
 */
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
namespace BranoNex
{
	/// <summary>
	/// Keeps lcol in step with Tlv.Columns, because Add and Clear update both. It also walks lcol
	/// as its own enumerator through position.
	/// </summary>
	public class TLVColumns : ListView.ColumnHeaderCollection, IEnumerator
	{
		private readonly GallavoListView Tlv;
		private readonly List<TLVColumn> lcol = new List<TLVColumn>();

		public TLVColumns(GallavoListView tlv) : base(tlv)
		{
			Tlv = tlv;
		}
		public new void Clear()
		{
			lcol.Clear();
			Tlv.Columns.Clear();
		}

		/// <summary>
		/// Counts the list view's columns, not lcol, so the two agree only while columns are added
		/// through Add below.
		/// </summary>
		public new int Count => Tlv.Columns.Count;


		/// <summary>
		/// -1 is before the first element, so the first MoveNext lands on index 0.
		/// </summary>
		private int position = -1;
		/// <summary>
		/// With two columns, successive calls return true, true, false.
		/// </summary>
		public bool MoveNext()
		{
			position++;
			if (position < lcol.Count)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Reset()
		{
			position = -1;
		}

		object IEnumerator.Current
		{
			get
			{
				if (position >= 0 && position < lcol.Count)
				{
					return lcol[position];
				}
				return null;
			}
		}

		/// <summary>
		/// Returns null instead of throwing for an index out of range, e.g. -1 or lcol.Count.
		/// </summary>
		public TLVColumn this[int i]
		{
			get
			{
				if (i >= 0 && i < lcol.Count)
				{
					return lcol[i];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The header must go into the list view first so that Count - 1 points at it. With 3
		/// columns, the new header sits at index 3 after the add; swapping the two steps would wrap
		/// the previous last column.
		/// </summary>
		public new void Add(string colheader)
		{
			Tlv.Columns.Add(colheader);
			lcol.Add(new TLVColumn(Tlv, Tlv.Columns[Count - 1]));
		}

	}

	/// <summary>
	/// Pairs a list view ColumnHeader with a sort type; new columns start as stAlphabetical.
	/// </summary>
	public class TLVColumn
	{
		public ColumnHeader LvColumn;
		public enum sorttype
		{
			stDecimal,
			stInteger,
			stLong,
			stDate,
			stAlphabetical,
			stNoLibrarySort
		}
		private sorttype _sorttype;
		private readonly GallavoListView Tlv;
		public TLVColumn(GallavoListView tlv, ColumnHeader header)
		{
			Tlv = tlv;
			SortType = sorttype.stAlphabetical;
			LvColumn = header;
		}
		public sorttype SortType
		{ 
			get { return _sorttype; }
			set { _sorttype = value; }
		}
	}




	public class TLVItems : ListView.ListViewItemCollection, IEnumerator
	{
		private readonly GallavoListView Tlv;
		private readonly List<EmbeddedObject> embeddedobjects;
		private readonly List<TLVItem> tlvitems;
		/// <summary>
		/// A passed list is shared by reference rather than copied, which lets the instance made by
		/// GetEnumerator see the same items.
		/// </summary>
		public TLVItems(GallavoListView tlv, List<EmbeddedObject> _embeddedobjects, List<TLVItem> _tlvitems = null) : base(tlv)
		{
			Tlv = tlv;
			embeddedobjects = _embeddedobjects;
			if (_tlvitems == null)
			{
				tlvitems = new List<TLVItem>();
			}
			else
			{
				tlvitems = _tlvitems;
			}
		}

		/// <summary>
		/// Subitems are cleared first so their picture boxes get disposed. Each embedded object's
		/// three control references are checked for null and IsDisposed separately, because a
		/// control disposed through one reference is skipped for the others.
		/// </summary>
		public new void Clear()
		{
			foreach (TLVItem tlvitem in tlvitems)
			{
				tlvitem.SubItems.Clear();
			}
			tlvitems.Clear();
			Tlv.Items.Clear();
			foreach (EmbeddedObject embeddedobject in embeddedobjects)
			{ 
				if (embeddedobject.originalcontrol != null && !embeddedobject.originalcontrol.IsDisposed)
				{
					embeddedobject.originalcontrol.Dispose();
				}
				if ( embeddedobject.clickcontrol != null && !embeddedobject.clickcontrol.IsDisposed)
				{
					embeddedobject.clickcontrol.Dispose();
				}
				if ( embeddedobject.control != null && !embeddedobject.control.IsDisposed)
				{
					embeddedobject.control.Dispose();
				}
			}
			embeddedobjects.Clear();
			// Row and column both go to -1 so the focused cell no longer points at a removed item;
			// Invalidate then repaints.
			Tlv.Focussedsubitem.row = Tlv.Focussedsubitem.column = -1;
			Tlv.Invalidate();
		}

		public new int Count => Tlv.Items.Count;

		public List<TLVItem> ListTlvitems
		{
			get 
			{ 
				return tlvitems; 
			}
		}


		private int position = -1;
		public bool MoveNext()
		{
			position++;
			if (position < tlvitems.Count)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Reset()
		{
			position = -1;
		}

		object IEnumerator.Current
		{
			get
			{
				if (position >= 0 && position < tlvitems.Count)
				{
					return tlvitems[position];
				}
				return null;
			}
		}

		/// <summary>
		/// Returns a new TLVItems over the same lists, so each enumeration starts at position -1
		/// without moving this instance's position.
		/// </summary>
		public new IEnumerator GetEnumerator()
		{
			return new TLVItems(Tlv, embeddedobjects, tlvitems);
		}

		public TLVItem this[int i]
		{
			get
			{
				if (i >= 0 && i < tlvitems.Count)
				{
					return tlvitems[i];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// If this exact ListViewItem is already in the list view, its clone is added instead. The
		/// return value is the item actually added, which may be that clone rather than lvi.
		/// </summary>
		public override ListViewItem Add(ListViewItem lvi)
		{
			ListViewItem LVI2 = lvi;
			foreach (ListViewItem i in Tlv.Items)
			{
				if (i == lvi)
				{
					LVI2 = (ListViewItem)lvi.Clone();//must do this to prevent the controls being added to the same item twice.
					break;
				}
			}
			Tlv.Items.Add(LVI2);
			tlvitems.Add(new TLVItem(LVI2, Tlv, embeddedobjects, tlvitems));
			Tlv.addControlsToItem(LVI2);
			Tlv.updateOrderArrays();
			return LVI2;
		}
		/// <summary>
		/// A TLVItem already tracked is copied first; update then rebuilds SubItems for the copy's
		/// cloned ListViewItem, replacing the SubItems it shared with the source.
		/// </summary>
		public TLVItem Add(TLVItem TLVI)
		{
			TLVItem TLVI2 = TLVI;
			foreach (TLVItem i in tlvitems)
			{
				if (TLVI == i)
				{
					TLVI2 = new TLVItem(TLVI);//must do this to prevent the controls being added to the same item twice.
					break;
				}
			}
			Tlv.Items.Add(TLVI2.LvItem);
			TLVI2.update(TLVI2.LvItem, Tlv, embeddedobjects, tlvitems);
			tlvitems.Add(TLVI2);
			Tlv.addControlsToItem(TLVI2.LvItem);
			Tlv.updateOrderArrays();
			return TLVI2;
		}
		/// <summary>
		/// Searches the list view's own TlvItems by reference, not this instance's list, and
		/// returns null when nothing matches.
		/// </summary>
		public TLVItem GetTLVItem(ListViewItem lvi)
		{
			foreach (TLVItem tlvitem in Tlv.TlvItems.ListTlvitems)
			{
				if (lvi == tlvitem.LvItem)
				{ 
					return tlvitem;
				}

			}
			return null;
		}
	}


	public class TLVItem
	{
		private GallavoListView Tlv;
		public ListViewItem LvItem;
		private List<EmbeddedObject> embeddedobjects;
		private List<TLVItem> tlvitems;
		public TLVSubitems SubItems;

		/// <summary>
		/// Clones the ListViewItem but shares SubItems and both lists by reference until update is
		/// called.
		/// </summary>
		public TLVItem(TLVItem tlvitem)
		{
			Tlv = tlvitem.Tlv;
			LvItem = (ListViewItem)tlvitem.LvItem.Clone();
			SubItems = tlvitem.SubItems;
			embeddedobjects = tlvitem.embeddedobjects;
			tlvitems = tlvitem.tlvitems;
		}

		public TLVItem(ListViewItem lvi, GallavoListView tlv, List<EmbeddedObject> _embeddedobjects, List<TLVItem> _tlvitems)
		{
			Tlv = tlv;
			LvItem = lvi;
			SubItems = new TLVSubitems(LvItem, _embeddedobjects, Tlv);
			embeddedobjects = _embeddedobjects;
			tlvitems = _tlvitems;
		}

		/// <summary>
		/// Sets only LvItem, so Index stays -1 and SubItems null until update runs, as
		/// TLVItems.Add(TLVItem) does.
		/// </summary>
		public TLVItem(string[] data)
		{
			LvItem = new ListViewItem(data);
		}

		public void update(ListViewItem lvi, GallavoListView tlv, List<EmbeddedObject> _embeddedobjects, List<TLVItem> _tlvitems)
		{
			Tlv = tlv;
			LvItem = lvi;
			SubItems = new TLVSubitems(LvItem, _embeddedobjects, Tlv);
			embeddedobjects = _embeddedobjects;
			tlvitems = _tlvitems;
		}

		/// <summary>
		/// Position in the shared tlvitems list found by IndexOf; -1 when the item is not in it or
		/// no list is set.
		/// </summary>
		public int Index
		{
			get
			{
				if (tlvitems != null)
				{
					return tlvitems.IndexOf(this);
				}
				else
				{ 
					return -1;
				}
			}
		}
	}



	public class TLVSubitems : ListViewItem.ListViewSubItemCollection, IEnumerator
	{
		private readonly ListViewItem Lvi;
		private readonly GallavoListView Tlv;
		private readonly List<TLVSubitem> tlvsubitems;
		private readonly List<EmbeddedObject> embeddedobjects;

		/// <summary>
		/// Without a list, builds one TLVSubitem per subitem of lvi for columns 0, 1, 2 and so on.
		/// A passed list, as from GetEnumerator, is shared and left as is.
		/// </summary>
		public TLVSubitems(ListViewItem lvi, List<EmbeddedObject> _embeddedobjects, GallavoListView tlv, List<TLVSubitem> _tlvsubitems = null) : base(lvi)
		{
			Lvi = lvi;
			Tlv = tlv;
			embeddedobjects = _embeddedobjects;
			if (_tlvsubitems == null)
			{
				tlvsubitems = new List<TLVSubitem>();
			}
			else
			{
				tlvsubitems = _tlvsubitems;
			}

			if (_tlvsubitems == null)
			{
				int i = 0;
				foreach (object lvsubitem in lvi.SubItems)
				{
					TLVSubitem t = new TLVSubitem(Tlv, embeddedobjects, Lvi, i, tlvsubitems);
					tlvsubitems.Add(t);
					i++;
				}
			}
		}

		/// <summary>
		/// Disposes picture boxes before dropping the list that holds them, then clears the list
		/// view item's subitems.
		/// </summary>
		public new void Clear()
		{
			foreach (TLVSubitem tlvsubitem in tlvsubitems)
			{
				if (tlvsubitem.pb != null && !tlvsubitem.pb.IsDisposed)
				{
					tlvsubitem.pb.Dispose();
				}
			}
			Lvi.SubItems.Clear();
			tlvsubitems.Clear();
		}


		private int position = -1;
		public bool MoveNext()
		{
			position++;
			if (position < tlvsubitems.Count)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		public void Reset()
		{
			position = -1;
		}
		object IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}


		/// <summary>
		/// Prefers the subitem whose OriginalColumn equals position, and falls back to the list
		/// entry at that index when none matches.
		/// </summary>
		public TLVSubitem Current
		{
			get
			{
				if (position >= 0 && position < tlvsubitems.Count)
				{
					foreach (TLVSubitem tlvsubitem in tlvsubitems)
					{ 
						if (position == tlvsubitem.OriginalColumn)
						{
							return tlvsubitem;
						}
					}
					return tlvsubitems[position];
				}
				return null;
			}
		}

		public new IEnumerator GetEnumerator()
		{
			return new TLVSubitems(Lvi, embeddedobjects, Tlv, tlvsubitems);
		}

		public List<TLVSubitem> ListTlvsubitems => tlvsubitems;

		/// <summary>
		/// Counts the underlying ListViewItem's subitems, not the wrapper list.
		/// </summary>
		public new int Count => Lvi.SubItems.Count;


		/// <summary>
		/// Looks subitems up by OriginalColumn rather than list position, and returns null when no
		/// column matches.
		/// </summary>
		public new TLVSubitem this[int i]
		{
			get
			{
				foreach (TLVSubitem tlvsubitem in tlvsubitems)
				{
					if (tlvsubitem.OriginalColumn == i)
					{
						return tlvsubitem;
					}
				}
				return null;
			}
		}

	}

	public class TLVSubitem
	{
		public PictureBox pb;
		private readonly ListViewItem.ListViewSubItem lvSubItem;
		private readonly ListViewItem lvItem;
		private readonly GallavoListView Tlv;
		private readonly int originalColumn;
		private readonly List<EmbeddedObject> embeddedobjects;

		private int _ImageIndex = -1;
		/// <summary>
		/// With 5 images and no picture box, setting 2 creates a hidden PictureBox showing image 2,
		/// wires it to the list view's handlers and adds it to the list view's controls. A later 4
		/// only swaps the image, and -1 removes and disposes the box.
		/// </summary>
		public int ImageIndex
		{
			get
			{
				return _ImageIndex;
			}
			set
			{
				// Swapping needs both the old and the new index inside the image list.
				if (pb != null && _ImageIndex >= 0 && _ImageIndex < Tlv.gallavoImageList.Images.Count && value >= 0 && value < Tlv.gallavoImageList.Images.Count)
				{
					pb.Image = Tlv.gallavoImageList.Images[value];//whether visible or not .
					pb.Visible = false;
				}
				else if ((_ImageIndex < 0 || pb == null) && value >= 0 && value < Tlv.gallavoImageList.Images.Count)
				{
					pb = new PictureBox
					{
						Image = Tlv.gallavoImageList.Images[value],
						Visible = false // we use the visible property of ths TlvSubitem to decide which pictures to draw from within the list view drawsubitem event.
					};
					pb.MouseDown += Tlv.pictureBoxObject_Click;
					pb.KeyDown += Tlv.d_OnGallavoKeyDown;
					pb.DoubleClick += Tlv.ListView_DoubleClick;
					Tlv.Controls.Add(pb);
					Tlv.setPictureBoxProperties(pb, this);//The listview may be scrolled so we have to reposition all embedded objects.
				}
				else if (pb != null && value < 0)
				{
					if (Tlv.Controls.Contains(pb))
					{
						Tlv.Controls.Remove(pb);
					}
					pb.Dispose();
					pb = null;
				}
				// Stored even when no branch ran, e.g. a value at or above the image count, and
				// the list view always repaints.
				_ImageIndex = value;
				Tlv.Invalidate();
			}
		}

		/// <summary>
		/// When either guard returns, the readonly fields keep their defaults: lvSubItem and the
		/// list view stay null and originalColumn stays 0.
		/// </summary>
		public TLVSubitem(GallavoListView tlv, List<EmbeddedObject> _embeddedobjects, ListViewItem lvi, int column, List<TLVSubitem> tlvsubitems)
		{
			if (tlvsubitems.Count != column)//The purpose of this test is to prevent adding a new subitem to the tlvsubitem list when the subitem already exists.
			//This can happen when the collectionchanged event causes the subitem to be created but the collection changed event still allows the subitem to be created when the subitem already exists.
			{
				return;
			}
			foreach (TLVSubitem tlvsubitem in tlvsubitems)
			{
				if(tlvsubitem.originalColumn == column)
				{ 
					return;
				}
			}
			// column lies in range here, since the TLVSubitems constructor passes indexes while
			// looping over lvi.SubItems.
			lvSubItem = lvi.SubItems[column];
			Tlv = tlv;
			lvItem = lvi;
			originalColumn = column;
			embeddedobjects = _embeddedobjects;
		}

		/// <summary>
		/// The list view computes the rectangle from the item and original column on every read;
		/// nothing is cached.
		/// </summary>
		public System.Drawing.Rectangle Bounds
		{
			get
			{
				return Tlv.getSubItmBound(lvItem, originalColumn);
			}
		}

		public ListViewItem.ListViewSubItem LvSubItem => lvSubItem;
		public ListViewItem LvItem => lvItem;

		/// <summary>
		/// Found by a linear search of the list view's items each time it is read.
		/// </summary>
		public TLVItem TlvItem => Tlv.TlvItems.GetTLVItem(LvItem);

		public int OriginalColumn => originalColumn;

		public int Index => originalColumn;

		public string Text
		{
			get { return LvSubItem.Text; }
			// Finds the cell's embedded control by item reference and column, writes the text,
			// then passes that control to d_OnCancel with the activated signal.
			set
			{
				Control ctrl = null;
				foreach (EmbeddedObject eco in embeddedobjects)
				{
					if(eco.item == LvItem && eco.column == originalColumn)
					{
						ctrl = eco.control; break;
					}
				}
				LvSubItem.Text = value;
				if (ctrl != null)
				{ 
					Tlv.d_OnCancel(ctrl, System.EventArgs.Empty,GallavoListView.clearIncompleteEditSignal.activated);
				}
			}
		}

		/// <summary>
		/// True only for a cell with an embedded CheckBox whose text is exactly "True"; the
		/// comparison is case-sensitive.
		/// </summary>
		public bool Checked
		{
			get 
			{
				Control ctrl = null;
				foreach (EmbeddedObject eco in embeddedobjects)
				{
					if (eco.item == LvItem && eco.column == originalColumn)
					{
						ctrl = eco.control; break;
					}
				}
				if (ctrl is CheckBox)
				{
					if(LvSubItem.Text == "True")
					{
						return true;
					}
					else
					{ 
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			// Without a CheckBox the text is blanked and d_OnCancel is not called.
			set
			{ 
				Control ctrl = null;
				foreach (EmbeddedObject eco in embeddedobjects)
				{
					if (eco.item == LvItem && eco.column == originalColumn)
					{
						ctrl = eco.control; break;
					}
				}
				if (ctrl is CheckBox)
				{
					if(value)
					{
						LvSubItem.Text = "True";
					}
					else
					{
						LvSubItem.Text = "False";
					}
				}
				else
				{
					LvSubItem.Text = "";
					return;
				}
				if (ctrl != null)
				{
					Tlv.d_OnCancel(ctrl, System.EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.activated);
				}
			}
		}


		/// <summary>
		/// Only a NumericUpDown cell yields a value. Text that Convert.ToDecimal cannot parse under
		/// the current culture, such as "abc", gives 0, as does any other cell.
		/// </summary>
		public decimal Value
		{
			get
			{
				Control ctrl = null;
				foreach (EmbeddedObject eco in embeddedobjects)
				{
					if (eco.item == LvItem && eco.column == originalColumn)
					{
						ctrl = eco.control; break;
					}
				}
				if (ctrl is NumericUpDown)
				{
					decimal dec;
					try
					{
						dec = System.Convert.ToDecimal(LvSubItem.Text);
					}
					catch
					{
						dec = 0;
					}
					return dec;
				}
				else
				{
					return 0;
				}
			}
			// Writes value.ToString(), which uses the current culture, for a NumericUpDown cell;
			// any other cell gets empty text and no d_OnCancel call.
			set
			{
				Control ctrl = null;
				foreach (EmbeddedObject eco in embeddedobjects)
				{
					if (eco.item == LvItem && eco.column == originalColumn)
					{
						ctrl = eco.control; break;
					}
				}
				if (ctrl is NumericUpDown)
				{
					LvSubItem.Text = value.ToString();

				}
				else
				{
					LvSubItem.Text = "";
					return;
				}
				if (ctrl != null)
				{
					Tlv.d_OnCancel(ctrl, System.EventArgs.Empty, GallavoListView.clearIncompleteEditSignal.activated);
				}
			}

		}
	}

	public class SIEventArgs
	{
	    public ListViewItem.ListViewSubItem subItem;
	    public int subItemIndex;
	}

	/// <summary>
	/// Same item and subitem fields as TlvSIEventArgsNC, plus a cancelled field.
	/// </summary>
	public class TlvSIEventArgs
	{
	    public TLVItem item;
	    public int itemindex;
        public int reorderedItemindex;
	    public TLVSubitem subItem;
	    public int subItemIndex;
        public int reorderedSubItemIndex;
	    public bool cancelled;


	}

	public class TlvSIEventArgsNC
	{
	    public TLVItem item;
	    public int itemindex;
        public int reorderedItemindex;
	    public TLVSubitem subItem;
	    public int subItemIndex;
        public int reorderedSubItemIndex;


	}

    /// <summary>
    /// Adds isGallavoCustomControl to the fields of TlvSIEventArgsNC.
    /// </summary>
    public class TlvSIEventArgsNCisTC
    {
        public TLVItem item;
	    public int itemindex;
        public int reorderedItemindex;
	    public TLVSubitem subItem;
	    public int subItemIndex;
        public int reorderedSubItemIndex;
        public bool isGallavoCustomControl;


    }

	public class ItemEventArgs
	{	 	
        public ItemEventArgs()
        {
            return;
        }

	    public ListViewItem item;
	    public int listeditemindex;
	    public ListViewItem.ListViewSubItem subItem;
	    public int listedsubItemIndex;
	    public Control sender;
	}

	public class PBTlvSIEventArgs
	{
	    public TLVItem item;
	    public int itemindex;
	    public TLVSubitem subItem;
	    public int subItemIndex;
	    public PictureBox pictureBox;

	}

	/// <summary>
	/// Ties a control to one cell. TLVSubitem finds it by item reference and column, and
	/// TLVItems.Clear disposes all three of its control references.
	/// </summary>
	public class EmbeddedObject
	{
		public ListViewItem item;
		public TLVItem tlvitem;
		public TLVSubitem tlvsubitem;
		public int column;
		public int row;
		public Control control;
		public Control originalcontrol; // need this because we dispose of some controls.
		public Control clickcontrol; //click control != ctrl 
	}

	public class TlvScrollEventArgs:System.EventArgs
	{
		public int verticalScrollPosition;
		public int horizontalScrollPosition;
	}


    public interface flag
    {
		void SetFlag(string methodbase_getcurrentmethod);
		void ClearFlag(string methodbase_getcurrentmethod);
		void CountFlagDown(string methodbase_getcurrentmethod);
		void AddPermittedMethod(string methodbase_getcurrentmethod, string declarationsubroutineidentity);
		bool IsFlagSet();
    }

    /// <summary>
    /// SetFlag loads the counter with the constructor's initial value, CountFlagDown lowers it but
    /// never below 0, ClearFlag zeroes it, and IsFlagSet is true while it is above 0. With an
    /// initial value of 2, Set gives 2 (set), one countdown gives 1 (set), another gives 0 (not
    /// set), and further ones leave 0.
    /// </summary>
    public class Flag : flag
    {
		private readonly int countdownvalueinitialiser;
		private readonly string declarationmethodidentity;
		private List<string> PermittedMethods = new List<string>();
		private int flagcount;

		public Flag(int _countdownvalueinitialiser, string _declarationmethodidentity)
        {
			countdownvalueinitialiser = _countdownvalueinitialiser;
			declarationmethodidentity = _declarationmethodidentity;
		}

		public void SetFlag(string methodbase_getcurrentmethod)
        {
			// Calls from names not in PermittedMethods are ignored without error.
			if (PermittedMethods.Contains(methodbase_getcurrentmethod))
			{
				flagcount = countdownvalueinitialiser;
			}
		}

		public void ClearFlag(string methodbase_getcurrentmethod)
        {
			if (PermittedMethods.Contains(methodbase_getcurrentmethod))
			{
				flagcount = 0;
			}
		}

		public void CountFlagDown(string methodbase_getcurrentmethod)
        {
			if (PermittedMethods.Contains(methodbase_getcurrentmethod))
			{
				if (flagcount > 0)
				{
					flagcount--;
				}
			}
		}

		/// <summary>
		/// A name is registered only when the second argument equals the identity given to the
		/// constructor; repeated names are added again.
		/// </summary>
		public void AddPermittedMethod(string methodbase_getcurrentmethod, string declarationsubroutineidentity)
        {
			if (declarationsubroutineidentity == declarationmethodidentity)
			{
				PermittedMethods.Add(methodbase_getcurrentmethod);
			}
		}

		public bool IsFlagSet()
        {
			return flagcount > 0;
		}
	}
}
