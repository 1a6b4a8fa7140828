using C1.Data.SchemaObjects;

namespace C1.Data
{
	internal class C1DataSchemaManager
	{
		/// <summary>
		/// A view field is hidden when it is a child join field of a view relation in its
		/// diagram: its value is the parent's.
		/// </summary>
		internal static bool IsHiddenRelatedField(Field field)
		{
			TableViewField viewField = field as TableViewField;
			if (viewField == null || viewField.TableView == null || viewField.TableField == null)
				return false;
			foreach (ViewRelation relation in viewField.TableView.Diagram.ViewRelations)
				if (relation.Child == viewField.TableView)
					foreach (JoinCondition join in relation.Joins)
						if (join.ChildField == viewField.TableField)
							return true;
			return false;
		}
	}
}
