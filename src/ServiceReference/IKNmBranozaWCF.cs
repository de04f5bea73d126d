/*
 * Declares the WCF service contract that the COM wrapper calls through its channel, with one
 * operation per wrapper method and explicit request and reply action names. SessionMode.Required
 * ties each channel to a server session, so a new channel means a new session, and the wrapper
 * logs in again after building one. ServiceKnownType(typeof(object[])) on most operations lets
 * arrays travel inside parameters typed as object.
 */
using System;
using System.ServiceModel;

namespace KNmBranozaBD.ServiceReference
{
    /// <summary>
    /// ConfigurationName is the name that client configuration uses to find this contract's
    /// endpoint settings.
    /// </summary>
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmBranozaWCF", SessionMode = SessionMode.Required)]
    public interface IKNmBranozaWCF
    {
        /// <summary>
        /// Delta and OwnerData are typed object, so the known-type attribute is what allows array
        /// values in them to serialize.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmBranozaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmBranozaWCF/AS_ApplyUpdatesResponse"),
        ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

	    /// <summary>
	    /// Params is object[] here, while the COM side takes object, so the wrapper converts it
	    /// before calling.
	    /// </summary>
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmBranozaWCF/AS_GetRecordsResponse"),
         ServiceKnownType(typeof(object[]))]
	    object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
	 
	    /// <summary>
	    /// Data is an array here, which is why the wrapper turns DBNull into {""} before calling.
	    /// </summary>
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmBranozaWCF/AS_DataRequestResponse"),
        ServiceKnownType(typeof(object[]))]
	    object AS_DataRequest(string ProviderName, object[] Data);
	 
	    /// <summary>
	    /// Takes no arguments and carries no known-type attribute, and the names come back as a
	    /// single object.
	    /// </summary>
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmBranozaWCF/AS_GetProviderNamesResponse")]
	    object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmBranozaWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmBranozaWCF/AS_GetParamsResponse"),
        ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmBranozaWCF/AS_RowRequestResponse"),
        ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
	 
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/AS_Execute", ReplyAction="http://kactus/IKNmBranozaWCF/AS_ExecuteResponse"),
        ServiceKnownType(typeof(object[]))]
	    void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

	    /// <summary>
	    /// Login data goes in and out as arrays. The wrapper's ProgramLogin passes the int result
	    /// and error text back to COM.
	    /// </summary>
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/ProgramLogin", ReplyAction="http://kactus/IKNmBranozaWCF/ProgramLoginResponse"),
        ServiceKnownType(typeof(object[]))]
	    int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
	 
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/Generic", ReplyAction="http://kactus/IKNmBranozaWCF/GenericResponse"),
        ServiceKnownType(typeof(object[]))]
	    int Generic(object[] pDataIN, out object[] pDataOUT);
	 
	    /// <summary>
	    /// Returns the server's DateTime, so the client reads the server's clock rather than its
	    /// own.
	    /// </summary>
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmBranozaWCF/BuscarFechaServidorResponse")]
	    DateTime BuscarFechaServidor();
	 
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmBranozaWCF/ActualizarSalidasResponse")]
	    void ActualizarSalidas(string pStCodProg);
	 
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmBranozaWCF/BuscarPathProgramaArregloResponse"),
        ServiceKnownType(typeof(object[]))]
	    void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
	 
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/GenerarRMT", ReplyAction="http://kactus/IKNmBranozaWCF/GenerarRMTResponse"),
        ServiceKnownType(typeof(object[]))]
	    int GenerarRMT(object[] pDataIN);
	 
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmBranozaWCF/AsignaEmpresaResponse"),
	     ServiceKnownType(typeof(object[]))]
	    void AsignaEmpresa(object[] pDataIN);
	 
	    /// <summary>
	    /// Same array-in, array-out shape as ProgramLogin, with an error string alongside the
	    /// result code.
	    /// </summary>
	    [OperationContract(Action="http://kactus/IKNmBranozaWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmBranozaWCF/EjecutarSQLResponse"),
        ServiceKnownType(typeof(object[]))]
	    int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
