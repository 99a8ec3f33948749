/*
 * Sets up two connectors for two different agents and instruments on the same host and port, then
 * connects each one and logs its agent in, one after the other. Both sessions stay open until a
 * key is pressed, and then each is disposed.
 */
using System;
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util.Keywords;

namespace MultiplyCtiosSessionTest
{
    class Program
    {
        private static CtiosConnector Connector1;
        private static CtiosConnector Connector2;

        static void Main(string[] args)
        {
            Connector1 = new CtiosConnector();
            Connector2 = new CtiosConnector();

            Connector1.host = @"icm";
            Connector1.port = "42028";
            Connector1.login = "AG1";
            Connector1.password = "<agent1-password>";
            Connector1.instrument = "9501";
            Connector1.Id = "1";

            Connector2.host = @"icm";
            Connector2.port = "42028";
            Connector2.login = "AG2";
            Connector2.password = "<agent2-password>";
            Connector2.instrument = "9502";
            Connector2.Id = "2";

            // The results are ignored. If ConnectSession fails, LoginAgent returns false and
            // Dispose later does nothing for that connector.
            Connector1.ConnectSession();
            Connector1.LoginAgent();

            Connector2.ConnectSession();
            Connector2.LoginAgent();

            Console.WriteLine(@"Press any key to exit...");
            Console.ReadKey();
            Connector1.Dispose();
            Connector2.Dispose();
        }
    }
}
