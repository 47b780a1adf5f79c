/*
 * Client record; its CNPJ selects the scheduled updates to fetch.
 */
namespace ServicoAtualizacao.Modelo;

public class Cliente
{
    public string RazaoSocial { get; set; }

    public string CnpjCliente { get; set; }

    public string SituacaoCliente { get; set; }
}
