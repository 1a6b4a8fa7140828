namespace C1.Data.Express
{
	/// <summary>
	/// This delegate represents the handler for an event raised when SQL is generated.
	/// </summary>
	public delegate void ExpressGenerateSqlEventHandler(object sender, ExpressGenerateSqlEventArgs e);
}
