/*
 * Fetches the client's scheduled updates from the update server, and on each check downloads and
 * extracts the packages scheduled for the current minute. BuscarTarefa loads the client, replaces
 * the shared pending list and reports how many updates are pending. VerificarTarefas only reads
 * that list, so it acts on whatever the last successful fetch returned. Each failing update goes
 * to TrataErros separately, so the loop carries on with the next one.
 */
using ServicoAtualizacao.Modelo;
using System;
using System.IO.Compression;

namespace ServicoAtualizacao.BLL
{
    public class BuscaTarefa
    {
        private readonly StatusNotifier statusNotifier;
        /// <summary>
        /// Starts empty, so a check before any fetch does nothing.
        /// </summary>
        private List<Atualizacao> atualizacoesPendentes = new List<Atualizacao>();

        public BuscaTarefa(StatusNotifier statusNotifier)
        {
            this.statusNotifier = statusNotifier;
        }

        public async Task BuscarTarefa()
        {
            try
            {
                ValidaUsuario.BuscaCliente();
                // The list is replaced, not merged. If this throws, the previous list stays in
                // place.
                atualizacoesPendentes = await new RetornoAPI().BuscarAtualizacoes(GlobalVariables.cliente.CnpjCliente);
                statusNotifier.NotifyStatus("Atualizações pendentes: " + atualizacoesPendentes.Count);
            }
            catch (Exception erro)
            {
                TrataErros.TrataErro(erro, "Consulta à API");
            }
        }

        // Executada uma vez por minuto: atualiza os produtos agendados para o minuto atual.
        public void VerificarTarefas()
        {
            string minutoAtual = DateTime.Now.ToString("yyyyMMddHHmm");

            foreach (Atualizacao atualizacao in atualizacoesPendentes)
            {
                // Compares times to the minute. For example, 14:30:05 and 14:30:59 both give
                // …1430, so both run at 14:30. A check at 14:31 skips them for good.
                if (atualizacao.DataAtualizacao.ToString("yyyyMMddHHmm") != minutoAtual)
                {
                    continue;
                }

                try
                {
                    new MapeamentoDiretorioProduto().MapeaDiretoriosProdutos(atualizacao);
                    AtualizaDadosRepository repositorio = new AtualizaDadosRepository();
                    // The finally resets this value to 0 whether the download succeeds or fails.
                    // The tests expect 0 after a success and after a 404.
                    repositorio.UpdateColumnValue(1);

                    try
                    {
                        using (var httpClient = new HttpClient())
                        {
                            // A non-success status such as 404 throws here and reaches TrataErros.
                            byte[] pacote = httpClient.GetByteArrayAsync(atualizacao.UrlDownloadProduto).Result;
                            Directory.CreateDirectory(Path.GetDirectoryName(atualizacao.PastaDestinoDownload));
                            File.WriteAllBytes(atualizacao.PastaDestinoDownload, pacote);
                        }

                        // Passing true overwrites files already in the target folder.
                        ZipFile.ExtractToDirectory(atualizacao.PastaDestinoDownload, atualizacao.PastaDestinoExtrair, true);
                        statusNotifier.NotifyStatus("Produto atualizado: " + atualizacao.Executavel);
                    }
                    finally
                    {
                        repositorio.UpdateColumnValue(0);
                    }
                }
                catch (Exception erro)
                {
                    TrataErros.TrataErro(erro, "Atualização do produto " + atualizacao.Produto);
                }
            }
        }
    }
}
