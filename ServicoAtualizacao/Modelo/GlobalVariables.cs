namespace ServicoAtualizacao.Modelo;

public static class GlobalVariables
{
    // Cliente lido do banco por ValidaUsuario.BuscaCliente.
    public static Cliente cliente;
}
