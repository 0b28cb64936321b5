using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    // Runs the start (NorroLix.exe) under Mono as a user does: ProgId, Property=Value ..., Method, arguments.
    public static class Start
    {
        /// <summary>The repository's root folder.</summary>
        public static string Raiz => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        /// <summary>Lays out in pasta the files 003 ships (SOAP templates, URL tables) under the literal names the code opens (C:\Alpha\Dlls\NFe\...).</summary>
        public static string Dlls(string pasta)
        {
            foreach (var d in new[] { "NFe", "MDFe" })
                foreach (var f in Directory.GetFiles(Path.Combine(Raiz, "003_SafeVeltatecNFeNFCeUtils", d)))
                    File.Copy(f, Path.Combine(pasta, $@"C:\Alpha\Dlls\{d}\" + Path.GetFileName(f)), true);
            return pasta;
        }

        public static (int Codigo, string Saida, string Erro) Run(string pasta, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorroLix.exe");
            var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "'" + a.Replace("'", "'\\''") + "'")))
            {
                WorkingDirectory = pasta ?? Path.GetTempPath(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["LANG"] = "pt_BR.UTF-8";
            // the proxy the test set (ServicesFixture) reaches the child as Mono reads it: http_proxy
            Uri proxy = System.Net.WebRequest.DefaultWebProxy?.GetProxy(new Uri("http://servico.example/"));
            if (proxy != null && proxy.Host != "servico.example") psi.EnvironmentVariables["http_proxy"] = proxy.ToString();
            using (var p = Process.Start(psi))
            {
                var erro = p.StandardError.ReadToEndAsync();
                var saida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, saida.TrimEnd('\n'), erro.Result.TrimEnd('\n'));
            }
        }
    }
}
