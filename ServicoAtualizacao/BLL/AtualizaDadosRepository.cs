/*
 * Sets the Atualizando column to one value on every row of the atualizacao table, since the UPDATE
 * has no WHERE clause. It uses a connection opened by DbManager and disposes it afterwards. Any
 * failure is rethrown wrapped, with the original as inner exception.
 */
using ServicoAtualizacao.DAL;
using System;
using System.Data.SQLite;

namespace ServicoAtualizacao.BLL;

public class AtualizaDadosRepository
{
    DbManager dBManager = new DbManager();

    public void UpdateColumnValue(int newValue)
    {
        try
        {
            using (var connection = dBManager.AbreConexaoComBanco())
            {
                using (var command = new SQLiteCommand("UPDATE atualizacao SET Atualizando = @atualizando", connection))
                {
                    command.Parameters.AddWithValue("@atualizando", newValue);
                    // The affected-row count returned here is not used.
                    command.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Ocorreu um erro ao atualizar o valor da coluna 'Atualizando'.", ex);
        }
    }
}
