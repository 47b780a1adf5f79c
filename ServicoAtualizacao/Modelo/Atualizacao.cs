namespace ServicoAtualizacao.Modelo;

public class Atualizacao
{
    public string Produto { get; set; }

    // Data e hora em que a atualização deve ser feita.
    public DateTime DataAtualizacao { get; set; }

    public string UrlDownloadProduto { get; set; }

    public string PastaDestinoDownload { get; set; }

    public string PastaDestinoExtrair { get; set; }

    public string Executavel { get; set; }
}
