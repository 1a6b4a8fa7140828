using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace C1.Data
{
	/// <summary>
	/// The currency manager that bound controls share for a table's rows. It reports moves of
	/// the current row, and commits a modified row when the current row leaves it.
	/// </summary>
	internal class RowNavigator
	{
		internal delegate bool ErrorHandler(Exception ex);
		internal delegate void ChildRowsHandler(C1DataRow row, ref ArrayList list, string relationName);

		private BindingContext context = new BindingContext();
		private DataView list;
		private CurrencyManager manager;
		private DataRowView currentRow;
		private C1DataSet dataSet;

		/// <summary>
		/// Asked whether a modified row is committed when left.
		/// </summary>
		internal Func<bool> UpdatingLeavingRow;

		/// <summary>
		/// Gets a commit error; true when it was handled.
		/// </summary>
		internal ErrorHandler UpdateError;

		/// <summary>
		/// Told the new position after each move.
		/// </summary>
		internal Action<int> PositionChanged;

		/// <summary>
		/// May replace the child rows of the current row through a relation.
		/// </summary>
		internal ChildRowsHandler GetChildRows;

		private Hashtable childLists = new Hashtable();

		internal DataView List {get {return list;}}
		internal CurrencyManager Manager {get {return manager;}}

		/// <summary>
		/// Takes the rows of the data set's table view, unless it already has its list.
		/// </summary>
		internal void Ensure(C1DataSet dataSet, string tableViewName)
		{
			if (list == null && dataSet != null)
				SetList(dataSet, dataSet.GetTableList(tableViewName));
		}

		internal void SetList(C1DataSet dataSet, DataView newList)
		{
			if (manager != null)
				manager.PositionChanged -= OnPositionChanged;
			this.dataSet = dataSet;
			list = newList;
			manager = list == null ? null : (CurrencyManager)context[list];
			currentRow = null;
			childLists.Clear();
			if (manager != null)
			{
				manager.PositionChanged += OnPositionChanged;
				currentRow = CurrentRow;
			}
		}

		/// <summary>
		/// The currency manager of the rows related to the current row through dataMember.
		/// </summary>
		internal CurrencyManager Related(string dataMember)
		{
			if (list == null)
				return null;
			if (!list.Table.ChildRelations.Contains(dataMember))
				return (CurrencyManager)context[list, dataMember];
			ChildRowList children = (ChildRowList)childLists[dataMember];
			if (children == null)
			{
				childLists[dataMember] = children = new ChildRowList(this, list.Table.ChildRelations[dataMember]);
				manager.CurrentChanged += delegate {children.Refresh();};
				children.Refresh();
			}
			return children.Manager;
		}

		/// <summary>
		/// The child rows of the current row through a relation: the data set's, or those a
		/// GetChildRows handler gives. They can be edited and removed.
		/// </summary>
		private class ChildRowList : ArrayList, IBindingList, ITypedList
		{
			private RowNavigator master;
			private DataRelation relation;
			private DataView childView;
			private CurrencyManager manager;

			internal ChildRowList(RowNavigator master, DataRelation relation)
			{
				this.master = master;
				this.relation = relation;
				childView = new DataView(relation.ChildTable);
				childView.ListChanged += OnChildListChanged;
				master.list.ListChanged += delegate(object sender, ListChangedEventArgs e)
				{
					if (e.ListChangedType == ListChangedType.Reset)
						Refresh();
				};
				manager = (CurrencyManager)master.context[this];
			}

			internal CurrencyManager Manager {get {return manager;}}

			public event ListChangedEventHandler ListChanged;

			internal void Refresh()
			{
				Clear();
				DataRowView current = master.CurrentRow;
				C1DataTable parentTable = master.dataSet.TableOf(relation.ParentTable);
				C1DataTable childTable = master.dataSet.TableOf(relation.ChildTable);
				if (current != null && parentTable != null && childTable != null)
				{
					ArrayList rows = new ArrayList();
					foreach (DataRow r in current.Row.GetChildRows(relation))
						rows.Add(new C1DataRow(childTable, r));
					if (master.GetChildRows != null)
						master.GetChildRows(new C1DataRow(parentTable, current.Row), ref rows, relation.RelationName);
					Hashtable views = new Hashtable();
					foreach (DataRowView v in childView)
						views[v.Row] = v;
					foreach (C1DataRow r in rows)
						if (views.Contains(r.Row))
							Add(views[r.Row]);
				}
				if (ListChanged != null)
					ListChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
			}

			/// <summary>
			/// An edited row is reported as changed; other changes of the child rows rebuild
			/// the list.
			/// </summary>
			private void OnChildListChanged(object sender, ListChangedEventArgs e)
			{
				if (e.ListChangedType != ListChangedType.ItemChanged)
					Refresh();
				else if (ListChanged != null && e.NewIndex >= 0 && e.NewIndex < childView.Count && IndexOf(childView[e.NewIndex]) >= 0)
					ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, IndexOf(childView[e.NewIndex])));
			}

			public override void RemoveAt(int index)
			{
				((DataRowView)this[index]).Delete();
			}

			public override void Remove(object value)
			{
				((DataRowView)value).Delete();
			}

			public bool AllowEdit {get {return childView.AllowEdit;}}
			public bool AllowNew {get {return false;}}
			public bool AllowRemove {get {return childView.AllowDelete;}}
			public bool SupportsChangeNotification {get {return true;}}
			public bool SupportsSearching {get {return false;}}
			public bool SupportsSorting {get {return false;}}
			public bool IsSorted {get {return false;}}
			public PropertyDescriptor SortProperty {get {return null;}}
			public ListSortDirection SortDirection {get {return ListSortDirection.Ascending;}}
			public object AddNew() {throw new NotSupportedException();}
			public void AddIndex(PropertyDescriptor property) {}
			public void RemoveIndex(PropertyDescriptor property) {}
			public void ApplySort(PropertyDescriptor property, ListSortDirection direction) {throw new NotSupportedException();}
			public void RemoveSort() {throw new NotSupportedException();}
			public int Find(PropertyDescriptor property, object key) {throw new NotSupportedException();}

			PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
			{
				return ((ITypedList)childView).GetItemProperties(listAccessors);
			}

			string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
			{
				return relation.RelationName;
			}
		}

		private DataRowView CurrentRow
		{
			get {return manager.Position < 0 || manager.Position >= manager.Count ? null : manager.Current as DataRowView;}
		}

		private void OnPositionChanged(object sender, EventArgs e)
		{
			DataRowView left = currentRow;
			currentRow = CurrentRow;
			if (left != null && left != currentRow && UpdatingLeavingRow != null && UpdatingLeavingRow())
			{
				DataRow row = left.Row;
				if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified)
				{
					try
					{
						dataSet.UpdateLeftRow(row);
					}
					catch (Exception ex)
					{
						if (UpdateError == null || !UpdateError(ex))
							throw;
					}
				}
			}
			if (PositionChanged != null)
				PositionChanged(manager.Position);
		}
	}
}
