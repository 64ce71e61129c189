/*
 * Carries one Action as the payload of a published render event.
 */
using System;

namespace ValdeTec.Api.Disruptor.Decode.Render
{
    public class CurrentRenderData
    {
        public Action action { get; set; }
    }
}
