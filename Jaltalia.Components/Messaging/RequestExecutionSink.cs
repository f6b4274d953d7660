/*
 * No-op execution stack that ServiceMonitor uses while request tracking is off: Push and Pop
 * discard their input, and each accessor returns RequestExecutionInfo.Empty.
 */
using Jaltalia.Messaging.Internal;
using System;
using System.Runtime.Remoting.Lifetime;
using System.ServiceModel.Configuration;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace Jaltalia.Messaging
{
	internal sealed class RequestExecutionSink : MarshalByRefObject,
			IRequestExecutionStack
	{
		internal static IRequestExecutionStack Instance { get; }
			= new RequestExecutionSink();

		private RequestExecutionSink()
		{
		}

		public void Push(RequestExecutionInfo executionInfo)
		{
		}

		public void Pop()
		{
		}

		public RequestExecutionInfo First => RequestExecutionInfo.Empty;

		public RequestExecutionInfo Current => RequestExecutionInfo.Empty;

		public RequestExecutionInfo Last => RequestExecutionInfo.Empty;

		/// <summary>
		/// A null lease lets this remoted object live as long as its domain.
		/// </summary>
		public override object? InitializeLifetimeService()
		{
			return null!;
		}
	}
}
