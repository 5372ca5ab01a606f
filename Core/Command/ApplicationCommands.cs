/*
 * Application-wide Prism composite commands for new, open, save and the update check. Views
 * register their own commands with one of them. Executing the composite runs every registered
 * command, and it can execute only when all of them can.
 */
using Prism.Commands;

namespace Core.Command
{
    public interface IApplicationCommands
    {
        CompositeCommand NewCommand { get; }
        CompositeCommand OpenCommand { get; }
        CompositeCommand SaveCommand { get; }
        CompositeCommand UpdateInfoCommand { get; }
    }

    public class ApplicationCommands : IApplicationCommands
    {
        public CompositeCommand NewCommand { get; } = new CompositeCommand();
        public CompositeCommand OpenCommand { get; } = new CompositeCommand();
        public CompositeCommand SaveCommand { get; } = new CompositeCommand();
        public CompositeCommand UpdateInfoCommand { get; } = new CompositeCommand();
    }
}
