/*
 * Completes a task when the user asks to quit, either with Ctrl+C or by typing a lowercase 'x'.
 * Ctrl+C is caught once per process by a static handler that completes a shared source. Each
 * WaitForQuitKey call starts its own keyboard reader and finishes on whichever comes first.
 */
using System;
using System.Threading.Tasks;

namespace AX.Simatic.Monitor.TUI
{
    public class ConsoleQuitTask
    {
        private static readonly TaskCompletionSource<bool> CtrlCTaskSource;

        public async Task WaitForQuitKey()
        {
            await Task.WhenAny(
                CtrlCTaskSource.Task,
                ReadKeyboardTillQuit()
            );
        }

        private static Task ReadKeyboardTillQuit()
        {
            return Task.Run(() =>
            {
                int charCode;
                if (Console.IsInputRedirected)
                {
                    do
                    {
                        charCode = Console.Read();
                        // Read returns -1 at the end of redirected input, which also counts as
                        // quitting, so the loop cannot spin forever.
                        if (charCode < 0)
                            return;
                    } while (charCode != 'x');
                }
                else
                {
                    ConsoleKeyInfo keyInfo;
                    do
                    {
                        keyInfo = Console.ReadKey();
                    } while (keyInfo.KeyChar != 'x');
                }
            });
        }

        static ConsoleQuitTask()
        {
            CtrlCTaskSource =
                new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Console.CancelKeyPress += CancelKeyPressHandler;
        }

        private static void CancelKeyPressHandler(object sender, ConsoleCancelEventArgs e)
        {
            CtrlCTaskSource.SetResult(true);
            // Canceling the event keeps the process from terminating, leaving shutdown to the code
            // awaiting the task.
            e.Cancel = true;
        }
    }
}
