/*
 * Runs a caller-supplied operation against a WCF client, applies optional user-name credentials
 * first, and shuts the channel down on every exit path. The parameterless-client overloads build a
 * new client and hand it to the overloads that take one. CallWithClient returns the delegate's
 * result, while RunWithClient returns nothing. A local flag records a successful Close, and the
 * finally block aborts the client whenever that flag stayed false.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace Brarovo.Framework.Common.Helpers {
    public static class WebServiceHelper {
        public static TResult CallWithClient<TResult, TClient, TService>(Func<TClient, TResult> func, string login, string password)
            where TClient : ClientBase<TService>, new()
            where TService : class {
            return CallWithClient<TResult, TClient, TService>(new TClient(), func, login, password);
        }

        public static TResult CallWithClient<TResult, TClient, TService>(TClient client, Func<TClient, TResult> func, string login, string password)
            where TClient : ClientBase<TService>
            where TService : class {
            var closed = false;
            try {
                Trace.TraceInformation("Try call remote service: {0}", client.Endpoint.Address);
                // Credentials are set only when login is non-null. The password is copied as
                // given, even if it is null.
                if( login != null && client.ClientCredentials != null ) {
                    client.ClientCredentials.UserName.UserName = login;
                    client.ClientCredentials.UserName.Password = password;
                }
                // The delegate uses the client's channel, so its state afterwards decides between
                // Close and Abort.
                var result = func(client);
                // Without this condition closing client wasn't finished correctly.
                if( client.State != CommunicationState.Faulted ) {
                    // Close on a faulted communication object throws, so faulted clients skip this
                    // and reach Abort in finally instead.
                    client.Close();
                    closed = true;
                }
                return result;
            } catch( Exception e ) {
                Trace.TraceError("Remote call failed. {0}", e);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            } finally {
                // If Close itself throws, closed is still false, so the client is aborted after
                // the error is traced.
                if( !closed ) {
                    client.Abort();
                }
            }
        }

        public static void RunWithClient<TClient, TService>(Action<TClient> action, string login, string password)
            where TClient : ClientBase<TService>, new()
            where TService : class {
            // Delegates to the overload below, which takes ownership of closing or aborting this
            // new client.
            RunWithClient<TClient, TService>(new TClient(), action, login, password);
        }

        public static void RunWithClient<TClient, TService>(TClient client, Action<TClient> action, string login, string password)
            where TClient : ClientBase<TService>
            where TService : class {
            var closed = false;
            try {
                Trace.TraceInformation("Try call remote service: {0}", client.Endpoint.Address);
                if( login != null && client.ClientCredentials != null ) {
                    client.ClientCredentials.UserName.UserName = login;
                    client.ClientCredentials.UserName.Password = password;
                }
                action(client);
                // Same close-or-abort rule as in CallWithClient.
                if( client.State != CommunicationState.Faulted ) {
                    client.Close();
                    closed = true;
                }
            } catch( Exception e ) {
                Trace.TraceError("Remote call failed. {0}", e);
                throw;
            } finally {
                if( !closed ) {
                    client.Abort();
                }
            }
        }
    }
}
