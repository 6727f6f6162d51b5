using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace LormeLix
{
    /// <summary>
    /// srvlog logs the client, rtclog the WebRTC engine. Both are configured from log4net.config
    /// beside the program.
    /// </summary>
    public static class Log
    {
        public static readonly ILog srvlog;
        public static readonly ILog rtclog;

        static Log()
        {
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));
            srvlog = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "srvlog");
            rtclog = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "rtclog");
        }
    }
}
