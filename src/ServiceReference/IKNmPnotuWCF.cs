using System;
using System.ServiceModel;

namespace KNmPnotuBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPnotuWCF", SessionMode = SessionMode.Required)]
    public interface IKNmPnotuWCF
    {
        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPnotuWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPnotuWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPnotuWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPnotuWCF/AS_GetProviderNamesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPnotuWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPnotuWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPnotuWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPnotuWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/Generic", ReplyAction = "http://kactus/IKNmPnotuWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPnotuWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPnotuWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPnotuWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPnotuWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPnotuWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPnotuWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmPnotuWCF/GenericMethod", ReplyAction = "http://kactus/IKNmPnotuWCF/GenericMethodResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenericMethod(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
