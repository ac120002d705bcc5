/*
 * Example: runs one mail export pass with the processor settings of the given directory and the
 * given default app name, and prints how many users were processed.
 * Usage: dotnet run --project example -- <settings dir> <default app name>
 */
namespace Belveza.Azure.Graph.Example
{
    public static class Program
    {
        public static async Task Main(String[] args)
        {
            String configDir = args.Length > 0 ? args[0] : null;
            String defaultAppName = args.Length > 1 ? args[1] : null;

            GraphMailProcessor processor = new GraphMailProcessor(configDir, defaultAppName);
            int userCount = await processor.Process();

            Console.WriteLine("Processed users: " + userCount);
        }
    }
}
