/*
 * Runs KNmPerio from the command line as a COM client would, taking host, port, user and password
 * from args[0] to args[3], so fewer than four arguments throws before any call. It points the
 * component at the server, logs in, and stops at once if the login code is not 0. After a good
 * login it makes one call each of AS_GetRecords, AS_ApplyUpdates, Generic, BuscarFechaServidor and
 * EjecutarSQL, and prints each result through Texto.
 */
using System;
using System.Linq;
using KNmPerioBD;

namespace Example
{
    /// <summary>
    /// Starts KNmPerio as a COM client would: Example.exe HOST PORT USER PASSWORD.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One object is used through both interfaces, so the login made through IKNmPerio also
            // covers the Midas.IAppServer calls.
            var perio = new KNmPerio();
            IKNmPerio cliente = perio;
            Midas.IAppServer appServer = perio;

            cliente.Set_Appserver(args[0], args[1]);
            object datosLogin;
            string error;
            // 0 means success; the tests show 1 with the server's text in error when the login is
            // refused.
            int login = cliente.ProgramLogin(new object[] { args[2], args[3] }, out datosLogin, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Texto(datosLogin) + " \"" + error + "\"");
            if (login != 0)
            {
                // Dispose runs on this early exit too, so the component is released even when the
                // login fails.
                perio.Dispose();
                return;
            }

            int recsOut;
            // A lone value such as 5 reaches the server as the one-element array { 5 }, as the
            // tests check.
            object parametros = 5;
            object ownerData = "owner";
            object registros = appServer.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "select * from empleados", ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Texto(registros) + " RecsOut " + recsOut);

            int errores;
            object cambios = appServer.AS_ApplyUpdates("dspEmpleados", new object[] { "delta" }, 0, out errores, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + Texto(cambios) + " ErrorCount " + errores);

            object salida;
            int generic = cliente.Generic(new object[] { "CONSULTA", 1 }, out salida);
            Console.WriteLine("Generic: " + generic + " " + Texto(salida));

            Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());

            int filas = cliente.EjecutarSQL(new object[] { "update empresas set activa = 1" }, out salida, out error);
            Console.WriteLine("EjecutarSQL: " + filas + " " + Texto(salida) + " \"" + error + "\"");

            perio.Dispose();
        }

        /// <summary>
        /// Walks nested object[] values recursively, so { 1, { "a" } } prints as "{ 1, { a } }".
        /// Strings are not quoted, and DBNull is printed by name so it does not look like an empty
        /// string.
        /// </summary>
        private static string Texto(object valor)
        {
            if (valor is object[])
                return "{ " + string.Join(", ", ((object[])valor).Select(Texto)) + " }";
            if (valor is DBNull)
                return "DBNull";
            return valor == null ? "null" : valor.ToString();
        }
    }
}
