namespace ReaderUtils
{
	/// <summary> hold ownt / source list data </summary>
	public class DataSource
	{
	    /// <summary> id </summary>
		public int Id { get; set; }

	    /// <summary> short name </summary>
		public string ShortName { get; set; }

	    /// <summary> long name </summary>
		public string Name { get; set; }

		/// <summary> custom name </summary>
		public string CustomId { get; set; }
    }
}
