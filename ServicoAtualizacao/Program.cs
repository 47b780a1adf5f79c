/*
 * Runs the update service from the console: status messages go to standard output, TimerManager
 * starts the timers, and typed commands pause or restart them until "parar".
 */
using ServicoAtualizacao.BLL;

namespace ServicoAtualizacao;

internal class Program
{
    // Inicia os timers e atende aos comandos digitados: pausar, iniciar e parar.
    static void Main()
    {
        StatusNotifier statusNotifier = new StatusNotifier();
        statusNotifier.OnStatusChanged += Console.WriteLine;

        TimerManager timerManager = new TimerManager(statusNotifier);
        timerManager.IniciarTimers();

        string comando;

        // End of input gives a null line, which also ends the loop, so the timers stop just as
        // with "parar"; any other command is ignored.
        while ((comando = Console.ReadLine()?.Trim()) != null && comando != "parar")
        {
            if (comando == "pausar")
            {
                timerManager.PausarTimers();
            }
            else if (comando == "iniciar")
            {
                timerManager.IniciarTimers();
            }
        }

        timerManager.PararTimers();
    }
}
