/*
 * Pairs a concurrent queue with a Disruptor that is used only for signalling. Enqueue stores the
 * item in ConcurrentBuff and publishes an empty ring-buffer event. The ComProtocolDecoder handler
 * reacts by calling ConsumeItem, which drains the whole queue on the Disruptor's consumer thread.
 * One drain can take items from several publishes, so later events may find the queue empty.
 */
using Disruptor;
using Disruptor.Dsl;
using System;
using System.Collections.Concurrent;
using ValdeTec.Network.UDPSDK;

namespace ValdeTec.Api.Disruptor
{
    public class ProducerConsumer<T>
    {
        private global::Disruptor.Dsl.Disruptor<RecieveScreencapMessage> _disruptor;
        private RingBuffer<RecieveScreencapMessage> _ringBuffer;
        private readonly Action<T> _consumerAction;
        /// <summary>
        /// Checked by Enqueue and again per item in ConsumeItem; once set, new items are refused
        /// and already queued ones are dropped.
        /// </summary>
        private volatile bool _isStop;
        /// <summary>
        /// Serialises the claim-and-publish step when several threads call Enqueue.
        /// </summary>
        object lockss=new object();
        public bool isFree=true;
        public ConcurrentQueue<T> ConcurrentBuff = new ConcurrentQueue<T>();
        /// <summary>
        /// 初始化生产者-消费者模型
        /// </summary>
        /// <param name="consumerAction">消费者处理逻辑</param>
        /// <param name="ringBufferSize">RingBuffer大小</param>
        public ProducerConsumer(Action<T> consumerAction, int ringBufferSize = 1024)
        {
            if (consumerAction == null)
                throw new ArgumentNullException(nameof(consumerAction));
            _consumerAction = consumerAction;
            _disruptor = new global::Disruptor.Dsl.Disruptor<RecieveScreencapMessage>(
                 () => new RecieveScreencapMessage(),1024
                 );
            ComProtocolDecoder comProtocolDecoder = new ComProtocolDecoder();
            comProtocolDecoder.OnRecieveHandle += new Action(ConsumeItem);
            _disruptor.HandleEventsWith(comProtocolDecoder);
            _disruptor.Start();
        }

        /// <summary>
        /// 生产者入口：将数据放入队列，并发布一个事件到 RingBuffer 以唤醒消费者
        /// </summary>
        /// <param name="item">待处理的数据</param>
        public void Enqueue(T item)
        {
            if (_isStop)
                return;
            isFree=false;
            ConcurrentBuff.Enqueue(item);
            lock (lockss)
            {
                // The slot is left untouched and only wakes the handler when disposed; the data
                // itself travels through ConcurrentBuff.
                using (var context = _disruptor.PublishEvent())
                {
                }
            }
        }
        private void ConsumeItem()
        {
            while (ConcurrentBuff.TryDequeue(out var item))
            {
                if (!_isStop)
                    _consumerAction(item);
            }
            if (ConcurrentBuff.Count == 0)
            {
                // isFree goes false on every Enqueue and back to true only when a drain finds the
                // queue empty.
                isFree = true;
            }
        }
        /// <summary>
        /// 停止消费者并关闭 Disruptor
        /// </summary>
        public void Stop()
        {
            _isStop = true;
            try
            {
                ConcurrentBuff.Clear();
                _disruptor?.Shutdown(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Disruptor关闭异常：" + ex.Message);
            }
            
        }
    }

}
