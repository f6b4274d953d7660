using System.Configuration;

namespace Jaltalia.Configuration.DataAccessServer
{
	/// <summary>
	/// Configuration element that holds fatal Oracle errors. The Number property is used when
	/// comparing errors.
	/// </summary>
	public sealed class FatalOracleErrorConfigurationElement : JaltaliaConfigurationElementBase
	{
		private const string sNumber = "number";
		private const string sDescription = "description";

		/// <summary>
		/// Error number of a fatal Oracle error.
		/// </summary>
		[ConfigurationProperty(sNumber, IsRequired = true)]
		public int Number
		{
			get { return (int)this[sNumber]; }
			set { this[sNumber] = value; }
		}

		/// <summary>
		/// Optional description of the error.
		/// </summary>
		[ConfigurationProperty(sDescription, IsRequired = false)]
		public string Description
		{
			get { return (string)this[sDescription]; }
			set { this[sDescription] = value; }
		}
	}
}
