using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the net.tcp channel to the application server for the contract T, at
    /// net.tcp://servidor:puerto/T, with no transport security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string servidor, string puerto)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", servidor, puerto, typeof(T).Name)));
            OperationKnownTypesBehavior.ApplyTo(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel created by the constructor; its caller closes it.
        /// </summary>
        public T Channel { get; private set; }
    }

    /// <summary>
    /// Makes each operation's serializer use that operation's own known types. Mono ignores
    /// ServiceKnownType on synchronous operations, and the object[] values that the contract
    /// declares would not cross the channel otherwise. Used by the client and by the server.
    /// </summary>
    public class OperationKnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public OperationKnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        /// <summary>
        /// Replaces the serializer behavior of every operation of the contract.
        /// </summary>
        public static void ApplyTo(ContractDescription contract)
        {
            foreach (OperationDescription op in contract.Operations)
            {
                op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                op.Behaviors.Add(new OperationKnownTypesBehavior(op));
            }
        }
    }
}
