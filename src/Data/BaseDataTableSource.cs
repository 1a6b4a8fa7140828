using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace C1.Data
{
	/// <summary>
	/// A component that serves the rows of one table view of a data set to bound controls,
	/// which all share its currency manager.
	/// </summary>
	public class BaseDataTableSource : Component, IListSource, ICurrencyManagerProvider
	{
		private C1DataSet dataSet;
		private string diagramEntityName = "";
		private RowNavigator navigator = new RowNavigator();
		private bool updateLeavingRow = true;
		private bool initializing;
		private CurrentRowChangedEventHandler currentRowChanged;

		/// <summary>
		/// Handlers of the table's UpdateError event.
		/// </summary>
		protected ErrorEventHandler UpdateErrorEventField;

		public BaseDataTableSource()
		{
			navigator.UpdatingLeavingRow = delegate {return UpdateLeavingRow;};
			navigator.UpdateError = OnUpdateError;
			navigator.PositionChanged = OnPositionChanged;
			navigator.GetChildRows = OnGetChildRows;
		}

		/// <summary>
		/// Fired when the current row of the bound rows moves.
		/// </summary>
		public event CurrentRowChangedEventHandler CurrentRowChanged
		{
			add {currentRowChanged += value;}
			remove {currentRowChanged -= value;}
		}

		/// <summary>
		/// Gets or sets whether a modified row is written to the database when the current row
		/// leaves it.
		/// </summary>
		[DefaultValue(true)]
		public bool UpdateLeavingRow {get {return updateLeavingRow;} set {updateLeavingRow = value;}}

		public virtual void ShowAboutBox()
		{
			C1.Win.ProviderInfo.ShowAboutBox(this);
		}

		protected C1DataSet DataSet
		{
			get {return dataSet;}
			set
			{
				if (dataSet != null)
					dataSet.StructureChanged -= OnStructureChanged;
				dataSet = value;
				if (dataSet != null)
					dataSet.StructureChanged += OnStructureChanged;
				navigator.SetList(null, null);
			}
		}

		protected string DiagramEntityName
		{
			get {return diagramEntityName;}
			set
			{
				diagramEntityName = value;
				navigator.SetList(null, null);
			}
		}

		/// <summary>
		/// The currency manager of the bound rows.
		/// </summary>
		protected CurrencyManager CurrencyManager
		{
			get
			{
				EnsureList();
				return navigator.Manager;
			}
		}

		CurrencyManager ICurrencyManagerProvider.CurrencyManager {get {return CurrencyManager;}}

		CurrencyManager ICurrencyManagerProvider.GetRelatedCurrencyManager(string dataMember)
		{
			EnsureList();
			return navigator.Related(dataMember);
		}

		bool IListSource.ContainsListCollection {get {return false;}}

		IList IListSource.GetList()
		{
			EnsureList();
			return navigator.List;
		}

		private void EnsureList()
		{
			if (!initializing)
				navigator.Ensure(dataSet, diagramEntityName);
		}

		private void OnStructureChanged(object sender, EventArgs e)
		{
			if (navigator.List != null && navigator.List.Table.DataSet == null)
				navigator.SetList(null, null);
		}

		protected void InitBegin()
		{
			initializing = true;
		}

		protected void InitEnd()
		{
			initializing = false;
			RefreshStructure();
		}

		/// <summary>
		/// Rebuilds what the component serves from the data set's structure.
		/// </summary>
		protected virtual void RefreshStructure()
		{
			navigator.SetList(null, null);
		}

		/// <summary>
		/// Whether moves of the current row are reported to the data set's CurrentRowChanged.
		/// </summary>
		protected virtual bool TraceDataSetNavigation {get {return false;}}

		private void OnPositionChanged(int position)
		{
			if (TraceDataSetNavigation && dataSet != null)
				dataSet.RaiseCurrentRowChanged(GetCurrentRowChangedEventArgs(true, ListChangedType.ItemMoved, position, ""));
		}

		protected virtual CurrentRowChangedEventArgs GetCurrentRowChangedEventArgs(bool forPosChanged, ListChangedType changeType, int changeRowNo, string dataMember)
		{
			return GetCurrentRowChangedEventArgs(forPosChanged, changeType, changeRowNo, CurrencyManager, diagramEntityName, diagramEntityName, dataMember);
		}

		protected CurrentRowChangedEventArgs GetCurrentRowChangedEventArgs(bool forPosChanged, ListChangedType changeType, int changeRowNo, CurrencyManager currencyManager,
			string sourceName, string navTableName, string dataMember)
		{
			return new CurrentRowChangedEventArgs(forPosChanged, changeType, changeRowNo, currencyManager, sourceName, navTableName, dataMember);
		}

		protected void OnCurrentRowChanged(CurrentRowChangedEventArgs e)
		{
			if (currentRowChanged != null)
				currentRowChanged(this, e);
		}

		/// <summary>
		/// Raises UpdateError; true when a handler handled the error.
		/// </summary>
		protected bool OnUpdateError(Exception ex)
		{
			if (UpdateErrorEventField == null)
				return false;
			ErrorEventArgs e = new ErrorEventArgs(ex);
			UpdateErrorEventField(this, e);
			return e.Handled;
		}

		/// <summary>
		/// Called with the child rows of a row through a relation, when a list bound through the
		/// relation is built; the list may be replaced.
		/// </summary>
		protected virtual void OnGetChildRows(C1DataRow row, ref ArrayList list, string relationName)
		{
		}

		/// <summary>
		/// May name the parent row of a row through a relation; null leaves it to the data set.
		/// </summary>
		protected virtual C1DataRow OnGetParentRow(C1DataRow row, string relationName)
		{
			return null;
		}
	}
}
