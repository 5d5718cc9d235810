using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Xunit;

namespace Tests.Lorbetix
{
    /// <summary>
    /// A listener for any engine interface T: each call on Listener is recorded (method name and
    /// arguments) for Next to wait on.
    /// </summary>
    internal sealed class Listener<T> : RealProxy
    {
        private readonly BlockingCollection<IMethodCallMessage> calls = new BlockingCollection<IMethodCallMessage>();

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
            calls.Add(call);
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }

        /// <summary>
        /// The arguments of the next call to the method of that name whose parameters are of the given
        /// types, skipping other calls; null when none comes within the time.
        /// </summary>
        internal object[] Next(string name, params Type[] parameters)
        {
            return Next(5000, name, parameters);
        }

        internal object[] Next(int timeoutMs, string name, params Type[] parameters)
        {
            IMethodCallMessage call;
            DateTime until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (calls.TryTake(out call, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                if (call.MethodName == name && call.MethodBase.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameters))
                {
                    return call.Args;
                }
            }
            return null;
        }

        /// <summary>The arguments of every call that comes within the time, in the order they came.</summary>
        internal List<object[]> All(int timeoutMs)
        {
            List<object[]> all = new List<object[]>();
            IMethodCallMessage call;
            DateTime until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (calls.TryTake(out call, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                all.Add(call.Args);
            }
            return all;
        }

        internal object[] Expect(string name, params Type[] parameters)
        {
            object[] args = Next(name, parameters);
            Assert.True(args != null, name + "(" + string.Join(", ", parameters.Select(p => p.Name)) + ") never came");
            return args;
        }
    }
}
