/*
 * Fetches the scheduled updates for a client from the update API. The CNPJ is appended directly to
 * the base link, and the JSON response is deserialized into a list of Atualizacao.
 */
using ServicoAtualizacao.DAL;
using ServicoAtualizacao.Modelo;
using System.Net.Http.Json;
using System.Text.Json;

namespace ServicoAtualizacao.BLL
{
    public class RetornoAPI
    {
        // Consulta as atualizações agendadas para o cliente do CNPJ informado.
        public async Task<List<Atualizacao>> BuscarAtualizacoes(string cnpjCliente)
        {
            using (var httpClient = new HttpClient())
            {
                return await httpClient.GetFromJsonAsync<List<Atualizacao>>(new ConectorExternoAPI().linkApiAtualizacoes + cnpjCliente);
            }
        }
    }
}
