/*
 * Pairs typed task input with an untyped completion handler.
 */
using System;

namespace evranex.com.magic.vo
{
    public class BackgroundTaskVO <DataType>
    {
        public DataType Data { get; set; }
        public Object CompleteHandler { get; set; }
    }
}
