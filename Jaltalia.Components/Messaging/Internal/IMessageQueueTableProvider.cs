/*
 * Creates a DataTable for the message queue of the named database.
 */
using System.Data;

namespace Jaltalia.Messaging.Internal;

interface IMessageQueueTableProvider
{
	DataTable CreateTable( string databaseName );
}
