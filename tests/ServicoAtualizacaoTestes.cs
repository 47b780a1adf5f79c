/*
 * End-to-end tests of the update service against the Ambiente fixture. They publish a version
 * list, a zipped package and a schedule for the current minute, then run the fetch and the check
 * as the timers do. They assert on extracted files, the Atualizando column, the error log and
 * status messages. Further tests cover product-to-path mapping, timer start, pause and stop
 * messages, and null client columns.
 */
using ServicoAtualizacao.BLL;
using ServicoAtualizacao.Modelo;
using System.IO.Compression;
using System.Text;

namespace Testes
{
    public class ServicoAtualizacaoTestes
    {
        private const string Cnpj = "12345678000199";

        /// <summary>
        /// Fixed version list published for every mapping. Fields are separated by &lt;*&gt;.
        /// </summary>
        private const string Versoes = "lista de teste\n1.0<*>true<*>FolhaPagamento.exe\n1.0<*>true<*>EscritaFiscal.exe\n1.0<*>true<*>CadastroGeral.exe\n1.0<*>true<*>ContabilContabil.exe\n";

        // Publica a lista de versões, o pacote da Folha e uma atualização do produto para agora,
        // depois executa a consulta à API e a verificação, como fazem os timers.
        private static async Task<List<string>> AtualizarAgora(Ambiente ambiente, string produto)
        {
            // Atualizando is preset to 5, so a later reading of 0 shows the service reset it.
            Ambiente.Sql($"INSERT INTO cliente VALUES ('Empresa Teste', '{Cnpj}', 'S'); UPDATE atualizacao SET Atualizando = 5");
            ambiente.Publicar("downloads/versoes.txt", Encoding.UTF8.GetBytes(Versoes));

            using (var pacote = new MemoryStream())
            {
                // The archive is disposed before ToArray, so the zip directory is written into the
                // stream.
                using (var zip = new ZipArchive(pacote, ZipArchiveMode.Create))
                using (var executavel = new StreamWriter(zip.CreateEntry("FolhaPagamento/FolhaPagamento.exe").Open()))
                {
                    executavel.Write("MZ");
                }

                // Only the Folha package is published. Any other product's download gets a 404.
                ambiente.Publicar("downloads/FolhaPagamento.exe", pacote.ToArray());
            }

            // A verificação só atende ao minuto atual: não começa perto da virada do minuto.
            if (DateTime.Now.Second >= 55)
            {
                // For example, starting at 14:30:57 waits until 14:31:03, so the scheduled time
                // and the check fall in the same minute.
                Thread.Sleep(6000);
            }

            // Schedules the product for now in sortable format, to the second.
            ambiente.Publicar("api/atualizacoes/" + Cnpj, Encoding.UTF8.GetBytes($"[{{\"produto\":\"{produto}\",\"dataAtualizacao\":\"{DateTime.Now:s}\"}}]"));

            var mensagens = new List<string>();
            var statusNotifier = new StatusNotifier();
            statusNotifier.OnStatusChanged += mensagens.Add;
            var buscaTarefa = new BuscaTarefa(statusNotifier);

            await buscaTarefa.BuscarTarefa();
            // The fetch is awaited first because the check reads the list that the fetch fills.
            buscaTarefa.VerificarTarefas();

            return mensagens;
        }

        [Fact]
        public async Task AtualizacaoAgendadaBaixaEExtraiOPacote()
        {
            using (var ambiente = new Ambiente())
            {
                List<string> mensagens = await AtualizarAgora(ambiente, "Folha");

                Assert.Equal("MZ", File.ReadAllText(Path.Combine(DiretorioSistema.DiretorioBuddyWin, "FolhaPagamento", "FolhaPagamento.exe")));
                Assert.Equal(0L, Ambiente.Sql("SELECT Atualizando FROM atualizacao"));
                // The status message builds the executable path with backslashes after
                // DiretorioBuddyWin.
                Assert.Equal(new[] { "Atualizações pendentes: 1", "Produto atualizado: " + DiretorioSistema.DiretorioBuddyWin + "\\FolhaPagamento\\FolhaPagamento.exe" }, mensagens);
            }
        }

        [Fact]
        public async Task DownloadQueFalhaVaiParaOLog()
        {
            using (var ambiente = new Ambiente())
            {
                // Escrita resolves to a package that is never published, so the download gets a
                // 404.
                List<string> mensagens = await AtualizarAgora(ambiente, "Escrita");

                string log = File.ReadAllText(DiretorioSistema.DiretorioPainel + "\\Log_atualizacao.txt");
                Assert.Contains("Local erro: Atualização do produto Escrita", log);
                Assert.Contains("404", log);
                // Still 0 despite the failure, because of the finally in VerificarTarefas.
                Assert.Equal(0L, Ambiente.Sql("SELECT Atualizando FROM atualizacao"));
                // There is no product message, because the exception skips it.
                Assert.Equal(new[] { "Atualizações pendentes: 1" }, mensagens);
            }
        }

