/*
 * Fills in an Atualizacao with where its installer is downloaded from, where the download is
 * saved, where it is extracted and which executable it runs. The download URL and extraction
 * folder come from DownloadTxtVersoes: some product names get fixed answers, and the rest are
 * looked up in a remote text listing. The local paths are built from the product name with spaces
 * and accents removed. A switch then overrides the default paths for products whose folder or file
 * name differs from that name.
 */
using ServicoAtualizacao.Modelo;
using System.Globalization;
using System.Net.Http;
using System.Text;


namespace ServicoAtualizacao.BLL
{
    internal class MapeamentoDiretorioProduto
    {
        /// <summary>
        /// Needs atualizacao and its Produto to be non-null. On a failed lookup, UrlDownloadProduto
        /// and PastaDestinoExtrair are set to empty strings while the local paths are still
        /// assigned.
        /// </summary>
        public void MapeaDiretoriosProdutos(Atualizacao atualizacao)
        {
            (string urlProduto, string diretorioDestino) = DownloadTxtVersoes(atualizacao?.Produto?.Trim());
            // Accents are stripped so that names such as "Contábil" become "Contabil" and reach
            // the matching switch case.
            string nomeProduto = RemoverAcentos(atualizacao.Produto.Replace(" ", ""));

            atualizacao.UrlDownloadProduto = urlProduto;
            atualizacao.PastaDestinoDownload = DiretorioSistema.DiretorioPainel + "\\Downloads\\" + nomeProduto + ".exe";
            atualizacao.PastaDestinoExtrair = diretorioDestino;
            // This is the default executable path, the product folder plus a same-named exe, and
            // the switch below may replace it.
            atualizacao.Executavel = DiretorioSistema.DiretorioBuddyWin + "\\" + nomeProduto + "\\" + nomeProduto + ".exe";

            // Define o executável com base no nome do produto.
            var nomeProdutoNormalizado = nomeProduto.Replace(" ", "").Trim();

            switch (nomeProdutoNormalizado)
            {
                // Example: Produto "Folha" gives an executable at
                // FolhaPagamento\FolhaPagamento.exe under the Win directory and a download named
                // FolhaPagamento.exe.
                case "Folha":
                    atualizacao.Executavel = DiretorioSistema.DiretorioBuddyWin + "\\" + nomeProduto + "Pagamento\\" + nomeProduto + "Pagamento.exe";
                    atualizacao.PastaDestinoDownload = DiretorioSistema.DiretorioPainel + "\\Downloads\\" + nomeProduto + "Pagamento.exe";
                    break;
                case "Escrita":
                    atualizacao.Executavel = DiretorioSistema.DiretorioBuddyWin + "\\" + nomeProduto + "Fiscal\\" + nomeProduto + "Fiscal.exe";
                    atualizacao.PastaDestinoDownload = DiretorioSistema.DiretorioPainel + "\\Downloads\\" + nomeProduto + "Fiscal.exe";
                    break;
                // The folder repeats the name, so "Contábil" gives
                // ContabilContabil\ContabilContabil.exe.
                case "Contabil":
                    atualizacao.Executavel = DiretorioSistema.DiretorioBuddyWin + "\\" + nomeProduto + "Contabil\\" + nomeProduto + "Contabil.exe";
                    atualizacao.PastaDestinoDownload = DiretorioSistema.DiretorioPainel + "\\Downloads\\" + nomeProduto + "Contabil.exe";
                    break;
                case "PortalRHOn-line":
                    atualizacao.Executavel = DiretorioSistema.DiretorioBuddyWin + "\\" + "Formularios\\Formularios.exe";
                    atualizacao.PastaDestinoDownload = DiretorioSistema.DiretorioPainel + "\\Downloads\\Formularios.exe";
                    break;
                // nomeProduto is renamed before building the paths, and the executable goes under
                // the Web directory rather than the Win directory.
                case "FrentedeCaixa":
                    nomeProduto = "FrenteCaixa";
                    atualizacao.Executavel = DiretorioSistema.DiretorioBuddyWeb + "\\" + nomeProduto + "\\" + nomeProduto + ".exe";
                    atualizacao.PastaDestinoDownload = DiretorioSistema.DiretorioPainel + "\\Downloads\\" + nomeProduto + ".exe";
                    break;
                case "Cadastro":
                    nomeProduto = "CadastroGeral";
                    atualizacao.Executavel = DiretorioSistema.DiretorioBuddyWin + "\\" + nomeProduto + "\\" + nomeProduto + ".exe";
                    atualizacao.PastaDestinoDownload = DiretorioSistema.DiretorioPainel + "\\Downloads\\" + nomeProduto + ".exe";
                    break;
            }
        }

