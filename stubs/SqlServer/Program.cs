// Stand-in for Microsoft SQL Server, not the real thing: starts the TDS server of ServidorTds (see README).
using System;
using System.Threading;

namespace SqlServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("uso: mono SqlServer.exe <porta> <senha do sa> <pasta dos bancos>");
                return 2;
            }
            ServidorTds servidor = new ServidorTds(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine($"SQL Server (stand-in) em 127.0.0.1,{servidor.Porta}, bancos em {servidor.Pasta}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
