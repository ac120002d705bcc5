/*
 * Stand-in for Microsoft Graph, not the real service: starts the stand-in on 127.0.0.1 with the
 * mailbox data file and the port given on the command line.
 * Usage: dotnet run --project stubs -- stubs/sample-data.json 5080 (paths from where it is started)
 */
namespace Belveza.Azure.Graph.Stubs
{
    public static class Program
    {
        public static void Main(String[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: GraphStandIn <data file> <port>");
                Environment.Exit(2);
            }

            Console.WriteLine($"Graph stand-in serving {args[0]} on http://127.0.0.1:{args[1]}/v1.0");
            GraphStandIn.Create(args[0], Int32.Parse(args[1])).Run();
        }
    }
}
