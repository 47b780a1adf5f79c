/*
 * Installs the files in the regocx folder beside the executable into the Windows system folders.
 * Main first makes sure the process runs as administrator, relaunching itself elevated and exiting
 * if it does not. It then walks the folder once. Files with .dll and .ocx extensions are copied to
 * both System32 and SysWOW64 and registered with regsvr32, .ttf files are copied to Fonts and
 * registered with GDI and the registry, and .dep, .oca, .lib and .exp files are only copied. Every
 * copy goes through a retry helper, and failures are reported on the console per file without
 * stopping the loop.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

class Program
{


    [DllImport("gdi32.dll")]
    private static extern IntPtr AddFontResource(string lpFileName);

    static void Main()
    {
        // Must run first: without administrator rights this call never returns, since it launches
        // an elevated copy and exits. So the writes to system folders and HKLM below only happen
        // in an elevated process.
        VerificarPermissaoAdministrador();

        string pastaOrigem = AppDomain.CurrentDomain.BaseDirectory;
        // Plain concatenation, so this depends on BaseDirectory ending with a directory separator.
        string pastaDLL = pastaOrigem + "regocx";

        // Pasta System32
        string pastaSystem32 = Environment.GetFolderPath(Environment.SpecialFolder.System);
        string pastaWindows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        string pastaSysWow64 = Path.Combine(pastaWindows, "SysWOW64");
        string pastaFonts = Path.Combine(pastaWindows, "Fonts");


        CopiarERegistrarArquivos(pastaDLL, pastaSystem32, pastaSysWow64, pastaFonts);
    }

    static void VerificarPermissaoAdministrador()
    {
        if (!IsAdministrator())
        {
            RestartAsAdministrator();
        }
    }

    static bool IsAdministrator()
    {
        var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    static void RestartAsAdministrator()
    {
        var exeName = Process.GetCurrentProcess().MainModule.FileName;
        // The runas verb only works through the shell, hence UseShellExecute = true. It asks
        // Windows for elevation, and a declined prompt surfaces as an exception from
        // Process.Start.
        var startInfo = new ProcessStartInfo(exeName)
        {
            UseShellExecute = true,
            Verb = "runas"
        };

        try
        {
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Não foi possível reiniciar a aplicação com permissões de administrador.");
            Console.WriteLine(ex.Message);
        }

        // Runs whether or not the launch succeeded. A refused prompt ends the program after
        // printing the error, and a successful launch leaves only the elevated copy running.
        Environment.Exit(0);
    }

    static void CopiarERegistrarArquivos(string pastaDLL, string pastaSystem32, string pastaSysWow64, string pastaFonts)
    {
        // Itera sobre todos os arquivos na pasta regocx
        foreach (string caminhoCompletoArquivo in Directory.GetFiles(pastaDLL))
        {
            // Obtém o nome do arquivo
            string nomeArquivo = Path.GetFileName(caminhoCompletoArquivo);

            // Verifica a extensão do arquivo
            string extensao = Path.GetExtension(nomeArquivo).ToLower();

            // Any exception for one file is caught below, so the loop moves on to the next file.
            // Extensions are compared lowercased, so FILE.DLL matches, and files with any other
            // extension are skipped without a message.
            try
            {
                if (extensao == ".dll" || extensao == ".ocx")
                {
                    // Copia e registra arquivos .dll e .ocx no System32 e SysWOW64
                    string destinoSystem32 = Path.Combine(pastaSystem32, nomeArquivo);
                    string destinoSysWow64 = Path.Combine(pastaSysWow64, nomeArquivo);
                    CopiarArquivoComNovaTentativa(caminhoCompletoArquivo, destinoSystem32);
                    CopiarArquivoComNovaTentativa(caminhoCompletoArquivo, destinoSysWow64);
                    // Registration runs only after both copies succeed. If either copy exhausts
                    // its retries, the IOException skips both registrations for this file.
                    RegistrarDLL(destinoSystem32);
                    RegistrarDLL(destinoSysWow64);
                }
                else if (extensao == ".ttf")
                {
                    // Copia fontes na pastaFonts
                    string destinoFonts = Path.Combine(pastaFonts, nomeArquivo);
                    CopiarArquivoComNovaTentativa(caminhoCompletoArquivo, destinoFonts);
                    // The font is registered from its new location in Fonts, not from the source
                    // folder.
                    RegistrarFont(destinoFonts);
                }
                else if (extensao == ".dep" || extensao == ".oca" || extensao == ".lib" || extensao == ".exp")
                {
                    // Copia arquivos .dep, .oca, .lib e .exp no System32 e SysWOW64
                    string destinoSystem32 = Path.Combine(pastaSystem32, nomeArquivo);
                    string destinoSysWow64 = Path.Combine(pastaSysWow64, nomeArquivo);
                    CopiarArquivoComNovaTentativa(caminhoCompletoArquivo, destinoSystem32);
                    CopiarArquivoComNovaTentativa(caminhoCompletoArquivo, destinoSysWow64);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine("Permissão negada: " + ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Erro ao processar o arquivo {nomeArquivo}: " + ex.Message);
            }
        }

        Console.WriteLine("=======================================================================================");
        Console.WriteLine("Concluído.");

        // Mantém a janela aberta até que o usuário pressione Enter
        Console.WriteLine("Pressione qualquer tecla para sair...");
        // ReadLine returns only on Enter, so the window stays open for the report.
        Console.ReadLine();
    }

    static void CopiarArquivoComNovaTentativa(string caminhoOrigem, string caminhoDestino, int tentativasMaximas = 5, int delayMilliseconds = 1000)
    {
        int tentativas = 0;

        // Only the in-use HRESULT is retried; any other exception, such as a missing source or
        // denied access, leaves on the first attempt. With the defaults it tries 5 times and
        // sleeps 1000 ms after each failure, including the last. A file that stays locked
        // therefore costs about 5 seconds before the IOException below is thrown. A
        // tentativasMaximas of 0 throws at once without copying.
        while (tentativas < tentativasMaximas)
        {
            try
            {
                // Overwrite is true, so an existing file at the destination is replaced.
                File.Copy(caminhoOrigem, caminhoDestino, true);
                Console.WriteLine("Arquivo copiado com sucesso: " + caminhoDestino);
                return; // Sai do método após a cópia bem-sucedida
            }
            catch (IOException ex) when (ex.HResult == unchecked((int)0x80070020))
            {
                // Se o erro for "The process cannot access the file because it is being used by another process."
                Console.WriteLine($"Erro ao copiar o arquivo {caminhoOrigem}. Tentativa {tentativas + 1} de {tentativasMaximas}. Aguardando {delayMilliseconds}ms...");
                Thread.Sleep(delayMilliseconds); // Aguarda um tempo antes de tentar novamente
            }
            tentativas++;
        }

        // Se todas as tentativas falharem, lança uma exceção
        throw new IOException($"Não foi possível copiar o arquivo {caminhoOrigem} após {tentativasMaximas} tentativas.");
    }


    // Método para registrar uma DLL usando "regsvr32"
    static void RegistrarDLL(string dllPath)
    {
        try
        {
            // Cria um ProcessStartInfo para executar o comando regsvr32 com a DLL fornecida
            ProcessStartInfo psi = new ProcessStartInfo("regsvr32")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // /s stops regsvr32 from showing its result dialog, so success is judged only by an
            // exit code of 0. ArgumentList quotes the path when it contains spaces.
            psi.ArgumentList.Add("/s");
            psi.ArgumentList.Add(dllPath);

            using (Process process = Process.Start(psi))
            {
                process.WaitForExit();
                string output = process.StandardOutput.ReadToEnd();
                string errors = process.StandardError.ReadToEnd();

                if (process.ExitCode == 0)
                {
                    Console.WriteLine("Arquivo registrado com sucesso: " + dllPath);
                }
                else
                {
                    Console.WriteLine("Erro ao registrar o arquivo: " + errors);
                }
            }
        }
        catch (UnauthorizedAccessException ex)
        {
            Console.WriteLine("Permissão negada ao registrar a DLL: " + ex.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exceção ao tentar registrar o arquivo: " + ex.Message);
        }
    }

    // Método para registrar uma fonte .ttf
    static void RegistrarFont(string fontPath)
    {
        try
        {
            // Adiciona a fonte ao sistema
            IntPtr resultado = AddFontResource(fontPath);

            // AddFontResource returns the number of fonts added, so zero means failure and nothing
            // is written to the registry.
            if (resultado != IntPtr.Zero)
            {
                // Registra a fonte no registro para que continue instalada depois de reiniciar.
                using (RegistryKey chaveFontes = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", true))
                {
                    // The value data is only the file name, which Windows resolves relative to the
                    // Fonts folder. For Arial.ttf the entry is named "Arial (TrueType)" with data
                    // "Arial.ttf". If the key does not exist, OpenSubKey returns null, and the
                    // NullReferenceException from SetValue is caught by the general catch below.
                    chaveFontes.SetValue(Path.GetFileNameWithoutExtension(fontPath) + " (TrueType)", Path.GetFileName(fontPath));
                }
                Console.WriteLine("Fonte registrada com sucesso: " + fontPath);
            }
            else
            {
                Console.WriteLine("Erro ao registrar a fonte: " + fontPath);
            }
        }
        catch (UnauthorizedAccessException ex)
        {
            Console.WriteLine("Permissão negada ao registrar a fonte: " + ex.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exceção ao tentar registrar a fonte: " + ex.Message);
        }
    }
}
