/*
 * An ICommand whose action can also be awaited as a task.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Norrozo.Norvevia.Messenger.Common.Command
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
    }
}
