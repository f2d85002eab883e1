using System;
using System.ServiceModel;

namespace KNmAplapBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmAplapWCF", SessionMode = SessionMode.Required)]
    public interface IKNmAplapWCF
    {

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmAplapWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmAplapWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmAplapWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmAplapWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmAplapWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmAplapWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/AS_Execute", ReplyAction = "http://kactus/IKNmAplapWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmAplapWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        //Generic
        [OperationContract(Action = "http://kactus/IKNmAplapWCF/Generic", ReplyAction = "http://kactus/IKNmAplapWCF/GenericResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmAplapWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmAplapWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmAplapWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmAplapWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmAplapWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmAplapWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmAplapWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        
    }
}
