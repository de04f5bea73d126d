// Stand-in for the remote application server's service: one instance per session, every answer
// computed from the call's input, the session's login and company, and the host's providers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KNmBranozaBD.ServiceReference;

namespace AppServer
{
    // Mono's dispatcher hands a FaultException's own text to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmBranozaService : IKNmBranozaWCF
    {
        string user;
        object company;

        AppServerHost Host { get { return (AppServerHost)OperationContext.Current.Host; } }

        void RequireLogin()
        {
            if (user == null) throw new FaultException("Debe iniciar sesión con ProgramLogin antes de esta operación");
        }

        /// <summary>Rows of a provider, after the login check.</summary>
        List<string> Rows(string provider)
        {
            RequireLogin();
            lock (Host.Providers)
            {
                List<string> rows;
                if (!Host.Providers.TryGetValue(provider, out rows)) Host.Providers[provider] = rows = new List<string>();
                return rows;
            }
        }

        int Append(string provider, string row)
        {
            List<string> rows = Rows(provider);
            lock (rows)
            {
                rows.Add(row);
                return rows.Count;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            if (Host.Users.TryGetValue((string)pDataIN[0], out password) && password == (string)pDataIN[1])
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos: " + pDataIN[0];
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Append(ProviderName, Convert.ToString(Delta));
            ErrorCount = 0;
            return null;
        }

        /// <summary>OwnerData comes back as the number of Params and their items, as "n:a;b".</summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<string> rows = Rows(ProviderName);
            lock (rows)
            {
                string[] records = rows.Take(Count == -1 ? rows.Count : Count).ToArray();
                RecsOut = records.Length;
                OwnerData = Params.Length + ":" + string.Join(";", Params);
                return string.Join("\n", records);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            return string.Join(";", Data);
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            lock (Host.Providers) return string.Join(";", Host.Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Rows(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Append(ProviderName, CommandText);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Append("SALIDAS", pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Append("RMT", string.Join(";", pDataIN));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            string folder = Path.GetDirectoryName(typeof(KNmBranozaService).Assembly.Location);
            pDataOUT = pArrPrograma.Select(code => (object)(Path.Combine(folder, code + ".exe") + " " + pStParams)).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            if (string.IsNullOrEmpty((string)pDataIN[0]))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = new object[] { user, pDataIN[0], pDataIN.Length - 1 };
            pStError = "";
            return 0;
        }
    }
}
