using System;
using MelvaNo.Models;

namespace NorroLix
{
    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
        }
    }
}
