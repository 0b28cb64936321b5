/*
 * Command-line runner that finds a class by ProgId, creates it, assigns properties from Nome=Valor
 * arguments, then calls a method chosen by name and argument count and prints the result. Exit
 * code 2 covers usage and lookup failures, 1 covers an exception thrown inside the called method,
 * and 0 covers success.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using MelvaNo.Models;

namespace NorroLix
{
    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// Uso: NorroLix ProgId [Propriedade=Valor ...] Metodo [argumento ...]
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Uso: NorroLix ProgId [Propriedade=Valor ...] Metodo [argumento ...]");
                return 2;
            }

            // Types come from every DLL in the base directory, and from this assembly last, so a
            // DLL type with the same name wins. DLLs that fail to load yield an empty array and
            // are skipped. A class with a ProgId attribute matches only by that value; otherwise
            // it matches by FullName.
            Type tipo = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")
                .Select(f => { try { return Assembly.LoadFrom(f).GetExportedTypes(); } catch { return new Type[0]; } })
                .Concat(new[] { typeof(Program).Assembly.GetExportedTypes() })
                .SelectMany(t => t)
                .FirstOrDefault(t => t.IsClass && (t.GetCustomAttribute<ProgIdAttribute>()?.Value ?? t.FullName) == args[0]);
            if (tipo == null)
            {
                Console.Error.WriteLine("ProgId não encontrado: " + args[0]);
                return 2;
            }

            object obj = Activator.CreateInstance(tipo);
            int i = 1;
            // Arguments are taken as assignments until the first one with no '='. For "A=b=c", the
            // name is "A" and the value is "b=c", since the split is at the first '='.
            for (; i < args.Length && args[i].Contains("="); i++)
            {
                string nome = args[i].Substring(0, args[i].IndexOf('='));
                // An unknown property name throws out of Main rather than returning an exit code.
                PropertyInfo prop = tipo.GetProperty(nome) ?? throw new ArgumentException("Propriedade não encontrada: " + nome);
                prop.SetValue(obj, Convert.ChangeType(args[i].Substring(nome.Length + 1), prop.PropertyType));
            }

            // Skipping i+1 drops the method name: for "P X=1 Run a b", i is 2, the method is "Run"
            // and the arguments are [a, b].
            string[] argumentos = args.Skip(i + 1).ToArray();
            // Overloads are told apart only by parameter count, and the first match wins. If i
            // equals args.Length, every argument was an assignment and no method is named.
            MethodInfo metodo = i < args.Length ? tipo.GetMethods().FirstOrDefault(m => m.Name == args[i] && m.GetParameters().Length == argumentos.Length) : null;
            if (metodo == null)
            {
                Console.Error.WriteLine("Método não encontrado: " + (i < args.Length ? args[i] : ""));
                return 2;
            }

            try
            {
                // Each string is converted to its parameter type with Convert.ChangeType. A
                // conversion failure is not a TargetInvocationException, so it escapes the catch
                // below.
                object ret = metodo.Invoke(obj, metodo.GetParameters().Select((p, n) => Convert.ChangeType(argumentos[n], p.ParameterType)).ToArray());
                // A void method prints nothing, while a null return from a non-void method prints
                // an empty line.
                if (metodo.ReturnType != typeof(void))
                    Console.WriteLine(ret);
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(ex.InnerException?.Message);
                return 1;
            }
        }
    }
}
