/*
 * Wraps an asynchronous delegate as an ICommand. Execute, which bound controls call, awaits
 * ExecuteAsync without handing back a task. CanExecute asks the optional predicate and gives true
 * when none was given.
 */
using System;
using System.Threading.Tasks;

namespace Norrozo.Norvevia.Messenger.Common.Command
{
    /// <summary>
    /// A command that runs a task; ChangeCanExecute tells bound controls to ask CanExecute again.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        /// <summary>
        /// Because this is async void, an exception from the task is raised on the caller's
        /// synchronization context and not returned to anyone.
        /// </summary>
        public async void Execute(object parameter) => await ExecuteAsync();

        public Task ExecuteAsync() => execute();

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