        /// <summary>
        /// Placeholders are replaced at run time. The last three rows expect fixed public addresses
        /// instead of the local server.
        /// </summary>
        [Theory]
        [InlineData("Folha", "{servidor}/downloads/FolhaPagamento.exe", "{win}", "{win}\\FolhaPagamento\\FolhaPagamento.exe", "FolhaPagamento.exe")]
        [InlineData("Cadastro", "{servidor}/downloads/CadastroGeral.exe", "{win}", "{win}\\CadastroGeral\\CadastroGeral.exe", "CadastroGeral.exe")]
        [InlineData("Contábil", "{servidor}/downloads/ContabilContabil.exe", "{win}", "{win}\\ContabilContabil\\ContabilContabil.exe", "ContabilContabil.exe")]
        [InlineData("Frente de Caixa", "https://downloads.example/downloads/buddyweb/BuddywebFrenteCaixaUpdate.exe", "{web}", "{web}\\FrenteCaixa\\FrenteCaixa.exe", "FrenteCaixa.exe")]
        [InlineData("Portal RH On-line", "https://downloads.example/downloads/FormulariosUpdate.exe", "{win}", "{win}\\Formularios\\Formularios.exe", "Formularios.exe")]
        [InlineData("Administrativo", "https://downloads.example/downloads/buddyweb/BuddywebAdministrativoUpdate.exe", "{web}", "{win}\\Administrativo\\Administrativo.exe", "Administrativo.exe")]
        public void MapeamentoDosProdutos(string produto, string url, string pastaExtrair, string executavel, string arquivoDownload)
        {
            using (var ambiente = new Ambiente())
            {
                ambiente.Publicar("downloads/versoes.txt", Encoding.UTF8.GetBytes(Versoes));
                Func<string, string> caminho = texto => texto.Replace("{servidor}", ambiente.Endereco).Replace("{win}", DiretorioSistema.DiretorioBuddyWin).Replace("{web}", DiretorioSistema.DiretorioBuddyWeb);
                var atualizacao = new Atualizacao { Produto = produto };

                new MapeamentoDiretorioProduto().MapeaDiretoriosProdutos(atualizacao);

                Assert.Equal(caminho(url), atualizacao.UrlDownloadProduto);
                Assert.Equal(caminho(pastaExtrair), atualizacao.PastaDestinoExtrair);
                Assert.Equal(caminho(executavel), atualizacao.Executavel);
                // Each package is saved under the painel Downloads folder with its download file
                // name.
                Assert.Equal(DiretorioSistema.DiretorioPainel + "\\Downloads\\" + arquivoDownload, atualizacao.PastaDestinoDownload);
            }
        }

        [Fact]
        public void TimersIniciamPausamRetomamEParam()
        {
            using (var ambiente = new Ambiente())
            {
                Ambiente.Sql($"INSERT INTO cliente VALUES ('Empresa Teste', '{Cnpj}', 'S')");
                ambiente.Publicar("api/atualizacoes/" + Cnpj, Encoding.UTF8.GetBytes("[]"));
                var mensagens = new List<string>();
                var statusNotifier = new StatusNotifier();
                statusNotifier.OnStatusChanged += mensagem =>
                {
                    lock (mensagens)
                    {
                        mensagens.Add(mensagem);
                    }
                };
                var timerManager = new TimerManager(statusNotifier);

                // Cada início ou retomada dispara na hora uma consulta à API; espera pela resposta.
                Action<int> esperarConsultas = total => SpinWait.SpinUntil(() =>
                {
                    lock (mensagens)
                    {
                        return mensagens.Count(m => m == "Atualizações pendentes: 0") == total;
                    }
                }, TimeSpan.FromSeconds(20));

                timerManager.IniciarTimers();
                esperarConsultas(1);
                timerManager.PausarTimers();
                // A start after a pause is expected to trigger another immediate fetch, giving two
                // pending-count messages.
                timerManager.IniciarTimers();
                esperarConsultas(2);
                timerManager.PararTimers();

                lock (mensagens)
                {
                    Assert.Equal(2, mensagens.Count(m => m == "Atualizações pendentes: 0"));
                    // Timer messages must appear in exactly this order.
                    Assert.Equal(new[] { "Timers iniciados.", "Timers pausados.", "Timers iniciados.", "Timers parados." }, mensagens.Where(m => m.StartsWith("Timers")));
                }
            }
        }

        [Fact]
        public void ClienteComColunasNulasVemComTextosVazios()
        {
            using (new Ambiente())
            {
                // Only the CNPJ is set and the other columns are NULL. BuscaCliente is expected to
                // turn them into empty strings.
                Ambiente.Sql($"INSERT INTO cliente (cnpj_cliente) VALUES ('{Cnpj}')");

                ValidaUsuario.BuscaCliente();

                Assert.Equal("", GlobalVariables.cliente.RazaoSocial);
                Assert.Equal(Cnpj, GlobalVariables.cliente.CnpjCliente);
                Assert.Equal("", GlobalVariables.cliente.SituacaoCliente);
            }
        }
    }
}
