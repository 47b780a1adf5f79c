/*
 * Runs two timers that keep calling BuscaTarefa: BuscarTarefa every four minutes and
 * VerificarTarefas every sixty seconds, both firing at once on start. Start, pause and stop share
 * the timer fields and the isPaused flag. Pausing suspends the timers without disposing them, so
 * the next start resumes the same timers, while stopping disposes and nulls them so the next start
 * builds new ones.
 */
using ServicoAtualizacao.Modelo;
using System;
using System.Threading;

namespace ServicoAtualizacao.BLL
{
    public class TimerManager
    {
        private Timer buscaTimer;
        private Timer verificaTimer;
        private readonly BuscaTarefa buscaTarefa; // Instância de BuscaTarefa
        private readonly StatusNotifier statusNotifier; // Instância de StatusNotifier
        private bool isPaused = false;

        public TimerManager(StatusNotifier statusNotifier)
        {
            this.statusNotifier = statusNotifier;
            buscaTarefa = new BuscaTarefa(this.statusNotifier); // Cria uma instância de BuscaTarefa com o StatusNotifier
        }

        // Método para notificar eventos usando o StatusNotifier
        public void Notify(string message)
        {
            statusNotifier.NotifyStatus(message); // Envia a mensagem através do StatusNotifier
        }

        public void IniciarTimers() // Método para iniciar ou reiniciar os timers
        {
            // isPaused can only be true after PausarTimers, which needs both timers to exist, so
            // resuming never meets a missing pair.
            if (isPaused)
            {
                ReiniciarTimers();
                isPaused = false;
            }
            else
            {
                // Calling start twice without pausing disposes the running pair first, so two sets
                // of timers never tick together.
                buscaTimer?.Dispose();
                verificaTimer?.Dispose();
                // The timer does not wait for the awaited search, so the next tick is scheduled
                // whether or not the previous one has finished.
                buscaTimer = new Timer(async (e) =>
                {
                    Notify("Consulta à API em andamento...");
                    await buscaTarefa.BuscarTarefa();
                }, null, 0, (int)TimeSpan.FromMinutes(4).TotalMilliseconds); // Timer 4:00

                verificaTimer = new Timer((e) =>
                {
                    Notify("Verificando se está na hora de atualizar...");
                    buscaTarefa.VerificarTarefas();
                }, null, 0, (int)TimeSpan.FromSeconds(60).TotalMilliseconds); // Timer 1:00
            }

            Notify("Timers iniciados.");
        }

        public void PausarTimers() // Método para pausar os timers
        {
            // Before the first start this does nothing, leaving isPaused false.
            if (buscaTimer != null && verificaTimer != null)
            {
                buscaTimer.Change(Timeout.Infinite, Timeout.Infinite); // Pausa o timer
                verificaTimer.Change(Timeout.Infinite, Timeout.Infinite); // Pausa o timer
                isPaused = true;
                Notify("Timers pausados.");
            }
        }

        public void PararTimers() // Método para parar completamente os timers
        {
            if (buscaTimer != null && verificaTimer != null)
            {
                buscaTimer.Dispose();
                verificaTimer.Dispose();
                buscaTimer = null;
                verificaTimer = null;
                isPaused = false;
                Notify("Timers parados.");
            }
        }

        private void ReiniciarTimers()
        {
            if (buscaTimer != null)
            {
                // A due time of zero makes each resumed timer fire at once; 60000 ms equals the
                // sixty-second period set at start.
                buscaTimer.Change(0, (int)TimeSpan.FromMinutes(4).TotalMilliseconds); // Timer 4:00
            }
            if (verificaTimer != null)
            {
                verificaTimer.Change(0, 60000); // Timer 1:00
            }
        }
    }
}
