/*
 * Tests WebServiceHelper against a live in-process echo host opened by Program.OpenHost and
 * disposed when each using block ends. They check the returned answer and that a supplied client
 * receives the given user name and password and ends Closed. They also check that a null login
 * leaves the user name unset. Finally, an exception thrown inside the call must be traced,
 * rethrown as the same instance, and leave the client Closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Brarovo.Framework.Common.Example;
using Brarovo.Framework.Common.Helpers;
using Xunit;

namespace Brarovo.Framework.Common.Tests {
    public class WebServiceHelperTests {
        [Fact]
        public void CallWithNewClientReturnsServiceAnswer() {
            using( Program.OpenHost() ) {
                Assert.Equal("echo: hi", WebServiceHelper.CallWithClient<string, EchoClient, IEchoService>(c => c.Echo("hi"), null, null));
            }
        }

        [Fact]
        public void CallWithOwnClientSetsLoginAndClosesClient() {
            // Keeping a reference lets the test inspect credentials and state after the helper has
            // finished with the client.
            var client = new EchoClient();
            using( Program.OpenHost() ) {
                Assert.Equal("echo: hi", WebServiceHelper.CallWithClient<string, EchoClient, IEchoService>(client, c => c.Echo("hi"), "user", "secret"));
            }
            Assert.Equal("user", client.ClientCredentials.UserName.UserName);
            Assert.Equal("secret", client.ClientCredentials.UserName.Password);
            Assert.Equal(CommunicationState.Closed, client.State);
        }

        [Fact]
        public void RunWithClientRunsActionWithoutLogin() {
            var client = new EchoClient();
            string reply = null;
            using( Program.OpenHost() ) {
                WebServiceHelper.RunWithClient<EchoClient, IEchoService>(client, c => reply = c.Echo("run"), null, null);
            }
            Assert.Equal("echo: run", reply);
            // With a null login the helper is expected not to touch credentials, so the user name
            // keeps its default null.
            Assert.Null(client.ClientCredentials.UserName.UserName);
        }

        [Fact]
        public void FailureIsLoggedRethrownAndClientAborted() {
            var client = new EchoClient();
            var failure = new InvalidOperationException();
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            // The listener copies Trace output into log, and it is removed in finally so a failed
            // assertion doesn't leave it in the shared listener list for later tests.
            Trace.Listeners.Add(listener);
            try {
                using( Program.OpenHost() ) {
                    // Assert.Same checks that the original exception object is rethrown rather
                    // than wrapped.
                    Assert.Same(failure, Assert.Throws<InvalidOperationException>(() =>
                        WebServiceHelper.CallWithClient<string, EchoClient, IEchoService>(client, c => { c.Echo("x"); throw failure; }, null, null)));
                }
            } finally {
                Trace.Listeners.Remove(listener);
            }
            // An aborted WCF client also reports Closed, so this check holds whether the helper
            // aborts or closes the client after the failure.
            Assert.Equal(CommunicationState.Closed, client.State);
            // The trace listener writes an error event with id 0 as "Error: 0 :", so this checks
            // that the failure was traced at error level with this message.
            Assert.Contains("Error: 0 : Remote call failed", log.ToString());
        }
    }
}
