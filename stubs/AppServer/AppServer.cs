// Stand-in for the application server that KNmPnotu reaches, which can't be had here. It keeps
// provider rows in memory, checks the login against its command line and answers every other
// operation with what it received, so that a caller sees what arrived.
// Run under Mono: mono AppServer.exe PORT USER PASSWORD
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KNmPnotuBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IKNmPnotuWCF
    {
        public static string User;
        public static string Password;
        private static int logins;
        private static readonly Dictionary<string, List<object>> providers = new Dictionary<string, List<object>>();
        private bool logged;

        private static string Show(object value)
        {
            object[] array = value as object[];
            if (array != null)
            {
                return "{" + string.Join(", ", array.Select(Show)) + "}";
            }
            return value == null ? "null" : value.ToString();
        }

        private void Call(string operation, params object[] received)
        {
            Console.WriteLine(operation + " " + Show(received));
            if (!logged)
            {
                throw new FaultException(operation + ": no user has logged in on this session");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName))
                {
                    providers[ProviderName] = new List<object>();
                }
                providers[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] rows;
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName))
                {
                    throw new FaultException("Unknown provider " + ProviderName);
                }
                rows = (Count == -1 ? providers[ProviderName] : providers[ProviderName].Take(Count)).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return new object[] { ProviderName, Data };
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (providers)
            {
                return providers.Keys.ToArray<object>();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return new object[] { ProviderName, Row, RequestType, OwnerData };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = new object[] { ProviderName, CommandText, Params, OwnerData };
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Show(pDataIN));
            if (!User.Equals(pDataIN[0]) || !Password.Equals(pDataIN[1]))
            {
                pDataOUT = new object[0];
                pStError = "The user or password is wrong";
                return 1;
            }
            logged = true;
            lock (providers)
            {
                logins++;
                pDataOUT = new object[] { User, logins };
            }
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int GenericMethod(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Call("GenericMethod", pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }
    }

    /// <summary>
    /// Mono's formatter ignores [ServiceKnownType] on synchronous operations, so object[] is
    /// handed to each operation's serializer here.
    /// </summary>
    public class KnownArrayBehavior : DataContractSerializerOperationBehavior
    {
        public KnownArrayBehavior(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Mono sends a fault reply with no RelatesTo header, and writes no valid fault code for a
    /// plain FaultException, so the .NET client would wait for an answer until it times out.
    /// This handler builds the fault reply itself.
    /// </summary>
    public class FaultReplies : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            AppServer.User = args[1];
            AppServer.Password = args[2];
            string address = "net.tcp://localhost:" + args[0] + "/KNmPnotuWCF";
            ServiceHost host = new ServiceHost(typeof(AppServer));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmPnotuWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrayBehavior(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new FaultReplies());
            }
            Console.WriteLine("Listening on " + address);
            while (Console.ReadLine() != null)
            {
            }
            host.Close();
        }
    }
}
