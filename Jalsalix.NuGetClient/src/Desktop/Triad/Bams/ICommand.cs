/*
 * Defines one asynchronous operation that callers run with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Desktop.Triad.Bams {

    interface ICommand {

        Task ExecAsync(CancellationToken token);
    }
}
