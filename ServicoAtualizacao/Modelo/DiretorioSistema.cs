namespace ServicoAtualizacao.Modelo;

public static class DiretorioSistema
{
    // Pasta do painel: banco coff.dat, log de erros e downloads.
    public static string DiretorioPainel { get; set; } = Environment.GetEnvironmentVariable("DIRETORIO_PAINEL");

    public static string DiretorioBuddyWin { get; set; } = Environment.GetEnvironmentVariable("DIRETORIO_BUDDYWIN");

    public static string DiretorioBuddyWeb { get; set; } = Environment.GetEnvironmentVariable("DIRETORIO_BUDDYWEB");
}
