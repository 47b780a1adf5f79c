using System;

namespace ServicoAtualizacao.BLL
{
    public class ConectorExternoAPI
    {
        // Endereço do servidor de atualizações: variável de ambiente SERVIDOR_ATUALIZACAO.
        private readonly string servidor = Environment.GetEnvironmentVariable("SERVIDOR_ATUALIZACAO") ?? "https://downloads.example";

        // Lista de versões dos produtos.
        public string linkArquivoDownload => servidor + "/downloads/versoes.txt";

        // Pasta de download dos produtos; o nome do arquivo é acrescentado por quem chama.
        public string linkDownloadProduto => servidor + "/downloads/";

        // Atualizações agendadas; o CNPJ do cliente é acrescentado por quem chama.
        public string linkApiAtualizacoes => servidor + "/api/atualizacoes/";
    }
}
