/*
 * Declares a writer that puts a whole result of type T to output.
 */
namespace AX.Simatic.Monitor.CLI
{
    internal interface IResultWriter<T>
    {
        void WriteToOutput(T results);
    }
}
