/*
 * A process-wide pool that keeps, for each connection string, a queue of idle opened connectors
 * plus a count of connectors currently handed out. RequestConnector either reuses a queued
 * connector that passes a socket check and a protocol test, or opens a new one; ReleaseConnector
 * settles any leftover transaction and returns the connector to its queue only if it is still
 * open. A one-second timer runs ManagePooledQueues, which decides under the lock what to add or
 * remove and then opens or disposes connectors outside it. The dictionary, the queues and their
 * counters are shared with timer threads, so every access to them goes through lock(this).
 */
using System.Collections.Generic;

namespace System.Data.OscarClient
{
    internal class OscarConnectorPool
    {
        /// <summary>
        /// 连接池队列 (按连接字符串)
        /// </summary>
        private readonly Dictionary<string, InnerConnectorQueue> PooledConnectorQueues;
        /// <summary>
        /// 连接池检查定时器
        /// </summary>
        private readonly System.Timers.Timer PooledTimer;
        /// <summary>
        /// 连接池管理器
        /// </summary>
        internal static OscarConnectorPool ConnectorPoolMgr = new OscarConnectorPool();
        /// <summary>
        /// 私有构造函数 连接池管理类
        /// </summary>
        private OscarConnectorPool()
        {
            // The comparer makes connection strings that differ only in letter case share one
            // queue; 10 is only the initial capacity.
            PooledConnectorQueues = new Dictionary<string, InnerConnectorQueue>(10, StringComparer.CurrentCultureIgnoreCase);
            // System.Timers.Timer raises Elapsed on thread-pool threads, so maintenance runs
            // concurrently with requests and releases, and a slow tick can overlap the next one.
            PooledTimer = new System.Timers.Timer(1000);//每1秒
            PooledTimer.AutoReset = true;
            PooledTimer.Elapsed += TimerElapsedHandler;
            PooledTimer.Start();
        }
        /// <summary>
        /// 池化队列总个数
        /// </summary>
        private static int s_QueuesNum = 0;
        /// <summary>
        /// 连接池检查 释放空闲无用的连接
        /// </summary>
        private void TimerElapsedHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            ManagePooledQueues();
        }
        /// <summary>
        /// 析构函数
        /// </summary>
        ~OscarConnectorPool()
        {
            PooledTimer.Stop();
            PooledTimer.Dispose();
        }

        /// <summary>
        /// Returns the incremented value, then resets the counter to 1 once it has reached
        /// int.MaxValue. For example, from int.MaxValue - 1 this call returns int.MaxValue, and the
        /// next call returns 2.
        /// </summary>
        internal static int IncrementId(ref int location)
        {
            int result = System.Threading.Interlocked.Increment(ref location);
            System.Threading.Interlocked.CompareExchange(ref location, 1, System.Int32.MaxValue);
            return result;
        }

        /// <summary>
        /// Returns the decremented value, and resets the counter to 1 whenever it reaches 0. For
        /// example, from 1 it returns 0 and leaves the counter at 1.
        /// </summary>
        internal static int DecrementId(ref int location)
        {
            int result = System.Threading.Interlocked.Decrement(ref location);
            System.Threading.Interlocked.CompareExchange(ref location, 1, 0);
            return result;
        }

