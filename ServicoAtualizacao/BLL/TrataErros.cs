/*
 * Formats an exception with the current time to the minute and the place where it occurred, then
 * writes that entry through GerenciadorArquivo to Log_atualizacao.txt in the panel directory.
 */
using ServicoAtualizacao.Modelo;

namespace ServicoAtualizacao.BLL
{
    public class TrataErros
    {
        public static void TrataErro(Exception e, string local)
        {
            string erro_Local = Environment.NewLine + "dataHora:" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + ":" + Environment.NewLine + "Local erro: " + local + "Erro: " + e.Message;

            GerenciadorArquivo.GeraArquivoTxt(DiretorioSistema.DiretorioPainel + "\\Log_atualizacao.txt", erro_Local);
        }
    }
}
