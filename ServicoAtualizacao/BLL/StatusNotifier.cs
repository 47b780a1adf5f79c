using System;

namespace ServicoAtualizacao.BLL
{
    public class StatusNotifier
    {
        // Delegate para o evento
        public delegate void StatusChangedHandler(string message);

        // Evento que será disparado ao notificar o status
        public event StatusChangedHandler OnStatusChanged;

        public void NotifyStatus(string message)
        {
            // With no subscribers the null-conditional call skips invocation, so the message is
            // simply dropped.
            OnStatusChanged?.Invoke(message);
        }
    }
}