        /// <summary>
        /// The choice follows the outer connection's Pooled setting. The connector later carries
        /// that flag as IsPooled, which ReleaseConnector uses to pick the matching release path.
        /// </summary>
        public OscarConnector RequestConnector(OscarConnection outerConnection)
        {
            OscarConnector innerConnector;

            if (outerConnection.Pooled)
            {
                innerConnector = RequestPooledConnector(outerConnection);
                OscarLogger.LogDebug("获取到池化连接:NUM {0}.", innerConnector.Id);
            }
            else
            {
                innerConnector = RequestNotPooledConnector(outerConnection);
                OscarLogger.LogDebug("获取到非池化连接:NUM {0}.", innerConnector.Id);
            }
            return innerConnector;
        }
        public void ReleaseConnector(OscarConnection outerConnection, OscarConnector innerConnector)
        {
            // An open data reader is disposed before the connector is released, so no reader is
            // left attached when the connector is reused or destroyed.
            if (innerConnector.CurrentDataReader != null)
            {
                innerConnector.CurrentDataReader.Dispose();
                innerConnector.CurrentDataReader = null;
            }
            if (innerConnector.IsPooled)
            {
                ReleasePooledConnector(outerConnection, innerConnector);
            }
            else
            {
                ReleaseNotPooledConnector(outerConnection, innerConnector);
            }
        }
        /// <summary>
        /// Destroys the connector even when it came from the pool. It undoes the UsingCount
        /// increment made when the connector was handed out, then goes through the non-pooled
        /// release path so the connector is never queued again.
        /// </summary>
        public void ReleaseConnectorInForce(OscarConnection outerConnection)
        {
            if (outerConnection == null || outerConnection.InnerConnector == null)
            {
                return;
            }
            lock (this)
            {
                if (PooledConnectorQueues.TryGetValue(outerConnection.ConnectionString, out var queue))
                {
                    // The count is adjusted only if a queue exists for this string; without one,
                    // the connector is still destroyed below.
                    queue.UsingCount--;
                    OscarLogger.LogDebug("强制销毁连接:NUM {0} 更新连接池队列 ID [{1}] 正在使用连接 {2} 个, 空闲连接 {3} 个.", outerConnection.InnerConnector.Id, queue.Id, queue.UsingCount, queue.Count);
                }
            }
            ReleaseNotPooledConnector(outerConnection, outerConnection.InnerConnector);
        }

