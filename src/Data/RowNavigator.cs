using System;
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

		internal DataView List {get {return list;}}
		internal CurrencyManager Manager {get {return manager;}}

		internal void SetList(C1DataSet dataSet, DataView newList)
		{
			if (manager != null)
				manager.PositionChanged -= OnPositionChanged;
			this.dataSet = dataSet;
			list = newList;
			manager = list == null ? null : (CurrencyManager)context[list];
			currentRow = null;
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
			return list == null ? null : (CurrencyManager)context[list, dataMember];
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