        /// <summary>
        /// Returns the (URL, extraction folder) pair for a product, or ("", "") when nothing
        /// matches or any step throws.
        /// </summary>
        private (string urlProduto, string diretorioDestino) DownloadTxtVersoes(string nomeProduto)
        {
            try
            {
                string nomeSemEspacos = nomeProduto.Replace(" ", "");

                // These four names have fixed answers below. Every other name is resolved from the
                // remote listing.
                if (nomeSemEspacos != "Administrativo" && nomeSemEspacos != "FrentedeCaixa" && nomeSemEspacos != "PortalRHOn-line" && nomeSemEspacos != "BuddyWebClientNF-E")
                {
                    var conector = new ConectorExternoAPI();
                    var nomePrograma = nomeProduto.Split(' ');

                    if (nomePrograma.Length == 0)
                    {
                        throw new Exception("Nome do produto inválido.");
                    }

                    string url = conector.linkArquivoDownload;

                    using (var httpClient = new HttpClient())
                    {
                        // Blocks until the whole listing has been read as a string.
                        string responseBody = httpClient.GetStringAsync(url).Result;

                        string[] linhas = responseBody.Split(Environment.NewLine);

                        foreach (string linha in linhas)
                        {
                            // Each line is split on the "<*>" separator into fields.
                            string[] partes = linha.Split(new string[] { "<*>" }, StringSplitOptions.None);

                            // A line matches when it has at least three fields, the second is
                            // exactly "true" and the third contains the accent-free first word of
                            // the product name. The first matching line wins. Example:
                            // "x<*>true<*>EscritaFiscal.exe*>" matches "Escrita Fiscal" through
                            // "Escrita".
                            if (partes.Length > 2 && partes[1] == "true" && partes[2].Contains(RemoverAcentos(nomePrograma[0])))
                            {
                                // Any trailing "*>" is stripped from the file field before it is
                                // appended to the product download base URL. Listed products are
                                // always extracted into the Win directory.
                                return (conector.linkDownloadProduto + partes[2].Replace("*>", ""), DiretorioSistema.DiretorioBuddyWin);
                            }
                        }
                    }
                }
                else
                {
                    switch (nomeSemEspacos)
                    {
                        case "Administrativo":
                            return ("https://downloads.example/downloads/buddyweb/BuddywebAdministrativoUpdate.exe", DiretorioSistema.DiretorioBuddyWeb);
                        case "FrentedeCaixa":
                            return ("https://downloads.example/downloads/buddyweb/BuddywebFrenteCaixaUpdate.exe", DiretorioSistema.DiretorioBuddyWeb);
                        case "BuddyWebClientNF-E":
                            return ("https://downloads.example/downloads/buddyweb/BuddywebClientUpdate.exe", DiretorioSistema.DiretorioBuddyWeb);
                        case "PortalRHOn-line":
                            return ("https://downloads.example/downloads/FormulariosUpdate.exe", DiretorioSistema.DiretorioBuddyWin);
                    }
                }
            }
            catch (Exception erroGeral)
            {
                // Errors are logged, not rethrown, so the caller gets empty strings instead of an
                // exception.
                TrataErros.TrataErro(erroGeral, "Download arquivotxt");
            }
            return ("", "");
        }

        /// <summary>
        /// Decomposes each accented letter into a base letter plus combining marks, drops the marks
        /// and recomposes. For example, "Contábil" becomes "Contabil".
        /// </summary>
        public static string RemoverAcentos(string texto)
        {
            // Primeiro, normaliza o texto para o formato Unicode Form D (Canonical Decomposition)
            string normalizado = texto.Normalize(NormalizationForm.FormD);

            StringBuilder sb = new StringBuilder();

            // Percorre cada caractere do texto normalizado
            foreach (char caractere in normalizado)
            {
                // Verifica se o caractere não é uma marca de acento
                if (CharUnicodeInfo.GetUnicodeCategory(caractere) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(caractere); // Adiciona o caractere sem acento ao resultado
                }
            }

            // Retorna o texto normalizado em "Form C" (Canonical Composition) para recompor os caracteres
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
