/*
 * Reference-counts values by key under one Mutex. Attach returns the existing value and raises its
 * count, or calls funcValue once to create a value with count 1. Detach lowers the count; at 1 it
 * removes the entry and pushes the value into a 100-item queue, which keeps it reachable until 100
 * later releases push it out. Detach for an unknown key does nothing.
 */
namespace melmelor
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;

    public class ReferenceKeeper<TKey, TValue>
        where TKey : class
        where TValue : class
    {
        Mutex mutexMap = new Mutex();
        Dictionary< TKey, Tuple<TValue, int>> KeeperMap  = new Dictionary<TKey, Tuple<TValue, int>>();

        FixedSizedQueue<TValue> PostponedReleaseQueue = new FixedSizedQueue<TValue>() { Limit = 100 };

        public TValue Attach(TKey key, Func<TKey, TValue> funcValue)
        {
            mutexMap.WaitOne();
            try
            {
                if (KeeperMap.ContainsKey(key))
                {
                    var tuple = KeeperMap[key];
                    KeeperMap[key] = new Tuple<TValue, int>(tuple.Item1, tuple.Item2 + 1);
                    return tuple.Item1;
                }
                // funcValue runs while the mutex is held, so a slow factory delays every other
                // Attach and Detach.
                TValue value = funcValue(key);
                KeeperMap[key] = new Tuple<TValue, int>(value, 1);
                return value;
            }
            finally
            {
                mutexMap.ReleaseMutex();
            }
        }

        public void Detach(TKey key)
        {
            mutexMap.WaitOne();
            try
            {
                if (KeeperMap.ContainsKey(key))
                {
                    var tuple = KeeperMap[key];

                    if(tuple.Item2 > 1)
                    {
                        KeeperMap[key] = new Tuple<TValue, int>(tuple.Item1, tuple.Item2 - 1);
                        return;
                    }
                    PostponedReleaseQueue.Enqueue(tuple.Item1);
                    KeeperMap.Remove(key);
                }
            }
            finally
            {
                mutexMap.ReleaseMutex();
            }
        }
    }
}
