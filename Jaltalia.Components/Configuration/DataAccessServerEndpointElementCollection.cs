/*
 * Holds the endpoint elements and, after each load, numbers them 0, 1, 2 in the order the
 * collection enumerates them. This gives each endpoint the Id that session tokens refer to.
 */
namespace Jaltalia.Configuration
{
	public sealed class DataAccessServerEndpointElementCollection : JaltaliaConfigurationElementCollection<DataAccessServerEndpointElement>
	{
		protected override void PostDeserialize()
		{
			// Base deserialisation runs first so that the items exist before they are numbered.
			base.PostDeserialize();
			var id = 0;
			foreach (DataAccessServerEndpointElement item in this)
			{
				item.Id = id++;
			}
		}

		public DataAccessServerEndpointElement Get(string key)
		{
			return (DataAccessServerEndpointElement)BaseGet(key);
		}
	}
}
