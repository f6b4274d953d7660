using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Internal;
using Jaltalia.Diagnostics;
using Jaltalia.ServiceModel;

namespace Jaltalia.Data.Server
{
	/// <summary>
	/// The helpers of Jaltalia.Components that this assembly calls as extension methods.
	/// </summary>
	internal static class HelperExtensions
	{
		internal static T IsNotNull<T>(this T value, string name) where T : class => JaltaliaAssert.IsNotNull(value, name);

		internal static string ParametersToString(this DbParameterCollection parameters) => DbDebug.ParametersToString(parameters);

		internal static void WriteCommandText(this StringBuilder builder, string commandText) => DbDebug.WriteCommandText(builder, commandText);

		internal static void WriteParameters(this StringBuilder builder, DbParameterCollection parameters) => DbDebug.WriteParameters(builder, parameters);

		internal static void WriteResult(this StringBuilder builder, object result) => DbDebug.WriteResult(builder, result);

		internal static string UpdateObjectToString(this string databaseName, UpdateTable updateTable, UpdateObject updateObject) => DbDebug.UpdateObjectToString(databaseName, updateTable, updateObject);

		internal static void RemoveConstraints(this DataTable dataTable, DataTableConstraints remainingConstraints) => DataTableHelper.RemoveConstraints(dataTable, remainingConstraints);

		internal static Exception GetRevisedException(this Exception exception, UpdateRecordInformation record, string cancellationId) => ExceptionConverter.GetRevisedException(exception, record, cancellationId);
	}
}
