/*
 * Builds a SQLite connection string for coff.dat inside DiretorioSistema.DiretorioPainel and hands
 * out opened connections. Callers own each connection and must dispose it or pass it to
 * FechaConexaoComBanco.
 */
using ServicoAtualizacao.Modelo;
using System;
using System.Data;
using System.Data.SQLite;

namespace ServicoAtualizacao.DAL;

public class DbManager
{
    private readonly string connectionString = $"Data Source={DiretorioSistema.DiretorioPainel}\\coff.dat;Version=3;";

    public SQLiteConnection Conectar()
    {
        try
        {
            SQLiteConnection conn = new SQLiteConnection(connectionString);
            conn.Open();

            return conn;
        }
        catch (Exception)
        {
            throw new Exception("Falha ao abrir a conexão com o banco de dados.");
        }
    }

    public SQLiteConnection AbreConexaoComBanco()
    {
        SQLiteConnection conn = Conectar();

        if (conn.State == ConnectionState.Open)
        {
            return conn;
        }
        else
        {
            throw new Exception("Falha ao abrir a conexão com o banco de dados.");
        }
    }

    public void FechaConexaoComBanco(SQLiteConnection connection)
    {
        // Closing only when the state is Open lets this be called again, or on an already closed
        // connection, without effect.
        if (connection.State == ConnectionState.Open)
        {
            connection.Close();
        }
    }

}
