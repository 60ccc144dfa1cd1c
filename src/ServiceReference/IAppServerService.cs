using System;
using System.ServiceModel;
using Midas;

namespace AppServerClient.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus",
                     ConfigurationName = "ServiceReference.ICalriNiaWCF",
                     SessionMode = SessionMode.Required)]
    public interface IAppServerService
    {

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/ICalriNiaWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/AS_GetRecords", ReplyAction = "http://kactus/ICalriNiaWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object[] Params, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/AS_DataRequest", ReplyAction = "http://kactus/ICalriNiaWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_DataRequest(string ProviderName, Object[] Data);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/AS_GetProviderNames", ReplyAction = "http://kactus/ICalriNiaWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/AS_GetParams", ReplyAction = "http://kactus/ICalriNiaWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetParams(string ProviderName, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/AS_RowRequest", ReplyAction = "http://kactus/ICalriNiaWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/AS_Execute", ReplyAction = "http://kactus/ICalriNiaWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);




        [OperationContract(Action = "http://kactus/ICalriNiaWCF/ProgramLogin", ReplyAction = "http://kactus/ICalriNiaWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/Generic", ReplyAction = "http://kactus/ICalriNiaWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int Generic(Object[] pDataIN, out Object[] pDataOUT);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/BuscarFechaServidor", ReplyAction = "http://kactus/ICalriNiaWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/ActualizarSalidas", ReplyAction = "http://kactus/ICalriNiaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/ICalriNiaWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object[] pDataOUT);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/GenerarRMT", ReplyAction = "http://kactus/ICalriNiaWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int GenerarRMT(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/AsignaEmpresa", ReplyAction = "http://kactus/ICalriNiaWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/ICalriNiaWCF/EjecutarSQL", ReplyAction = "http://kactus/ICalriNiaWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
    }
}
