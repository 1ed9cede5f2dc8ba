using System;

namespace StandIn
{
    /// <summary>
    /// Stand-in for the program that Profile.Launch starts: it only reports how it was started.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("JobOffice startet med argument: {0}", String.Join(" ", args));
            Console.WriteLine("JobOffice kjører fra: {0}", AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
