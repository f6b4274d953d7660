/*
 * Blob data mapper that can also turn raw bytes into a member value.
 */
namespace Jaltalia.PersistenceFramework.Internal
{	internal interface IBlobMapper<TMember> : IDataMapper<Blob, TMember>
	{
		#region Methods
		TMember GetMemberValue(byte[] underlyingData);
		#endregion
	}
}
