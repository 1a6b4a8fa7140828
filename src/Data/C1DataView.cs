using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// Serves the rows of one table view of a data set to bound controls.
	/// </summary>
	public class C1DataView : BaseFormAwareComponent, IListSource, ICurrencyManagerProvider
	{
		private C1DataSet dataSet;
		private string tableViewName = "";
		private RowNavigator navigator = new RowNavigator();
		private bool initializing;

		public C1DataView()
		{
			navigator.UpdatingLeavingRow = delegate {return UpdatingLeavingRow;};
			navigator.UpdateError = OnUpdateError;
		}

		public virtual C1DataSet DataSet
		{
			get {return dataSet;}
			set
			{
				if (dataSet == value)
					return;
				if (dataSet != null)
					dataSet.StructureChanged -= OnStructureChanged;
				dataSet = value;
				if (dataSet != null)
					dataSet.StructureChanged += OnStructureChanged;
				navigator.SetList(null, null);
			}
		}

		public virtual string TableViewName
		{
			get {return tableViewName;}
			set
			{
				if (tableViewName == value)
					return;
				tableViewName = value == null ? "" : value;
				navigator.SetList(null, null);
			}
		}

		/// <summary>
		/// The name of the schema table of the table view; setting it selects the first table
		/// view over that table.
		/// </summary>
		public virtual string TableName
		{
			get {TableView view = TableView; return view == null ? "" : view.TableName;}
			set
			{
				Diagram def = DataSetDefOf(dataSet);
				if (def != null)
					foreach (TableView view in def.TableViews)
						if (view.TableName == value)
						{
							TableViewName = view.Name;
							return;
						}
			}
		}

		public virtual TableView TableView
		{
			get {Diagram def = DataSetDefOf(dataSet); return def == null ? null : def.TableViews[tableViewName];}
		}

		public virtual Table Table
		{
			get {TableView view = TableView; return view == null ? null : view.Table;}
		}

		private static Diagram DataSetDefOf(C1DataSet dataSet)
		{
			return dataSet == null ? null : dataSet.Def;
		}

		/// <summary>
		/// Whether a modified row is written to the database when the current row leaves it.
		/// </summary>
		protected virtual bool UpdatingLeavingRow {get {return false;}}

		/// <summary>
		/// Gets an error of writing a left row; true stops it from being thrown.
		/// </summary>
		protected virtual bool OnUpdateError(Exception ex)
		{
			return false;
		}

		/// <summary>
		/// Serves the table view's rows anew.
		/// </summary>
		protected virtual void RefreshView(bool recreate, bool fromMethodCall)
		{
			navigator.SetList(null, null);
		}

		private void OnStructureChanged(object sender, EventArgs e)
		{
			RefreshView(true, false);
		}

		protected void BeginInitImpl()
		{
			initializing = true;
		}

		protected void EndInitImpl()
		{
			initializing = false;
			navigator.SetList(null, null);
		}

		private void EnsureList()
		{
			if (!initializing)
				navigator.Ensure(dataSet, tableViewName);
		}

		bool IListSource.ContainsListCollection {get {return false;}}

		IList IListSource.GetList()
		{
			EnsureList();
			return navigator.List;
		}

		CurrencyManager ICurrencyManagerProvider.CurrencyManager
		{
			get
			{
				EnsureList();
				return navigator.Manager;
			}
		}

		CurrencyManager ICurrencyManagerProvider.GetRelatedCurrencyManager(string dataMember)
		{
			EnsureList();
			return navigator.Related(dataMember);
		}
	}
}
