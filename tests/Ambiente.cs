/*
 * Test fixture that points the service's static folders at a temporary root. It creates the
 * database from coff.sql and starts a local HTTP server. The fixture sets the server variable
 * before connectors are built, so the service downloads from files the test publishes. Dispose
 * stops the server, clears the variable and deletes everything.
 */
using ServicoAtualizacao.DAL;
using ServicoAtualizacao.Modelo;
using System.Net;
using System.Net.Sockets;

// As pastas do serviço e o endereço do servidor são estáticos: um teste de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Testes
{
    // Pastas temporárias do serviço, banco criado de coff.sql e um servidor HTTP em 127.0.0.1
    // que entrega os arquivos publicados pelo teste.
    public sealed class Ambiente : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own root, deleted in Dispose.
        /// </summary>
        private readonly string raiz = Directory.CreateTempSubdirectory("servico").FullName;
        private readonly HttpListener servidor = new HttpListener();

        public Ambiente()
        {
            DiretorioSistema.DiretorioPainel = Path.Combine(raiz, "painel");
            DiretorioSistema.DiretorioBuddyWin = Path.Combine(raiz, "buddywin");
            DiretorioSistema.DiretorioBuddyWeb = Path.Combine(raiz, "buddyweb");
            // Runs after the folders are set, so the database is built under the temporary painel
            // folder.
            Sql(File.ReadAllText(Repositorio("ServicoAtualizacao/coff.sql")));

            // Binding to port 0 lets the system pick a free port. The listener is stopped so
            // HttpListener can then claim that port.
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            Endereco = "http://127.0.0.1:" + ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            servidor.Prefixes.Add(Endereco + "/");
            servidor.Start();
            // ConectorExternoAPI reads this when it is constructed, so connectors created
            // afterwards use the local server.
            Environment.SetEnvironmentVariable("SERVIDOR_ATUALIZACAO", Endereco);
            // Runs in the background without being awaited. It ends when Dispose closes the
            // listener.
            _ = Atender();
        }

        public string Endereco { get; }

        public void Publicar(string caminho, byte[] conteudo)
        {
            // Files are stored under servidor with the same relative path as their URL, which is
            // how Atender finds them.
            string arquivo = Path.Combine(raiz, "servidor", caminho);
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllBytes(arquivo, conteudo);
        }

        public static object Sql(string comando)
        {
            using (var conexao = new DbManager().AbreConexaoComBanco())
            using (var sql = new System.Data.SQLite.SQLiteCommand(comando, conexao))
            {
                // Returns the first column of the first row, or null when the command returns no
                // rows.
                return sql.ExecuteScalar();
            }
        }

        // Caminho de um arquivo do repositório, procurado a partir da pasta dos testes.
        public static string Repositorio(string caminho)
        {
            string pasta = AppContext.BaseDirectory;

            while (!Path.Exists(Path.Combine(pasta, caminho)))
            {
                // Trimming the trailing slash makes GetDirectoryName move up one folder instead of
                // only removing the separator.
                pasta = Path.GetDirectoryName(pasta.TrimEnd('/'));
            }

            return Path.Combine(pasta, caminho);
        }

        private async Task Atender()
        {
            while (servidor.IsListening)
            {
                HttpListenerContext contexto;

                try
                {
                    contexto = await servidor.GetContextAsync();
                }
                catch (Exception)
                {
                    // Closing the listener makes the pending wait throw, which ends the loop.
                    return;
                }

                string arquivo = Path.Combine(raiz, "servidor", contexto.Request.Url.AbsolutePath.TrimStart('/'));

                if (File.Exists(arquivo))
                {
                    contexto.Response.OutputStream.Write(File.ReadAllBytes(arquivo));
                }
                else
                {
                    // An unpublished path answers 404, which the download failure test relies on.
                    contexto.Response.StatusCode = 404;
                }

                contexto.Response.Close();
            }
        }

        public void Dispose()
        {
            servidor.Close();
            Environment.SetEnvironmentVariable("SERVIDOR_ATUALIZACAO", null);
            Directory.Delete(raiz, true);
        }
    }
}
