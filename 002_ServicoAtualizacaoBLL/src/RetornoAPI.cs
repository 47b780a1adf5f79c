using ServicoAtualizacao.DAL;
using ServicoAtualizacao.Modelo;
using System.Net.Http.Json;
using System.Text.Json;

namespace ServicoAtualizacao.BLL
{
    public class RetornoAPI
    {
        
    }
}
