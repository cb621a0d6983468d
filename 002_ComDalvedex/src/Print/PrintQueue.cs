/*
 * Holds two standalone types: a sales line record, and a first-in-first-out queue of Action
 * delegates reached through a shared static instance.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;

namespace Com.Dalvedex.Print
{
    public class SalesData
    {
        //商品名称
        public string GoodsName { get; set; }
        //商品数量
        public decimal SalesNum { get; set; }
        //商品单位
        public string GoodsUnit { get; set; }
        /// <summary>
        /// 商品金额(减赠免)
        /// </summary>
        public decimal SalesAmount { get; set; }
    }

    /// <summary>
    /// No locking is done here, so concurrent callers must synchronise among themselves.
    /// </summary>
    public class QueueActionManager
    {
        public static QueueActionManager Instance = new QueueActionManager();

        private Queue functionsQueue;

        public bool IsEmpty
        {
            get
            {
                if (functionsQueue.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }

        public QueueActionManager()
        {
            this.functionsQueue = new Queue();
        }

        /// <summary>
        /// Delegate equality is used, so a separate delegate to the same method and target counts
        /// as present.
        /// </summary>
        public bool Contains(Action action)
        {
            if (this.functionsQueue.Contains(action)) { return true; }
            return false;
        }

        /// <summary>
        /// Queue.Dequeue throws InvalidOperationException when the queue is empty, so check IsEmpty
        /// first.
        /// </summary>
        public Action Pop()
        {
            return this.functionsQueue.Dequeue() as Action;
        }

        public void Add(Action function)
        {
            this.functionsQueue.Enqueue(function);
        }
    }
}
