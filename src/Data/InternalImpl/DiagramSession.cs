using System.Collections;

namespace C1.Data.InternalImpl
{
	/// <summary>
	/// One working session of a data set over its data set definition; it is handed to the
	/// update events.
	/// </summary>
	public class DiagramSession
	{
		private C1DataSet dataSet;
		private string dataSetDefName;

		internal DiagramSession(C1DataSet dataSet, string dataSetDefName)
		{
			this.dataSet = dataSet;
			this.dataSetDefName = dataSetDefName;
		}

		public C1DataSet DataSet {get {return dataSet;}}
		public string DataSetDefName {get {return dataSetDefName;}}
	}

	/// <summary>
	/// Keeps one session per data set and data set definition.
	/// </summary>
	public class DiagramSessionPools
	{
		private Hashtable sessions = new Hashtable();

		internal DiagramSession GetSession(C1DataSet dataSet, string dataSetDefName)
		{
			Hashtable byName = (Hashtable)sessions[dataSet];
			if (byName == null)
				sessions[dataSet] = byName = new Hashtable();
			DiagramSession session = (DiagramSession)byName[dataSetDefName];
			if (session == null)
				byName[dataSetDefName] = session = new DiagramSession(dataSet, dataSetDefName);
			return session;
		}
	}
}
