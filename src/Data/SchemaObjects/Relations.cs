using System;
using System.Collections;
using System.Data;
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// A relation between two schema tables.
	/// </summary>
	public abstract class Relation
	{
		private Schema schema;
		private string name = "";
		private Table parent;
		private Table child;

		protected Relation(Schema schema)
		{
			this.schema = schema;
			schema.Relations.AddItem(this);
		}

		public string Name {get {return name;} set {name = value == null ? "" : value;}}
		[XmlIgnore]
		public Table Parent {get {return parent;} set {parent = value;}}
		[XmlIgnore]
		public Table Child {get {return child;} set {child = value;}}
		public Schema Schema {get {return schema;}}
	}

	/// <summary>
	/// A relation that pairs parent and child fields through its joins.
	/// </summary>
	public class SimpleRelation : Relation
	{
		private JoinConditionCollection joins = new JoinConditionCollection();
		private string cardinality = "OneToMany";
		private bool enforceConstraints, updateCascadeServer, overridable = true;
		private Rule updateCascadeRule = Rule.Cascade, deleteCascadeRule = Rule.Cascade;

		public SimpleRelation(Schema schema) : base(schema)
		{
		}

		public JoinConditionCollection Joins {get {return joins;}}
		public string Cardinality {get {return cardinality;} set {cardinality = value;}}
		public bool EnforceConstraints {get {return enforceConstraints;} set {enforceConstraints = value;}}
		public Rule UpdateCascadeRule {get {return updateCascadeRule;} set {updateCascadeRule = value;}}
		public Rule DeleteCascadeRule {get {return deleteCascadeRule;} set {deleteCascadeRule = value;}}
		public bool UpdateCascadeServer {get {return updateCascadeServer;} set {updateCascadeServer = value;}}
		public bool Overridable {get {return overridable;} set {overridable = value;}}
	}

	/// <summary>
	/// A relation whose parent or child is a composite table: the simple relation joins the
	/// tables of the given member views.
	/// </summary>
	public class CompositeRelation : Relation
	{
		private TableView parentTableView;
		private TableView childTableView;
		private SimpleRelation simpleRelation;

		public CompositeRelation(Schema schema) : base(schema)
		{
		}

		[XmlIgnore]
		public TableView ParentTableView {get {return parentTableView;} set {parentTableView = value;}}
		[XmlIgnore]
		public TableView ChildTableView {get {return childTableView;} set {childTableView = value;}}
		[XmlIgnore]
		public SimpleRelation SimpleRelation {get {return simpleRelation;} set {simpleRelation = value;}}
	}

	/// <summary>
	/// One pair of joined fields; it adds itself to the joins it is made for.
	/// </summary>
	public class JoinCondition
	{
		private TableField parentField;
		private TableField childField;

		public JoinCondition(JoinConditionCollection joins)
		{
			joins.AddItem(this);
		}

		public TableField ParentField {get {return parentField;} set {parentField = value;}}
		public TableField ChildField {get {return childField;} set {childField = value;}}
	}

	/// <summary>
	/// A relation between two table views of a diagram, through a schema relation.
	/// </summary>
	public class ViewRelation
	{
		private string name = "";
		private TableView parent;
		private TableView child;
		private Relation relation;

		public ViewRelation(Diagram diagram, Relation relation)
		{
			this.relation = relation;
			diagram.ViewRelations.AddItem(this);
		}

		public string Name {get {return name;} set {name = value == null ? "" : value;}}
		[XmlIgnore]
		public TableView Parent {get {return parent;} set {parent = value;}}
		[XmlIgnore]
		public TableView Child {get {return child;} set {child = value;}}
		[XmlIgnore]
		public Relation Relation {get {return relation;} set {relation = value;}}

		/// <summary>
		/// The joins of the schema relation, whatever its kind.
		/// </summary>
		internal JoinConditionCollection Joins
		{
			get
			{
				SimpleRelation simple = relation as SimpleRelation;
				if (simple == null && relation is CompositeRelation)
					simple = ((CompositeRelation)relation).SimpleRelation;
				return simple == null ? new JoinConditionCollection() : simple.Joins;
			}
		}
	}

	/// <summary>
	/// A view relation inside a composite table's definition.
	/// </summary>
	public class CompositeDefRelation : ViewRelation
	{
		public CompositeDefRelation(CompositeTableDef def, object relation) : base(def, relation as Relation)
		{
		}
	}

	/// <summary>
	/// A condition that limits the rows a table view is filled with.
	/// </summary>
	public class FilterCondition
	{
		private TableView tableView;
		private string conditionText;

		public FilterCondition(TableView tableView, string conditionText)
		{
			this.tableView = tableView;
			this.conditionText = conditionText;
		}

		public TableView TableView {get {return tableView;}}
		public string ConditionText {get {return conditionText;}}
	}

	public class FilterConditions : CollectionBase
	{
		public int Add(FilterCondition condition)
		{
			return List.Add(condition);
		}

		public FilterCondition this[int index] {get {return (FilterCondition)List[index];}}
	}
}
