namespace LormeVexServer.Install.WebServer
{
	/// <summary>
	/// represents an iis application pool
	/// </summary>
	public abstract class WebApplicationPool
	{
		private string _name;

		/// <summary>
		/// Gets  the name for the application pool
		/// </summary>
		public string Name
		{
			get { return _name; }
            // Only derived classes can set the name.
            protected set { _name = value; }
		}

	}

}
