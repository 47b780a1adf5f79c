/*
 * Runs the installer's CopiarERegistrarArquivos through reflection over a fake regocx folder and
 * fake system folders. The test expects dll, ocx and dep files copied to both System32 and
 * SysWOW64 and ttf files copied to Fonts, while txt files are left out. Registration runs with a
 * stubs folder first on PATH. The console output is captured so the test can check the success,
 * error and completion messages. PATH and the console output are restored in a finally.
 */
using System.Reflection;

namespace Testes
{
    public class InstaladorTestes
    {
        [Fact]
        public void CopiaERegistraOsArquivosDaPastaRegocx()
        {
            string raiz = Directory.CreateTempSubdirectory("instalador").FullName;
            string regocx = Directory.CreateDirectory(Path.Combine(raiz, "regocx")).FullName;
            string system32 = Directory.CreateDirectory(Path.Combine(raiz, "System32")).FullName;
            string sysWow64 = Directory.CreateDirectory(Path.Combine(raiz, "SysWOW64")).FullName;
            string fonts = Directory.CreateDirectory(Path.Combine(raiz, "Fonts")).FullName;
            File.WriteAllText(Path.Combine(regocx, "componente.dll"), "MZ componente");
            // Content without the MZ start that componente.dll has. The test expects registering
            // this one to report an error.
            File.WriteAllText(Path.Combine(regocx, "CONTROLE.OCX"), "sem cabeçalho");
            File.WriteAllText(Path.Combine(regocx, "fonte.ttf"), "fonte");
            File.WriteAllText(Path.Combine(regocx, "dados.dep"), "dependências");
            File.WriteAllText(Path.Combine(regocx, "leiame.txt"), "ignorado");

            string path = Environment.GetEnvironmentVariable("PATH");
            TextWriter console = Console.Out;
            var saida = new StringWriter();

            try
            {
                // Putting the stubs folder before the real PATH means commands the installer runs
                // are looked up there first.
                Environment.SetEnvironmentVariable("PATH", Ambiente.Repositorio("stubs") + Path.PathSeparator + path);
                Console.SetOut(saida);
                // A single newline on standard input, so one line read from the console returns
                // immediately.
                Console.SetIn(new StringReader(Environment.NewLine));

                // The method is non-public and static, so it is found with those binding flags and
                // invoked with a null target.
                Assembly.Load("Instalador").GetType("Program")
                    .GetMethod("CopiarERegistrarArquivos", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { regocx, system32, sysWow64, fonts });
            }
            finally
            {
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // GetFiles gives no guaranteed order. Ordinal sorting puts the upper-case CONTROLE.OCX
            // before componente.dll.
            Assert.Equal(new[] { "CONTROLE.OCX", "componente.dll", "dados.dep" }, Directory.GetFiles(system32).Select(Path.GetFileName).Order(StringComparer.Ordinal));
            Assert.Equal(new[] { "CONTROLE.OCX", "componente.dll", "dados.dep" }, Directory.GetFiles(sysWow64).Select(Path.GetFileName).Order(StringComparer.Ordinal));
            Assert.Equal(new[] { "fonte.ttf" }, Directory.GetFiles(fonts).Select(Path.GetFileName));

            string texto = saida.ToString();
            Assert.Contains("Arquivo registrado com sucesso: " + Path.Combine(system32, "componente.dll"), texto);
            Assert.Contains("Arquivo registrado com sucesso: " + Path.Combine(sysWow64, "componente.dll"), texto);
            Assert.Contains("Erro ao registrar o arquivo: regsvr32: " + Path.Combine(system32, "CONTROLE.OCX"), texto);
            // The test expects registering the font to end in the reported exception.
            Assert.Contains("Exceção ao tentar registrar a fonte", texto);
            Assert.Contains("Concluído.", texto);

            Directory.Delete(raiz, true);
        }
    }
}
