using System;

namespace AldeNo.Example
{
    // Logs each line read from standard input: "debug ...", "error ...", "exception ..." or any
    // other line as Info. --plain writes a plain .log, --live drops debug lines.
    public class Program
    {
        public static void Main(string[] args)
        {
            if (Array.IndexOf(args, "--plain") >= 0)
            {
                Logger.Configure(false);
            }

            if (Array.IndexOf(args, "--live") >= 0)
            {
                Logger.Instance.Init(4);
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.StartsWith("debug "))
                    Logger.Instance.Debug(line.Substring(6));
                else if (line.StartsWith("error "))
                    Logger.Instance.Error(line.Substring(6));
                else if (line.StartsWith("exception "))
                    Logger.Instance.Error(new Exception(line.Substring(10)));
                else
                    Logger.Instance.Info(line);
            }
        }
    }
}
