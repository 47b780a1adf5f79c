namespace ServicoAtualizacao.Modelo;

public static class GerenciadorArquivo
{
    // Acrescenta o texto ao arquivo, criando-o se ainda não existir.
    public static void GeraArquivoTxt(string caminho, string texto)
    {
        File.AppendAllText(caminho, texto);
    }
}
