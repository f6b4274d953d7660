/*
 * Holds what a queued request stores in the table: a type name, a method name, a parameter count,
 * serialized parameters and metadata XML. Create uses the COM form when TRequest has a
 * ComMethodContractAttribute, taking the ProgId and method name from it and the parameters from
 * ComSerializer. Otherwise it records the request's light assembly-qualified type name, the method
 * "Execute", one parameter and the request's own XML.
 */
using Jaltalia.Reflection;
using Jaltalia.Runtime.InteropServices;
using Jaltalia.Runtime.InteropServices.Serialization;
using Jaltalia.Serialization;

namespace Jaltalia.Messaging.Internal
{
    internal readonly struct RequestSerializationInfo
    {
        internal string TypeName { get; }

        internal string MethodName { get; }

        internal int ParameterCount { get; }

        internal string Parameters { get; }

        internal string Metadata { get; }

        internal RequestSerializationInfo(string typeName, string methodName, int parameterCount, string parameters, RequestMetadata metadata)
        {
            TypeName        = typeName;
            MethodName      = methodName;
            ParameterCount  = parameterCount;
            Parameters      = parameters;
            // Metadata is turned into XML here, so the struct holds only strings ready for the
            // table.
            Metadata        = metadata.ToXml();
        }

        internal static RequestSerializationInfo Create<TRequest>(RequestExecutionInfo executionInfo) where TRequest : IRequestBase
        {
            if (ComMethodContractAttribute.TryGet<TRequest>(out var comAttribute))
            {
                return CreateComRequestInfo(executionInfo, comAttribute);
            }

            return CreateDataContractRequestInfo(executionInfo);
        }

        private static RequestSerializationInfo CreateComRequestInfo(RequestExecutionInfo executionInfo, ComMethodContractAttribute comAttribute)
        {
            var serializationResult = ComSerializer.SerializeRequest(executionInfo.Request);
            // The parameter count and text come from the serializer, so they match however many
            // values it wrote for the request.
            return new RequestSerializationInfo(comAttribute.ProgId, comAttribute.MethodName, serializationResult.ParameterCount, serializationResult.Parameters, executionInfo.Metadata);
        }

        private static RequestSerializationInfo CreateDataContractRequestInfo(RequestExecutionInfo executionInfo)
        {
            return new RequestSerializationInfo(GetRequestName(executionInfo.Request), "Execute", 1, executionInfo.Request.ToXml(), executionInfo.Metadata);
        }

        private static string GetRequestName(IRequestBase request) => request.GetType().GetAssemblyQualifiedNameLight();

        /// <summary>
        /// A data-contract request prints as its type name followed by ".Execute".
        /// </summary>
        public override string ToString() => $"{TypeName}.{MethodName}";
    }
}