        #region 池化连接相关方法
        /// <summary>
        /// 获取一个可用连接(池化)
        /// </summary>
        private OscarConnector RequestPooledConnector(OscarConnection outerConnection)
        {
            // Makes up to 100 attempts. The lock is held only while dequeuing; the socket and
            // protocol checks run outside it, because they can block on the network.
            OscarConnector innerConnector = null;
            int num = 100;
            while (num-- > 0)
            {
                lock (this)
                {
                    innerConnector = RequestPooledConnectorInternal(outerConnection);
                }
                if (innerConnector == null)
                {
                    // A null result means the queue was empty or has just been created, so a new
                    // connector is opened outside the lock. If opening throws, UsingCount is left
                    // unchanged.
                    innerConnector = CreateInnerConnector(outerConnection);
                    break;
                }
                else if (!IsValidSocket(innerConnector.Socket))
                {
                    OscarLogger.LogWarning("检测到池化连接:NUM {0} 已断开连接, 请检查网络或数据库后台健康状态.", innerConnector.Id);
                    innerConnector.Dispose();
                    innerConnector = null;
                }
                else if (!IsValidConnector(innerConnector))
                {
                    OscarLogger.LogWarning("检测到池化连接:NUM {0} 连接状态失效,已为您关闭该连接.", innerConnector.Id);
                    innerConnector.Dispose();
                    innerConnector = null;
                }
                else
                {
                    break;
                }
            }
            // Only reached when all 100 dequeued connectors failed their checks and were disposed.
            if (innerConnector == null)
            {
                innerConnector = CreateInnerConnector(outerConnection);
            }
            lock (this)
            {
                // The in-use count is raised only after a connector is in hand. If a queue
                // vanished meanwhile, this call creates a new one.
                IncrementPooledConnectorUsingCount(outerConnection);
            }
            return innerConnector;
        }
        /// <summary>
        /// 有效连接
        /// </summary>
        public static bool IsValidConnector(OscarConnector innerConnector)
        {
            if (innerConnector == null)
            {
                return false;
            }
            // TestConnector's outcome matters only as success or failure; any exception counts as
            // invalid.
            try
            {
                innerConnector.TestConnector();
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 非池化连接相关方法
        /// <summary>
        /// 获取一个可用连接(非池化)
        /// </summary>
        private static OscarConnector RequestNotPooledConnector(OscarConnection outerConnection)
        {
            return CreateInnerConnector(outerConnection);
        }
        public static bool IsValidSocket(System.Net.Sockets.Socket socket)
        {
            if (socket == null)
            {
                return false;
            }
            try
            {
                if (!socket.Connected)
                {
                    return false;
                }
                // Poll's timeout is in microseconds, so this waits up to 1 ms. A socket that
                // reports readable while 0 bytes are available is taken to be closed by the peer.
                if (socket.Poll(1000, System.Net.Sockets.SelectMode.SelectRead)&&socket.Available==0)//非阻塞模式下 如果检测时间参数为0或轮询到有可读数据时  需要进一步检测确认
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 内部连接相关方法
        /// <summary>
        /// 创建一个连接池队列
        /// </summary>
        private InnerConnectorQueue CreateInnerConnectorQueue(int maxPoolSize, int minPoolSize)
        {
            // Queue ids come from the shared static counter, so the first queue created gets id 1.
            int queueID = IncrementId(ref s_QueuesNum);
            return new InnerConnectorQueue
            {
                Id = queueID,
                UsingCount = 0,
                MaxPoolSize = maxPoolSize,
                MinPoolSize = minPoolSize
            };
        }
        /// <summary>
        /// 获取一个可用内部连接(池化)
        /// </summary>
        private OscarConnector RequestPooledConnectorInternal(OscarConnection outerConnection)
        {
            OscarConnector innerConnector = null;
            if (!PooledConnectorQueues.TryGetValue(outerConnection.ConnectionString, out var queue))
            {
                queue = CreateInnerConnectorQueue(outerConnection.MaxPoolSize, outerConnection.MinPoolSize);
                PooledConnectorQueues.Add(outerConnection.ConnectionString, queue);
                // Masks the password before logging. For example, "Server=h;PASSWORD=abc;Port=1"
                // becomes "Server=h;PASSWORD=******;Port=1".
                string connstring = System.Text.RegularExpressions.Regex.Replace(outerConnection.ConnectionString, "PASSWORD=[^;]+;?", "PASSWORD=******;", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                OscarLogger.LogDebug("已为连接创建连接池队列 ID [{0}] 连接字符串为 '{1}' .", queue.Id, connstring);
                return innerConnector;
            }
            else
            {
                // Dequeues oldest first (FIFO), so the connector idle the longest is reused first.
                while (queue.Count > 0)
                {
                    int queueCount = queue.Count;
                    innerConnector = queue.Dequeue();
                    OscarLogger.LogDebug("连接池队列 ID: [{0}] 正在使用连接数 {1}, 空闲连接数 {2}, 获取到空闲连接: NUM {3}.", queue.Id, queue.UsingCount, queueCount, innerConnector.Id);
                    if (innerConnector != null)
                    {
                        break;
                    }
                }
            }
            return innerConnector;
        }
        /// <summary>
        /// 创建内部连接
        /// </summary>
        private static OscarConnector CreateInnerConnector(OscarConnection outerConnection)
        {
            // If construction or Open fails, any partly built connector is disposed and the
            // original exception is rethrown to the caller.
            OscarConnector innerConnector = null;
            try
            {
                innerConnector = CreateNotOpenedInnerConnector(outerConnection);
                innerConnector.Open();
            }
            catch
            {
                innerConnector?.Dispose();
                throw;
            }
            return innerConnector;
        }
        private static OscarConnector CreateNotOpenedInnerConnector(OscarConnection outerConnection)
        {
            // The connector gets the result of Clone instead of the connection's own settings
            // object.
            var settings = outerConnection.ConnectionSettings.Clone();
            return new OscarConnector(settings, outerConnection.Pooled, shared: false);
        }
        /// <summary>
        /// The caller must hold the pool lock. The queue is created here if it is missing, so the
        /// count always has a home.
        /// </summary>
        private void IncrementPooledConnectorUsingCount(OscarConnection outerConnection)
        {
            if (!PooledConnectorQueues.TryGetValue(outerConnection.ConnectionString, out var queue))
            {
                queue = CreateInnerConnectorQueue(outerConnection.MaxPoolSize, outerConnection.MinPoolSize);
                PooledConnectorQueues.Add(outerConnection.ConnectionString, queue);
                string connstring = System.Text.RegularExpressions.Regex.Replace(outerConnection.ConnectionString, "PASSWORD=[^;]+;?", "PASSWORD=******;", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                OscarLogger.LogDebug("已为连接创建连接池队列 ID [{0}] 连接字符串为 '{1}' .", queue.Id, connstring);
            }
            queue.UsingCount++;
            OscarLogger.LogDebug("已向连接池队列 ID [{0}] 更新正在使用连接数 {1} 个, 空闲连接 {2} 个.", queue.Id, queue.UsingCount, queue.Count);
        }
        /// <summary>
        /// An open connector's pending transaction is committed; if the commit or its dispose
        /// throws, the whole connector is disposed. A connector that is no longer open has its
        /// transaction cancelled with errors ignored, and is then always disposed. Callers re-check
        /// IsOpened afterwards to decide what happens next.
        /// </summary>
        private static void ReleaseInnerConnectorTransaction(OscarConnector innerConnector)
        {
            if (innerConnector == null)
            {
                return;
            }
            if (innerConnector.IsOpened)
            {
                if (innerConnector.Transaction != null)
                {
                    try
                    {
                        innerConnector.Transaction.Commit();
                        innerConnector.Transaction?.Dispose();
                    }
                    catch
                    {
                        innerConnector.Dispose();
                    }
                    innerConnector.Transaction = null;
                }
            }
            else
            {
                if (innerConnector.Transaction != null)
                {
                    try
                    {
                        innerConnector.Transaction.Cancel();
                        innerConnector.Transaction.Dispose();
                    }
                    catch
                    {

                    }
                    innerConnector.Transaction = null;
                }

                innerConnector.Dispose();
            }
        }
        #endregion

        #region 释放连接相关
        /// <summary>
        /// 释放 获取的连接
        /// </summary>
        /// <param name="innerConnector">需要释放的资源</param>
        private void ReleasePooledConnector(OscarConnection outerConnection, OscarConnector innerConnector)
        {
            if (innerConnector == null)
            {
                return;
            }
            // The transaction is settled first, because it may dispose the connector; the IsOpened
            // checks below rely on that outcome.
            ReleaseInnerConnectorTransaction(innerConnector);
            // This chain does not return early. Whether the connector is re-queued is decided by
            // the IsOpened checks further down.
            if (!innerConnector.IsOpened)
            {
                OscarLogger.LogDebug("检测到池化连接:NUM {0} 已关闭, 连接将不会放入连接池, 并释放物理连接.", innerConnector.Id);
            }
            else if (!IsValidSocket(innerConnector.Socket))
            {
                OscarLogger.LogWarning("检测到池化连接:NUM {0} 已断开连接, 请检查网络或数据库后台健康状态.", innerConnector.Id);
                innerConnector.Dispose();
            }
            else if (!IsValidConnector(innerConnector))
            {
                OscarLogger.LogWarning("检测到池化连接:NUM {0} 连接状态失效, 已为您关闭该连接.", innerConnector.Id);
                innerConnector.Dispose();
            }
            else if ((System.Threading.Thread.CurrentThread.ThreadState & (System.Threading.ThreadState.Aborted | System.Threading.ThreadState.AbortRequested)) != 0)
            {
                innerConnector.ReleaseResources();
                OscarLogger.LogWarning("检测到池化连接:NUM {0} 线程异常终止, 连接将不会放入连接池, 并释放物理连接.", innerConnector.Id);
                innerConnector.Dispose();
            }

            //恢复为最初状态  进入连接池
            if (innerConnector.IsOpened)
            {
                innerConnector.ReleaseResources();
            }
            // If no queue exists yet, one is created with UsingCount 0 and nothing is decremented.
            // Otherwise the in-use count drops even when the connector is not re-queued.
            lock (this)
            {
                if (!PooledConnectorQueues.TryGetValue(outerConnection.ConnectionString, out var queue))
                {
                    queue = CreateInnerConnectorQueue(outerConnection.MaxPoolSize, outerConnection.MinPoolSize);
                    PooledConnectorQueues.Add(outerConnection.ConnectionString, queue);
                    string connstring = System.Text.RegularExpressions.Regex.Replace(outerConnection.ConnectionString, "PASSWORD=[^;]+;?", "PASSWORD=******;", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    OscarLogger.LogDebug("已为连接创建连接池队列 ID [{0}] 连接字符串为 '{1}' .", queue.Id, connstring);
                }
                else
                {
                    queue.UsingCount--;
                }
                if (innerConnector.IsOpened)
                {
                    queue.Enqueue(innerConnector);
                    OscarLogger.LogDebug("池化连接:NUM {0} 已放入连接池队列 ID [{1}] 空闲连接 {2} 个, 正在使用连接 {3} 个.", innerConnector.Id, queue.Id, queue.Count, queue.UsingCount);
                }
            }
        }
        /// <summary>
        /// 释放 获取的连接
        /// </summary>
        /// <param name="innerConnector">需要释放的资源</param>
        private void ReleaseNotPooledConnector(OscarConnection outerConnection, OscarConnector innerConnector)
        {
            if (innerConnector == null)
            {
                return;
            }
            ReleaseInnerConnectorTransaction(innerConnector);
            OscarLogger.LogDebug("非池化连接:NUM {0} 已释放其物理连接.", innerConnector.Id);
            if (innerConnector.IsOpened)
            {
                innerConnector.ReleaseResources();
                innerConnector.Dispose();
            }
        }
        #endregion

        #region 清空和维护相关

        /// <summary>
        /// 清空连接池队列中的所有可用的连接
        /// </summary>
        private static void ClearQueue(InnerConnectorQueue queue)
        {
            while (queue != null)
            {
                try
                {
                    int queueCount = queue.Count;
                    using (var innerConnector = queue.Dequeue())
                    {
                        OscarLogger.LogDebug("连接池队列 ID [{0}] 中存在 {1} 个空闲连接, 已销毁连接:NUM {2}.", queue.Id, queueCount, innerConnector.Id);
                    }
                }
                catch
                {
                    //忽略清理中的连接时发生的任何错误
                }
                if (queue.Count == 0)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// 清空和外部连接对应的连接池队列
        /// </summary>
        /// <param name="outerConnection">外部连接</param>
        internal void ClearPool(OscarConnection outerConnection)
        {
            lock (this)
            {
                // An unknown connection string is a no-op.
                if (PooledConnectorQueues.TryGetValue(outerConnection.ConnectionString, out var queue))
                {
                    ClearQueue(queue);
                }
            }
        }
        /// <summary>
        ///  清空所有连接池队列中的可用的连接
        /// </summary>
        internal void ClearAllPools()
        {
            // Disposal happens while the lock is held, so requests and releases wait until every
            // queue is drained.
            lock (this)
            {
                InnerConnectorQueue queue;
                foreach (var kvp in PooledConnectorQueues)
                {
                    queue = kvp.Value;
                    ClearQueue(queue);
                }
            }
        }
        /// <summary>
        /// 管理单个连接池队列
        /// </summary>
        /// <param name="queue">InnerConnectorQueue</param>
        /// <returns>ManagedPooledQueueResult</returns>
        private ManagedPooledQueueResult ManagePooledQueue(InnerConnectorQueue queue)
        {
            var res = new ManagedPooledQueueResult
            {
                Count = 0,
                ToBeClosedConnectors = new Queue<OscarConnector>(),
            };
            if (queue == null)
            {
                return res;
            }
            if (queue.Count < queue.MinPoolSize)
            {
                res.Count = queue.MinPoolSize - queue.Count;
                return res;
            }
            if (queue.Count > queue.MaxPoolSize)
            {
                //多出的闲置连接 关闭
                var num = queue.Count - queue.MaxPoolSize;
                while (num-- > 0)
                {
                    var queueCount = queue.Count;
                    var innerConnector = queue.Dequeue();
                    OscarLogger.LogDebug("连接池队列 ID [{0}] 中存在 {1} 个空闲连接, 已销毁连接:NUM {2}.", queue.Id, queueCount, innerConnector.Id);
                    res.ToBeClosedConnectors.Enqueue(innerConnector);
                }
                return res;
            }
            var requiredMinPoolSize = queue.UsingCount / 2;
            if (requiredMinPoolSize <= queue.MinPoolSize || requiredMinPoolSize >= queue.MaxPoolSize)
            {
                return res;
            }
            if (queue.Count > requiredMinPoolSize)
            {
                //有太多的空闲连接  我要关闭一些闲置的连接
                var num = queue.Count - requiredMinPoolSize;
                while (num-- > 0)
                {
                    var queueCount = queue.Count;
                    var innerConnector = queue.Dequeue();
                    OscarLogger.LogDebug("连接池队列 ID [{0}] 中存在 {1} 个空闲连接, 已销毁连接:NUM {2}.", queue.Id, queueCount, innerConnector.Id);
                    res.ToBeClosedConnectors.Enqueue(innerConnector);
                }
                return res;

            }
            return res;
        }
        /// <summary>
        /// 管理连接池队列
        /// </summary>
        private void ManagePooledQueues()
        {
            #region 内部数据初始
            var tobeUpdateCount = new List<ManagedPooledConnectors>();
            lock (this)
            {
                foreach (var kvp in PooledConnectorQueues)
                {
                    var res = ManagePooledQueue(kvp.Value);
                    if (res.Count > 0 || res.ToBeClosedConnectors.Count > 0)
                    {
                        tobeUpdateCount.Add(new ManagedPooledConnectors
                        {
                            ConnectionString = kvp.Key,
                            Count = res.Count,
                            ConnectorQueue = kvp.Value,
                            ToBeClosedConnectors = res.ToBeClosedConnectors
                        });
                    }
                }
            }
            if (tobeUpdateCount.Count > 0)
            {
                foreach (var item in tobeUpdateCount)
                {
                    if (item.ToBeClosedConnectors != null && item.ToBeClosedConnectors.Count > 0)
                    {
                        while (item.ToBeClosedConnectors.Count > 0)
                        {
                            // Errors from disposing surplus connectors are ignored; those
                            // connectors are already out of the queue.
                            var innerConnector = item.ToBeClosedConnectors.Dequeue();
                            try
                            {
                                innerConnector.Dispose();
                            }
                            catch
                            {

                            }
                        }
                    }
                    int num = item.Count;
                    for (int i = 0; i < num; i++)
                    {
                        OscarConnector innerConnector;
                        try
                        {
                            // New connectors are built from the dictionary key string, not from a
                            // connection's cloned settings, and are always marked pooled.
                            innerConnector = new OscarConnector(
                                new OscarConnectionStringBuilder(item.ConnectionString), pooled: true, shared: false
                            );
                            innerConnector.Open();
                        }
                        catch (System.Exception ex)
                        {
                            OscarLogger.LogError("连接池创建池化内部连接时遇到错误: {0}.", ex.ToString());
                            // A failed open is logged and skipped; the queue stays below
                            // MinPoolSize, so the next tick tries again.
                            continue;
                        }
                        lock (this)
                        {
                            item.ConnectorQueue.Enqueue(innerConnector);
                            OscarLogger.LogDebug("为连接池队列 ID [{0}] 添加新空闲连接:NUM {1}, 连接队列存在空闲连接 {2} 个.", item.ConnectorQueue.Id, innerConnector.Id, item.ConnectorQueue.Count);
                        }
                    }
                }
            }
            #endregion
        }

        #endregion

        #region 内部类型
        /// <summary>
        /// 连接池队列
        /// </summary>
        private class InnerConnectorQueue : Queue<OscarConnector>
        {
            public int Id { get; set; }
            /// <summary>
            /// Counts connectors handed out and not yet released; these are not in the queue
            /// itself.
            /// </summary>
            public int UsingCount { get; set; }
            /// <summary>
            /// The same as Count: the number of idle connectors waiting in the queue.
            /// </summary>
            public int FreeCount
            {
                get
                {
                    return Count;
                }
            }
            /// <summary>
            /// Both limits are taken from the connection that caused the queue's creation and are
            /// not updated afterwards.
            /// </summary>
            public int MinPoolSize { get; set; }
            public int MaxPoolSize { get; set; }
        }
        /// <summary>
        /// 待维护的连接池队列
        /// </summary>
        private class ManagedPooledConnectors
        {
            public string ConnectionString { get; set; }
            /// <summary>
            /// How many new connectors the maintenance pass should open for this queue.
            /// </summary>
            public int Count { get; set; }
            public InnerConnectorQueue ConnectorQueue { get; set; }
            /// <summary>
            /// Connectors already dequeued under the lock, which wait here to be disposed outside
            /// it.
            /// </summary>
            public Queue<OscarConnector> ToBeClosedConnectors { get; set; }
        }
        /// <summary>
        /// 单个连接池队列的维护结果
        /// </summary>
        private class ManagedPooledQueueResult
        {
            /// <summary>
            /// The number of connectors to add; it is 0 whenever connectors are marked for closing.
            /// </summary>
            public int Count { get; set; }
            public Queue<OscarConnector> ToBeClosedConnectors { get; set; }
        }
        #endregion

    }
}
