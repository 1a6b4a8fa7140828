using System.Collections;
using C1.Data.SchemaObjects;

namespace C1.Data.Express
{
	/// <summary>
	/// A master-detail relation between the table views of two express tables of a connection,
	/// through a schema relation: the view relation that the data set turns into parent and
	/// child rows.
	/// </summary>
	public class C1ExpressRelation
	{
		private C1ExpressConnection connection;
		private Relation schemaRelation;
		private string schemaRelationName;
		private string parentName;
		private string childName;
		private bool newlyAdded;

		/// <summary>
		/// Joins the table views named parentName and childName through the schema relation, and
		/// adds itself to the connection's relations.
		/// </summary>
		internal C1ExpressRelation(C1ExpressConnection connection, string schemaRelationName, string parentName, string childName)
		{
			this.connection = connection;
			this.schemaRelationName = schemaRelationName;
			this.parentName = parentName;
			this.childName = childName;
			schemaRelation = connection.Schema.Relations[schemaRelationName];
			connection.Relations.Add(this);
			Init();
		}

		/// <summary>
		/// Makes sure the first data set definition has the view relation.
		/// </summary>
		internal void Init()
		{
			if (ViewRelation != null || schemaRelation == null)
				return;
			Diagram def = connection.Schema.DataSetDefs[0];
			ViewRelation vr = new ViewRelation(def, schemaRelation);
			vr.Name = Schema.GetUniqueName(def.ViewRelations, schemaRelationName + "_", schemaRelationName, vr);
			vr.Parent = def.TableViews[parentName];
			vr.Child = def.TableViews[childName];
		}

		/// <summary>
		/// The view relation of this relation in the first data set definition, if any.
		/// </summary>
		internal ViewRelation ViewRelation
		{
			get
			{
				foreach (ViewRelation vr in connection.Schema.DataSetDefs[0].ViewRelations)
					if (vr.Relation == schemaRelation && vr.Parent != null && vr.Parent.Name == parentName && vr.Child != null && vr.Child.Name == childName)
						return vr;
				return null;
			}
		}

		internal void Detach()
		{
			ViewRelation vr = ViewRelation;
			if (vr != null)
				connection.Schema.DataSetDefs[0].ViewRelations.RemoveItem(vr);
		}

		/// <summary>
		/// Takes the schema relation's current name.
		/// </summary>
		internal void RefreshSchemaRelationName()
		{
			if (schemaRelation != null)
				schemaRelationName = schemaRelation.Name;
		}

		internal string ParentTableName {get {return TableNameOf(parentName);}}
		internal string ChildTableName {get {return TableNameOf(childName);}}
		internal bool NewlyAdded {get {return newlyAdded;} set {newlyAdded = value;}}

		private string TableNameOf(string viewName)
		{
			TableView view = connection.Schema.DataSetDefs[0].TableViews[viewName];
			return view == null ? "" : view.TableName;
		}

		public string SchemaRelationName {get {return schemaRelationName;}}
		public string ParentName {get {return parentName;}}
		public string ChildName {get {return childName;}}

		public Relation GetSchemaRelation()
		{
			return schemaRelation;
		}
	}

	/// <summary>
	/// The relations of a connection.
	/// </summary>
	public class C1ExpressRelationCollection : CollectionBase
	{
		private C1ExpressConnection connection;

		internal C1ExpressRelationCollection(C1ExpressConnection connection)
		{
			this.connection = connection;
		}

		internal void Add(C1ExpressRelation relation)
		{
			List.Add(relation);
		}

		public C1ExpressRelation this[int index] {get {return (C1ExpressRelation)List[index];}}

		internal void Swap(int index1, int index2)
		{
			object item = InnerList[index1];
			InnerList[index1] = InnerList[index2];
			InnerList[index2] = item;
		}

		/// <summary>
		/// A removed relation takes its view relation with it.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			((C1ExpressRelation)value).Detach();
		}

		protected override void OnClear()
		{
			foreach (C1ExpressRelation relation in InnerList)
				relation.Detach();
		}
	}

	/// <summary>
	/// A relation as SerializedRelations keeps it.
	/// </summary>
	public class SerializedExpressRelation
	{
		private string relationName = "";
		private string parentName = "";
		private string childName = "";

		public string RelationName {get {return relationName;} set {relationName = value;}}
		public string ParentName {get {return parentName;} set {parentName = value;}}
		public string ChildName {get {return childName;} set {childName = value;}}
	}

	public class SerializedExpressRelationCollection : CollectionBase
	{
		public int Add(SerializedExpressRelation relation)
		{
			return List.Add(relation);
		}

		public SerializedExpressRelation this[int index] {get {return (SerializedExpressRelation)List[index];}}
	}

	/// <summary>
	/// The root of SerializedRelations' XML.
	/// </summary>
	public class SerializedExpressRelations
	{
		private SerializedExpressRelationCollection relations;

		public SerializedExpressRelations() : this(new SerializedExpressRelationCollection())
		{
		}

		public SerializedExpressRelations(SerializedExpressRelationCollection relations)
		{
			this.relations = relations;
		}

		public SerializedExpressRelationCollection Relations {get {return relations;} set {relations = value;}}
	}
}
