/*
 * Loads the client record from the local SQLite database and publishes it in
 * GlobalVariables.cliente for the rest of the service. Only the first row of the cliente table is
 * read. Any column that is NULL becomes an empty string.
 */
using ServicoAtualizacao.DAL;
using ServicoAtualizacao.Modelo;
using System;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Text;
using static System.Collections.Specialized.BitVector32;

namespace ServicoAtualizacao.BLL
{
    public class ValidaUsuario
    {
        public static void BuscaCliente()
        {
            Cliente cliente = new Cliente();

            DbManager banco = new DbManager();

            try
            {
                using (var conexao = banco.AbreConexaoComBanco())
                using (var command = new System.Data.SQLite.SQLiteCommand("SELECT * FROM cliente", conexao))
                using (var reader = command.ExecuteReader())
                {
                    // Rows after the first are ignored. When the table is empty, the Cliente
                    // created at the start, with no fields filled, is kept.
                    if (reader.Read())
                    {
                        cliente = new Cliente
                        {
                            RazaoSocial = reader["razao_social"] != DBNull.Value ? reader.GetString(reader.GetOrdinal("razao_social")) : string.Empty,
                            CnpjCliente = reader["cnpj_cliente"] != DBNull.Value ? reader.GetString(reader.GetOrdinal("cnpj_cliente")) : string.Empty,
                            SituacaoCliente = reader["cliente_valido"] != DBNull.Value ? reader.GetString(reader.GetOrdinal("cliente_valido")) : string.Empty,
                        };
                    }
                    // The global is assigned even when no row was found, so later code always sees
                    // a Cliente object after a successful call.
                    GlobalVariables.cliente = cliente;
                }
            }
            catch (Exception ex)
            {
                // Database errors are rethrown as a plain Exception that carries only the original
                // message.
                throw new Exception(ex.Message);
            }
        }
    }
}
