/*
 * Hosts an echo service over basic HTTP in the same process and calls it through WebServiceHelper
 * with a typed client. OpenHost binds EchoService to the address that EchoClient's default
 * constructor uses, so the host must be open before any default client call. Main makes calls with
 * and without a login, both with no client passed and with a supplied client. It then shows a
 * failed call reaching the caller as a CommunicationException before closing the host.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Brarovo.Framework.Common.Helpers;

namespace Brarovo.Framework.Common.Example {
    [ServiceContract]
    public interface IEchoService {
        [OperationContract]
        string Echo(string text);
    }

    public class EchoService : IEchoService {
        public string Echo(string text) {
            return "echo: " + text;
        }
    }

    public class EchoClient : ClientBase<IEchoService> {
        public const string Address = "http://127.0.0.1:8731/echo";

        /// <summary>
        /// Reuses the address OpenHost listens on, so default clients reach the in-process host.
        /// </summary>
        public EchoClient() : this(Address) {
        }

        public EchoClient(string address) : base(new BasicHttpBinding(), new EndpointAddress(address)) {
        }

        public string Echo(string text) {
            return Channel.Echo(text);
        }
    }

    public static class Program {
        public static ServiceHost OpenHost() {
            var host = new ServiceHost(typeof(EchoService));
            host.AddServiceEndpoint(typeof(IEchoService), new BasicHttpBinding(), EchoClient.Address);
            host.Open();
            return host;
        }

        public static void Main() {
            Trace.Listeners.Add(new ConsoleTraceListener());
            var host = OpenHost();
            foreach( var text in new[] { "hello", "world" } ) {
                Console.WriteLine(WebServiceHelper.CallWithClient<string, EchoClient, IEchoService>(c => c.Echo(text), "user", "secret"));
            }
            WebServiceHelper.RunWithClient<EchoClient, IEchoService>(new EchoClient(), c => Console.WriteLine(c.Echo("run")), null, null);
            try {
                // No host is opened at this address, so the call is expected to fail, and the
                // catch shows that failure reaching the caller.
                WebServiceHelper.CallWithClient<string, EchoClient, IEchoService>(new EchoClient("http://127.0.0.1:1/echo"), c => c.Echo("lost"), null, null);
            } catch( CommunicationException e ) {
                Console.WriteLine("Caught: " + e.Message);
            }
            host.Close();
        }
    }
}
