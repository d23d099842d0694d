// Starts the stand-in database server: dotnet run --project stubs/DmServer -- PORT STATUS MODE
#pragma warning disable 1591

namespace Renritia
{
    class Program
    {
        static void Main(string[] args)
        {
            DmServerListener listener = new DmServerListener(int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2]));
            System.Threading.Tasks.Task serving = listener.Start();
            System.Console.WriteLine("Listening on 127.0.0.1:{0} with status {1}, mode {2}", listener.Port, args[1], args[2]);
            serving.Wait();
        }
    }
}
