using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// A listener for any engine interface T: each call on Proxy is recorded (method and arguments)
    /// for Next to take, in any order, since the engines call their listeners from new threads.
    /// </summary>
    internal sealed class Listener<T> : RealProxy
    {
        private readonly List<IMethodCallMessage> calls = new List<IMethodCallMessage>();

        internal Listener() : base(typeof(T))
        {
        }

        internal T Proxy
        {
            get { return (T)GetTransparentProxy(); }
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            lock (calls)
            {
                calls.Add(call);
                Monitor.PulseAll(calls);
            }
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }

        /// <summary>
        /// The arguments of the first call to the method of that name whose parameters are of the
        /// given types, taken from the calls so far or waited for; null when none comes in time.
        /// </summary>
        internal object[] Next(string name, params Type[] parameters)
        {
            return Next(5000, name, parameters);
        }

        internal object[] Next(int timeoutMs, string name, params Type[] parameters)
        {
            DateTime until = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (calls)
            {
                while (true)
                {
                    IMethodCallMessage call = calls.FirstOrDefault(c => c.MethodName == name && c.MethodBase.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameters));
                    if (call != null)
                    {
                        calls.Remove(call);
                        return call.Args;
                    }
                    int left = (int)(until - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                    {
                        return null;
                    }
                    Monitor.Wait(calls, left);
                }
            }
        }

        /// <summary>The arguments of every call that has come or comes within the time.</summary>
        internal List<object[]> All(int timeoutMs)
        {
            Thread.Sleep(timeoutMs);
            lock (calls)
            {
                List<object[]> all = calls.Select(c => c.Args).ToList();
                calls.Clear();
                return all;
            }
        }

        internal object[] Expect(string name, params Type[] parameters)
        {
            object[] args = Next(name, parameters);
            Assert.True(args != null, name + "(" + string.Join(", ", parameters.Select(p => p.Name)) + ") never came");
            return args;
        }
    }
}
