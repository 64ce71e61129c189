/*
 * Creates a singleton ring buffer of 1024 CurrentWebFrameData slots with a single WebHostHandler
 * and starts it when Instance is first read. The handler's OnEvent has an empty body, so each
 * published event is consumed and its slot released without further work. Stop shuts the disruptor
 * down.
 */
using Disruptor;
using ValdeTec.Disruptor.Web.Small;
using ValdeTec.Tools;
using System;

namespace ValdeTec.Disruptor.Web.Host
{
    /// <summary>
    /// 电脑端解码主机
    /// </summary>
    internal class WebHostClient
    {
        private static readonly Lazy<WebHostClient>
            lazy =
                new Lazy<WebHostClient>
                    (() => new WebHostClient());

        public static WebHostClient Instance { get { return lazy.Value; } }

        public global::Disruptor.Dsl.Disruptor<CurrentWebFrameData> disruptor;

        private WebHostClient()
        {
            disruptor = new global::Disruptor.Dsl.Disruptor<CurrentWebFrameData>(() => new CurrentWebFrameData(), 1024);
            // A single consumer; its sequence is what frees ring slots for publishers.
            disruptor.HandleEventsWith(new WebHostHandler());
            disruptor.Start();
        }
        public void Stop()
        {
            disruptor.Shutdown();
        }
    }

    public class WebHostHandler : IEventHandler<CurrentWebFrameData>
    {
        public void OnEvent(CurrentWebFrameData currentFrameData, long sequence, bool endOfBatch)
        {

        }
    }
}
